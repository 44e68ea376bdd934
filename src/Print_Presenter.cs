using System;

namespace LorleTix
{
    #region "Interfejs"

    ///
    /// Klasa presentera, Wzorzec MVP
    /// -------------------------------------------
    ///


    public interface I_Print_Presenter
    {
        //podaj linie szablonu
        void LoadSzablon(string line);
        //linia tytułowa
        string StartLine { get; }
        //sprawdz czy dane sie skończyły 
        Boolean EndOfData(int skok);
        //ustaw koniec zadania
        Boolean EndOfTask { get; set; }
        //Wskazanie opakowania drukarki View
        I_Printer Printer { get; set;  }

        ///
        /// Metody cyklu znakowania
        /// -------------------------------------------
        ///

        //sprawdza czy dane w ogóle sa i ewentual resetuje cykl 
        //zwraca true ponieważ wszystkie testy są zakonczone
        Boolean ResetPrint();

        //otwarcie danych, obsługa błędów oraz przeniesienie wskazania na pierwszy
        //rekord zwraca true jeżeli wszelkie punktu wejściowe zostały wykonane
        //bez wyjątku
        Boolean BeginPrint();
        
        //Przygotowanie danych i wysłanie polecenia wydruku
        void PrintPage();

        //zakonczenie dany procedura
        void EndPrint();
    }

    /// <summary>
    /// Page output used by the presenter: lines are printed, measured and checked against the
    /// bottom margin.
    /// </summary>
    public interface I_Printer
    {
        //biezaca pozycja na drkarce 
        float CurrentYPoz { get; }

        //zwraca wartość margin na dole  
        int MarginBottom { get; }
     
        //drukuje linie 
        void DrukLinii(string prod);
        //test czy przekroczony koniec strony 
        void TestEndOfPage(string prod);
        //zwaraca wysokość linii 
        float WymiarLinii(string prod);
    }
    #endregion
}
