using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32.SafeHandles;

namespace LorleTix
{
    /// <summary>
    /// Surowe dane drukarki (sekwencje ESC) wysyłane bez zmian na port LPTn z nagłówka,
    /// LPT1 gdy plik zaczyna się od ESC.
    /// </summary>
    public class PrintLpt
    {
        private bool mOk = false;
        private string mPlik = null;
        private string _Port = "LPT1";
        private bool _Naglowek = false;

        public PrintLpt(String plik, String StartLine)
        {
            mPlik = plik;
            FileInfo fi = new FileInfo(mPlik);
            mOk = fi.Exists && fi.Length > 0;
            Match ma = Regex.Match(StartLine, @"<(LPT[1-9])>", RegexOptions.IgnoreCase);
            if (ma.Success)
            {
                _Port = ma.Groups[1].Value.ToUpper();
                _Naglowek = true;
            }
        }

        public bool IamOk
        {
            get { return mOk; }
        }

        public void Print()
        {
            byte[] dane = File.ReadAllBytes(mPlik);
            int od = 0;
            // Linia nagłówka z <LPTn> tylko wskazuje port i nie jest wysyłana
            if (_Naglowek)
            {
                while (od < dane.Length && (dane[od] == '\r' || dane[od] == '\n'))
                    od++;
                while (od < dane.Length && dane[od++] != '\n')
                    ;
            }
            using (FileStream port = OtworzPort())
            {
                port.Write(dane, od, dane.Length - od);
            }
        }

        /// <summary>
        /// FileStream .NET Framework nie otwiera nazw urządzeń (LPT1), więc w Windows port otwiera
        /// CreateFile; gdzie indziej nazwa portu jest ścieżką.
        /// </summary>
        private FileStream OtworzPort()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return new FileStream(_Port, FileMode.Create, FileAccess.Write);
            SafeFileHandle h = CreateFile(_Port, 0x40000000 /* GENERIC_WRITE */, 0, IntPtr.Zero, 3 /* OPEN_EXISTING */, 0, IntPtr.Zero);
            return new FileStream(h, FileAccess.Write);
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
    }
}
