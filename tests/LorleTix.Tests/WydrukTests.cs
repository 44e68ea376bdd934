/*
 * Renders PrintDOS text files and PrintPRN templates through PreviewPrintController and checks
 * pixels of the page images. Uklad lays out two columns, and Rysunki adds a frame, a line and a
 * picture. SprawdzStrony finds the frame's edges in column x=250, checks what lies around them,
 * then renders again and compares every byte. Other tests cover page counts, header options and
 * the parsing of fonts and columns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace LorleTix.Tests
{
    /// <summary>Pages rendered through the preview path, as PrintPreviewDialog shows them (1 pixel = 1/100 inch).</summary>
    public class WydrukTests
    {
        const string Uklad = "L,300<T>P,150\n";
        /// <summary>
        /// The frame has no DY, so it runs from the saved row down to the current one. The line
        /// lies 10 below the current row, and the picture starts on that row at X=500.
        /// </summary>
        const string Rysunki = "<RAMKA X=0 DX=450>\n<LINIA X=0 Y=10 DX=450>\n<GRAFIKA=[logo] X=500 Y=0>\n";

        static string Logo(string k)
        {
            string p = Path.Combine(k, "logo.png");
            using (var b = new Bitmap(60, 40))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.Clear(Color.Red);
                b.Save(p, ImageFormat.Png);
            }
            return p;
        }

        // As PrintPlik sets up a document before printing or previewing it
        static T Przygotuj<T>(T d, int ileStron) where T : PrintDocument
        {
            d.PrinterSettings.FromPage = 1;
            d.PrinterSettings.MinimumPage = 1;
            d.PrinterSettings.MaximumPage = ileStron;
            d.PrinterSettings.ToPage = 1;
            return d;
        }

        static PrintPRN Szablon(string plik)
        {
            MainRap r = new MainRap();
            r.AddConst("<data>", DateTime.Now);
            r.CzytajSzablon(plik);
            // Printer and presenter point at each other, so both links are set before printing.
            PrintPRN pr = new PrintPRN(r.StartLine);
            pr.Presenter = r;
            r.Printer = pr;
            return Przygotuj(pr, pr.IleStron);
        }

        static Bitmap[] Renderuj(PrintDocument d)
        {
            var c = new PreviewPrintController();
            d.PrintController = c;
            d.Print();
            // Each page image is copied into a Bitmap so its pixels can be read.
            return c.GetPreviewPageInfo().Select(p => new Bitmap(p.Image)).ToArray();
        }

        static bool Ciemny(Bitmap b, int x, int y)
        {
            Color c = b.GetPixel(x, y);
            // White sums to 765; anything below 600 counts as drawn.
            return c.R + c.G + c.B < 600;
        }

        static byte[] Piksele(Bitmap b)
        {
            // Locking both renders as 32-bit ARGB gives them the same byte layout, so pages
            // compare byte for byte.
            BitmapData d = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] bajty = new byte[d.Stride * d.Height];
            Marshal.Copy(d.Scan0, bajty, 0, bajty.Length);
            b.UnlockBits(d);
            return bajty;
        }

        /// <summary>
        /// The frame from &lt;SAVE Y&gt; down to the current row, the line 10 below it and the picture
        /// on the same row; a second run of the same document gives the same pages.
        /// </summary>
        static void SprawdzStrony(PrintDocument d, int ileStron)
        {
            Bitmap[] strony = Renderuj(d);
            Assert.Equal(ileStron, strony.Length);
            Bitmap b = strony[0];
            var brzegi = new List<int>();
            // Walks down column x=250 and keeps the first two rows where light turns dark: the
            // frame's top and bottom edges.
            for (int y = 1; y < b.Height && brzegi.Count < 2; y++)
                if (Ciemny(b, 250, y) && !Ciemny(b, 250, y - 1))
                    brzegi.Add(y);
            Assert.Equal(2, brzegi.Count);
            int srodek = (brzegi[0] + brzegi[1]) / 2;
            // The frame spans more than 20 pixels and is empty inside at x=250. The line is dark
            // 10 below the bottom edge, and the 60x40 red logo covers x=540, 20 rows below it.
            Assert.True(brzegi[1] - brzegi[0] > 20);
            Assert.True(Ciemny(b, 10, srodek));
            Assert.False(Ciemny(b, 250, srodek));
            Assert.True(Ciemny(b, 250, brzegi[1] + 10));
            Assert.Equal(Color.Red.ToArgb(), b.GetPixel(540, brzegi[1] + 20).ToArgb());

            // A second print of the same document must give the same pages, so nothing may carry
            // over from the first run.
            Bitmap[] ponownie = Renderuj(d);
            Assert.Equal(strony.Length, ponownie.Length);
            for (int i = 0; i < strony.Length; i++)
                Assert.True(Piksele(strony[i]).SequenceEqual(Piksele(ponownie[i])), "strona " + (i + 1));
        }

        [Fact]
        public void Tekst_z_tabulatorami_ramka_linia_grafika_i_EJECT()
        {
            string k = Wspolne.Katalog();
            // <SAVE Y> marks the frame's top before Drugi and Trzeci, and <EJECT> starts the
            // second page.
            string plik = Wspolne.Plik(k, "a.prn", "Nagłówek <NAZWA=tekst>\n" + Uklad + "Pierwszy|1\n<SAVE Y>\nDrugi|2\nTrzeci|3\n" +
                Rysunki.Replace("[logo]", Logo(k)) + "<EJECT>\n" + Uklad + "Strona druga|4\n");
            SprawdzStrony(Przygotuj(new PrintDOS(plik, "Nagłówek <NAZWA=tekst>"), 0), 2);
        }

        [Fact]
        public void Szablon_z_tabulatorami_ramka_linia_grafika()
        {
            string k = Wspolne.Katalog();
            // The same drawings come from a template: <SAVE Y> sits in <start>, the rows come from
            // <dane> and the drawings from <stop>.
            string plik = Wspolne.Plik(k, "r.prn", "<init>\n<INIT> <NAZWA=raport>\n</init>\n" +
                "<start>\n" + Uklad + "Pierwszy|1\n<SAVE Y>\n</start>\n" +
                "<pozycja>\n" + Uklad + "[$1]|[$2]\n</pozycja>\n" +
                "<stop>\n" + Rysunki.Replace("[logo]", Logo(k)) + "</stop>\n" +
                "<dane>\nDrugi|2\nTrzeci|3\n</dane>\n");
            SprawdzStrony(Szablon(plik), 1);
        }

        [Fact]
        public void Szablon_bez_END_konczy_sie_po_stop_ze_stopka_i_naglowkiem_miedzy_stronami()
        {
            string k = Wspolne.Katalog();
            var dane = new StringBuilder();
            for (int i = 0; i < 150; i++)
                dane.Append("Wiersz " + i + "|" + i + "\n");
            // 150 rows spill over pages, and without <END> printing still stops after <stop>
            // within 2 to 4 pages. Page two shows the header's line at row 10.
            string plik = Wspolne.Plik(k, "r.prn", "<init>\n<INIT>\n</init>\n<start>\n</start>\n" +
                "<nagłówek>\n<LINIA X=0 Y=0 DX=450>\n</nagłówek>\n" +
                "<pozycja>\n" + Uklad + "[$1]|[$2]\n</pozycja>\n" +
                "<stopka>\n<LINIA X=0 Y=0 DX=450>\n</stopka>\n<stop>\n</stop>\n" +
                "<dane>\n" + dane + "</dane>\n");
            Bitmap[] strony = Renderuj(Szablon(plik));
            Assert.InRange(strony.Length, 2, 4);
            Assert.Contains(Enumerable.Range(0, strony[0].Height), y => Ciemny(strony[0], 250, y));
            Assert.True(Ciemny(strony[1], 250, 10));
        }

        [Fact]
        public void Uklad_kolumn_ze_spacjami_po_przecinkach()
        {
            // Spaces after the commas in the font tag and in the column spec are accepted.
            PrintTab czcionka = new PrintTab("<F=Arial, 16, Bold>");
            Assert.True(czcionka.tFont.Bold);
            Assert.Equal(16, czcionka.tFont.Size);
            PrintTab kolumna = new PrintTab(" P, 120");
            Assert.Equal(PrintTab.tStan.prawo, kolumna.Justuj);
            Assert.Equal(120, kolumna.xSize);
        }

        [Fact]
        public void Czcionka_ustawiona_przed_wydrukiem_nie_psuje_jego_konca()
        {
            string k = Wspolne.Katalog();
            var d = Przygotuj(new PrintDOS(Wspolne.Plik(k, "a.prn", "x\n" + Uklad + "Tekst|1\n"), "x"), 0);
            // A font set before printing still gives exactly one page for each kind of document.
            d.MainFont = new Font("Arial", 12);
            Assert.Single(Renderuj(d));
            PrintPRN p = Szablon(Wspolne.Plik(k, "r.prn", "<init>\n<INIT>\n</init>\n<start>\n</start>\n<pozycja>\n" + Uklad +
                "[$1]|[$2]\n</pozycja>\n<stop>\n</stop>\n<dane>\nTekst|1\n</dane>\n"));
            p.MainFont = new Font("Arial", 12);
            Assert.Single(Renderuj(p));
        }

        [Fact]
        public void Dokument_ktory_nie_jest_gotowy_nie_daje_pustej_strony()
        {
            var d = new PrintDOS(Path.Combine(Wspolne.Katalog(), "brak.prn"), "x");
            Assert.False(d.IamOk);
            // A document that is not ready yields no page at all rather than a blank one.
            Assert.Empty(Renderuj(Przygotuj(d, 0)));
        }

        [Fact]
        public void Opcje_naglowka_trafiaja_do_wydruku()
        {
            string plik = Wspolne.Plik(Wspolne.Katalog(), "a.prn", "x\ny\n");
            // ZOOM takes a comma or a dot, and PODGLĄD works with or without the Polish letter. A
            // bare <DRUKARKA> asks for the dialog, while <DRUKARKA=name> picks that printer and
            // sets neither flag.
            var d = new PrintDOS(plik, "x <ZOOM=0,8> <PODGLĄD> <DRUKARKA>");
            Assert.Equal(0.8, d.Zoom, 3);
            Assert.True(d.TylkoPodglad);
            Assert.True(d.RunPrintDialog);
            d = new PrintDOS(plik, "x <DRUKARKA=PDF2>");
            Assert.False(d.TylkoPodglad);
            Assert.False(d.RunPrintDialog);
            Assert.Equal("PDF2", d.PrinterSettings.PrinterName);

            var p = new PrintPRN("<INIT> <ZOOM=0.8> <PODGLAD> <DRUKARKA>");
            Assert.Equal(0.8, p.Zoom, 3);
            Assert.True(p.TylkoPodglad);
            Assert.True(p.RunPrintDialog);
            p = new PrintPRN("<INIT> <DRUKARKA=PDF2>");
            Assert.False(p.TylkoPodglad);
            Assert.False(p.RunPrintDialog);
            Assert.Equal("PDF2", p.PrinterSettings.PrinterName);
        }
    }
}
