using System.IO;
using System.Text;
using Xunit;

// WinForms, the printer and the template engine's static state are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorleTix.Tests
{
    static class Wspolne
    {
        /// <summary>A new folder under the temp folder; left in place, as a running timer may still poll it.</summary>
        public static string Katalog()
        {
            string k = Path.Combine(Path.GetTempPath(), "lorletix-" + Path.GetRandomFileName());
            Directory.CreateDirectory(k);
            return k;
        }

        /// <summary>Writes a file as the program reads it, in Encoding.Default, without the BOM Mono's UTF-8 adds.</summary>
        public static string Plik(string katalog, string nazwa, string tresc)
        {
            string p = Path.Combine(katalog, nazwa);
            File.WriteAllBytes(p, Encoding.Default.GetBytes(tresc));
            return p;
        }
    }
}
