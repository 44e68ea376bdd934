/*
 * Expands a fixed set of functions written inline in a text line, such as Rok(2010-02-01), into
 * their computed values. WklejFunkcje runs Funkcja_X once per function, in a fixed order.
 * Funkcja_X finds each call, isolates its argument by counting parentheses, expands any calls
 * nested in that argument first, then passes it to the matching Fx_ method and replaces the call
 * text with the result. The month functions accept a date or a bare month number, plus an optional
 * +n or -n shift that wraps around the year.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;

namespace LorleTix
{
    public static class FnRap
    {
        /// <summary>
        /// Receives the raw argument text between the parentheses and returns the text that
        /// replaces the whole call.
        /// </summary>
        public delegate string dgFunkcja(string param);

        /// <summary>
        /// Month names indexed from 0 for January. MthNaz2 holds the forms chosen when the argument
        /// ends with a.
        /// </summary>
        public static string[] MthNaz = { "Styczeń", "Luty", "Marzec", "Kwiecień", "Maj", "Czerwiec", "Lipiec", "Sierpień", "Wrzesień", "Październik", "Listopad", "Grudzień" };
        public static string[] MthNaz2 = { "Stycznia", "Lutego", "Marca", "Kwietnia", "Maja", "Czerwca", "Lipca", "Sierpnia", "Września", "Października", "Listopada", "Grudnia" };

        /// <summary>
        /// Poszukuje zdefiniowanych funkcji ( np. Rok()) i wylicza je z podanego wyrażenia ( np. Rok(2010-02-01) 
        /// </summary>
        /// <param name="line">linia z wyrażeniami do obliczenia i wstawienia wyliczonych wartości</param>
        /// <returns>Linia z wyliczonymi wartościami funkcji</returns>
        public static string WklejFunkcje(string line)
        {
            StringBuilder buf = new StringBuilder(line);

            // Each pass handles one function name across the whole line, so a line can mix several
            // functions. Name matching ignores case.
            Funkcja_X(buf, @"(Rok\()(.*)", Fx_Rok);
            Funkcja_X(buf, @"(Mth\()(.*)", Fx_Mth);
            Funkcja_X(buf, @"(Miesiąc\()(.*)", Fx_strMth);
            Funkcja_X(buf, @"(KoniecMiesiąca\()(.*)", Fx_KoniecMth);

            return buf.ToString();
        }

        /// <summary>
        /// Wyliczanie numeru miesiąca na podstawie wyrażenia daty. 
        /// 
        /// yyyy.mm.dd - wyrażenie daty
        /// 
        /// yyyy - rok
        /// mm   - miesiąc
        /// dd   - dzień
        /// 
        /// nr miesiąca można wyliczyć przez analogie z miesiąca bieżącego podając cyfrę po funkcji w prawym nawiasie. 
        /// 
        /// + MiesiącBieżący+2 wylicza numer miesiąca za dwa miesiące; - odejmuje i podaje numer miesiąca sprzed dwóch miesięcy
        /// </summary>
        /// <param name="param">wyrażenie</param>
        private static string Fx_Mth(string param)
        {
            // Without a recognisable argument the result is the current month number with no
            // leading zero, e.g. 3. A matched month keeps its two captured digits.
            string rez = DateTime.Now.Month.ToString();
            string wx = param.Trim();

            if (wx.Length > 0)
            {
                string ile = "";
                string znak = "";
                Match ma;
                // Shifted dates are tried before plain dates, and plain dates before a bare
                // two-digit month. Each '.' in these patterns matches any character, so 2010-11-05
                // and 2010/11/05 both give 11.
                if ((ma = Regex.Match(wx, @"\d{4}.(\d{2}).\d{2}([\+\-])(\d+)", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                    znak = ma.Groups[2].Value;
                    ile = ma.Groups[3].Value;
                }
                else if ((ma = Regex.Match(wx, @"\d{2}.(\d{2}).\d{4}([\+\-])(\d+)", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                    znak = ma.Groups[2].Value;
                    ile = ma.Groups[3].Value;
                }
                else if ((ma = Regex.Match(wx, @"\d{4}.(\d{2}).\d{2}", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                }
                else if ((ma = Regex.Match(wx, @"\d{2}.(\d{2}).\d{4}", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                }
                else if ((ma = Regex.Match(wx, @"(\d{2})([\+\-])(\d+)", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                    znak = ma.Groups[2].Value;
                    ile = ma.Groups[3].Value;
                }
                else if ((ma = Regex.Match(wx, @"(\d{2})", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                }

                if (znak.Length > 0)
                {
                    int mtNr = int.Parse(rez);
                    int Przesuniecie = int.Parse(ile);
                    if (znak == "-") Przesuniecie = -Przesuniecie;
                    // The month is made 0-based, wrapped modulo 12 with a correction for negative
                    // remainders, then made 1-based again. For 2010.11.05+3: 11+3-1=13, 13%12=1,
                    // +1 gives 02. For 01-2: 1-2-1=-2, -2+12=10, +1 gives 11.
                    mtNr = mtNr + Przesuniecie; mtNr--;

                    mtNr = mtNr % 12;
                    if (mtNr < 0) mtNr = mtNr + 12;
                    mtNr++;
                    if (mtNr < 10)
                        rez = string.Format("0{0}", mtNr.ToString());
                    else
                        rez = string.Format("{0}", mtNr.ToString());
                }
            }

            return rez;
        }

        private static string Fx_strMth(string param)
        {
            /* Wypisuje ciąg nasepujący po określeniu daty używając ciągu bieżącego miesiąca 
             * używając konstrukcji np. MiesiącBieżący+3. 
             * Gdy data jest nieobecna funkcja zwraca nazwę miesiąca bieżącego*/

            string rez = DateTime.Now.Month.ToString();
            bool Dopelniacz = false;
            int mtNr = 0;
            int Przesuniecie = 0;

            string wx = param.Trim();

            if (wx.Length > 0)
            {
                Match ma;
                // Accepts the same argument forms as Fx_Mth, except that the last two also allow a
                // one-digit month. An optional trailing a picks the name from MthNaz2.
                if ((ma = Regex.Match(wx, @"\d{4}.(\d{2}).\d{2}([\+\-])(\d+)(a{0,1})", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                    Przesuniecie = int.Parse(ma.Groups[3].Value);
                    if (ma.Groups[2].Value == "-") Przesuniecie = -Przesuniecie;
                    Dopelniacz = ma.Groups[4].Value == "a";
                }
                else if ((ma = Regex.Match(wx, @"\d{2}.(\d{2}).\d{4}([\+\-])(\d+)(a{0,1})", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                    Przesuniecie = int.Parse(ma.Groups[3].Value);
                    if (ma.Groups[2].Value == "-") Przesuniecie = -Przesuniecie;
                    Dopelniacz = ma.Groups[4].Value == "a";
                }
                else if ((ma = Regex.Match(wx, @"\d{4}.(\d{2}).\d{2}(a{0,1})", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                    Dopelniacz = ma.Groups[2].Value == "a";
                }
                else if ((ma = Regex.Match(wx, @"\d{2}.(\d{2}).\d{4}(a{0,1})", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                    Dopelniacz = ma.Groups[2].Value == "a";
                }
                else if ((ma = Regex.Match(wx, @"(\d{1,2})([\+\-])(\d+)(a{0,1})", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                    Przesuniecie = int.Parse(ma.Groups[3].Value);
                    if (ma.Groups[2].Value == "-") Przesuniecie = -Przesuniecie;
                    Dopelniacz = ma.Groups[4].Value == "a";

                }
                else if ((ma = Regex.Match(wx, @"(\d{1,2})(a{0,1})", RegexOptions.IgnoreCase)).Success)
                {
                    rez = ma.Groups[1].Value;
                    Dopelniacz = ma.Groups[2].Value == "a";
                }
            }
            // The wraparound runs even without a shift, turning the number into a 0-based index.
            // For 12+1a: 12+1-1=12, 12%12=0, which selects Stycznia.
            mtNr = int.Parse(rez);
            mtNr = mtNr + Przesuniecie; mtNr--;

            mtNr = mtNr % 12;
            if (mtNr < 0) mtNr = mtNr + 12;
            if (Dopelniacz)
            {
                rez = FnRap.MthNaz2[mtNr];
            }
            else
            {
                rez = FnRap.MthNaz[mtNr];
            }
            return rez;
        }

        private static string Fx_KoniecMth(string param)
        {
            /* Określa koniec miesiąca */

            DateTime dt;
            // An argument that DateTime.TryParse rejects is returned wrapped as ??argument??, so
            // the failure shows in the output.
            if (!DateTime.TryParse(param, out dt)) return "??" + param + "??";

            DateTime dt2 = dt.AddDays(1);
            while (dt.Month == dt2.Month) dt2 = dt2.AddDays(1);

            dt2 =  dt2.AddDays(-1);
            
            return dt2.ToShortDateString();
        }

        private static string Fx_Rok(string param)
        {
            string rez = DateTime.Now.Year.ToString();
            string wx = param.Trim();

            if (wx.Length > 0)
            {
                // Takes the first run of four digits anywhere in the argument, so 2010-02-01 and
                // 01.02.2010 both give 2010. Otherwise the current year is kept.
                Match ma = Regex.Match(wx, @"(\d{4})", RegexOptions.IgnoreCase);
                if (ma.Success)
                {
                    rez = ma.Groups[1].Value;
                }
            }

            return rez;
        }

        /// <summary>
        /// Poszukuje i wykonuje funkcje na ciągu.
        /// wyliczenie słowa kluczowego poprostu czyni zastapienie go wynikiem
        /// 
        /// funkcje =rrok(..) itp i określa obliczenia do parametru parametry umieszczone w nawiasach; 
        /// </summary>
        /// <param name="buf">Bufor wejściowy</param>
        /// <param name="maska">Maska znalezienia funkcji, określa wyszukiwaną funkcją</param>
        /// <param name="Fx">Funkcja do obliczenia</param>
        private static void Funkcja_X(StringBuilder buf, string maska, dgFunkcja Fx)
        {
            Match ma = Regex.Match(buf.ToString(), maska, RegexOptions.IgnoreCase);
            if (!ma.Success) return;

            string param = "";
            string wynik = "";
            while(ma.Success)
            {
                wynik = ma.Groups[1].Value;
                string buf1 = ma.Groups[2].Value;
                int k1 = 0;
                // Group 2 holds everything from the opening parenthesis to the end of the line.
                // The loop counts nested '(' so the argument ends at the ')' that closes this
                // call: Rok(Mth(2010.01.01)) yields the argument Mth(2010.01.01).
                for (int i = 0; i < buf1.Length; i++)
                {
                    if (buf1[i] == '(') k1++;
                    else if (buf1[i] == ')')
                    {
                        if (k1 == 0)
                        {
                            param = buf1.Substring(0, i);
                            break;
                        }
                        else k1--;
                    }
                }
                wynik = wynik + param + ")";
                // Nested calls in the argument are expanded first through a recursive
                // WklejFunkcje. Every occurrence of the exact call text in the buffer is then
                // replaced at once.
                string bf = Fx(WklejFunkcje(param));
                string przed = buf.ToString();
                buf.Replace(wynik, bf);
                // If the replacement changed nothing, the loop stops instead of matching the same
                // call again. This happens, for example, when no closing parenthesis was found and
                // the rebuilt call text does not occur.
                if (buf.ToString() == przed) break;
                ma = Regex.Match(buf.ToString(), maska, RegexOptions.IgnoreCase);
            }
        }
    }
}
