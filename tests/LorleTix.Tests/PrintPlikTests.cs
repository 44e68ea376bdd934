/*
 * Drives PrintPlik and the printing classes end to end on real files in a fresh temp folder, then
 * checks what each file type leaves behind. The results checked are written, copied and moved
 * files, PDF pages and word positions, commands run in order, and bytes sent to a port. The
 * registry and the current directory are process-wide, so the tests that change them put them back
 * in finally blocks.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace LorleTix.Tests
{
    public class PrintPlikTests
    {
        /// <summary>
        /// Blank lines before the header are skipped, and the &lt;PDF&gt; line after it does not
        /// count. The pairs show which tag wins when several appear, matched without regard to
        /// case. &lt;LPT&gt; without a digit leaves plain text as dos, while a leading ESC alone
        /// means lpt.
        /// </summary>
        [Theory]
        [InlineData("<PLIK> <PDF> <INIT>", "plik")]
        [InlineData("<PDF> <INIT> <TASK>", "pdf")]
        [InlineData("<init> <TASK> <LPT1>", "prn")]
        [InlineData("<TASK> <LPT1>", "task")]
        [InlineData("<LPT3>", "lpt")]
        [InlineData("\x1b@<T>", "lpt")]
        [InlineData("Zwykły tekst <LPT>", "dos")]
        public void Naglowek_decyduje_o_typie(string naglowek, string typ)
        {
            var p = new PrintPlik(Wspolne.Plik(Wspolne.Katalog(), "a.prn", "\n\n" + naglowek + "\n<PDF>\n"));
            Assert.True(p.GetStartLine());
            Assert.Equal(typ, p._TypRaportu);
        }

        [Fact]
        public void Brak_pliku_lub_pusty_nie_ma_naglowka()
        {
            string k = Wspolne.Katalog();
            // A file that does not exist and a zero-length file both report no header.
            Assert.False(new PrintPlik(Path.Combine(k, "brak.prn")).GetStartLine());
            Assert.False(new PrintPlik(Wspolne.Plik(k, "pusty.prn", "")).GetStartLine());
        }

        [Fact]
        public void Plik_zapisuje_tresc_w_kodowaniu_i_kopiuje_przenosi_kasuje()
        {
            string k = Wspolne.Katalog();
            string wynik = Path.Combine(k, "wynik.txt");
            string przenies = Wspolne.Plik(k, "przenies.txt", "p");
            string kasuj = Wspolne.Plik(k, "kasuj.txt", "k");
            // ASCII cannot hold the four Polish letters of Zażółć, so each becomes '?'. The
            // <COPY>, <MOVE> and <DEL> lines act on files and are not written out, and the copy
            // already holds the whole written text.
            string plik = Wspolne.Plik(k, "a.prn", "<PLIK> <WRITE=" + wynik + "> <PL=ASCII>\nZażółć\ndruga\n" +
                "<COPY> <FROM=" + wynik + "> <TO=" + k + "/kopia.txt>\n" +
                "<MOVE> <FROM=" + przenies + "> <TO=" + k + "/przeniesiony.txt>\n" +
                "<DEL> <FROM=" + kasuj + ">\n");
            new PrintPlik(plik).Run("Okno");
            Assert.Equal("Za????\ndruga\n", File.ReadAllText(wynik));
            Assert.Equal("Za????\ndruga\n", File.ReadAllText(Path.Combine(k, "kopia.txt")));
            Assert.False(File.Exists(przenies));
            Assert.Equal("p", File.ReadAllText(Path.Combine(k, "przeniesiony.txt")));
            Assert.False(File.Exists(kasuj));

            string zadanie = "<PLIK> <WRITE=" + wynik + ">\n<COPY> <FROM=" + k + "/kopia.txt> <TO=" + wynik + ">\n";
            // Copying onto the very file named by WRITE= ends in an IOException out of Print.
            Assert.Throws<IOException>(() => new PlikKonwersja(Wspolne.Plik(k, "b.prn", zadanie), zadanie).Print());
        }

        [Fact]
        public void Pdf_strona_na_EJECT_bez_niczego_po_END_na_stronach_wzorca()
        {
            string k = Wspolne.Katalog();
            string wzor = Path.Combine(k, "wzor.pdf");
            var w = new PdfDocument();
            PdfPage s = w.AddPage();
            s.Width = XUnit.FromPoint(300);
            s.Height = XUnit.FromPoint(400);
            w.Save(wzor);
            string wynik = Path.Combine(k, "wynik.pdf");
            new PrintPlik(Wspolne.Plik(k, "a.prn", "<PDF> <READ=" + wzor + "> <WRITE=" + wynik + ">\n" +
                "X=10 Y=30 TXT=Jeden\n<EJECT>\nX=10 Y=30 TXT=Dwa\n<END>\n<EJECT>\nX=10 Y=30 TXT=Po końcu\n")).Run("Okno");
            PdfDocument d = PdfReader.Open(wynik, PdfDocumentOpenMode.Import);
            // <END> stops reading, so the <EJECT> and text after it add no page. Page one keeps
            // the template's 300-point width, and page two, past the template's single page, is
            // 595 points wide, the A4 width.
            Assert.Equal(2, d.PageCount);
            Assert.Equal(300, d.Pages[0].Width.Point, 0);
            Assert.Equal(595, d.Pages[1].Width.Point, 0);
        }

        [Fact]
        public void Pdf_poziomy_trzyma_tekst_na_stronie_w_marginesach_w_punkcie_X_a_nie_DX()
        {
            string k = Wspolne.Katalog();
            string wynik = Path.Combine(k, "poziom.pdf");
            // DX=300 comes first to show that X= is not read out of DX=. The word should start at
            // LEFT plus X, 100 + 10 = 110 points, not at 100 + 300.
            new PrintPlik(Wspolne.Plik(k, "a.prn", "<PDF> <WRITE=" + wynik + "> <POZIOM> <LEFT=100> <TOP=100>\nDX=300 X=10 Y=30 TXT=Na górze\n")).Run("Okno");
            PdfDocument d = PdfReader.Open(wynik, PdfDocumentOpenMode.Import);
            Assert.True(d.Pages[0].Width.Point > d.Pages[0].Height.Point);
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "-bbox " + wynik + " -") { UseShellExecute = false, RedirectStandardOutput = true });
            Match m = Regex.Match(p.StandardOutput.ReadToEnd(), "xMin=\"([0-9.]+)\" yMin=\"([0-9.]+)\"[^>]*>Na</word>");
            Assert.True(m.Success);
            Assert.InRange(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), 109, 111);
            Assert.InRange(double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), 100, 130);
        }

        [Fact]
        public void Pdf_z_blednym_wierszem_nie_zapisuje_niepelnego_pliku()
        {
            string k = Wspolne.Katalog();
            string wynik = Path.Combine(k, "blad.pdf");
            string naglowek = "<PDF> <WRITE=" + wynik + ">";
            // F=99999999999 does not fit an Int32, so the second line throws after the first was
            // laid out, and no output file may exist at all.
            var pdf = new PrintPDF(Wspolne.Plik(k, "a.prn", naglowek + "\nX=10 Y=30 TXT=Jest\nX=10 Y=60 F=99999999999 TXT=Za duża\n"), naglowek);
            Assert.Throws<OverflowException>(() => pdf.Print());
            Assert.False(File.Exists(wynik));
        }

        [Fact]
        public void Pdf_z_drukarka_idzie_do_programu_skojarzonego_z_pdf()
        {
            string k = Wspolne.Katalog();
            string zapis = Path.Combine(k, "argumenty.txt");
            // The script writes its arguments to a .tmp file and renames it, so the polled file
            // only appears once complete.
            string czytnik = Wspolne.Plik(k, "czytnik", "#!/bin/sh\necho \"$@\" > " + zapis + ".tmp && mv " + zapis + ".tmp " + zapis + "\n");
            Process.Start("chmod", "+x " + czytnik).WaitForExit();
            string stary = (string)Registry.ClassesRoot.OpenSubKey(".pdf")?.GetValue("");
            try
            {
                Registry.ClassesRoot.CreateSubKey(".pdf").SetValue("", "LorleTix.Test");
                // FileAssociation keeps only the first element of this command, the quoted script
                // path.
                Registry.ClassesRoot.CreateSubKey(@"LorleTix.Test\shell\open\command").SetValue("", "\"" + czytnik + "\" \"%1\"");
                string wynik = Path.Combine(k, "wynik.pdf");
                new PrintPlik(Wspolne.Plik(k, "a.prn", "<PDF> <WRITE=" + wynik + "> <Printer=Drukarka 1>\nX=10 Y=30 TXT=Druk\n")).Run("Okno");
                // Polls up to 100 times 50 ms, about five seconds, for the script's output.
                for (int i = 0; i < 100 && !File.Exists(zapis); i++)
                    Thread.Sleep(50);
                // echo joins the arguments with spaces, so the quoting around the printer name
                // does not show.
                Assert.Equal("/N /s /o /h /T " + wynik + " Drukarka 1", File.ReadAllText(zapis).Trim());
                Assert.Null(FileAssociation.GetExecFileAssociatedToExtension(".lorletix-brak", "open"));
            }
            finally
            {
                if (stary != null)
                    Registry.ClassesRoot.CreateSubKey(".pdf").SetValue("", stary);
                Registry.ClassesRoot.DeleteSubKeyTree("LorleTix.Test", false);
            }
        }

        [Fact]
        public void Task_uruchamia_polecenia_po_kolei_a_brak_programu_to_wyjatek()
        {
            string k = Wspolne.Katalog();
            string a = Path.Combine(k, "a.txt"), b = Path.Combine(k, "b.txt");
            // The comment and blank lines are skipped and the indented line is trimmed. cp only
            // finds a.txt if the sh command finished first.
            new PrintPlik(Wspolne.Plik(k, "t.prn", "<TASK>\n# komentarz\n\nsh -c \"echo pierwsze > " + a + "\"\n  cp " + a + " " + b + "\n")).Run("Okno");
            Assert.Equal("pierwsze\n", File.ReadAllText(b));
            Assert.ThrowsAny<Exception>(() => new PrintTask(Wspolne.Plik(k, "z.prn", "<TASK>\nbrak-takiego-programu\n")).Print());
        }

        [Fact]
        public void Lpt_wysyla_dane_bez_naglowka_na_port_a_ESC_calosc_na_LPT1()
        {
            string k = Wspolne.Katalog();
            string stary = Environment.CurrentDirectory;
            // Off Windows the port name is opened as a path relative to the current directory, so
            // LPT2 and LPT1 become files in k.
            Environment.CurrentDirectory = k;
            try
            {
                // ESC and E are separate literals because \x1bE would be read as one hex escape.
                string dane = "\x1b" + "E\x1b(s3BPierwsza\r\n\x1b&l0HDruga\r\n";
                new PrintPlik(Wspolne.Plik(k, "a.prn", "\r\n<LPT2> <NAZWA=port>\r\n" + dane)).Run("Okno");
                // The header line after the leading CR LF is dropped up to and including its LF,
                // so the port gets exactly dane.
                Assert.Equal(Encoding.Default.GetBytes(dane), File.ReadAllBytes(Path.Combine(k, "LPT2")));
                string surowe = "\x1b@Surowe\n\x1b" + "E\n";
                // A file starting with ESC has no header line, so all of it goes to LPT1.
                new PrintPlik(Wspolne.Plik(k, "b.prn", surowe)).Run("Okno");
                Assert.Equal(Encoding.Default.GetBytes(surowe), File.ReadAllBytes(Path.Combine(k, "LPT1")));
            }
            finally
            {
                Environment.CurrentDirectory = stary;
            }
        }
    }
}
