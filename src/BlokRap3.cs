using System.IO;


namespace LorleTix
{
    /// <summary>
    /// Analazuje zawartość bloku drugiego kluczem koniec wiersza.
    /// Do każdego wieszza wkłada znalezione zmienne, stałe i dane i przetwarza tak przetworzone definicje. 
    /// W momencie wykrycia znacznika końca strony przerywa przetwarzanie,
    /// utrzymując znacznik na lini z wykrytym znacznikiem końca strony 
    /// </summary>
    class BlokRap3 : BlokRap2
    {

        public BlokRap3(BlokRap owner, string znacznik, string key, BlokRap Blok2)
            : base(owner, znacznik, key, Blok2) { }


        /// <summary>
        /// Przetwarzanie linii w trybie jak standart
        /// </summary>
        public override void PrintItem()
        {
            string line;
            StringReader sin = new StringReader(_def.ToString());

            while ((line = sin.ReadLine()) != null)
            {
                // While _EopOn is 3, lines are only tested for the end-of-page mark and nothing is
                // printed.
                if (_EopOn == 3)
                {
                    if (TestEop(line))
                    {
                        _EopOn = 4;
                    }
                }
                else
                {
                    TestOnIf(line);
                    // A line prints when no condition is active, or when it is in the branch whose
                    // sign matches _inIf.
                    if (_onIf == 0 || (_onIf == 2 && _inIf > 0) || (_onIf == -2 && _inIf < 0))
                    {
                        line = WklejLiczniki(line);
                        line = WklejVar(line);              // Podstawianie zmiennych
                        line = WklejConst(line);            // Podstawianie stałych
                        DrukLinii(line);
                        // If printing set _EopOn to 3, the rest of this buffer is left unprocessed
                        // in this call.
                        if (_EopOn == 3) break;
                    }
                    // States 1, -1 and -3 last for one line only, so the line that opens or closes
                    // a condition is never printed.
                    if (_onIf == 1) _onIf = 2;
                    if (_onIf == -1) _onIf = -2;
                    if (_onIf == -3) _onIf = 0;
                }
            }
            sin.Close();

            if (_EopOn == 4)
            {
                _EopOn = 0;
                _EopY = 0;
            }

            // The task ends here unless _EopOn is left at 2 or 3.
            if (_EopOn < 2) _EndOfTask = true;
        }
     }
}
