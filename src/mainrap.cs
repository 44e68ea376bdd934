using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Text;
using System.IO;

namespace LorleTix
{
	public class MainRap : BlokRap, I_Print_Presenter
	{
		private BlokRap _Init;
		private BlokRap _Start;
		private BlokRap _Header;
		private BlokRap _Stopka;
		private BlokRap _Stop;
		private BlokDane _Dane;
		private BlokRap _Pozycja;

		private int _rapCount;
		private DataSet _rapDane;
		private BlokRap _OnLine;    // Zamiast pLine w PrintPreviewRap .cs
        /// <summary>
        /// Keys are the row index at which a page ended; a preview rerun prints rows until it
        /// reaches the next recorded key.
        /// </summary>
        private Dictionary<int,string> _EndOfPage;     // To działa odwrotnie niż przypuszczałem( _RapCount jest przy NASTEPNEJ (eof) stronie;
        private bool _OnPreview;    // Czy w trybie Podgladu (uzywane do przewijania

        public MainRap()
		{
			// The main report is its own owner, so its ReadLine broadcasts each line to the
			// sections until one of them takes over reading.
			Blok = this;	// Nadpisuje das klasy bazowej na potrzeby bloku nr 1
			myVar.Clear();
            _Init = new BlokInit(this, "<init>");
            _Header = new BlokRap1(this, "<nagłówek>");
            _Stopka = new BlokRap1(this, "<stopka>");
            // Start and stop sections are paired with header and footer sections.
            _Start =  new BlokRap2(this, "<start>", "<nagłówek>", _Header);
            _Stop = new BlokRap3(this, "<stop>", "<stopka>", _Stopka);
			_Dane = new BlokDane(this, "<dane>");
			_Pozycja = new BlokRap1(this, "<pozycja>");
            _EndOfPage = new Dictionary<int, string>();
            _ok = true;
        }
		public string StartLine
		{ 
			get
			{
				return BlokRap.WklejConst("<StartLine>");
			}
		}
	
		public override void ReadLine(string line)
		{
			if (cmSend != null)
				cmSend(line);
		}

		public void CzytajSzablon(string plik)
		{
			StreamReader sr;	
			try
			{
				FileInfo fInfo = new FileInfo(plik);	// Dla sprawdzania FullName(wielkosć liter)
				if (!fInfo.Exists)
					throw(new Exception("Brak szablonu raportu : " + plik));
				if (fInfo.Length == 0) 
					throw(new Exception("Pusty szablonu raportu : " + plik));
				sr = new StreamReader(plik, Encoding.Default);
			}
			catch(Exception e)
			{
				MessageBox.Show("Błędy w parametrach\n"+e.Message);
				_ok = false;
				return;
			}
			string line;
			try
			{
				while((line = sr.ReadLine()) != null )
					LoadSzablon(line);
			}
			finally
			{
				sr.Close();
			}
		}
		public void LoadSzablon(string line)
		{
			// Lines starting with '#' are template comments and are dropped before any section
			// sees them.
			if (line.Length > 0 && line[0] =='#')	// Jeżeli #komentarz !!!
				return;
            Blok.ReadLine(line);
        }
		// ** I_Print_Presenter **
		public bool EndOfTask { get { return _EndOfTask; } set { _EndOfTask = value; }}

        /// <summary>
        /// Data are read only once; later resets reuse the same DataSet and clear the recorded page
        /// breaks, so printing starts again from a clean layout.
        /// </summary>
        public bool ResetPrint()
        {   _rapCount = 0;
            if (_rapDane == null)
                _rapDane = _Dane.ReadDane();
            _OnPreview = false;
            _EndOfPage.Clear();
            return BeginPrint();
        }
        public bool BeginPrint()
        {   if (_rapDane == null) return false;// Dla rozdzielenia "_Dane.ReadDane()"
            DataTable dt = _rapDane.Tables[0];              // Dane rapoprtu z SELECT()
            if (dt.Rows.Count == 0)
            {
                string s = WklejConst("<echo> - !!! Brak danych do wydruku !!!");
                if (Echo != null)
                    Echo(s);
                return false;
            }
            _rapCount = 0;
            _OnLine = _Start;       // Moze być bez strony ? Czy " = _Header;" vide -> PrintPreviewRap.cs
            strona = 1;
			licznik = 0;
			licznikStrony = 0;
            EndOfTask = false;
            _EopOn = 0;
            _EopY  = 0;
            _ok = true;
            return true;
        }
        public void EndPrint() { }
        public void PrintPage()
        {   licznikStrony = 0;
            // The previous page ended on <eop>, so this page holds only the <stop> section.
            if (_EopOn == 3)        // Jeżeli <end of page> to Druk <STOP>
            {   _Stop.PrintItem();
                _OnPreview = true;
                strona = strona + 1;
            }
            else
            {
                if (strona == 1)
                {
                    EndOfTask = false; // Tu na wszelki wypadek.
                    _Start.PrintItem();  //Tu obsługiwany jest <init>;
                }
                else
                    _Header.PrintItem();
                if (_OnPreview)
                    do
                    {
                        // Preview repeats the page breaks recorded in the first pass instead of
                        // measuring again.
                        PrintItem();
                    } while (!_EndOfPage.ContainsKey(_rapCount));
                else
                    while (true)    // To działa inaczej niz w przypadku bez EOP - Dlaczego - nie wiem
                    {
                        float wl, ile;
                        // A row that does not fit even an empty page is printed there all the
                        // same, so its break is never recorded twice.
                        // Near the last row, the space reserved below is the <stop> section
                        // instead of the footer, since the last page ends with <stop>.
                        if (EndOfData(1))       // "1" bo po <if()><else><endif> jest przechodzonych 2 znaczników!!!
                        {
                            wl = _Stop.ySizeItem();    // Zamiast : _Stopka.Y MOZE BYĆ INNA!
                            ile = ySizeItem();
                            if (_EopOn > 0)
                            {
                                // When the item plus the part above <eop> will not fit, the page
                                // breaks before this item.
                                if (ile < 0 || licznikStrony > 0 && Printer.CurrentYPoz + _EopY + ile > Printer.MarginBottom) { _EndOfPage.Add(_rapCount, "eop"); break; }
                                // The item fits only without <stop>; it is printed and state 2
                                // sends <stop> to a page of its own.
                                if (ile < 0 || Printer.CurrentYPoz + wl + ile > Printer.MarginBottom) { PrintItem(); _EndOfPage.Add(_rapCount, "eop"); _EopOn = 2; break; }
                            }
                            if (ile < 0 || licznikStrony > 0 && Printer.CurrentYPoz + wl + ile > Printer.MarginBottom) { _EndOfPage.Add(_rapCount, "eop"); break; }
                        }
                        else
                        {
                            wl = _Stopka.ySizeItem();
                            ile = ySizeItem();
                            if (ile < 0 || licznikStrony > 0 && Printer.CurrentYPoz + wl + ile > Printer.MarginBottom) { _EndOfPage.Add(_rapCount, "eop"); break; }
                        };
                        PrintItem();
                    }

                if (EndOfData(0))
                {   //  W przypadku EoP blok Start() natychmiast zostanie wydrukowany w innym strona
                    if (_OnPreview)
                        _Stop.PrintItem();
                    else
                    {
                        _Stop.PrintItem();
                        if (_EopOn < 2)
                            _OnPreview = true;   // Normalnie po <stop> jest POST in PreView itd.
                    }
                }
                else
                    _Stopka.PrintItem();
                strona += 1;
            }
        }

        public override void PrintItem() {
            DataTable dt = _rapDane.Tables[0];              // Dane rapoprtu z SELECT()
            if (_rapCount >= dt.Rows.Count)
            {   licznikStrony = licznikStrony + 1;
                return;
            }
            DataRow dr = dt.Rows[_rapCount];               // Bieżąca pozycja
            for (int ix = 0; ix < dr.ItemArray.Length; ix++)
                myVar["$" + (ix + 1).ToString()] = dr[ix].ToString();
			licznik = licznik + 1;
			_Pozycja.PrintItem();
			licznikStrony = licznikStrony + 1;
			_rapCount = _rapCount + 1;
		}
        public override float ySizeItem()
        {   float HeightLine = 0;
            DataTable dt = _rapDane.Tables[0];              // Dane rapoprtu z SELECT()
            if (_rapCount >= dt.Rows.Count)
                return -1;
            DataRow dr = dt.Rows[_rapCount];               // Bieżąca pozycja
            for (int ix = 0; ix < dr.ItemArray.Length; ix++)
                myVar["$" + (ix + 1).ToString()] = dr[ix].ToString();
            // The counter is raised only for the measurement, so <licznik> measures as it will
            // print, then it is restored.
            licznik = licznik + 1;
            HeightLine = _Pozycja.ySizeItem();
            licznik = licznik - 1;
            return HeightLine;
        }
        public bool EndOfData(int skok)
		{
			DataTable dt = _rapDane.Tables[0];
			// skok looks that many rows ahead, e.g. with 10 rows and skok 1 this is true from row
			// index 9.
			return _rapCount >= dt.Rows.Count-skok;
        }

        public void NextPage() { _OnLine = _Stopka; }

        public bool getNextLine(ref string Line)
        {   
            if (!_ok)
                return false;
            // Text output walks start, rows, footer, header and stop in turn; when a section runs
            // out, the next one is chosen and its next line is returned (a section that answers
            // -1 at once, e.g. a row that has just ended, is passed over); after <stop> it ends.
            if (_OnLine.NextLine(ref Line) < 0)
            {   // Takie rozwiązanie dla podglądu
                if (_OnLine == _Stop)
                    return false;
                if (_OnLine == _Start)
                {
                    licznik += 1;
                    licznikStrony += 1;
                    _OnLine = this;   // Połączenie między parametrami nagłowka i danymi
                }
                if (_OnLine == _Header)
                {
                    licznikStrony = 0;
                    _OnLine = this;
                }
                if (_OnLine == _Stopka)
                {
                    strona = strona + 1;
                    _OnLine = _Header;
                }
                if (_OnLine == this)
                {
                    DataTable dt = _rapDane.Tables[0];
                    if (_rapCount >= dt.Rows.Count)
                        _OnLine = _Stop;
                }
                return getNextLine(ref Line);
            }
            return true;
        }
        public override int NextLine(ref string Line)
        {   
            if (!_ok)
                return -1;
            DataTable dt = _rapDane.Tables[0];              // Dane rapoprtu z SELECT()
            if (_rapCount >= dt.Rows.Count)
                return -1;
            DataRow dr = dt.Rows[_rapCount];               // Bieżąca pozycja
            for (int ix = 0; ix < dr.ItemArray.Length; ix++)
                myVar["$" + (ix + 1).ToString()] = dr[ix].ToString();
            int ret = _Pozycja.NextLine(ref Line);
			// A row counts as done only after all of its item lines have been read.
			if (ret < 0)
			{
				licznik = licznik + 1;
				licznikStrony = licznikStrony + 1;
				_rapCount = _rapCount + 1;
			}
            return ret;
        }

	}
}
