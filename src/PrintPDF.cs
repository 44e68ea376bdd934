/*
 * Turns a plain-text drawing script into a PDF and then previews or prints it. The constructor
 * checks the script file and reads options from its start line: template and output names,
 * printer, grid, orientation and margins. Print reads the script line by line, parses each line's
 * fields and draws text, boxes and lines on the current page. NewPage starts every page, copying
 * template pages in order when a template is given. The gfx, tf and state fields belong to the
 * page made by the latest NewPage call, and margins are applied by restoring the saved
 * untransformed state and translating again.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;


using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Printing;
using PdfSharp.Pdf.IO;


namespace LorleTix
{
    public class PrintPDF
    {
    #region Constructors

    /// <summary>
    /// Cleared when the script file is missing or empty; IamOk exposes it so callers can skip
    /// Print.
    /// </summary>
    bool mOk;
    // PDFsharp 6 finds no fonts outside Windows; the package's failsafe resolver is the fallback.
    static PrintPDF()
    {
      PdfSharp.Fonts.GlobalFontSettings.FallbackFontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
    }

    public PrintPDF()
    {
    }

    /// <summary>
    /// mPlik is the script path; sr is the reader that Print opens over it.
    /// </summary>
    string mPlik;
    bool myPodglad;
    StreamReader sr;

    /// <summary>
    /// Margin values set from &lt;LEFT=&gt;, &lt;RIGHT=&gt;, &lt;TOP=&gt; and &lt;BOTTOM=&gt; on
    /// the start line or on later script lines; _Left and _Top move the drawing origin through
    /// TranslateTransform.
    /// </summary>
    double _Left;
    double _Right;
    double _Top;
    double _Bottom;

    /// <summary>
    /// Applied to every page NewPage creates; a &lt;POZIOM&gt; or &lt;PION&gt; tag on an EJECT line
    /// changes it for that page and the following ones.
    /// </summary>
    PdfSharp.PageOrientation _Orientation;
     
    /// <summary>
    /// Returns early with mOk false when the file is absent or empty, leaving every option at its
    /// default.
    /// </summary>
    public PrintPDF(string plik, string StartLine)
    {
      mOk = true;
      mPlik = plik;

      FileInfo f = new FileInfo(mPlik);
      if (f.Exists)
      {
        if (f.Length == 0)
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

      // The greedy capture runs to the last ".pdf>" on the line, so the loop peels it down:
      // "<READ=a.pdf> <WRITE=b.pdf>" first captures "a.pdf> <WRITE=b", then "a", which no longer
      // matches, so ".pdf" is appended to give "a.pdf".
      Match match = Regex.Match(StartLine,
        @"<READ=(.+)\.pdf>", RegexOptions.IgnoreCase);
      while (match.Success)
      {
        _ReadPDF = match.Groups[1].Value;

        match = Regex.Match(_ReadPDF,
          @"(.+)\.pdf>", RegexOptions.IgnoreCase);
        // Any READ tag means the output pages are built on top of template pages.
        _mamWzorzec = true;
        if (!match.Success)
          _ReadPDF += ".pdf";
      }

      // Same peeling as for READ; without a WRITE tag the output stays tmp.pdf.
      match = Regex.Match(StartLine,
        @"<WRITE=(.+)\.pdf>", RegexOptions.IgnoreCase);
      while (match.Success)
      {
        _WritePDF = match.Groups[1].Value;

        match = Regex.Match(_WritePDF,
          @"(.+)\.pdf>", RegexOptions.IgnoreCase);
        if (!match.Success)
          _WritePDF += ".pdf";
      }

      _siatka = PrintLib.boolParam(StartLine, @"<SIATKA>");

      // Peels trailing ">" pieces the same way: "<AcrobatPath=C:\x.exe> <Printer=P>" captures
      // "C:\x.exe> <Printer=P", then "C:\x.exe", which has no ">" left.
      match = Regex.Match(StartLine,
        @"<AcrobatPath=(.+)>", RegexOptions.IgnoreCase);
      if (match.Success == true)
      {
        string nazwa = "";
        while (match.Success)
        {
          nazwa = match.Groups[1].Value;

          match = Regex.Match(nazwa,
            @"(.+)>", RegexOptions.IgnoreCase);
        }
        _AcrobatPath = nazwa;
      }

      // A named printer is extracted like the Acrobat path; a bare printer tag falls back to the
      // system default printer.
      match = Regex.Match(StartLine,
        @"<Printer=(.+)>", RegexOptions.IgnoreCase);
      if (match.Success == true)
      {
        string nazwa = "";
        while (match.Success)
        {
          nazwa = match.Groups[1].Value;

          match = Regex.Match(nazwa,
            @"(.+)>", RegexOptions.IgnoreCase);
        }
        _PrinterName = nazwa;
      }
      else
      {
        match = Regex.Match(StartLine,
          @"<Printer>|<Print>|<Drukuj>|<Drukarka>", RegexOptions.IgnoreCase);
        if (match.Success == true)
        {
          // A new PrinterSettings starts out on the default printer, so its name is taken from
          // there.
          PrinterSettings ps = new PrinterSettings();
          _PrinterName = ps.PrinterName;
        }
      }

      myPodglad = PrintLib.boolParam(StartLine, @"<PODGLĄD>|<PODGLAD>|<TEST>");

      if (PrintLib.boolParam(StartLine, @"<POZIOM>"))
        _Orientation = PdfSharp.PageOrientation.Landscape;
      // Checked after <POZIOM>, so <PION> wins when a line has both.
      if (PrintLib.boolParam(StartLine, @"<PION>"))
        _Orientation = PdfSharp.PageOrientation.Portrait;

      // Each margin is read only when its tag is present; otherwise it keeps the double default of
      // zero.
      if (PrintLib.boolParam(StartLine, @"<LEFT="))
        _Left = PrintLib.intParam(StartLine, @"<LEFT=([0-9]+)>");

      if (PrintLib.boolParam(StartLine, @"<RIGHT="))
        _Right = PrintLib.intParam(StartLine, @"<RIGHT=([0-9]+)>");

      if (PrintLib.boolParam(StartLine, @"<TOP="))
        _Top = PrintLib.intParam(StartLine, @"<TOP=([0-9]+)>");

      if (PrintLib.boolParam(StartLine, @"<BOTTOM="))
        _Bottom = PrintLib.intParam(StartLine, @"<BOTTOM=([0-9]+)>");
    }

    public bool IamOk
    {
      get  
      {
        return mOk;
      }
    }

    #endregion

    /// <summary>
    /// Output and template paths are used as given, so relative names resolve against the current
    /// directory.
    /// </summary>
    private string _ReadPDF = "";
    private string _WritePDF = "tmp.pdf";
    private string _AcrobatPath = "";
    private string _PrinterName = "";

    /// <summary>
    /// _mamWzorzec marks a template given by READ; _siatka asks for a grid on every page.
    /// </summary>
    private bool _mamWzorzec;
    private bool _siatka;
    private PdfDocument _wzorzecPDF;
    private PdfDocument _documentPDF;

    /// <summary>
    /// Drawing objects for the current page, all replaced by NewPage; state is the untransformed
    /// snapshot restored before each new margin translation.
    /// </summary>
    private XGraphics gfx;
    private XTextFormatter tf;
    private XGraphicsState state;

    private void Siatka()
    {
      // szybka siatka

      XFont fontS = new XFont("Times New Roman",5,XFontStyleEx.Bold);
      gfx.Restore(state);
      state = gfx.Save();
       gfx.TranslateTransform(0,0);

      double X = 0;
      double Y = 0;
      for (int i=0; i<90; i++)
      {
        gfx.DrawLine(XPens.DarkGreen, 0, i*10, 600, i*10);
        Y=( (i+1) * 10);
        gfx.DrawString(Y.ToString(), fontS, XBrushes.Black, 1, Y-1);
      }

      for (int i=0; i<60; i++)
      {
        gfx.DrawLine(XPens.DarkGreen, i*10, 0, i*10, 900);
        X=( (i+1) * 10);
        gfx.DrawString(X.ToString(), fontS, XBrushes.Black, X+1, 5);
      }


      gfx.Restore(state);
      state = gfx.Save();

    }

    /// <summary>
    /// Index of the next template page NewPage will copy.
    /// </summary>
    private int _iPage = 0;

    /// <summary>
    /// Builds the whole document in one pass over the script, then saves it and previews or prints
    /// it. The template must be opened before the first NewPage call, which copies its first page.
    /// </summary>
    public void Print()
    {

      if (_mamWzorzec)
      {
        _wzorzecPDF = PdfReader.Open(_ReadPDF, PdfDocumentOpenMode.Import);
      }
      sr = new StreamReader(mPlik,
        Encoding.Default);

      bool czyEND = false;

      Match match;

      double x11 = 0;
      double y11 = 0;

      double DX = 0;
      double DY = 0;
      double KX = 0;
      double KY = 0;
      string just = "L";

      string sTXT="";
      int iLine=0;
      int iRect=0;

      _documentPDF = new PdfDocument();


      // The first page exists before any script line is read, so drawing before any EJECT lands on
      // it, offset by the start-line margins.
      PdfPage page = NewPage();
      page.Orientation = _Orientation;
      gfx.TranslateTransform(_Left,_Top);

      // Create a font
      XPdfFontOptions unicode = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default);
      XFont fontN1 = new XFont("Verdana", 20, XFontStyleEx.Bold, unicode);
      XFont fontN2 = new XFont("Times New Roman", 14, XFontStyleEx.Bold, unicode);
      XFont fontN3 = new XFont("Times New Roman", 14, XFontStyleEx.Regular, unicode);
      XFont fontN4 = new XFont("Times New Roman", 14, XFontStyleEx.BoldItalic, unicode);

      // 14-point bold Times is each line's default; F=n swaps in bold Times of size n for that
      // line only.
      XFont font = fontN2;

      XStringFormat format = new XStringFormat();

      try
      {
        string line;
        while ((line = sr.ReadLine()) != null)
        {
          // Every field is reset for each line, so a line draws only what it names; margins,
          // orientation and the current page persist between lines.
          x11 = 0;
          y11 = 0;
          DX = 0;
          DY = 0;
          KX = 0;
          KY = 0;
          just = "L";
          sTXT="";
          iLine=0;
          iRect=0;
          int iFont = 0;
          font = fontN2;

          // Empty lines and lines starting with # are skipped, and so is any line with <PDF>, the
          // start line already read by the constructor.
          if (line.Length > 0 && line[0] != '#')
          {
            if (!Regex.IsMatch(line,
              @"<PDF>", RegexOptions.IgnoreCase))
            {
              if (Regex.IsMatch(line,
                @"<END>|<KONIEC>", RegexOptions.IgnoreCase))
              {
                // END saves at once and stops reading, so later lines are ignored; czyEND prevents
                // the second save below.
                czyEND = true;
                _documentPDF.Save(_WritePDF);
                break;

              }
              else
              {
                // The orientation tags are read before NewPage so that they apply to the page this
                // EJECT starts; the new graphics get the margin offset again.
                if (Regex.IsMatch(line,
                  @"<EJECT>|@EJECT",
                  RegexOptions.IgnoreCase))
                {
                  if (PrintLib.boolParam(line, @"<POZIOM>"))
                    _Orientation = PdfSharp.PageOrientation.Landscape;
                  if (PrintLib.boolParam(line, @"<PION>"))
                    _Orientation = PdfSharp.PageOrientation.Portrait;

                  page = NewPage();
                  page.Orientation = _Orientation;
                  gfx.Restore(state);
                  state = gfx.Save();
      						gfx.TranslateTransform(_Left,_Top);
                }
                else
                {
                  // Restoring the untransformed state before translating makes the new margin
                  // replace the old one instead of adding to it: LEFT=20 followed by LEFT=30 puts
                  // the origin at 30, not 50, for the rest of the page and later pages.
                  if (PrintLib.boolParam(line, @"<LEFT="))
                  {
                    _Left = PrintLib.intParam(line, @"<LEFT=([0-9]+)>");
                    gfx.Restore(state);
                    state = gfx.Save();
        						gfx.TranslateTransform(_Left,_Top);
                  }

                  match = Regex.Match(line, @"<RIGHT=([0-9]+)>", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    _Right= Int32.Parse(match.Groups[1].Value);   

                  if (PrintLib.boolParam(line, @"<TOP="))
                  {
                    _Top = PrintLib.intParam(line, @"<TOP=([0-9]+)>");
                    gfx.Restore(state);
                    state = gfx.Save();
        						gfx.TranslateTransform(_Left,_Top);
                  }

                  match = Regex.Match(line, @"<BOTTOM=([0-9]+)>", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    _Bottom = Int32.Parse(match.Groups[1].Value);   

                  // Field patterns require whitespace after the number, so a value at the very end
                  // of a line is not read; "F=12 " sets a 12-point font.
                  match = Regex.Match(line, @"F=([0-9]+)\s+", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                  {
                    iFont = Int32.Parse(match.Groups[1].Value); 
                	  font = new XFont("Times New Roman",iFont,XFontStyleEx.Bold, unicode);
                  }

                  // The \b keeps X= from matching inside DX= or KX=, since no word boundary falls
                  // between two letters.
                  match = Regex.Match(line,
                    @"\bX=([0-9]+)\s+", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    x11=Double.Parse(match.Groups[1].Value);

                  match = Regex.Match(line,
                    @"\bY=([0-9]+)\s+", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    y11=Double.Parse(match.Groups[1].Value);

                  match = Regex.Match(line,
                    @"DX=([0-9]+)\s+", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    DX=Double.Parse(match.Groups[1].Value);

                  match = Regex.Match(line,
                    @"DY=([0-9]+)\s+", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    DY=Double.Parse(match.Groups[1].Value);

                  // KX is an absolute end coordinate: X=100 KX=250 gives DX=150, overriding any
                  // DX= on the line.
                  match = Regex.Match(line,
                    @"KX=([0-9]+)\s+", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                  {
                    KX=Double.Parse(match.Groups[1].Value);
                    DX = KX - x11;
                  }

                  match = Regex.Match(line, @"KY=([0-9]+)\s+",
                    RegexOptions.IgnoreCase);
                  if (match.Success == true)
                  {
                    KY=Double.Parse(match.Groups[1].Value);
                    DY = KY - y11;
                  }

                  // A lone L, P or C just before TXT= is matched later and so overrides J=; P
                  // means right alignment, C centre, anything else left.
                  match = Regex.Match(line, @"J=([LPC])\s+",
                    RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    just= match.Groups[1].Value;

                  match = Regex.Match(line, @"\s+([LPC])\s+TXT=",
                    RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    just= match.Groups[1].Value;

                  // LINIA= is read after LINE=, so it wins when both appear; RAMKA= likewise wins
                  // over RECT=.
                  match = Regex.Match(line,
                    @"LINE=([0-9]+)", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    iLine=Int32.Parse(match.Groups[1].Value);
                  match = Regex.Match(line,
                    @"LINIA=([0-9]+)", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    iLine=Int32.Parse(match.Groups[1].Value);

                  match = Regex.Match(line,
                    @"RECT=([0-9]+)", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    iRect=Int32.Parse(match.Groups[1].Value);

                  match = Regex.Match(line,
                    @"RAMKA=([0-9]+)", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                    iRect=Int32.Parse(match.Groups[1].Value);

                  // TXT= takes the rest of the line, so any fields after it become part of the
                  // text; the two characters backslash and n become a line break.
                  match = Regex.Match(line,
                    @"TXT=(.+)", RegexOptions.IgnoreCase);
                  if (match.Success == true)
                  {
                    sTXT=(match.Groups[1].Value);
                    sTXT = sTXT.Replace(@"\n", "\n");
                  }

                  if (sTXT.Length > 0)
                  {
                    // With both sizes positive the text wraps inside a box whose bottom edge is at
                    // Y: X=10 Y=100 DX=200 DY=30 gives the box from (10,70) to (210,100).
                    // Otherwise the text is drawn at the point (X, Y) without wrapping.
                    if (DX>0 && DY>0)
                    {
                      XRect rectX11 = new XRect(x11,y11-DY,DX,DY);
                      if (just == "C")
                      {
                        tf.Alignment = XParagraphAlignment.Center;
                        tf.DrawString(sTXT, font, XBrushes.Black, rectX11, XStringFormats.TopLeft);
                      }
                      else if (just == "P")
                      {
                        tf.Alignment = XParagraphAlignment.Right;
                        tf.DrawString(sTXT, font, XBrushes.Black, rectX11, XStringFormats.TopLeft);
                      }
                      else
                      {
                        tf.Alignment = XParagraphAlignment.Left;
                        tf.DrawString(sTXT, font, XBrushes.Black, rectX11, XStringFormats.TopLeft);
                      }
                    }
                    else
                      gfx.DrawString(sTXT,font,XBrushes.Black,x11,y11);
                  }

                  // Uses the same box as wrapped text and is drawn when either size is positive,
                  // so DY=0 gives a flat rectangle.
                  if (iRect>0)
                  {
                    if (DX>0 || DY>0)
                      gfx.DrawRectangle(XPens.Black,x11,y11-DY,DX,DY);
                  }

                  // The line runs from (X, Y) to (X+DX, Y+DY), so a positive DY goes down the page
                  // while the box above extends up: X=10 Y=100 DY=30 draws from (10,100) to
                  // (10,130).
                  if (iLine>0)
                  {
                    if (DX>0 || DY>0)
                      gfx.DrawLine(XPens.Black,x11,y11,x11+DX,y11+DY);
                  }
                }
              }
            }
          }
        }
      }
      finally
      {
        // Closes the reader even when parsing or drawing throws; the exception still reaches the
        // caller.
        sr.Close();
      }

      // Saves when the file has no END line.
      if (!czyEND)
      {
        _documentPDF.Save(_WritePDF);
      }
      if (myPodglad)
      {
        Process.Start(_WritePDF);
      }
      else
      {
        // Path.Combine leaves a rooted output name unchanged and otherwise prefixes the current
        // directory.
        if (_AcrobatPath.Length > 0
          && _PrinterName.Length > 0)
        {
          string s1 = _WritePDF;
          s1 = Path.Combine(Directory.GetCurrentDirectory(),s1);

          // Set adobe reader path in PdfFilePrinter class
          PdfFilePrinter.AdobeReaderPath = _AcrobatPath;

          // Create PdfFilePrinter object and pass pdf file path with printer name
          PdfFilePrinter printer = new PdfFilePrinter(s1, _PrinterName);

          try
          {
            // print pdf
            printer.Print();
          }
          catch (Exception e)
          {
            MessageBox.Show("Błąd wydruku PDF: " + e.Message);
          }
        }
        else if (_PrinterName.Length > 0)
        {
          // With a printer but no Acrobat path, the program registered to open .pdf files is run
          // with print switches; quotes are stripped so the file and printer names each stay one
          // quoted argument. Without a printer nothing is printed and the saved file is the only
          // result.
          string s1 = FileAssociation.GetExecFileAssociatedToExtension(".pdf", "open");
          if (s1 != null)
          {
            string s2 = _WritePDF;
            s2 = Path.Combine(Directory.GetCurrentDirectory(),s2);
            try
            {
              Process.Start(s1, "/N /s /o /h /T \"" + s2.Replace("\"", "") + "\" \"" + _PrinterName.Replace("\"", "") + "\"");
            }
            catch (Exception e)
            {
              MessageBox.Show("Błąd wydruku PDF: " + e.Message
                + "\nProgran: " + s1
                + "\nPlik: " + s2 
                + "\nDrukarka: " + _PrinterName);
            }
          }
        }

      }
    }

    /// <summary>
    /// Adds the next page: a copy of template page _iPage while template pages remain, blank pages
    /// after that, with the counter advancing in both cases. It then replaces gfx, tf and state for
    /// that page and draws the grid when &lt;SIATKA&gt; was given.
    /// </summary>
    PdfPage NewPage()
    {
      PdfPage page1;
      if (_mamWzorzec)
      {
        if (_iPage < _wzorzecPDF.PageCount)
        {
          page1 = _documentPDF.AddPage(_wzorzecPDF.Pages[_iPage]);
        }
        else
        {
          page1 = _documentPDF.AddPage();
        }
        _iPage++;
      }
      else
      {
        page1 = _documentPDF.AddPage();
      }

      // PDFsharp 6 takes the page size here, so the orientation goes first.
      page1.Orientation = _Orientation;
      gfx = XGraphics.FromPdfPage(page1);
      tf = new XTextFormatter(gfx);
      state = gfx.Save();
      
      if (_siatka)
        Siatka();


      return page1;

    }
  }
}
