using System;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LorleTix
{
    /// <summary>
    /// Odczyt opcji z linii nagłówka i rysowanie znaczników &lt;LINIA&gt;, &lt;RAMKA&gt;, &lt;GRAFIKA=&gt;
    /// </summary>
    public static class PrintLib
    {
        /// <summary>
        /// Czy wzorzec (wyrażenie regularne) występuje w linii, bez względu na wielkość liter
        /// </summary>
        public static bool boolParam(string line, string pattern)
        {
            return Regex.IsMatch(line, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Grupa 1 wzorca; "" gdy jej brak
        /// </summary>
        public static string strParam(string line, string pattern)
        {
            Match m = Regex.Match(line, pattern, RegexOptions.IgnoreCase);
            if (m.Success && m.Groups.Count > 1)
                return m.Groups[1].Value;
            return "";
        }

        /// <summary>
        /// Grupa 1 wzorca jako liczba całkowita; 0 gdy jej brak lub nie jest liczbą
        /// </summary>
        public static int intParam(string line, string pattern)
        {
            int i;
            if (Int32.TryParse(strParam(line, pattern), out i))
                return i;
            return 0;
        }

        /// <summary>
        /// Grupa 1 wzorca jako liczba z przecinkiem lub kropką; 0 gdy nie jest liczbą
        /// </summary>
        public static double doubleParam(string line, string pattern)
        {
            double d;
            if (Double.TryParse(strParam(line, pattern).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            return 0;
        }

        // Klucze X=, Y=, DX=, DY=; \b nie pozwala, by X= trafiło w DX=
        private static int Klucz(string line, string nazwa)
        {
            return intParam(line, @"\b" + nazwa + @"=(-?[0-9]+)");
        }

        /// <summary>
        /// &lt;LINIA X=a Y=b DX=c DY=d&gt;: linia od (left+a, y+b) do (left+a+c, y+b+d)
        /// </summary>
        public static void DrawLine(string line, Graphics g, int left, int x, float y, float savedY)
        {
            int x1 = left + Klucz(line, "X");
            float y1 = y + Klucz(line, "Y");
            g.DrawLine(Pens.Black, x1, y1, x1 + Klucz(line, "DX"), y1 + Klucz(line, "DY"));
        }

        /// <summary>
        /// &lt;RAMKA X=a Y=b DX=c DY=d&gt;: ramka od (left+a, savedY+b); bez DY sięga do bieżącego wiersza
        /// </summary>
        public static void DrawRectangle(string line, Graphics g, int left, int x, float y, float savedY)
        {
            float y1 = savedY + Klucz(line, "Y");
            float dy = Klucz(line, "DY");
            if (!boolParam(line, @"\bDY="))
                dy = y - y1;
            g.DrawRectangle(Pens.Black, left + Klucz(line, "X"), y1, Klucz(line, "DX"), dy);
        }

        /// <summary>
        /// &lt;GRAFIKA=plik X=a Y=b DX=c DY=d&gt;: obraz w (left+a, y+b), c na d lub w swoim rozmiarze
        /// </summary>
        public static void DrawGrafik(string line, Graphics g, int left, int x, float y, float savedY)
        {
            string plik = strParam(line, @"<GRAFIKA=(.+?)(?=\s+D?[XY]=|>)").Trim('"');
            int x1 = left + Klucz(line, "X");
            float y1 = y + Klucz(line, "Y");
            int dx = Klucz(line, "DX");
            int dy = Klucz(line, "DY");
            using (Image obraz = Image.FromFile(plik))
            {
                if (dx == 0 && dy == 0)
                    g.DrawImage(obraz, x1, y1);
                else
                    g.DrawImage(obraz, x1, y1, dx, dy);
            }
        }
    }
}
