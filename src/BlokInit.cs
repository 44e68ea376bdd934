/*
 * Collects the opening block of a document line by line. Lines between <set> and </set> are
 * gathered as XML, and other nonempty lines are joined into one control line. The block's closing
 * tag triggers processing: the XML is loaded into a DataSet, each column of its definicja table
 * becomes a constant named <column>, and the control line is written to the buffer and stored as
 * the <StartLine> constant. Wklej later writes the buffer out as a single line.
 */
using System;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;

namespace LorleTix
{
    /// <summary>
    /// Blok początkowy dokumentu
    /// </summary>
    class BlokInit : BlokRap
    {
        private bool _onSet = false;
        private DataSet mySet = null;
        private StringWriter _xml = null;
        private string _SterLine = null;

        public BlokInit(BlokRap owner, string znacznik) : base(owner, znacznik) 
        {
            mySet = new DataSet();
            _xml = new StringWriter();
        }

        /// <summary>
        /// Wstawia wartości parametrów ze zbioru &lt;set&gt;
        /// </summary>
        /// <param name="blok">nazwa znacznika</param>
        /// <param name="nazwa">nazwa grupy parametrów w znaczniku</param>
        private string strParam(string blok, string nazwa)
        {
            // With no tables loaded, the lookup returns the text "Błąd" instead of indexing.
            // Otherwise only the first row of the named table is read.
            if (mySet.Tables.Count == 0)
            {
                return "Błąd";
            }
            return mySet.Tables[blok].Rows[0][nazwa].ToString();
        }

        private int intParam(string blok, string nazwa)
        {
            // Returns 0 when nothing is loaded. A non-numeric value makes Int32.Parse throw.
            if (mySet.Tables.Count == 0)
            {
                return 0;
            }
            string s = mySet.Tables[blok].Rows[0][nazwa].ToString();
            int i =  Int32.Parse(s);
            return i;
        }

        /// <summary>
        /// Wykonuje wstawianie stałych i zmiennych z linii znajdującej się w buforze. 
        /// </summary>
        public override void ReadLine(string line)
        {
            // The pattern is '<', then any one character, then the marker without its first
            // character. For a marker <INIT> this gives <.INIT>, which matches the closing
            // </INIT>.
            if (Regex.IsMatch(line, "<." + _znacznik.Substring(1), RegexOptions.IgnoreCase))
            {
                Blok.Blok = Blok;
                StringReader sin = new StringReader(_xml.ToString());
                try
                {
                    mySet.ReadXml(sin);

                    try 
                    { 
                        DataTable tx = mySet.Tables["definicja"];
                        string val;
                        string nazwa;
                        
                        foreach (DataColumn col in tx.Columns)
                        {
                            nazwa = col.ColumnName;
                            val = strParam("definicja", nazwa);
                            val = makeLinkConst(val);
                            // The echo constant is only set while the existing <ECHO> entry is
                            // empty, so an earlier non-empty value is kept.
                            if (nazwa == "echo") 
                            { 
                                if (BlokRap.myConst[("<" + nazwa.ToUpper() + ">")].ToString() == string.Empty) 
                                    BlokRap.AddConst("<" + nazwa + ">", val);
                            }
                            else 
                            {
                                BlokRap.AddConst("<" + nazwa + ">", val);
                            }
                        }
                    }
                    catch { }
                }
                catch { }
                _def.WriteLine(_SterLine);
                BlokRap.AddConst("<StartLine>", _SterLine);
            }
            else if (_onSet || Regex.IsMatch(line, @"<set>", RegexOptions.IgnoreCase))
            {
                if (line.Length > 0) _xml.WriteLine(line);
                if (Regex.IsMatch(line, @"</set>", RegexOptions.IgnoreCase))
                {
                    _onSet = false;
                }
                else _onSet = true;
            }
            else
            {
                // Control lines are joined with no separator, so the line breaks between them are
                // lost.
                if (line.Length > 0) _SterLine += line;
            }

        }


        public override void Wklej(StreamWriter sout)
        {
            if (_ok == false) return;

            StringReader sin = new StringReader(_def.ToString());
            String line = null;
            String buf = null;

            while ((line = sin.ReadLine()) != null)
            {
                line = WklejVar(line);
                line = WklejConst(line);
                // Lines are concatenated without separators and written with one WriteLine; an
                // empty buffer writes only a line break.
                buf += line;
            }
            sout.WriteLine(buf);
        }
    }
}
