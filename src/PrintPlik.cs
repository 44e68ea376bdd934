/*
 * Detects what kind of print job a report file holds and hands it to the matching printer class.
 * GetStartLine reads the first non-empty line among the first eleven and sets _TypRaportu from the
 * markers it finds; Run needs a file name and then dispatches on that kind. prn and dos jobs go
 * through the Windows Forms preview or print dialog, while pdf, task, plik and lpt jobs are built,
 * checked with IamOk and told to print.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Drawing.Layout;


namespace LorleTix
{
  public class PrintPlik
  {
		#region Constructors

    public PrintPlik()
    {
    }

		public PrintPlik(string plik)
		{
      _plik = plik;
		}

    #endregion

    string _plik = "";
    /// <summary>
    /// Job kind set by GetStartLine; its starting value "nic" matches no case in Run, so nothing is
    /// printed.
    /// </summary>
    public string _TypRaportu = "";
    string _StartLine = "";
    /// <summary>
    /// The caller's window option; when it contains MAX the preview window opens maximised.
    /// </summary>
    string _Size = "";

    public string Plik
    {
      get
      {
        return _plik;
      }
      set
      {
        _plik = value;
      }
    }
    
    /// <summary>
    /// Does nothing for an empty file name. Any exception from detection or printing is caught and
    /// shown together with the file name, so callers never see it.
    /// </summary>
    public void Run(string mySize)
    {
      if (_plik.Length == 0)
        return;

      _Size = mySize;

      try
      {
        if (GetStartLine() == true)
        {
          switch (_TypRaportu)
          {
            case "dos":
              PrintDos(_plik, _StartLine);
              break;
            case "prn":
              PrintPrn();
              break;
            case "task":
              PrintTask();
              break;
            case "pdf":
              PrintPDF();
              break;
            case "plik":
              KonwersjaPliku();
              break;
            case "lpt":
              PrintLpt();
              break;
          }
        }
      }
      catch(Exception exAll)
      {
        MessageBox.Show("Błąd druku pliku:\n" + _plik + "\n" + exAll.Message);
      }
    }

    /// <summary>
    /// Returns false when the file is missing, empty or unreadable, or has no usable start line.
    /// </summary>
    public bool GetStartLine()
    {
      _TypRaportu = "nic";
      try
      {
        FileInfo fi = new FileInfo(_plik);
        if (fi.Exists)
        {
          if (fi.Length == 0)
            return false;
        }
        else
        return false;
      }
      catch
      {
        return false;
      }

      StreamReader sr = null;
      try
      {
        sr = new StreamReader(_plik,
            Encoding.Default);
        _StartLine = "";
        int i;
        // Reads at most 11 lines, stopping at the first non-empty one. If the file ends first,
        // ReadLine returns null and the next Length check throws; if all 11 lines are empty,
        // _StartLine[0] below throws; both cases end in the catch and return false.
        for (i = 0; _StartLine.Length == 0 && i <= 10; i++)
        {
          _StartLine = sr.ReadLine();
        }

        Match match;

        // Markers are tested in the order <PLIK>, <PDF>, <INIT>, <TASK>, <LPT1>–<LPT9>, so a line
        // with both <PDF> and <INIT> is a pdf job. Without any marker, a leading ESC character
        // means an lpt job and anything else a dos job.
        match = Regex.Match(_StartLine, @"<PLIK>",
          RegexOptions.IgnoreCase);
        if (match.Success == true)
        {
          _TypRaportu = "plik";
        }
        else
        {
          match = Regex.Match(_StartLine, @"<PDF>",
            RegexOptions.IgnoreCase);
          if (match.Success == true)
          {
            _TypRaportu = "pdf";
          }
          else
          {
            match = Regex.Match(_StartLine, @"<INIT>",
              RegexOptions.IgnoreCase);
            if (match.Success == true)
            {
              _TypRaportu = "prn";
            }
            else
            {
              match = Regex.Match(_StartLine, @"<TASK>",
                RegexOptions.IgnoreCase);
              if (match.Success == true)
              {
                _TypRaportu = "task";
              }
              else
              {
                match = Regex.Match(_StartLine, @"<LPT([1-9])>",
                  RegexOptions.IgnoreCase);
                if (match.Success == true)
                {
                  _TypRaportu = "lpt";
                }
                else
                {
                  if (_StartLine[0] == (char)27)
                  {
                    _TypRaportu = "lpt";
                  }
                  else
                  {
                    _TypRaportu = "dos";
                  }
                }
              }
            }
          }
        }

        sr.DiscardBufferedData();
        sr.BaseStream.Seek(0, SeekOrigin.Begin);
        sr.Close();
      }
      catch
      {
        if (sr != null)
          sr.Close();
        return false;
      }
      return true;
    }


    bool PrintPrn()
    {
      // The current time is added as the <data> constant before the template is read, and the
      // start line comes from this reader rather than from GetStartLine.
      MainRap r = new MainRap();
      r.AddConst("<data>",DateTime.Now);
      r.CzytajSzablon(_plik);
      _StartLine=r.StartLine;
      PrintPRN pr = new PrintPRN(_StartLine);
      // The report and the printer object are linked both ways before any page is laid out.
      pr.Presenter = r;
      r.Printer = pr;
      if (pr.IamOk==false)
      {
        pr.Dispose();
        return false;
      }

      // The allowed range is 1 to IleStron, with only page 1 preselected.
      pr.PrinterSettings.FromPage = 1;
      pr.PrinterSettings.MinimumPage = 1;
      pr.PrinterSettings.MaximumPage = pr.IleStron;
      pr.PrinterSettings.ToPage = 1;

      // TylkoPodglad shows only the preview; otherwise RunPrintDialog decides between asking the
      // user and printing at once, and cancelling the dialog prints nothing.
      if (pr.TylkoPodglad)
      {
        PrintPreviewDialog ppd = new PrintPreviewDialog();
        ppd.Document = pr;
        if (pr.Zoom > 0)
          ppd.PrintPreviewControl.Zoom = pr.Zoom;
        
        if (PrintLib.boolParam(_Size, @"MAX"))
          ppd.WindowState = System.Windows.Forms.FormWindowState.Maximized;

        ppd.ShowDialog();
        ppd.Dispose();
      }
      else
      {
        if (pr.RunPrintDialog)
        {
          PrintDialog pd = new PrintDialog();
          pd.AllowSomePages = true;
          pd.AllowSelection = true;
          pd.Document = pr;
          if(pd.ShowDialog() == DialogResult.OK) 
          {
            pr.Print();
          }
        }
        else
        {
          pr.Print();
        }
      }
      pr.Dispose();
      return true;
    }


    /// <summary>
    /// Same flow as PrintPrn, but the object is built from the file and the start line found by
    /// GetStartLine.
    /// </summary>
    bool PrintDos(string plik, string StartLine)
    {
      PrintDOS pd = new PrintDOS(plik, StartLine);
      if (pd.IamOk==false)
      {
        pd.Dispose();
        return false;
      }

      pd.PrinterSettings.FromPage = 1;
      pd.PrinterSettings.MinimumPage = 1;
      pd.PrinterSettings.MaximumPage = pd.IleStron;
      pd.PrinterSettings.ToPage = 1;

      if (pd.TylkoPodglad)
      {
        PrintPreviewDialog ppd = new PrintPreviewDialog();
        ppd.Document = pd;
        if (pd.Zoom > 0)
          ppd.PrintPreviewControl.Zoom = pd.Zoom;
        
        if (PrintLib.boolParam(_Size, @"MAX"))
          ppd.WindowState = System.Windows.Forms.FormWindowState.Maximized;

        ppd.ShowDialog();
        ppd.Dispose();
      }
      else
      {
        if (pd.RunPrintDialog)
        {
          PrintDialog pdlg = new PrintDialog();
          pdlg.AllowSomePages = true;
          pdlg.AllowSelection = true;
          pdlg.Document = pd;
          if(pdlg.ShowDialog() == DialogResult.OK) 
          {
            pd.Print();
          }
        }
        else
        {
          pd.Print();
        }
      }
      pd.Dispose();
      return true;

    }

    /// <summary>
    /// pdf, task, plik and lpt jobs use no dialog here: each object is built, checked with IamOk,
    /// and then handles its own output in Print.
    /// </summary>
    bool PrintPDF()
    {
      LorleTix.PrintPDF pdf = new PrintPDF(_plik, _StartLine);
      if (pdf.IamOk==false)
      {
        return false;
      }
      pdf.Print();
      return true;
    }

    bool PrintTask()
    {
      PrintTask p = new PrintTask(_plik);
      if (p.IamOk==false)
      {
        return false;
      }
      p.Print();
      return true;
    }

    bool KonwersjaPliku()
    {
      PlikKonwersja p = new PlikKonwersja(_plik, _StartLine);
      if (p.IamOk==false)
      {
        return false;
      }
      p.Print();
      return true;
    }

    bool PrintLpt()
    {
      PrintLpt p = new PrintLpt(_plik, _StartLine);
      if (p.IamOk==false)
      {
        return false;
      }
      p.Print();
      return true;
    }
  }
}
