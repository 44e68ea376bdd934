/*
 * Prints a plain-text file through System.Drawing printing, reading it line by line and treating
 * angle-bracket tags in the text as commands for margins, fonts, tab columns, graphics, page
 * breaks and fixed character-grid (raster) output. The constructor checks the file and reads job
 * options from a start line. OnBeginPrint opens a StreamReader that stays open across pages, each
 * OnPrintPage call resumes reading where the previous page stopped, and OnEndPrint closes the
 * reader and stores the page count. Each data line is handled in two passes, first measuring the
 * row height and then drawing. Cells flagged Next are kept in SaveTabs, keyed by x, until a later
 * row closes them so they can be drawn as one tall cell.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace LorleTix
{
	/// <summary>
	/// One instance can be printed more than once: OnEndPrint resets its state and writes the
	/// counted page total into PrinterSettings, which changes how later runs count pages.
	/// </summary>
	public class PrintDOS : PrintDocument
	{
		/// <summary>
		/// False when the file is missing or empty, or when the printer dialog is cancelled; the
		/// print events return early while it is false.
		/// </summary>
		private bool           mOk;
		private Font           mFont,lFont;
		private Brush          mBrush,mKolor;
		private PrintTab       xTab; 
		private StreamReader   sr;
		/// <summary>
		/// Cells of the current data line after splitting on '|', shared by both passes of
		/// PrintLine.
		/// </summary>
		private string[]       prtLine;
		/// <summary>
		/// PrintTab column definitions from the latest tab-definition line; they apply to every
		/// following data line until another definition, &lt;END&gt; or &lt;EJECT&gt; clears them.
		/// </summary>
		private System.Collections.ArrayList  tabs;
		/// <summary>
		/// Cells spanning several rows, keyed by their integer x; PrintDetail adds and grows an
		/// entry for Next cells at that x and removes it when a closing cell is drawn there.
		/// </summary>
		private Hashtable                     SaveTabs;
		private bool           myPodglad;
		private bool           onPrintDialog;
		/// <summary>
		/// Starts false, so the first PrintMe call only sets it; the printer dialog can appear only
		/// on later calls.
		/// </summary>
		private bool           _PrintMe;
		private string         mPlik;

		/// <summary>
		/// When set, data lines are printed by PrintRasterLine, and lines with &lt;T&gt; or &lt;F=
		/// are not taken as tab definitions.
		/// </summary>
		private bool           Raster;
		private string         FontName;
		private FontStyle      FontStyle;
		private int            FontSize;
		private StringFormat   tFormat;
		/// <summary>
		/// Pages counted by OnPrintPage while PrinterSettings.MaximumPage is 0.
		/// </summary>
		private int            _ileStron;
		/// <summary>
		/// lineHeight is the current row height, rebuilt for each data line; yLinii is the minimum
		/// row height from the last definition line's &lt;H=&gt; tag, 0 when absent.
		/// </summary>
		private float          lineHeight,yLinii;
		private int            charWidth;
		/// <summary>
		/// Line spacing in tenths: row height is the height of 'W' times dStep/10, so 10 gives
		/// single spacing and 15 gives one and a half.
		/// </summary>
		private float          dStep;
		private double         _Zoom;

        /// <summary>
        /// Sets nothing up: mOk stays false, so IamOk reports false and the first print is
        /// cancelled in OnBeginPrint.
        /// </summary>
        public PrintDOS()
            : base()
        {

            
        }

		public int IleStron
		{
			get{ return _ileStron; }
		}

		public PrintDOS(string plik, string StartLine)
		{
			mOk = true;
			mPlik = plik;
			// A missing or empty file sets mOk false and returns before any option is read,
			// leaving every setting at its default.
			FileInfo MyFileInfo = new FileInfo(mPlik);
			if(MyFileInfo.Exists)	
			{
				if(MyFileInfo.Length == 0)
				{
					mOk = false;
					return;
				}
			}
			else
			{
				mOk = false;
				return;
			}	
			
			this.DocumentName	 = "lorletix";
			// Margins are in hundredths of an inch, as PrintDocument uses them; start-line tags
			// below can replace each one.
			DefaultPageSettings.Margins.Top	   = 10;
			DefaultPageSettings.Margins.Bottom = 10;
			DefaultPageSettings.Margins.Left   = 10;
			DefaultPageSettings.Margins.Right  = 10;
			DefaultPageSettings.Landscape      = false;
			onPrintDialog       = false;
			Raster              = false;
			FontName            = "Arial";
			FontStyle           = FontStyle.Regular;
			FontSize            = 10;
			dStep               = 10;
			// Any of the three alternatives in the pattern sets myPodglad, which TylkoPodglad
			// exposes.
			myPodglad           = PrintLib.boolParam(StartLine,"<PODGLĄD>|<PODGLAD>|<TEST>");
			Raster              = PrintLib.boolParam(StartLine,"<RASTER>");
			DefaultPageSettings.Landscape= PrintLib.boolParam(StartLine,"<POZIOM>");
			onPrintDialog       = PrintLib.boolParam(StartLine,"<DRUKARKA>");
			// The printer name is applied only when the captured value is non-empty.
			if(PrintLib.boolParam(StartLine,"<DRUKARKA="))
			{
				string S = PrintLib.strParam(StartLine,"<DRUKARKA=(.*?)>");
				if(S.Length >0)
				{
					this.PrinterSettings.PrinterName = S;
				}
			}
			if(PrintLib.boolParam(StartLine,"<NAZWA="))
			{
				string S = PrintLib.strParam(StartLine,"<NAZWA=(.*?)>");
				if(S.Length >0)
				{
					this.DocumentName = S;
				}
			}
			// LEFT, RIGHT, TOP and BOTTOM accept digits only, per their capture patterns.
			if(PrintLib.boolParam(StartLine,"<LEFT="))
			{
				this.DefaultPageSettings.Margins.Left = PrintLib.intParam(StartLine,"<LEFT=([0-9]+)>");
			}
			if(PrintLib.boolParam(StartLine,"<RIGHT="))
			{
				this.DefaultPageSettings.Margins.Right = PrintLib.intParam(StartLine,"<RIGHT=([0-9]+)>");
			}
			if(PrintLib.boolParam(StartLine,"<TOP="))
			{
				this.DefaultPageSettings.Margins.Top = PrintLib.intParam(StartLine,"<TOP=([0-9]+)>");
			}
			if(PrintLib.boolParam(StartLine,"<BOTTOM="))
			{
				this.DefaultPageSettings.Margins.Bottom = PrintLib.intParam(StartLine,"<BOTTOM=([0-9]+)>");
			}
			if(PrintLib.boolParam(StartLine,"<ZOOM="))
			{
				// The capture allows digits, commas and dots; if the tag is absent, _Zoom stays 0.
				_Zoom  = PrintLib.doubleParam(StartLine,"<ZOOM=([0-9,\\.]+)>");
			}
		}
		public Font MainFont
		{
			get{return mFont;}
			set{mFont=value;}
		}
		public Font LocalFont
		{
			get{return lFont;}
			set{lFont=value;}
		}

		public bool TylkoPodglad
		{
			get{return myPodglad;}
			set{myPodglad=value;}
		}
		public double Zoom
		{
			get{return this._Zoom;}
		}
		public bool RunPrintDialog
		{
			get{return onPrintDialog;}
			set{onPrintDialog=value;}
		}
		public bool IamOk
		{
			get{return mOk;}
		}
		/// <summary>
		/// Called from OnBeginPrint on every run; from the second call on it resets mOk to true
		/// and, when RunPrintDialog is set, lets the user choose the printer, cancelling the job on
		/// anything but OK.
		/// </summary>
		private void PrintMe()
		{
			if(!_PrintMe)
			{
				_PrintMe = true;
				return;
			}
			mOk = true;
			if(onPrintDialog) // flaga - dialog drukarki
			{
				PrintDialog pDialog  = new PrintDialog();
				pDialog.AllowPrintToFile = true;
				pDialog.Document = this;
				// Preselects the full page range the settings allow.
				pDialog.PrinterSettings.FromPage = pDialog.PrinterSettings.MinimumPage;
				pDialog.PrinterSettings.ToPage	 = pDialog.PrinterSettings.MaximumPage;
				pDialog.UseEXDialog = true;
				if (pDialog.ShowDialog() == DialogResult.OK)
				{
					// Copies the dialog's choices back so the job goes to the selected printer.
					this.PrinterSettings = pDialog.PrinterSettings;				
				}
				else
				{
					mOk = false;
					return;
				}
			}
		}

		// <RASTER> <POZIOM> <DRUKARKA> <NAZWA=> <LEFT=> <ZOOM=>
		// <RIGHT=> <TOP=> <BOTTOM=> 
		protected override void OnBeginPrint(PrintEventArgs e)
		{
			// PrintMe may clear mOk, so this check must follow it; a cancelled job never opens the
			// file.
			PrintMe();
			if(!mOk) { e.Cancel = true; return; }
			base.OnBeginPrint (e);
			// MaximumPage 0 means no earlier run has stored a page count, so counting restarts;
			// once OnEndPrint stores a non-zero count, later runs stop counting.
			if(PrinterSettings.MaximumPage == 0)
			{
				_ileStron = 0;
			}
			tabs = new System.Collections.ArrayList();
			SaveTabs = new System.Collections.Hashtable();	
			// Fonts and the centred StringFormat are built only when mFont is null, so a font set
			// through MainFont beforehand is kept, and then lFont and tFormat are not created
			// here.
			if(mFont == null)
			{
				mFont = new Font(FontName,FontSize,FontStyle);
				lFont = new Font(FontName,FontSize,FontStyle);
				tFormat = new StringFormat();
				tFormat.Alignment = StringAlignment.Center;
				tFormat.LineAlignment=StringAlignment.Center;
				tFormat.Trimming=StringTrimming.Character;
			}
			// Opens the file with Encoding.Default and consumes lines until one is non-empty, at
			// most 11 reads: two blank lines then a tag line take three reads, and printing starts
			// after that line. Any exception is swallowed, including the one raised when the file
			// ends during the skip.
			try
			{
				sr = new StreamReader(mPlik,Encoding.Default);
				string line = "";
				for(int i=0;line.Length==0 && i<=10;i++)
				{
					line = sr.ReadLine();
				}
			}
			catch
			{
			}
		}
		
		protected override void OnEndPrint(PrintEventArgs e)
		{
			    // Skipped after a cancelled or failed start, leaving the reader and fonts as they
			    // are.
			    if(!mOk) return;
				base.OnEndPrint (e);
				// Storing the total makes MaximumPage non-zero, so later runs neither reset nor
				// increment _ileStron.
				this.PrinterSettings.MaximumPage = this.IleStron;
			    this.PrinterSettings.ToPage      = this.IleStron;
				mFont.Dispose();
				lFont.Dispose();
				if(tFormat != null) tFormat.Dispose();
				// Nulling mFont makes the next OnBeginPrint rebuild the fonts and format; lFont is
				// disposed but stays referenced.
				mFont = null;
				tabs.Clear();
				SaveTabs.Clear();
				sr.DiscardBufferedData();
				sr.BaseStream.Seek(0, SeekOrigin.Begin);
				sr.Close();
		}
		
		
		/// <summary>
		/// Called once per page; the reader position carries over, so each page resumes after the
		/// line that ended the previous one. A page ends on &lt;END&gt;/&lt;KONIEC&gt;,
		/// &lt;EJECT&gt;, end of file, the bottom margin or an exception.
		/// </summary>
		protected override void OnPrintPage(PrintPageEventArgs e)
		{     
			    if(!mOk) return;
				if(PrinterSettings.MaximumPage == 0)
				{
					_ileStron++;
				}
				base.OnPrintPage (e);
				Graphics gx    = e.Graphics;
				int   xPos     = e.MarginBounds.Left;
				float yPos     = e.MarginBounds.Top;
				float saveY    = yPos;			
                int   saveLeft = xPos;
				SizeF ss;
                try
                {
                    // The height of 'W' in mFont, wrapped at width 20, gives the default row
                    // height and charWidth; if measuring throws, 18 by 18 is used.
                    ss = gx.MeasureString("W", mFont, 20);
                }
                catch
                {
                    ss = new SizeF(18, 18);
                }
				// For example, a 'W' 16 high with dStep 15 gives lineHeight 24.
				lineHeight     = ss.Height * dStep / 10;
				charWidth      = (int)ss.Width;
				string line;
				char[] tabSeparator = new char[]{'|'};


                    try
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            xPos = saveLeft;

                            // Job option tags are not printed; TOP and LEFT are handled next
                            // because they also reposition within the page.
                            if (PrintLib.boolParam(line, "<POZIOM>|<BOTTOM=|<RIGHT=|<PODGLĄD>|<PODGLAD>|<TEST>|<ZOOM=|<RASTER>|<DRUKARKA=|<NAZWA="))
                            {
                                // omijamy komendy uzytkownika
                                continue;
                            }
                            // <LEFT=n> sets an absolute x, not relative to the margin, that later
                            // lines on this page start from; <TOP=n> moves yPos to absolute n.
                            // Both return to the margins on the next page.
                            if (PrintLib.boolParam(line, "<TOP=") || PrintLib.boolParam(line, "<LEFT="))
                            {
                                if (PrintLib.boolParam(line, "<LEFT="))
                                {
                                    xPos = PrintLib.intParam(line, "<LEFT=([0-9]+)>");
                                    saveLeft = xPos;
                                }
                                if (PrintLib.boolParam(line, "<TOP="))
                                {
                                    yPos = PrintLib.intParam(line, "<TOP=([0-9]+)>");
                                }
                                continue;
                            }
                            // Graphics, lines and frames are drawn by PrintLib from the current
                            // position, the line start and the y saved by <SAVE Y>; they do not
                            // advance yPos.
                            if (PrintLib.boolParam(line, "<GRAFIKA"))
                            {
                                PrintLib.DrawGrafik(line, gx, saveLeft, xPos, yPos, saveY);
                                continue;
                            }
                            if (PrintLib.boolParam(line, "<LINIA "))
                            {
                                PrintLib.DrawLine(line, gx, saveLeft, xPos, yPos, saveY);
                                continue;
                            }
                            // saveY starts at the top margin on each page and is passed to the
                            // three graphics helpers.
                            if (PrintLib.boolParam(line, "<SAVE Y>"))
                            {
                                saveY = yPos;
                                continue;
                            }
                            if (PrintLib.boolParam(line, "<RAMKA"))
                            {
                                PrintLib.DrawRectangle(line, gx, saveLeft, xPos, yPos, saveY);
                                continue;
                            }

                            // <END> stops the job even if lines remain, and <EJECT> starts a new
                            // page; both drop the tab definitions, so the next page needs its own.
                            if (PrintLib.boolParam(line, "<END>|<KONIEC>"))
                            {
                                tabs.Clear();
                                e.HasMorePages = false;
                                break;
                            }
                            if (PrintLib.boolParam(line, "<EJECT>|@EJECT"))
                            {
                                tabs.Clear();
                                e.HasMorePages = true;
                                break;
                            }
                            // Outside raster mode, a line with <T> or <F= defines columns instead
                            // of printing: each <T> becomes '|', every piece becomes a PrintTab,
                            // and these replace the previous list.
                            if (!Raster && Regex.IsMatch(line, "<T>|<F=", RegexOptions.IgnoreCase))
                            {
                                // przygotuj dane
                                yLinii = 0;
                                // yLinii is reset to 0 first, so a definition without <H=> removes
                                // the previous minimum.
                                if (PrintLib.boolParam(line, "<H="))
                                {
                                    yLinii = PrintLib.intParam(line, "<H=([0-9]+)>");
                                }
                                tabs.Clear();
                                line = Regex.Replace(line, "<T>", "|", RegexOptions.IgnoreCase);
                                prtLine = line.Split(tabSeparator);
                                // tworz tablice tabulatorow, ustal wymiary
                                foreach (string d in prtLine)
                                {
                                    PrintTab tab = new PrintTab(d);
                                    tabs.Add(tab);
                                }
                            }
                            else
                            {
                                // czy zamiana na word char ?
                                if (PrintLib.boolParam(line, "<WORDS="))
                                {
                                    string Words = PrintLib.strParam(line, "<WORDS=(.+)>");
                                    line = Regex.Replace(line, "<WORDS=.+>", Words, RegexOptions.IgnoreCase);
                                }

                                xPos = saveLeft;
                                // The measuring pass rebuilds the row height from zero;
                                // PrintRasterLine sets it itself.
                                lineHeight = 0; // wylacz sztywna wysokosc linii
                                if (Raster)
                                {
                                    // Rastrowanie linii
                                    PrintRasterLine(false, line, gx, xPos, yPos);
                                    PrintRasterLine(true, line, gx, xPos, yPos);
                                }
                                else
                                {
                                    // PrintLine(false) raises lineHeight to the tallest cell, the
                                    // <H=> minimum is applied, then PrintLine(true) draws every
                                    // cell at that height, so filled and framed cells in the row
                                    // match.
                                    prtLine = line.Split(tabSeparator);
                                    // okresl wysokosc lineHeight
                                    PrintLine(false, gx, xPos, yPos);
                                    // drukuj odcinki
                                    if (lineHeight < yLinii) lineHeight = yLinii;
                                    PrintLine(true, gx, xPos, yPos);
                                }
                                // przejdz na nastepna linie
                                yPos += lineHeight;
                                if (yPos > e.MarginBounds.Bottom)
                                {
                                    e.HasMorePages = true;
                                    break;
                                }
                            }
                        } // while((line=sr.ReadLine()) != null)
                    }
                    catch(Exception e1)
                    {
                        // HasMorePages is set only right before a break, so it is false here and
                        // printing stops after this page.
                        MessageBox.Show("Błąd druku:\n"+e1.Message);
                    }
			}
		#region PrintLine - Konwersja Tab na znak
		/// <summary>
		/// Konwersja Tab na znak
		/// </summary>
		/// <param name="druk"></param>
		/// <param name="g"></param>
		/// <param name="xPos"></param>
		/// <param name="yPos"></param>
		private void PrintLine(bool druk,Graphics g,int xPos,float yPos)		
				{
					// y indexes tabs. One cell can use up to three entries: a zero-width tab
					// setting the row colour, background or a new main font; then a tab marked nic
					// whose width is skipped as a gap; then the tab that sizes the cell. Cells
					// beyond the tab list get width 0 and keep the last xTab.
					int y = 0;
					int xSize=0;
					string tDane;
			   
		            // The row colour is reset on each call, but mBrush is not and carries into
		            // later rows.
		            mKolor = null;
					float xHeight = 0;
					foreach(string da in prtLine)
					{
						tDane = da.Trim();
						// '~' in a cell becomes a line break, so the text can wrap onto several
						// lines within its column.
						tDane = Regex.Replace(tDane,"~",Environment.NewLine,RegexOptions.IgnoreCase);
						 // Each cell starts from the main font; a tab's own font overrides it for
						 // that cell only.
						 LocalFont = MainFont;
						xSize=0;
					    // zdefiniuj rozmiar tabulatora i czcionke
						if(tabs.Count>y)
						{
							xTab   = (PrintTab)tabs[y++];
							xSize = xTab.xSize;
							if(xTab.tFont != null)
							{
								LocalFont = xTab.tFont;
							}
						    if(xTab.xSize == 0)
							{
								mBrush      = xTab.fBrush;
								mKolor      = xTab.fKolor;
							}
                            // A zero-width tab with a font replaces the main font for the rest of
                            // this row and for later rows, and raises lineHeight to that font's
                            // height; the next tab then sizes this cell.
                            if (xTab.xSize == 0 && xTab.tFont != null)
                            {
                                // nowa czcionka!
                                MainFont = xTab.tFont;
                                xHeight = mFont.GetHeight(g);
                                if (lineHeight < xHeight)
                                {
                                    lineHeight = xHeight;
                                }
                                if (tabs.Count > y)
                                {
                                    xTab = (PrintTab)tabs[y++];
                                    if (xTab.tFont != null)
                                    {
                                        LocalFont = xTab.tFont;
                                    }
                                    xSize = xTab.xSize;
                                }
                            }
							// A tab marked nic is a gap: its width is skipped, and the following
							// tab holds this cell's text.
							if(xTab.Justuj == PrintTab.tStan.nic) 
							{
								xPos     += xSize;
								if(tabs.Count>y)
								{
									xTab = (PrintTab)tabs[y++];
									if(xTab.tFont != null)
									{
										LocalFont = xTab.tFont;
									}
									xSize    = xTab.xSize;
								}
							}
						}
						if(druk)
						{
							PrintDetail(g,tDane,xPos,xSize,yPos);
							xPos += xSize;
						}
						else
						{
							// Measuring skips zero-width cells and Next cells, which are stored
							// rather than drawn on this row. A pending SaveTabs entry at this x
							// counts only the height its text still needs: text 60 high with ySize
							// 40 already covered asks for 20.
							if(xSize>0 && xTab!=null && !xTab.Next)   // tylko jednostronnie
							{
								// sprawdz czy jest juz cos w cache odnoszacego sie do 'X' patrz PrintDetail
								if(SaveTabs.ContainsKey(xPos)) 
								{
									PrintTab xyTab = (PrintTab)SaveTabs[xPos];
									SizeF DataSize1   = g.MeasureString(xyTab.Text,lFont,xSize);
									DataSize1.Height  = DataSize1.Height - xyTab.ySize;
									if(lineHeight < DataSize1.Height)
									{
										lineHeight = DataSize1.Height;
									}
								}
								else
								{
									SizeF DataSize = g.MeasureString(tDane,lFont,xSize);
									if(lineHeight < DataSize.Height)
									{
										    lineHeight = DataSize.Height;
									}
								}
							}
							xPos += xSize;
						}
					}
				}
		#endregion
		#region PrintDetail - Drukowanie detalu
		/// <summary>
		/// Szczegoly drukowania
		/// </summary>
		/// <param name="g"></param>
		/// <param name="dane"></param>
		/// <param name="xPos"></param>
		/// <param name="xSize"></param>
		/// <param name="yPos"></param>
		private void PrintDetail(Graphics g,string dane,int xPos,int xSize,float yPos)
		{ 
			// Cells with a width and a tab are drawn in a rectangle; anything else is drawn
			// unclipped at its point.
			if(xSize >0 && xTab != null)
			{
				float tHeight = lineHeight;
				if(xTab.Next)
				{
					// The first Next cell at this x stores its text and y; each further Next cell
					// at the same x only adds this row's height to the stored ySize, and its own
					// text is not used.
					if(!SaveTabs.ContainsKey(xPos))
					{
						PrintTab saveTab  = new PrintTab(xTab,dane,yPos,lineHeight);
						SaveTabs.Add(xPos,saveTab);
					}
					else
					{
						PrintTab saveTab  = (PrintTab)SaveTabs[xPos];
						saveTab.ySize = saveTab.ySize + lineHeight;
					}
				}
				else
				{
					// sprawdzamy czy nie doszedl kolejny fragment
					if(SaveTabs.ContainsKey(xPos))
					{
						xTab       = (PrintTab)SaveTabs[xPos];
						dane       =  xTab.Text;
						yPos       = xTab.yPos;
						tHeight    = xTab.ySize + lineHeight;
					}
					RectangleF prostokat= new RectangleF(xPos,yPos,xSize,tHeight);
					// Text colour: the cell's own fKolor wins, then the row colour from a
					// zero-width tab, else black.
					Brush kolor = Brushes.Black;
					if(mKolor != null && xTab.fKolor == null)
					{
						kolor = mKolor;
					}
					else if(xTab.fKolor != null)
					{
						kolor = xTab.fKolor;
					}
					// All three alignments run the same steps: background from the cell's fBrush
					// or else the row's mBrush, an optional black frame, then text laid out by the
					// tab's tFormat. Without a tFormat the text is drawn at the point without
					// wrapping.
					switch(xTab.Justuj)
					{
						case PrintTab.tStan.lewo:
							if(xTab.tFormat != null)
							{
								if(mBrush != null && xTab.fBrush == null)
								{
									g.FillRectangle(mBrush,prostokat);
								}
								if(xTab.fBrush != null)
								{
									g.FillRectangle(xTab.fBrush,prostokat);
								}
                                if (xTab.Ramka)
                                {
                                    g.DrawRectangle(Pens.Black, prostokat.X,prostokat.Y,prostokat.Width,prostokat.Height);
                                }
                                g.DrawString(dane, lFont, kolor, prostokat, xTab.tFormat);
							}
							else
							{
                       
								g.DrawString(dane,lFont,kolor,xPos,yPos);
							}
							break;
						case PrintTab.tStan.prawo:
							if(xTab.tFormat != null)
							{
								if(mBrush != null && xTab.fBrush == null)
								{
									g.FillRectangle(mBrush,prostokat);
								}
								if(xTab.fBrush != null)
								{
									g.FillRectangle(xTab.fBrush,prostokat);
								}
                                if (xTab.Ramka)
                                {
                                    g.DrawRectangle(Pens.Black, prostokat.X, prostokat.Y, prostokat.Width, prostokat.Height);
                                }
                                g.DrawString(dane, lFont, kolor, prostokat, xTab.tFormat);
							}
							else
							{
								g.DrawString(dane,lFont,kolor,xPos, yPos);
							}
							break;
						case PrintTab.tStan.centruj:
							if(xTab.tFormat != null)
							{
								if(mBrush != null && xTab.fBrush == null)
								{
									g.FillRectangle(mBrush,prostokat);
								}
								if(xTab.fBrush != null)
								{
									g.FillRectangle(xTab.fBrush,prostokat);
								}
                                if (xTab.Ramka)
                                {
                                    g.DrawRectangle(Pens.Black, prostokat.X, prostokat.Y, prostokat.Width, prostokat.Height);
                                }
								g.DrawString(dane,lFont,kolor,prostokat,xTab.tFormat);
							}
							else
							{
								g.DrawString(dane,lFont,kolor,xPos, yPos);
							}
							break;
						default:
							g.DrawString(dane,lFont,kolor,xPos, yPos);
							break;
					}
					// Removal happens only if xTab has Next set, which in this branch can only be
					// the stored tab taken from SaveTabs.
					if(xTab.Next)
					{
						SaveTabs.Remove(xPos);
					}
				}
			}
			else
			{
				Brush kolor = Brushes.Black;
				if(mKolor != null && xTab.fKolor == null)
				{
					kolor = mKolor;
				}
				else if(xTab != null && xTab.fKolor != null)
				{
					kolor = xTab.fKolor;
				}
				g.DrawString(dane,lFont,kolor,xPos,yPos);
			}
		}
		#endregion
		#region PrintRasterLine - drukowanie macierzy punktow
		/// <summary>
		/// drukowanie macierzy punktow
		/// </summary>
		/// <param name="druk"> true-druk, false - szukaj tla </param>
		/// <param name="Dane"> tresc drukowania </param>
		/// <param name="g"> graphics </param>
		/// <param name="xPos"> pozycja x poczatkowa </param>
		/// <param name="yPos"> pozycja y poczatkowa </param>
		private void PrintRasterLine(bool druk,string Dane, Graphics g,int xPos,float yPos)
		{
			// Prints the line as a fixed grid: the text is split at '<' and '>', so tag bodies and
			// plain text alternate, and each plain character gets its own cell charWidth wide and
			// lineHeight high, centred by tFormat. With mFont size 10, charWidth is int(11.5) =
			// 11, so 'AB' at x 50 puts A at 50 and B at 61.
			SizeF ss;
			float kZn   = 1.15F;
			float xStep = dStep;
			// przelicz wysokosc wiersza
			ss         = g.MeasureString("W",mFont,20);
			lineHeight = ss.Height * dStep / 10;
			charWidth  = (int)(mFont.Size*kZn);

			string[]       tabMem,tf;
			char[]         prtTest=new char[2]{'>','<'};
			char[]         tfTest = new char[]{'=',',',';'};
			tabMem        = Dane.Split(prtTest);
			string xTest  ="start";
		    foreach(string ks in tabMem)
			{
				// Only bodies starting with F=, S= or D= are commands; any other piece, including
				// an unrecognised tag body, is drawn as text in the drawing pass.
				if(Regex.IsMatch(ks,"^F=|^S=|^D=",RegexOptions.IgnoreCase))
				{
					// Tokens split on '=', ',' and ';' drive a small state machine: F takes name,
					// size, then style; S takes a style; D takes a step. 'F=Courier New,12,B' sets
					// Courier New, size 12 and bold; tokens after the style or step are ignored.
					tf = ks.Split(tfTest);
					xTest = "start";
					foreach(string x in tf)
					{
						string xx = x.ToUpper();
						switch(xTest)
						{
							case "start":
                                switch(xx)
								{
									case "F":
										xTest = "font";
										break;
									case "S":
										xTest = "fStyle";
										break;
									case "D":
										xTest = "Step";
										break;
								}
								break;
							case "font":
								xTest = "fSize";
								FontName       = x;
								break;
							case "fSize":
								xTest = "fStyle";
								// A non-numeric size throws, which ends the page with the error
								// message in OnPrintPage.
								FontSize       = int.Parse(x);
								break;
							case "fStyle":
								switch(xx)
								{
									case "B":
									case "BOLD":
										FontStyle  = FontStyle.Bold;
										break;
									case "I":
									case "ITALIC":
										FontStyle  = FontStyle.Italic;
										break;
									case "N":
									case "REGULAR":
										FontStyle  = FontStyle.Regular;
										break;
									case "S":
									case "STRIKEOUT":
										FontStyle  = FontStyle.Strikeout;
										break;
									case "U":
									case "UNDERLINE":
										FontStyle  = FontStyle.Underline;
										break;
									default:
										FontStyle  = FontStyle.Regular;
										break;
								}
								xTest = "stop";
								break;
							// The step goes into dStep only while drawing, so it persists for
							// later lines and pages; the measuring pass keeps it in the local
							// xStep.
							case "Step":
								xTest = "stop";
								if(druk)
								{
									dStep = float.Parse(x);
								}
								else
								{
									xStep = float.Parse(x);
								}
								break;
							default:
								xTest = "stop";
								break;
						}
						// After every token, including the selector letter, the font is rebuilt
						// from the current fields and lineHeight is raised to its scaled height:
						// mFont and charWidth while drawing, lFont while measuring. The name, size
						// and style fields persist across lines.
						if(druk)
						{
 							if(FontSize>0 && FontName.Length>0)
							{
                                if (mFont != null)
                                {
                                    mFont.Dispose();
                                }
								mFont = new Font(FontName,FontSize,FontStyle);
 
								
							}
							SizeF p    = g.MeasureString("W",mFont,20);
							float pH  = p.Height * dStep / 10;
							if(lineHeight < pH)
							{
								lineHeight = pH;
							}
							charWidth  = (int)(mFont.Size*kZn);
						}
						else
						{
							if(FontSize>0 && FontName.Length>0)
							{
                                if (lFont != null)
                                {
                                    lFont.Dispose();
                                }
								lFont = new Font(FontName,FontSize,FontStyle);
                                
							}
							SizeF pp   = g.MeasureString("W",lFont,20);
							float pHH  = pp.Height * xStep / 10;
							if(lineHeight < pHH)
							{
								lineHeight = pHH;
							}
						}
					}
				}
				else if(druk)
				{
					int max=ks.Length;
					int i=0;
					while(i<max)
					{   
						string xtest = ""+ks[i++];
                        RectangleF xy = new RectangleF(xPos,yPos,charWidth,lineHeight);
                        g.DrawString(xtest, mFont, Brushes.Black, xy, tFormat);
						xPos  += charWidth;
					}
				}
			}
		}
		#endregion
		}
}
