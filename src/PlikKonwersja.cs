/*
 * Copies a text file to an output file while pulling out the lines that carry <COPY>, <MOVE> or
 * <DEL> commands, then carries out those file operations after both files are closed. The
 * constructor checks that the source exists and is not empty, and reads the output path and
 * encoding from a start line. Print does the copying and the file operations in one call. CopyData
 * holds one parsed command.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using LorleTix;

namespace LorleTix
{
    public class PlikKonwersja
    {
        /// <summary>
        /// True only when the source file exists and has nonzero length; exposed through IamOk.
        /// </summary>
        private bool mOk = false;
        private string mPlik = null;
        private StreamReader sr = null;

        private String _WritePlik = "tmp.txt";
        private String PlCoding = "";

        public PlikKonwersja()
        { 
        }
        public PlikKonwersja(String plik, String StartLine)
        {
            mOk = true;
            mPlik = plik;
            FileInfo fi = new FileInfo(mPlik);
            if (fi.Exists)
            {
                if (fi.Length == 0)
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
            // Options are read from the start line as tags. For example, <WRITE=out.txt><PL=utf8>
            // sends the output to out.txt and sets the encoding key to UTF8. Without them the
            // output goes to tmp.txt.
            Match ma = Regex.Match(StartLine, @"<WRITE=(.+?)>", RegexOptions.IgnoreCase);
            if (ma.Success) _WritePlik = ma.Groups[1].Value;

            ma = Regex.Match(StartLine, @"<PL=(.+?)>", RegexOptions.IgnoreCase);
            if (ma.Success) { PlCoding = ma.Groups[1].Value; PlCoding = PlCoding.ToUpper(); }
        }

        public bool IamOk
        {
            get { return mOk; }
        }

        public void Print()
        {
            List<CopyData> pliki = new List<CopyData>();

            StreamWriter sw;
            // UTF8 and ASCII select those encodings. WIN, any other key and a missing key all fall
            // back to Encoding.Default. The input is read with Encoding.Default regardless of the
            // key.
            if (PlCoding == "UTF8") 
                sw = new StreamWriter(_WritePlik, false, System.Text.Encoding.UTF8);
            else if (PlCoding == "WIN") 
                sw = new StreamWriter(_WritePlik, false, System.Text.Encoding.Default);
            else if (PlCoding == "ASCII") 
                sw = new StreamWriter(_WritePlik, false, System.Text.Encoding.ASCII);
            else
                sw = new StreamWriter(_WritePlik, false, System.Text.Encoding.Default);
            sr = new StreamReader(mPlik, System.Text.Encoding.Default);
            String line;
            int flg = 0;
            try
            {
                while ((line = sr.ReadLine()) != null)
                {
                    Match ma = Regex.Match(line, @"<COPY>|<MOVE>|<DEL>", RegexOptions.IgnoreCase);
                    if (ma.Success)
                    {
                        CopyData.Task zad = CopyData.Task.nic;
                        String from = "";
                        String to = "";
                        bool wr = false;

                        // The three checks run in order and each overrides the previous one, so a
                        // line holding several commands ends up as DEL over MOVE over COPY.
                        ma = Regex.Match(line, @"<COPY>", RegexOptions.IgnoreCase);
                        if (ma.Success) zad = CopyData.Task.copy;
                        ma = Regex.Match(line, @"<MOVE>", RegexOptions.IgnoreCase);
                        if (ma.Success) zad = CopyData.Task.move;
                        ma = Regex.Match(line, @"<DEL>", RegexOptions.IgnoreCase);
                        if (ma.Success) zad = CopyData.Task.del;

                        ma = Regex.Match(line, @"<FROM=(.+?)>", RegexOptions.IgnoreCase);
                        if (ma.Success) from = ma.Groups[1].Value;
                        ma = Regex.Match(line, @"<TO=(.+?)>", RegexOptions.IgnoreCase);
                        if (ma.Success) to = ma.Groups[1].Value;
                        
                        // Any of the three tag spellings sets overwrite. Without one, a copy or
                        // move onto an existing target throws.
                        ma = Regex.Match(line, @"<OverWrite>|<Write>|<Nadpisz>", RegexOptions.IgnoreCase);
                        if (ma.Success) wr = true;
                        CopyData copy = new CopyData(from, to, wr);
                        copy.cmTask = zad;
                        pliki.Add(copy);
                    }
                    else
                    {
                        // Command lines are never written. Of the remaining lines, the first is
                        // skipped and the rest are copied unchanged.
                        if (flg++ > 0) sw.WriteLine(line);
                    }
                }
            }
            catch { }

            sw.Close();
            sr.Close();

            // Operations run in the order their lines appeared, after both files are closed. A
            // command whose source path does not exist is skipped.
            if (pliki.Count > 0)
            {
                try
                {
                    foreach (CopyData copy in pliki)
                    {
                        if (File.Exists(copy.PathFrom))
                        {
                            switch (copy.cmTask)
                            {
                                case CopyData.Task.copy:
                                    File.Copy(copy.PathFrom, copy.PathTo, copy.OverWrite);
                                    break;
                                case CopyData.Task.move:
                                    // With overwrite set, an existing target is deleted first,
                                    // because File.Move does not replace an existing file.
                                    if (copy.OverWrite && File.Exists(copy.PathTo))
                                        File.Delete(copy.PathTo);
                                    File.Move(copy.PathFrom, copy.PathTo);
                                    break;
                                case CopyData.Task.del:
                                    File.Delete(copy.PathFrom);
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The operations after the failed one are not done; the caller is told.
                    throw new IOException("Błąd kopiowania, przenoszenia lub kasowania pliku:\n" + e.Message, e);
                }
            }
        }
    }

    class CopyData
    {
        public enum Task { nic, copy, move, del };

        public String PathFrom { get; set; }
        public String PathTo { get; set; }
        public bool OverWrite { get; set; }
        public Task cmTask { get; set; }

        public CopyData(String sPathFrom, String sPathTo, bool bOverWrite)
        {
            PathFrom = sPathFrom;
            PathTo = sPathTo;
            OverWrite = bOverWrite;
            // Defaults to copy; Print replaces it with the task read from the command line.
            cmTask = Task.copy;
        }
    }
}
