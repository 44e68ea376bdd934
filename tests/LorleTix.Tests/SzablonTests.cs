/*
 * Checks the template engine MainRap on templates read from files: how placeholders, constants,
 * date functions and conditions fill lines, and where page breaks emit footer and header. Lines
 * are either pulled one by one with getNextLine or pushed to the Zapis printer by PrintPage. Every
 * loop is capped so it cannot run forever.
 */
using System.Collections.Generic;
using Xunit;

namespace LorleTix.Tests
{
    public class SzablonTests
    {
        static MainRap Wczytaj(string szablon)
        {
            MainRap r = new MainRap();
            r.CzytajSzablon(Wspolne.Plik(Wspolne.Katalog(), "r.prn", szablon));
            return r;
        }

        /// <summary>Lines as the presenter prints them, with nothing measured as too high for the page.</summary>
        class Zapis : I_Printer
        {
            public List<string> Linie = new List<string>();
            /// <summary>
            /// The row is always 0 and the page ends at 1000, so only Wysokosc, returned for every
            /// line, decides what fits.
            /// </summary>
            public float CurrentYPoz { get { return 0; } }
            public int MarginBottom { get { return 1000; } }
            public void DrukLinii(string prod) { Linie.Add(prod); }
            public void TestEndOfPage(string prod) { }
            public float WymiarLinii(string prod) { return Wysokosc; }
            public float Wysokosc = 1;
        }

        [Fact]
        public void Tekst_raportu_wypelnia_zmienne_formaty_stale_i_funkcje_a_po_stop_konczy()
        {
            // [[firma]] inside a definition expands too, giving ACME S.A. L5 and P8 keep the first
            // 5 or 8 characters, P padding on the left, and K2 drops the first 2. Numbers given
            // with a dot or a comma print with a comma, and brak prints unchanged and adds
            // nothing, so suma is 12,5 + 7,2 = 19,70.
            MainRap r = Wczytaj("<init>\n<INIT>\n<set><definicja><firma>ACME</firma><nazwa>[[firma]] S.A.</nazwa></definicja></set>\n</init>\n" +
                "<start>\nFirma <firma>, <nazwa>\n</start>\n" +
                "<pozycja>\n[$1:L5]|[$1:P8]|[$1:K2]|[$2:8:2]|[$2::1]|[$2+$suma]|[$2=$ostatni]\n</pozycja>\n" +
                "<stop>\nSuma [$suma::2], ostatni [$ostatni]\n" +
                "Rok(2024-03-15) Mth(2024-11-15+3) Miesiąc(2024-03-15-3a) Miesiąc(2024-03-15) KoniecMiesiąca(2024-02-10)\n" +
                "[$ostatni:p6]|[#Razem:p6]|Miesiąc(KoniecMiesiąca(2024-02-10))|[$ostatni=0.5][$ostatni+$suma][$suma::2]\n</stop>\n" +
                "<dane>\nJabłko długie|12.5\nGruszka|7,2\nŚliwka|brak\n</dane>\n");
            Assert.True(r.ResetPrint());
            var linie = new List<string>();
            string linia = null;
            while (linie.Count < 100 && r.getNextLine(ref linia))
                linie.Add(linia);
            // Mth(2024-11-15+3) moves three months on to February, printed 02. Miesiąc with -3a
            // gives December as Grudnia, and KoniecMiesiąca(2024-02-10) is the leap day
            // 29.02.2024. suma ends at 20,20, 0.5 above 19,70.
            Assert.Equal(new[] {
                "Firma ACME, ACME S.A.",
                "Jabłk|Jabłko d|błko długie|   12,50|12,5|12,5|12,5",
                "Grusz| Gruszka|uszka|    7,20|7,2|7,2|7,2",
                "Śliwk|  Śliwka|iwka|brak|brak|brak|brak",
                "Suma 19,70, ostatni brak",
                "2024 02 Grudnia Marzec 29.02.2024",
                "  brak| Razem|Luty|brak0.520,20" }, linie);
        }

        [Fact]
        public void NextPage_w_trakcie_pozycji_daje_stopke_naglowek_reszte_pozycji_i_stop()
        {
            MainRap r = Wczytaj("<init>\n<INIT>\n</init>\n<start>\nZestawienie\n</start>\n" +
                "<nagłówek>\n-- nagłówek --\n</nagłówek>\n<pozycja>\n[$1]|[$2:8:2]\n</pozycja>\n" +
                "<stopka>\n-- stopka --\n</stopka>\n<stop>\nRazem\n</stop>\n" +
                "<dane>\nMąka|12.5\nCukier|7,25\nSól|1\n</dane>\n");
            Assert.True(r.ResetPrint());
            var linie = new List<string>();
            string linia = null;
            while (linie.Count < 100 && r.getNextLine(ref linia))
            {
                linie.Add(linia);
                // Breaking the page after Cukier puts the footer and then the header before Sól.
                // No header precedes the first page and no footer follows Razem.
                if (linia.StartsWith("Cukier"))
                    r.NextPage();
            }
            Assert.Equal(new[] { "Zestawienie", "Mąka|   12,50", "Cukier|    7,25", "-- stopka --", "-- nagłówek --",
                "Sól|    1,00", "Razem" }, linie);
        }

        [Fact]
        public void Pozycja_wyzsza_niz_strona_drukuje_sie_na_pustej_stronie()
        {
            MainRap r = Wczytaj("<init>\n<INIT>\n</init>\n<start>\n</start>\n<pozycja>\n[$1] a\n[$1] b\n</pozycja>\n" +
                "<stop>\nKoniec\n</stop>\n<dane>\nJeden\nDwa\n</dane>\n");
            // Each line measures 600 against a bottom of 1000, so a two-line position never fits,
            // yet each is still printed whole on its own page.
            var zapis = new Zapis { Wysokosc = 600 };
            r.Printer = zapis;
            r.ResetPrint();
            for (int strona = 0; strona < 5 && !r.EndOfTask; strona++)
                r.PrintPage();
            Assert.Equal(new[] { "Jeden a", "Jeden b", "Dwa a", "Dwa b", "Koniec" }, zapis.Linie);
        }

        [Fact]
        public void Warunki_z_liczbami_i_tekstem_oraz_EchoOff_EchoOn()
        {
            MainRap r = Wczytaj("<init>\n<INIT>\n</init>\n<start>\n</start>\n<pozycja>\n" +
                "<if([$2]>10)>\nduża [$1]\n<else>\nmała [$1]\n<endif>\n" +
                "<if([$1]=Gruszka)>\nto gruszka\n<endif>\n" +
                "<EchoOff>\nukryta\n<EchoOn>\nwidoczna\n</pozycja>\n<stop>\n</stop>\n" +
                "<dane>\nJabłko|12,5\nGruszka|7\n</dane>\n");
            var zapis = new Zapis();
            r.Printer = zapis;
            r.ResetPrint();
            r.PrintPage();
            // 12,5 compares as a number above 10 and 7 below it, the second condition compares
            // text, and lines between <EchoOff> and <EchoOn> are not printed.
            Assert.Equal(new[] { "duża Jabłko", "widoczna", "mała Gruszka", "to gruszka", "widoczna" }, zapis.Linie);
            Assert.True(r.EndOfTask);
        }
    }
}
