/*
 * Drives a print job for a line-oriented text format in which angle-bracket tags control layout.
 * The constructor reads job options from a start line: preview, raster mode, orientation, printer,
 * document name, margins and zoom. The PrintDocument overrides call the presenter once per page,
 * and the public line methods DrukLinii, WymiarLinii and TestEndOfPage work on the page state
 * those overrides set up. Each text line is parsed twice, once to measure its height and once to
 * draw it, and then the current Y moves down by that height. Lines are either split into tab
 * columns described by PrintTab entries, or, in raster mode, drawn one character per fixed-width
 * cell with inline font tags. When MaximumPage is 0 a job only counts pages, and that count
 * becomes the page range of the next job on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Text.RegularExpressions;
using System.Collections;
using System.Windows.Forms;

namespace LorleTix
{
    /// <summary>
    /// Obsługa drukowania dokumentu
    /// </summary>
    public class PrintPRN : PrintDocument, I_Printer
    {
        /// <summary>
        /// Receives ResetPrint, BeginPrint, PrintPage and EndOfTask calls; it must be set before
        /// the first job, because PrintMe calls ResetPrint on it before OnBeginPrint's null check.
        /// </summary>
        private I_Print_Presenter _Presenter;
        /// <summary>
        /// While false, OnBeginPrint cancels the job and the page and end overrides return without
        /// work; a cancelled print dialog clears it.
        /// </summary>
        private bool mOk;
        private Font mFont;
        private Font lFont;
        private Brush mBrush;
        /// <summary>
        /// Line-wide text brush taken from a zero-width style tab; PrintLine resets it to null at
        /// the start of every pass, whereas mBrush keeps its value until another style tab replaces
        /// it.
        /// </summary>
        private Brush mKolor;
        /// <summary>
        /// Tab in use for the current field, shared by PrintLine and PrintDetail; it keeps its last
        /// value for fields and lines that have no tab entry of their own.
        /// </summary>
        private PrintTab xTab;
        private String[] prtLine;
        /// <summary>
        /// Column layout from the last tab definition line, one PrintTab per field; it is cleared
        /// after every page.
        /// </summary>
        private ArrayList tabs;
        /// <summary>
        /// Pending vertically merged cells keyed by their X position, kept between rows until drawn
        /// or until OnEndPrint clears the table.
        /// </summary>
        private Hashtable SaveTabs;
        private bool myPodglad;
        private bool onPrintDialog;
        private bool Raster;
        private String FontName;
        private FontStyle FontStyle;
        private int FontSize;
        private StringFormat tFormat;
        /// <summary>
        /// Margins in printer units from the start line; SetPageSize copies them into the working
        /// margins and positions at the start of every page.
        /// </summary>
        private int _Left  = 10;
        private int _Right = 10;
        private int _Top = 10;
        private int _Bottom = 10;

        /// <summary>
        /// Leaves every field at its default value; unlike the other constructor it sets no
        /// margins, font name, line step or mOk.
        /// </summary>
        public PrintPRN()
        {
            
        }
	    /// <summary>
        /// Rozpoczęcie drukowania
        /// </summary>
        /// <param name="StartLine">Pierwszy wiersz z tematem</param>
        public PrintPRN(String StartLine)
        {
            mOk = true;
            this.DocumentName = "lorletix";
            this.DefaultPageSettings.Margins.Top = 10;
            this.DefaultPageSettings.Margins.Bottom = 10;
            this.DefaultPageSettings.Margins.Left = 10;
            this.DefaultPageSettings.Margins.Right = 10;
            this.DefaultPageSettings.Landscape = false;
            onPrintDialog = false;
            Raster = false;
            FontName = "Arial";
            FontStyle = FontStyle.Regular;
            FontSize = 10;
            // dStep is the line spacing in tenths: 10 gives single spacing, and 15 makes each line
            // one and a half times the measured height.
            dStep = 10;

            this.myPodglad = PrintLib.boolParam(StartLine,@"<PODGLĄD>|<PODGLAD>|<TEST>");
            this.Raster = PrintLib.boolParam(StartLine, @"<RASTER>");
            this.DefaultPageSettings.Landscape = PrintLib.boolParam(StartLine, @"<POZIOM>");
            onPrintDialog = PrintLib.boolParam(StartLine, @"<DRUKARKA>");
            // The printer name is replaced only when the tag is present and its value is
            // non-empty; otherwise the default printer is kept.
            if (PrintLib.boolParam(StartLine, @"<DRUKARKA="))
            {
                String P = PrintLib.strParam(StartLine, @"<DRUKARKA=(.*?)>");
                if (P.Length > 0)
                    this.PrinterSettings.PrinterName = P;
            }
            if (PrintLib.boolParam(StartLine, @"<NAZWA="))
            {
                String R = PrintLib.strParam(StartLine, @"<NAZWA=(.*?)>");
                if (R.Length > 0)
                    this.DocumentName = R;
            }
            if (PrintLib.boolParam(StartLine, @"<LEFT="))
                _Left = PrintLib.intParam(StartLine, @"<LEFT=([0-9]+)>");
            if (PrintLib.boolParam(StartLine, @"<RIGHT="))
                _Right = PrintLib.intParam(StartLine, @"<RIGHT=([0-9]+)>");
            if (PrintLib.boolParam(StartLine, @"<TOP="))
                _Top = PrintLib.intParam(StartLine, @"<TOP=([0-9]+)>");
            if (PrintLib.boolParam(StartLine, @"<BOTTOM="))
                _Bottom = PrintLib.intParam(StartLine, @"<BOTTOM=([0-9]+)>");
            // The ZOOM pattern admits both a comma and a dot; without the tag, _Zoom stays 0.
            if (PrintLib.boolParam(StartLine, @"<ZOOM="))
                _Zoom = PrintLib.doubleParam(StartLine, @"<ZOOM=([0-9,\.]+)>");
   
        }




        #region Properties
        public I_Print_Presenter Presenter
        {
            set { this._Presenter = value; }
        }
        /// <summary>
        /// Incremented in OnPrintPage only while MaximumPage is 0; OnEndPrint then copies it into
        /// MaximumPage and ToPage.
        /// </summary>
        private int _ileStron;//użyj tej ilości stron
        /// <summary>
        /// Ilość stron używana po wydruku
        /// </summary>
        public int IleStron
        {
            get { return _ileStron; }
        }

        private double _Zoom;
        /// <summary>
        /// Wspólczynnik genercji wykresów
        /// </summary>
        public double Zoom
        {
            get { return _Zoom; }
        }

        private int _MarginBottom;
        

        /// <summary>
        /// Minimum row height from the H= tag of the last tab definition line.
        /// </summary>
        private float yLinii;
        private float lineHeight;
        /// <summary>
        /// Dolny margines strony
        /// </summary>
        public int MarginBottom
        {
            get { return _MarginBottom; }
        }
        private int charWidth;
        private float dStep;
        private Graphics _g;
        private int _xPos;
        private float _yPos;
        /// <summary>
        /// Y stored by a SAVE Y line and reset to the top margin on each page; it is passed to the
        /// PrintLib graphics, line and frame calls.
        /// </summary>
        private float _SaveY;
        /// <summary>
        /// Bieżąca pozycja Y drukowania
        /// </summary>
        public float CurrentYPoz
        {
            get { return _yPos; }
        }

        private int _MarginLeft;
        private int _MarginTop;
        private bool _EOPage;
        /// <summary>
        /// Once TestEndOfPage sets it, it stays true until the next page starts, and OnPrintPage
        /// then reports no more pages.
        /// </summary>
        private bool _EOPrint;
        private bool _PrintMe;
        private int _Strona;//aktualna strona
        /// <summary>
        /// True while pages before FromPage are run only to advance through the content; DrukLinii
        /// then does the measuring pass but skips the text drawing pass.
        /// </summary>
        private bool _SkipIt;
        /// <summary>
        /// Czcionka ustawiana bezpośrednio
        /// </summary>
        public Font MainFont
        {
            get { return mFont; }
            set { mFont = value; }
        }
        /// <summary>
        /// Czcionka ustawiana wewnątrz wydruku
        /// </summary>
        public Font LocalFont
        {
            get { return lFont; }
            set { lFont = value; }
        }
        /// <summary>
        /// Ustawianie okna podglądu parametrem konstruktora "<PODGLĄD>", ustawić przed komendą print
        /// </summary>
        public bool TylkoPodglad{
            get{return myPodglad;}
            set{myPodglad=value;}
        }
        /// <summary>
        /// Możliwość ustawienia ręcznego drukarki w runtime
        /// </summary>
        public bool RunPrintDialog
        {
            get { return onPrintDialog; }
            set { onPrintDialog = value; }
        }
        /// <summary>
        /// Ustawienie drukarki poprawne
        /// </summary>
        public bool IamOk
        {
            get { return mOk; }
        }
        #endregion

        #region OnStartPrint
        /// <summary>
        /// The first job on an instance only resets the presenter and shows no dialog; every later
        /// job sets mOk again and shows the dialog when RunPrintDialog is set.
        /// </summary>
        private void PrintMe()
        {
            if (!_PrintMe)
            {
                _Presenter.ResetPrint();
                _PrintMe = true;
                return;
            }

            mOk = true;

            if (onPrintDialog)
            {
                PrintDialog dialog = new PrintDialog();
                dialog.AllowCurrentPage = true;
                dialog.AllowPrintToFile = true;
                dialog.AllowSomePages = true;
                dialog.AllowSelection = true;
                dialog.Document = this;

                // Offers the full range, which after a counting job is the counted pages, because
                // OnEndPrint writes the count into MaximumPage.
                dialog.PrinterSettings.FromPage = PrinterSettings.MinimumPage;
                dialog.PrinterSettings.ToPage = PrinterSettings.MaximumPage;
                dialog.UseEXDialog = true;

                // Cancelling clears mOk, so OnBeginPrint cancels the job.
                if (dialog.ShowDialog() == DialogResult.OK)
                    this.PrinterSettings = dialog.PrinterSettings;
                else
                    mOk = false;
            }
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            this.PrintMe();
            // The page counter restarts for every job; OnPrintPage uses it to skip pages up to
            // FromPage and to stop at ToPage.
            this._Strona = 0;

            if (!mOk) { e.Cancel = true; return; }
            if (this._Presenter == null) return;

            base.OnBeginPrint(e);

            // MaximumPage 0 means the page count is not known yet, so this job counts pages from
            // zero.
            if (this.PrinterSettings.MaximumPage == 0)
                this._ileStron = 0;

            tabs = new ArrayList();
            SaveTabs = new Hashtable();

            // Fonts and the raster StringFormat are built only when MainFont was not set from
            // outside; OnEndPrint disposes the format only when it was built.
            if (mFont == null)
            {
                // Both fonts use the name, size and style fields, which start as Arial 10 regular
                // but keep any values that raster tags set in an earlier job.
                mFont = new Font(FontName, FontSize, FontStyle);
                lFont = new Font(FontName, FontSize, FontStyle);

                tFormat = new StringFormat();
                tFormat.Alignment = StringAlignment.Center;
                tFormat.LineAlignment = StringAlignment.Center;
                tFormat.Trimming = StringTrimming.Character;
            }

            // Called last, after the tab tables and fonts exist.
            this._Presenter.BeginPrint();
        }

        protected override void OnEndPrint(PrintEventArgs e)
        {
            if (!mOk) return;

            base.OnEndPrint(e);

            // After a counting job of, say, 4 pages, both values become 4, so the next job on the
            // same instance runs in range mode and stops after page 4.
            PrinterSettings.MaximumPage = this.IleStron;
            PrinterSettings.ToPage = this.IleStron;
            // Disposed at the end of each job and cleared, so the next job with the same instance
            // (the print button of the preview) makes new ones.
            mFont.Dispose();
            lFont.Dispose();
            if (tFormat != null) tFormat.Dispose();
            mFont = null;
            tabs.Clear();
            SaveTabs.Clear();
        }
        # endregion
        /// <summary>
        /// Start drukowania strony
        /// </summary>
        #region PrintPage
        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            if (!mOk)return;
            
            this._SkipIt = false;
                 
            // In counting mode every page event adds one; in range mode _Strona tracks pages
            // instead.
            if (this.PrinterSettings.MaximumPage == 0)
                this._ileStron++;
            base.OnPrintPage(e);
            // The page's Graphics, used by all line methods; it belongs to this page event only.
            this._g = e.Graphics;
            //deklaracja zmiennych drukarki i rozmiarów strony
            SetPageSize(e);
            this._EOPage = false;
            this._EOPrint = false;
            // A fixed 18 by 18 metric, not measured from a font: with dStep 10 it gives lineHeight
            // 18 and charWidth 18 until the first line resets them.
            SizeF charMetric = new SizeF(18, 18);
            lineHeight = charMetric.Height * dStep / 10; //rozmiar liniii
            charWidth = (int)charMetric.Width;//rozmiar znaku

            try
            {
                if (PrinterSettings.MaximumPage > 0)
                {
                    // Example with FromPage 3: the first event makes _Strona 1, the loop runs
                    // pages 1 and 2 with _SkipIt set, and page 3 is the first one drawn on this
                    // sheet.
                    _Strona++;

                    while (_Strona < PrinterSettings.FromPage)
                    {
                        _SkipIt = true;
                        // Each skipped page restarts positions at the page top, as a printed page
                        // would.
                        SetPageSize(e);
                        _Presenter.PrintPage();
                        _Strona++;
                    }
                    _SkipIt = false;
                    SetPageSize(e);
                    _Presenter.PrintPage();

                    // Reaching ToPage ends the job even if the presenter has more content.
                    if (_Strona >= PrinterSettings.ToPage)
                    {
                        tabs.Clear();
                        e.HasMorePages = false;
                    }
                    else
                    {
                        e.HasMorePages = true;
                        // <END> or <KONIEC>, or the end of <stop>, stops the job before ToPage.
                        if (_EOPrint || _Presenter.EndOfTask)
                            e.HasMorePages = false;
                        tabs.Clear();
                    }
                
                }
                else
                {
                    // Counting mode asks for more pages until an END tag is seen or the presenter
                    // reports the end of the task.
                    SetPageSize(e);
                    _Presenter.PrintPage();
                    e.HasMorePages = true;
                    if (_EOPrint || _Presenter.EndOfTask)
                        e.HasMorePages = false;
                    // Because tabs are cleared after each page, a page needs its own tab
                    // definition line before its rows get column widths.
                    tabs.Clear();
                }
            }
            catch (Exception ex)
            {
                // Errors from the presenter or from drawing are shown in a message box instead of
                // leaving the print event.
                MessageBox.Show("Błąd druku:\n" + ex.Message);
            }
        }
        # endregion
        private void SetPageSize(PrintPageEventArgs e)
        {
            this._MarginLeft = _Left;
            this._MarginTop = _Top;
            // A bottom value above 500 is an absolute Y limit, and smaller values are a distance
            // up from the printable bottom: with MarginBounds.Bottom 1159, BOTTOM=10 gives 1149,
            // while BOTTOM=1000 gives 1000.
            if (this._Bottom > 500)
                this._MarginBottom = this._Bottom; 
            else
                this._MarginBottom = e.MarginBounds.Bottom - this._Bottom;

            this._xPos = _Left;
            // Both the position and the saved Y return to the top margin, so a SAVE Y never
            // carries over to a new page.
            this._yPos = _Top;
            _SaveY = _yPos;
        }


        /// <summary>
        /// Only sets the flags and never clears them; OnPrintPage clears them at the start of each
        /// page.
        /// </summary>
        public void TestEndOfPage(string prod)
        {
            if (!_EOPage)
                _EOPage = PrintLib.boolParam(prod, @"<EJECT>|@EJECT");
            if (!_EOPrint)
                _EOPrint = PrintLib.boolParam(prod, @"<END>|<KONIEC>");
        }

        /// <summary>
        /// Przepisanie wysokości wiersza
        /// </summary>
        /// <param name="prod"></param>
        public float WymiarLinii(string prod)
        {
            char[] delimiter = new char[1] { '|' }; //ogranicznik pól tab
            
            // Returns the height a line would take without drawing it, and returns 0 for option,
            // positioning, graphics, end and eject lines; TOP and LEFT lines also return 0 here
            // and move nothing.
            if (PrintLib.boolParam(prod, @"<POZIOM>|<BOTTOM=|<LEFT=|<RIGHT=|<PODGLĄD>|<PODGLAD>|<ZOOM=|<TEST>|<RASTER>|<DRUKARKA=|<NAZWA="))
                return 0;
            if (PrintLib.boolParam(prod, @"<TOP=|<GRAFIKA=|<END>|<KONIEC>|<EJECT>|@EJECT|<LINIA |<RAMKA |<SAVE Y>"))
                return 0;
            //tabulator |
            if (!Raster && Regex.IsMatch(prod, @"<T>|<F=", RegexOptions.IgnoreCase))
            {
                // A tab definition line replaces the active tabs here too, so measuring it affects
                // later lines just as printing it would; its H= minimum is not read here.
                tabs.Clear();
                prod = Regex.Replace(prod, @"<T>", "|", RegexOptions.IgnoreCase);
                prtLine = prod.Split(delimiter);
                foreach (String s in prtLine)
                {
                    PrintTab x = new PrintTab(s);
                    tabs.Add(x);
                }
                return 0;
            }
            //opcja <WORDS=>
            if (PrintLib.boolParam(prod, @"<WORDS="))
            {
                String word = PrintLib.strParam(prod, @"<WORDS=(.+)>");
                prod = Regex.Replace(prod, @"<WORDS=.+>", word, RegexOptions.IgnoreCase);
            }


            // Shares _xPos, lineHeight and the font fields with DrukLinii, so measuring a line
            // mid-page changes _xPos and, in raster mode, the current font settings.
            _xPos = _MarginLeft;
            lineHeight = 0;
            //przepisz wymagajacy wysokości
            if (Raster)
                PrintRasterLine(false, prod, _g, _xPos, _yPos);
            else
            {
                prtLine = prod.Split(delimiter);
                PrintLine(false, _g, _xPos, _yPos);
            }
            return lineHeight;
        }

        /// <summary>
        /// Drukowanie wiersza
        /// </summary>
        /// <param name="prod">Tekst do wydruku</param>
        #region DrukLinii
        public void DrukLinii(string prod)
        {
            char[] delimiter = new char[1] { '|' }; //ogranicznik pól tab
 
            // LEFT is not in this list because the next step handles it together with TOP.
            if (PrintLib.boolParam(prod, @"<POZIOM>|<BOTTOM=|<RIGHT=|<PODGLĄD>|<PODGLAD>|<ZOOM=|<TEST>|<RASTER>|<DRUKARKA=|<NAZWA="))
                return; 
            
            if (PrintLib.boolParam(prod, @"<TOP=") || PrintLib.boolParam(prod,@"<LEFT="))
            {
                if(PrintLib.boolParam(prod,@"<TOP="))
                    _yPos = PrintLib.intParam(prod, @"<TOP=([0-9]+)>");
                if(PrintLib.boolParam(prod,@"<LEFT="))
                    _MarginLeft = PrintLib.intParam(prod, @"<LEFT=([0-9]+)>");
                return; 
            }
            
            if (PrintLib.boolParam(prod, @"<GRAFIKA"))
            {
                PrintLib.DrawGrafik(prod, _g, _MarginLeft, _xPos, _yPos, _SaveY);
                return;
            }
            if (PrintLib.boolParam(prod, @"<LINIA "))
            {
                PrintLib.DrawLine(prod, _g, _MarginLeft, _xPos, _yPos, _SaveY);
                return;
            }
            if (PrintLib.boolParam(prod, @"<SAVE Y>"))
            {
                // Stores the current Y, and later GRAFIKA, LINIA and RAMKA lines receive it
                // alongside the current Y.
                _SaveY = _yPos;
                return;
            }
            if (PrintLib.boolParam(prod, @"<RAMKA "))
            {
                PrintLib.DrawRectangle(prod, _g, _MarginLeft, _xPos, _yPos , _SaveY);
                return;
            }
            // END and EJECT lines print nothing; only TestEndOfPage turns them into flags.
            if (PrintLib.boolParam(prod, @"<END>|<KONIEC>"))
                return;
            if (PrintLib.boolParam(prod, @"<EJECT>|@EJECT"))
                return;
            //tabulator |
            if (!Raster && Regex.IsMatch(prod, @"<T>|<F=", RegexOptions.IgnoreCase))
            {
                // H= sets a minimum height for the following tabbed rows; each tab definition line
                // resets it, to 0 when the tag is absent.
                yLinii = 0;
                if (PrintLib.boolParam(prod, @"<H="))
                {
                    yLinii = PrintLib.intParam(prod, @"<H=([0-9]+)>");
                }
                tabs.Clear();
                // <T> and | both separate entries, so '<T>100|200' and '<T>100<T>200' both become
                // '|100|200' and give the same three entries.
                prod = Regex.Replace(prod, @"<T>", "|", RegexOptions.IgnoreCase);
                prtLine = prod.Split(delimiter);
                foreach (String s in prtLine)
                {
                    PrintTab x = new PrintTab(s);
                    tabs.Add(x);
                }
                return;
            }
            //opcja <WORDS=>
            if (PrintLib.boolParam(prod, @"<WORDS="))
            {
                // The WORDS pattern is greedy, so it runs to the last '>' on the line;
                // 'a<WORDS=x>b' becomes 'axb'.
                String word = PrintLib.strParam(prod, @"<WORDS=(.+)>");
                prod = Regex.Replace(prod, @"<WORDS=.+>", word, RegexOptions.IgnoreCase);
            }
            // z-pozycja bierzaca wiersza <-Y->
            if (PrintLib.boolParam(prod, @"<-Y->"))
            {
                // <-Y-> becomes the current Y as text before the line is split into fields.
                prod = Regex.Replace(prod, @"<-Y->", _yPos.ToString(), RegexOptions.IgnoreCase);
            }

            _xPos = _MarginLeft;
            lineHeight = 0;
            // Each line gets a measuring pass and then, unless the page is being skipped, a
            // drawing pass over the same input; in raster mode the drawing pass recomputes
            // lineHeight from the font it builds.
            if (Raster)
            {
                PrintRasterLine(false, prod, _g, _xPos, _yPos);
                if(!_SkipIt)
                    PrintRasterLine(true, prod, _g, _xPos, _yPos);
            }
            else
            {
                prtLine = prod.Split(delimiter);
                PrintLine(false, _g, _xPos, _yPos);
                // The H= minimum is applied after measuring, so no tabbed row is lower than it.
                if (lineHeight < yLinii)
                    lineHeight = yLinii;
                if(!_SkipIt)
                    PrintLine(true, _g, _xPos, _yPos);
            }
            // The next line starts below the tallest field of this one.
            this._yPos += lineHeight;
        }
        # endregion
        /// <summary>
        /// Walks prtLine and tabs side by side; with druk false it only raises lineHeight to the
        /// tallest field, and with druk true it draws each field through PrintDetail, so one field
        /// may use up to three tab entries.
        /// </summary>
        private void PrintLine(bool druk, Graphics g, int xPos, float yPos)
        {
            int i = 0;
            int tabSize = 0;
            String S;
            float hLocal=0;
            mKolor=null;
            foreach (String D in prtLine)
            {
                S = D.Trim();
                // A '~' becomes a line break, so one cell can hold several lines and its measured
                // height grows with them.
                S = Regex.Replace(S, @"~", System.Environment.NewLine, RegexOptions.IgnoreCase);
                // Each field starts in the main font; a font on its tab entry overrides it for
                // that field only.
                LocalFont = MainFont;
                tabSize = 0;
                if (tabs.Count > i)
                {
                    xTab = (PrintTab)tabs[i++];
                    tabSize = xTab.xSize;

                    if (xTab.tFont != null)
                        LocalFont = xTab.tFont;
                    // A zero-width entry carries the fill and text brushes used by the later
                    // fields of the line.
                    if (xTab.xSize == 0)
                    {//kolor i czcionka
                        mBrush = xTab.fBrush;
                        mKolor= xTab.fKolor;
                    }

                    // A zero-width entry with a font replaces MainFont itself, which stays in
                    // effect for later lines as well, and the next entry then supplies this
                    // field's width.
                    if (xTab.xSize == 0 && xTab.tFont != null)
                    {
                        MainFont = xTab.tFont; //nowa main
                        hLocal = mFont.GetHeight(g);
                        if (lineHeight < hLocal)
                            lineHeight = hLocal;

                        if (tabs.Count > i)
                        {
                            xTab = (PrintTab)tabs[i++];
                            if (xTab.tFont != null)
                                LocalFont = xTab.tFont;
                            tabSize = xTab.xSize;
                        }
                    }
                    // An entry whose Justuj is nic is a gap: X moves by its width, and the next
                    // entry gives the field's width and font. For example, a gap of 50 followed by
                    // a left entry of 200 puts the field at margin plus 50 in a box 200 wide.
                    if (xTab.Justuj == PrintTab.tStan.nic)
                    {//center i następne
                        xPos += tabSize;

                        if (tabs.Count > i)
                        {
                            xTab = (PrintTab)tabs[i++];
                            if (xTab.tFont != null)
                                LocalFont = xTab.tFont;
                            tabSize = xTab.xSize;
                        }
                    }
                }

                // Fields beyond the last tab entry get width 0; they are drawn at a point and
                // leave X unchanged.
                if (druk)
                {
                    PrintDetail(g, S, xPos, tabSize, yPos); //tabSize np. 'xTab.xSize'
                    xPos += tabSize;
                }
                else
                {
                    // Cells that start a merged block (Next) are not measured; their height is
                    // settled on the row that closes the block.
                    if (tabSize > 0 && xTab != null && !xTab.Next)
                    { //następne pola np. 'Kwota' i zapamiętane Y
                        if (SaveTabs.ContainsKey(xPos))
                        {
                            PrintTab sTab = (PrintTab)SaveTabs[xPos];
                            // The closing row measures the saved text at this width and subtracts
                            // the height earlier rows already supplied: if the text needs 60 and
                            // earlier rows gave 40, this row must be at least 20 high.
                            SizeF hRec = g.MeasureString(sTab.Text, lFont, tabSize);
                            hRec.Height = hRec.Height - sTab.ySize;
                            if (lineHeight < hRec.Height)
                                lineHeight = hRec.Height;
                        }
                        else
                        {
                            // The column width acts as a wrapping limit, so long text makes the
                            // row taller.
                            SizeF hRec = g.MeasureString(S, lFont, tabSize);
                            if (lineHeight < hRec.Height)
                                lineHeight = hRec.Height;
                        }
                    }
                    xPos += tabSize;
                }
            }
        }

        /// <summary>
        /// Draws one field: with a width and a tab it fills a box of that width, except that Next
        /// columns are only stored in SaveTabs; any other field is drawn at a point in lFont.
        /// </summary>
        private void PrintDetail(Graphics g, String dane, int xPos, int xSize, float yPos)
        {
            if (xSize > 0 && xTab != null)
            {
                float hSave = lineHeight;

                if (xTab.Next)
                { //zapamiętaj
                    // The first row of a merged block stores its text, Y and height under this X;
                    // each further Next row at the same X adds its height, and nothing is drawn
                    // yet.
                    if (!SaveTabs.ContainsKey(xPos))
                    {
                        PrintTab sxTab = new PrintTab(xTab, dane, yPos, lineHeight);
                        SaveTabs.Add(xPos, sxTab);
                    }
                    else
                    {
                        PrintTab sxTab = (PrintTab)SaveTabs[xPos];
                        sxTab.ySize = sxTab.ySize + lineHeight;
                    }
                    return;
                }
                else
                { //z zapamiętane
                    // The row that closes the block draws the saved text instead of its own, from
                    // the saved Y, with the saved height plus this row's height: saved Y 50, ySize
                    // 36 and row height 18 give a box from 50 to 104.
                    if (SaveTabs.ContainsKey(xPos))
                    {
                        xTab = (PrintTab)SaveTabs[xPos];
                        dane = xTab.Text;
                        yPos = xTab.yPos;
                        hSave = xTab.ySize + lineHeight;
                    }
                }
                RectangleF prodRect = new RectangleF(xPos, yPos, xSize, hSave);
                // The tab's own colour is used first, then the line colour from a style entry,
                // otherwise black.
                Brush mKol = Brushes.Black;
                if (mKolor != null && xTab.fKolor == null)
                    {mKol = mKolor;}
                else if (xTab.fKolor != null)
                    {mKol = xTab.fKolor;}
                switch (xTab.Justuj)
                {
                    case PrintTab.tStan.lewo:
                    case PrintTab.tStan.prawo:
                    case PrintTab.tStan.centruj:
                        // Fill and border are drawn only when the tab has a StringFormat, and the
                        // tab's fill is used instead of the line fill.
                        if (xTab.tFormat != null)
                        {
                            if (mBrush != null && xTab.fBrush == null)
                                g.FillRectangle(mBrush, prodRect);
                            if (xTab.fBrush != null)
                                g.FillRectangle(xTab.fBrush, prodRect);
                            if (xTab.Ramka)
                                g.DrawRectangle(Pens.Black, prodRect.X, prodRect.Y, prodRect.Width, prodRect.Height);
                            g.DrawString(dane, lFont, mKol, prodRect, xTab.tFormat);
                        }
                        else
                            g.DrawString(dane, lFont, mKol, xPos, yPos);
                        break;
                    default:
                        g.DrawString(dane, lFont, mKol, xPos, yPos);
                        break;
                }

                // Removes the saved cell when the tab now in xTab has Next set; after a merged
                // draw, xTab is the saved entry.
                if (xTab.Next)
                    SaveTabs.Remove(xPos);
            }
            else
            {//TylkoTAB
                // With no tab in use, only the line colour can replace black.
                Brush mKol=Brushes.Black;
                if (mKolor!=null && (xTab == null || xTab.fKolor == null))
                    mKol = mKolor;
                else if (xTab != null && xTab.fKolor != null)
                    mKol = xTab.fKolor;
                g.DrawString(dane, lFont, mKol, xPos, yPos);
            }

            
        }
/// <summary>
/// Generator raster-printera
/// </summary>
/// <param name="druk">druk w ostatnim przebiegu</param>
/// <param name="Dane">tekst symbole #+&</param>
/// <param name="g">Graphic</param>
/// <param name="xPos">pozycja L</param>
/// <param name="yPos">pozycja Y</param>
        private void PrintRasterLine(bool druk, string Dane, System.Drawing.Graphics g, int xPos, float yPos)
        {
            // Sknt turns the point size into a cell width: a 10-point font gives (int)(10 × 1.15)
            // = 11 units per character.
            float Sknt = 1.15f; //poprawka na rozmiar z komendy
            float SIze = dStep; //zapamiętaj wsk. rozmiaru
            SizeF charMetric = g.MeasureString("W", mFont, 20);
            // The line height is the measured height of 'W' scaled by dStep in tenths; the
            // measured width is replaced by the scaled point size on the next line.
            lineHeight = charMetric.Height * dStep / 10; //rozmiar linii
            charWidth = (int)charMetric.Width;//rozmiar znaku
            charWidth = (int)(mFont.Size * Sknt);
            char[] okres = { '>', '<' };
            char[] delimiter = { '=', ',', ';' };
            // Splitting on '<' and '>' separates tag contents from plain text; only segments
            // starting with F=, S= or D= are parameters, and every other segment, including the
            // name of any other tag, is printed as characters.
            String[] param = Dane.Split(okres);
            String Stan = "start";
            foreach (String param1 in param)
            {
                if (Regex.IsMatch(param1, @"^F=|^S=|^D=", RegexOptions.IgnoreCase))
                {//parametry <...>
                    String[] param2 = param1.Split(delimiter);
                    // A small state machine reads each tag's values: F takes a name, size and
                    // style, S takes only a style, and D takes a step; any later values are
                    // ignored.
                    Stan="start"; //zeby nie mieszac
                    foreach (String param3 in param2)
                    {
                        String prod = param3.ToUpper();
                        switch (Stan)
                        {
                            case "start":
                                switch (prod)
                                {
                                    case ("F"): Stan = "font"; break; //<F=    Arial    , 11 , Bold   , 14>
                                    case ("S"): Stan = "fStyle"; break; //<S=  Arial,   16     ,  Bold  ,  14   >
                                    case ("D"): Stan = "Step"; break; //<D=   Arial   ,  11   , Bold   , 14>
                                    default: break;
                                }
                                break;
                            case "font": Stan = "fSize"; FontName = param3; break;
                            // int.Parse throws a FormatException on a size that is not a whole
                            // number.
                            case "fSize": Stan = "fStyle"; FontSize = int.Parse(param3); break;
                            case "fStyle":
                                switch (prod)
                                {
                                    case ("B"): FontStyle = FontStyle.Bold; break;
                                    case ("BOLD"): FontStyle = FontStyle.Bold; break;
                                    case ("I"): FontStyle = FontStyle.Italic; break;
                                    case ("ITALIC"): FontStyle = FontStyle.Italic; break;
                                    case ("N"): FontStyle = FontStyle.Regular; break;
                                    case ("REGULAR"): FontStyle = FontStyle.Regular; break;
                                    case ("S"): FontStyle = FontStyle.Strikeout; break;
                                    case ("STRIKEOUT"): FontStyle = FontStyle.Strikeout; break;
                                    case ("U"): FontStyle = FontStyle.Underline; break;
                                    case ("UNDERLINE"): FontStyle = FontStyle.Underline; break;

                                    // An unknown style falls back to regular; only one style is
                                    // kept, so bold and italic cannot be combined.
                                    default: FontStyle = FontStyle.Regular; break;
                                }
                                Stan = "stop"; //szukaj dalszej parametrów, ignorujac
                                break;
                            case "Step":
                                Stan = "stop"; //szukaj dalszej parametrów, ignorujac
                                // Only the drawing pass changes dStep, which then stays in effect
                                // for later lines; the measuring pass keeps the step in SIze for
                                // this line only.
                                if (druk)
                                    dStep = float.Parse(param3);
                                else
                                    SIze = float.Parse(param3);
                                break;
                            default:
                                Stan = "stop"; //szukaj dalszej parametrów, ignorujac
                                break;

                        }

                        // After every value, including the tag letter, the drawing pass rebuilds
                        // mFont from the current name, size and style, and the line height grows
                        // to fit it.
                        if (druk)
                        {//parametry czcionek
                            if (FontSize > 0 && FontName.Length > 0)
                            {
                                if (mFont != null)
                                    mFont.Dispose();
                                mFont = new Font(FontName, FontSize, FontStyle);
                            }

                            SizeF charMetric1 = g.MeasureString("W", mFont, 20);
                            float lH = charMetric1.Height * dStep / 10; //rozmiar linii
                            if (lineHeight < lH)
                                lineHeight = lH;

                            charWidth = (int)(mFont.Size * Sknt);
                        }
                        else
                        {
                            // The measuring pass builds lFont instead and leaves mFont unchanged
                            // until drawing; the name, size and style fields change in both
                            // passes.
                            if (FontSize > 0 && FontName.Length > 0)
                            {
                                if (lFont != null)
                                    lFont.Dispose();
                                lFont = new Font(FontName, FontSize, FontStyle);
                            }

                            SizeF charMetric1 = g.MeasureString("W", lFont, 20);
                            float lH = charMetric1.Height * SIze / 10; //rozmiar linii
                            if (lineHeight < lH)
                                lineHeight = lH;

                        }
                    }
                }
                else
                {//DANE #+&  ==================================================================
                    // Text is drawn only in the drawing pass, one character per cell of charWidth
                    // by lineHeight, centred by tFormat; the measuring pass sizes the line from
                    // font tags alone.
                    if (druk)
                    {
                        int iL = param1.Length;
                        int i = 0;
                        while (i < iL)
                        {
                            string prod = "" + param1[i++];
                            RectangleF charRect = new RectangleF(xPos, yPos, charWidth, lineHeight);
                            g.DrawString(prod,mFont,Brushes.Black,charRect,tFormat);
                            xPos += charWidth;
                        }

                    }
                }
            }
        }
    }
}
