using System;
using System.IO;
using System.Text.RegularExpressions;


namespace LorleTix
{
    /// <summary>
    /// Analizuje wiersz po wierszu i w wypadku zgodności z wzorem drugiego bloku, zastępuje linię wzorem drugiego bloku; 
    /// Każda linia jest przepisywana do buforza z podstawieniami zmiennych i stałych. 
    /// </summary>
    class BlokRap2 : BlokRap
    {
        protected string _key;
        protected BlokRap _Blok2;

        public BlokRap2(BlokRap owner, string znacznik,string key, BlokRap Blok2)
            : base(owner, znacznik) 
        { 
            _key = key;
            _Blok2 = Blok2;
        }

        /// <summary>
        /// Do zbioru wyjściowego (StreamWriter) wpisuje wszystkie linie buforu wejściowego analizując zgodność z kluczem;
        /// w wypadku wykrycia klucza w danym wierszu wklejane są zwartości drugiego bloku
        /// </summary>
        /// <param name="sout">Strumień wyjściowy</param>
        public override void Wklej(StreamWriter sout)
        {
            if (_ok == false) return;

            // With no key or no second block, lines are written as a plain block.
            if (_key.Length == 0 || _Blok2 == null)
            {
                base.Wklej(sout);
                return;
            }

            StringReader sin = new StringReader(_def.ToString());
            Match ma;

            String line = null;

            while ((line = sin.ReadLine()) != null)
            {
                // _key is a regular expression matched without case. A matching line is never
                // written itself; the whole second block is written in its place on each match.
                ma = Regex.Match(line, _key, RegexOptions.IgnoreCase);
                if (ma.Success)
                {
                    _Blok2.Wklej(sout);
                }
                else
                {
                    // Substitution order is counters, then variables, then constants.
                    line = WklejLiczniki(line);
                    line = WklejVar(line);
                    line = WklejConst(line);
                    OutputLine(sout, line);
                }
            }
        }

    }
}
