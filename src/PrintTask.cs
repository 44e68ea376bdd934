using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace LorleTix
{
    /// <summary>
    /// Plik zadania: każda linia po nagłówku &lt;TASK&gt;, niepusta i nie zaczynająca się od '#', to
    /// program (pierwsze słowo lub ścieżka w cudzysłowie) z argumentami; uruchamiane po kolei.
    /// </summary>
    public class PrintTask
    {
        private bool mOk = false;
        private string mPlik = null;

        public PrintTask(String plik)
        {
            mPlik = plik;
            FileInfo fi = new FileInfo(mPlik);
            mOk = fi.Exists && fi.Length > 0;
        }

        public bool IamOk
        {
            get { return mOk; }
        }

        public void Print()
        {
            bool naglowek = true;
            String line;
            using (StreamReader sr = new StreamReader(mPlik, Encoding.Default))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                        continue;
                    // Pierwsza niepusta linia to nagłówek z <TASK>
                    if (naglowek)
                    {
                        naglowek = false;
                        continue;
                    }
                    if (line[0] == '#')
                        continue;
                    Match ma = Regex.Match(line, "^(?:\"([^\"]*)\"|(\\S+))\\s*(.*)$", RegexOptions.IgnoreCase);
                    ProcessStartInfo psi = new ProcessStartInfo(ma.Groups[1].Value + ma.Groups[2].Value, ma.Groups[3].Value);
                    psi.UseShellExecute = false;
                    // Każde polecenie czeka na zakończenie poprzedniego
                    using (Process p = Process.Start(psi))
                    {
                        p.WaitForExit();
                    }
                }
            }
        }
    }
}
