// Stand-in for PdfSharp.Pdf.Printing.PdfFilePrinter of PDFsharp 1.x, which PDFsharp 6 (the only
// PDFsharp served here) dropped. Only what PrintPDF calls: the reader program at AdobeReaderPath
// is started with /t "<file>" "<printer>", and Print waits for it to end.
using System.Diagnostics;

namespace PdfSharp.Pdf.Printing
{
    public class PdfFilePrinter
    {
        public static string AdobeReaderPath;

        private string _plik;
        private string _drukarka;

        public PdfFilePrinter(string plik, string drukarka)
        {
            _plik = plik;
            _drukarka = drukarka;
        }

        public void Print()
        {
            using (Process p = Process.Start(AdobeReaderPath, "/t \"" + _plik + "\" \"" + _drukarka + "\""))
            {
                p.WaitForExit();
            }
        }
    }
}
