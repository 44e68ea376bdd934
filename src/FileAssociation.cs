using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace LorleTix
{
    /// <summary>
    /// Program skojarzony w rejestrze (HKEY_CLASSES_ROOT) z rozszerzeniem pliku
    /// </summary>
    public static class FileAssociation
    {
        /// <summary>
        /// HKCR\.ext daje typ pliku, HKCR\typ\shell\verb\command linię polecenia, której pierwszy
        /// element (w cudzysłowie lub nie) jest programem; null, gdy czegoś brakuje
        /// </summary>
        public static string GetExecFileAssociatedToExtension(string ext, string verb)
        {
            string typ = Wartosc(ext);
            if (typ == null)
                return null;
            string polecenie = Wartosc(typ + @"\shell\" + verb + @"\command");
            if (polecenie == null)
                return null;
            Match ma = Regex.Match(polecenie.Trim(), "^(?:\"([^\"]*)\"|(\\S+))", RegexOptions.IgnoreCase);
            return ma.Groups[1].Value + ma.Groups[2].Value;
        }

        private static string Wartosc(string klucz)
        {
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(klucz))
            {
                string s = k == null ? null : k.GetValue("") as string;
                return String.IsNullOrEmpty(s) ? null : s;
            }
        }
    }
}
