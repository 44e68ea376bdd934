/*
 * Defines the shared machinery for report template sections. Each section subscribes to its
 * parent's line broadcast, captures the raw template lines between its opening tag and the
 * matching closing tag, and later replays them to a text writer, to the shared printer, to a
 * height measurement, or one line per call. While replaying, each line passes an
 * <if(...)>/<else>/<endif> filter, then counter, [variable] and <constant> substitution, then
 * <EchoOff>/<EchoOn> and <eop> handling. Constants, variables, echo and end-of-page state,
 * counters and the printer are static, so every section of a report reads and writes the same
 * values. Variable expressions can also update variables, but only when substitution runs with its
 * print flag set, so measuring a section leaves them unchanged.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

namespace LorleTix
{
	/// <summary>
	/// Base of every report section; a section's own state is its captured text, its parent link,
	/// its tag and its if-filter position, while everything else lives in the static fields below.
	/// </summary>
	public abstract class BlokRap
	{   // Używane do Eopu
		/// <summary>
		/// Echo state: 1 prints lines, -1 after an &lt;EchoOff&gt; line suppresses them, and 0
		/// marks the &lt;EchoOn&gt; line itself, which is swallowed and turns printing back on for
		/// the following line.
		/// </summary>
		protected static int _EchoOn = 1;
		/// <summary>
		/// End-of-page state: ySizeItem sets 1 when a measured section contains &lt;eop&gt;,
		/// MainRap.PrintPage sets 2, and DrukLinii moves 2 to 3 on reaching the &lt;eop&gt; line,
		/// which the next PrintPage call answers by printing the &lt;stop&gt; section.
		/// </summary>
		protected static int _EopOn = 0;    
		/// <summary>
		/// Height measured above the &lt;eop&gt; line during the last ySizeItem that found one.
		/// </summary>
		protected static float _EopY = 0;
		/// <summary>
		/// Constant table; keys are uppercased and include the angle brackets, e.g.
		/// AddConst("&lt;StartLine&gt;", s) stores under "&lt;STARTLINE&gt;", which is the key
		/// Const_X looks up.
		/// </summary>
		protected static Hashtable myConst = new Hashtable();
		/// <summary>
		/// Variable table keyed by the exact "$name" text, case-sensitive unlike constants; MainRap
		/// stores each data row's columns as $1, $2 and so on.
		/// </summary>
		protected static Hashtable myVar = new Hashtable();
		
		// Wyliczane
		public BlokRap.dgBlok cmSend;
		/// <summary>
		/// Message callback, used by MainRap to report an empty data set.
		/// </summary>
		public myEcho Echo;
		/// <summary>
		/// Regex for the opening tag; ReadLine builds the closing tag from it by putting '/' after
		/// the first character.
		/// </summary>
		protected string _znacznik;
		/// <summary>
		/// Raw lines of the section, without its opening and closing tag lines, as collected by
		/// ReadLine.
		/// </summary>
		protected StringWriter _def;
        /// <summary>
        /// Shared ready flag; Wklej and NextLine return at once while it is false.
        /// </summary>
        protected static bool _ok = false;
        /// <summary>
        /// Parent section; the parent's own Blok field names the section that currently receives
        /// template lines.
        /// </summary>
        public BlokRap Blok;
        /// <summary>
        /// If-filter state: 0 outside a condition, 1, -1 and -3 on the &lt;if(...)&gt;,
        /// &lt;else&gt; and &lt;endif&gt; lines themselves, 2 and -2 inside the true and else
        /// parts.
        /// </summary>
        protected int _onIf;
        /// <summary>
        /// Result of the last &lt;if(...)&gt; comparison, 1 true and -1 false; it is never reset,
        /// so a condition that cannot be evaluated keeps the previous result.
        /// </summary>
        protected int _inIf;
        /// <summary>
        /// Static values, 20 by default, exposed by pierwsza, normalna and ostatnia alike for all
        /// sections.
        /// </summary>
        static private int _pierwsza = 20;
        static private int _normalna = 20;
        static private int _ostatnia = 20;
        /// <summary>
        /// Shared end-of-task flag, exposed by MainRap.EndOfTask.
        /// </summary>
        protected static bool _EndOfTask = false;

        /// <summary>
        /// One printer shared by all sections; setting Printer on any instance changes it for every
        /// one.
        /// </summary>
        protected static I_Printer _Printer;
        /// <summary>
        /// Page number, item counter and per-page item counter, shared by all sections; the first
        /// two are what &lt;strona&gt; and &lt;licznik&gt; print.
        /// </summary>
        static private int _strona;
        static private int _ile;
        static private int _ls;

        public delegate void dgBlok(string line);
        public delegate void myEcho(string line);

        /// <summary>
        /// Creates no text buffer and subscribes to nothing; MainRap uses it and sets Blok to
        /// itself.
        /// </summary>
        public  BlokRap() {}

	    /// <summary>
	    /// Links the section to its parent: the parent's cmSend now calls TestLine for every line
	    /// it receives, so this section is chosen when a line matches its tag.
	    /// </summary>
	    public BlokRap(BlokRap blok, string znacznik)
		{
            Blok = blok;
            _znacznik = znacznik;
			_def = new StringWriter();
			Blok.cmSend +=new dgBlok(TestLine);
		}

        public I_Printer Printer
        { 
            get { return _Printer; }
            set { _Printer = value; }
        }

        /// <summary>
        /// Called through the parent's cmSend; on a tag match this section becomes the parent's
        /// receiver, so the following lines go to this ReadLine while the tag line itself is not
        /// stored.
        /// </summary>
        public virtual void TestLine(string line)
        {
            Match m = Regex.Match(line, _znacznik, RegexOptions.IgnoreCase);
            if (m.Success)
                Blok.Blok = this;
        }

        /// <summary>
        /// On the closing tag, reception goes back to the parent and the closing line is dropped;
        /// any other line is appended to the section text, and tags of other sections are not
        /// checked here, so they are stored as text.
        /// </summary>
        public virtual void ReadLine(string line)
        {
            // Example: "<stopka>" gives the pattern "<\/stopka>".
            Match m = Regex.Match(line, _znacznik.Substring(0, 1) + @"\/" +
                        _znacznik.Substring(1), RegexOptions.IgnoreCase);
            if (m.Success)
                Blok.Blok = Blok;
            else
                _def.WriteLine(line);
        }

        /// <summary>
        /// Writes the section to a text stream with the same filtering and substitution sequence as
        /// PrintItem, variables substituted with updates enabled.
        /// </summary>
        public virtual void Wklej(StreamWriter sout)
        {   if (!_ok)
                return;

            StringReader reader = new StringReader(_def.ToString());
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                TestOnIf(line);
                // A line is used outside any condition, in the <if> part when the comparison was
                // true, or in the <else> part when it was false; the marker lines carry 1, -1 or
                // -3 and are never output.
                if (_onIf == 0 || (_onIf == 2 && _inIf > 0) || (_onIf == -2 && _inIf < 0))
                {
                    line = WklejLiczniki(line);
                    line = WklejVar(line);
                    line = WklejConst(line);
                    OutputLine(sout, line); // To jest dodatek dla DocMan
                }
                // A marker line moves to the body state only after it has itself been skipped;
                // after <endif> the filter switches off.
                if (_onIf == 1)
                    _onIf = 2;
                if (_onIf == -1)
                    _onIf = -2;
                if (_onIf == -3)
                    _onIf = 0;
            }
        }
        /// <summary>
        /// Substitution has already run, so assignments in lines hidden by &lt;EchoOff&gt; still
        /// take effect and only their output is suppressed; &lt;eop&gt; lines are never written.
        /// </summary>
        protected void OutputLine(StreamWriter sout, string line)
        {   
            TestEchoOnOff(line);
            if (_EchoOn == 1)
            {
                if (TestEop(line) ) return;
                sout.WriteLine(line);
            }
            else if (_EchoOn == 0)
                _EchoOn = 1;
        }
		/// <summary>
		/// Prints the section through the shared printer line by line, with the same filtering and
		/// substitution as Wklej.
		/// </summary>
		public virtual void PrintItem()
		 {
			string line;
			StringReader reader = new StringReader(_def.ToString());
			while ((line = reader.ReadLine()) != null)
			{
                TestOnIf(line);
                if ( _onIf == 0 || (_onIf == 2 && _inIf > 0) || (_onIf == -2 && _inIf < 0) )
                {
                    line = WklejLiczniki(line);
                    line = WklejVar(line);
                    line = WklejConst(line);
                    DrukLinii(line);
                }
                if (_onIf == 1)
                    _onIf = 2;
                if (_onIf == -1)
                    _onIf = -2;
                if (_onIf == -3)
                    _onIf = 0;
			}
            reader.Close();
        }
        /// <summary>
        /// With echo on, an &lt;eop&gt; line is not printed and, if MainRap has set the end-of-page
        /// state to 2, moves it to 3; other lines are printed and passed to the printer's
        /// end-of-page check.
        /// </summary>
        protected void DrukLinii(string line)
        {
            TestEchoOnOff(line);
            if (_EchoOn == 1)
            {
                if (TestEop(line))
                {
                    if (_EopOn == 2)
                        _EopOn = _EopOn + 1;
                    return;
                }
                _Printer.DrukLinii(line);
                _Printer.TestEndOfPage(line);
            }
            else if (_EchoOn == 0)
                _EchoOn = 1;    // Zeby nie przechwycil <EchoOn>
        }
        /// <summary>
        /// Returns the height the section would take by summing WymiarLinii over the lines the
        /// if-filter keeps; variables are substituted without updates, so measuring before printing
        /// changes none. The &lt;eop&gt; test here runs before echo handling, so an &lt;eop&gt;
        /// inside suppressed text is still recorded.
        /// </summary>
        public virtual float ySizeItem()
        {   
            float HeightLine = 0;
            string line;
            StringReader reader = new StringReader(_def.ToString());
            while ((line = reader.ReadLine()) != null)
            {
                TestOnIf(line);
                if (_onIf == 0 || (_onIf == 2 && _inIf > 0) || (_onIf == -2 && _inIf < 0))
                {
                    line = WklejLiczniki(line);
                    line = WklejVar(line, false);
                    line = WklejConst(line);
                    if (TestEop(line))
                    { 
                        // Example: lines of height 12 and 12 followed by <eop> give _EopY = 24;
                        // the <eop> line itself adds 0.
                        _EopY = HeightLine;
                        _EopOn = 1;
                    }
                    HeightLine += WymiarLinii(line);
                }
                if (_onIf == 1)
                    _onIf = 2;
                if (_onIf == -1)
                    _onIf = -2;
                if (_onIf == -3)
                    _onIf = 0;
            }
            reader.Close();
            return HeightLine;
        }
        /// <summary>
        /// Height of one line from the printer; &lt;eop&gt; lines, lines under &lt;EchoOff&gt; and
        /// the &lt;EchoOn&gt; line itself count 0.
        /// </summary>
        protected float WymiarLinii(string line)
        {
            float x = 0;
            TestEchoOnOff(line);
            if (_EchoOn == 1)
            {
                if (TestEop(line))
                    return 0;
                x = _Printer.WymiarLinii(line);
            }
            else
                if (_EchoOn == 0)
                    _EchoOn = 1;
            return x;
        }

        /// <summary>
        /// Reader kept between NextLine calls; null means the next call starts from the first line.
        /// </summary>
        protected StringReader _reader = null;
        protected int _reader_count = 0;
        /// <summary>
        /// Returns the section one line per call after counter, variable (with updates) and
        /// constant substitution, plus the 1-based line number; no if, echo or &lt;eop&gt; handling
        /// is done here. After the last line it returns -1 and resets, so the following call starts
        /// over.
        /// </summary>
        public virtual int NextLine(ref string Line)
        {
            if (!_ok)
                return -1;
            if (_reader == null)
            {
                _reader = new StringReader(_def.ToString());
                _reader_count = 0;
            }
            if ((Line = _reader.ReadLine()) != null)
            {
                _reader_count += 1;
                Line = WklejLiczniki(Line);
                Line = WklejVar(Line);
                Line = WklejConst(Line);
                return _reader_count;
            }
            else
            {
                _reader.Close();
                _reader = null;
                return -1;
            }
        }

        public int pierwsza { get { return _pierwsza; } set { _pierwsza = value; } }
        public int normalna { get { return _normalna; } set { _normalna = value; } }
        public int ostatnia { get { return _ostatnia; } set { _ostatnia = value; } }

        /// <summary>
        /// Static-backed, so setting these on any section changes what &lt;strona&gt; and
        /// &lt;licznik&gt; print in every section.
        /// </summary>
        public int strona { get { return _strona; } set { _strona = value; } }
        public int licznik { get { return _ile; } set { _ile = value; } }
        public int licznikStrony { get { return _ls; } set { _ls = value; } }

        /// <summary>
        /// The name is uppercased and must include the angle brackets used in templates, e.g.
        /// "&lt;Tytul&gt;"; the value's ToString is taken at substitution time.
        /// </summary>
        static public void AddConst(string nazwa, string s)
        {
            myConst[nazwa.ToUpper()] = s;
        }
        public void AddConst(string nazwa, int x)
        {
            myConst[nazwa.ToUpper()] = x;
        }
        public void AddConst(string nazwa, Double f)
        {
            myConst[nazwa.ToUpper()] = f;
        }
        public void AddConst(string nazwa, DateTime t)
        {
            myConst[nazwa.ToUpper()] = t;
        }

        /// <summary>
        /// Constants are replaced before FnRap.WklejFunkcje sees the line.
        /// </summary>
        static public string WklejConst(string line)
        {   // Zeby korzystac z innych baz danych DbMod - musi tu byc static bo WklejConst()
            line = Const_R(line);
            line = FnRap.WklejFunkcje(line);
            return line;
        }

        /// <summary>
        /// Case-insensitive search for &lt;eop&gt; anywhere in the line; null or empty lines never
        /// count as end-of-page.
        /// </summary>
        protected bool TestEop(string line)
        {
            if ( string.IsNullOrEmpty(line) ) return false;
            
            Match m = Regex.Match(line, "<eop>", RegexOptions.IgnoreCase);
            if (m.Success)
                return true;
            return false;
        }

        /// <summary>
        /// A line holding both tags ends with state 0, so it is swallowed and echo is on
        /// afterwards.
        /// </summary>
        private void TestEchoOnOff(string line)
        {
            Match m = Regex.Match(line, "<EchoOff>", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                _EchoOn = -1;
            }
            m = Regex.Match(line, "<EchoOn>", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                _EchoOn = 0;
            }
        }

        /// <summary>
        /// Sets the filter state from marker tags; the &lt;if(...)&gt; line is substituted first,
        /// variables without updates, so a condition can compare [$1] or constant values, and the
        /// &lt;else&gt; and &lt;endif&gt; checks run on that substituted text.
        /// </summary>
        protected void TestOnIf(string line)
        {
            Match m = Regex.Match(line, "<if\\(", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                line = WklejLiczniki(line);
                line = WklejVar(line, false);
                line = WklejConst(line);
                ObliczInIf(line);        
                _onIf = 1;
            }
            m = Regex.Match(line, "<else>", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                _onIf = -1;
            }
            m = Regex.Match(line, "<endif>", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                _onIf = -3;
            }
        }

        /// <summary>
        /// Each operator character kind found adds 1, 10 or 100, so "&lt;=" gives 11 and "&lt;&gt;"
        /// gives 110. Both sides are compared as numbers when both parse with the current culture,
        /// otherwise as strings with CompareTo. Example: &lt;if(5&gt;=3)&gt; gives 101 and _inIf 1;
        /// &lt;if(ab=ac)&gt; fails to parse and gives -1. A code not listed, like 111, or a line
        /// the pattern does not match leaves _inIf unchanged.
        /// </summary>
        private void ObliczInIf(string line)
        {
            // Lazy left side and greedy operator: in "<if(10<>2)>" the left side is 10, the
            // operator "<>" and the right side 2.
            Match m = Regex.Match(line, "<if\\((.+?)([=<>]+)(.+?)\\)>", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string L1 = m.Groups[1].Value;
                string op = m.Groups[2].Value;
                string L2 = m.Groups[3].Value;
                int operacja = 0;
                // 0-brak,1-'=',10-'<',11-'<=',100-'>',101-'>=',110-'<>'
                m = Regex.Match(op, "=", RegexOptions.IgnoreCase);
                if (m.Success)
                    operacja++;
                m = Regex.Match(op, "<", RegexOptions.IgnoreCase);
                if (m.Success)
                    operacja += 10;
                m = Regex.Match(op, ">", RegexOptions.IgnoreCase);
                if (m.Success)
                    operacja += 100;
                try
                {
                    double d1 = double.Parse(L1);
                    double d2 = double.Parse(L2);
                    if (operacja == 1)
                        if (d1 == d2)
                            _inIf = 1;
                        else
                            _inIf = -1;
                    if (operacja == 11)
                        if (d1 <= d2)
                            _inIf = 1;
                        else
                            _inIf = -1;
                    if (operacja == 101)
                        if (d1 >= d2)
                            _inIf = 1;
                        else
                            _inIf = -1;
                    if (operacja == 110)
                        if (d1 != d2)
                            _inIf = 1;
                        else
                            _inIf = -1;
                    if (operacja == 10)
                        if (d1 < d2)
                            _inIf = 1;
                        else
                            _inIf = -1;
                    if (operacja == 100)
                        if (d1 > d2)
                            _inIf = 1;
                        else
                            _inIf = -1;
                }
                catch  
                {
                    if (operacja == 1)
                        if (L1 == L2)
                            _inIf = 1;
                        else
                            _inIf = -1;
                    if (operacja == 11)
                        if (L1.CompareTo(L2) <= 0)
                            _inIf = 1;
                        else
                            _inIf = -1;
                    if (operacja == 101)
                        if (L1.CompareTo(L2) >= 0)
                            _inIf = 1;
                        else
                            _inIf = -1;
                    if (operacja == 110)
                        if (L1.CompareTo(L2) != 0)
                            _inIf = 1;
                        else
                            _inIf = -1;
                    if (operacja == 10)
                        if (L1.CompareTo(L2) < 0)
                            _inIf = 1;
                        else
                            _inIf = -1;
                    if (operacja == 100)
                        if (L1.CompareTo(L2) > 0)
                            _inIf = 1;
                        else
                            _inIf = -1;
                }
            }
        }

        /// <summary>
        /// Works on two copies: buf is consumed tag by tag to find the next one, while dane
        /// receives only replacements of known constants, so unknown tags such as &lt;eop&gt; or
        /// &lt;if(...)&gt; come back unchanged.
        /// </summary>
        static private string Const_R(string line)
        {
            StringBuilder buf = new StringBuilder(line);
            StringBuilder dane = new StringBuilder(line); // line przechowuje oryginalne dane.
            Const_X(buf, dane);
            return dane.ToString();
        }
        /// <summary>
        /// Each pass takes the text from the first '&lt;' and, inside it, the innermost tag: the
        /// name between the last '&lt;' before the first '&gt;' and that '&gt;'. A known name is
        /// replaced by its value in both buffers; an unknown one becomes {name} in buf only, so the
        /// search moves past it. Example: with &lt;B&gt; = x and no &lt;AX&gt;,
        /// "&lt;a&lt;b&gt;&gt;" becomes "&lt;ax&gt;", then &lt;ax&gt; is looked up, fails, and
        /// "&lt;ax&gt;" is returned.
        /// </summary>
        static private void Const_X(StringBuilder buf, StringBuilder dane)
        {   // Wyszukiwanie kolejnego znacznika <dane> i wymina
            Match m = Regex.Match(buf.ToString(), "<(.+)", RegexOptions.IgnoreCase);
            if (!m.Success)
                return;
            string znacznik = "<"; // bez znaczenia !
            string nazwa = "";
            while (m.Success)
            {
                string znak = m.Groups[1].Value;
                // If nothing after the first '<' contains '>', no tag remains and the scan stops.
                if (!Regex.IsMatch(znak, ">", RegexOptions.IgnoreCase))
                    return;     // Nie ma konca znacznika - nie liczy sie
                int i1 = 0;
                for (int i = 0; i < znak.Length; i++)
                    if (znak[i] == '<')
                        i1 = i + 1;
                    else
                        if (znak[i] == '>')
                        {
                            nazwa = znak.Substring(i1, i - i1);
                            nazwa = Const_R(nazwa);
                            break;
                        };
                znacznik = "<" + nazwa + ">";   // Wytworzony znacznik
                string trescZnacznika = "";
                try
                {
                    // For an unknown name the table returns null and ToString throws, which sends
                    // control to the catch below.
                    trescZnacznika = myConst[znacznik.ToUpper()].ToString();
                    dane.Replace(znacznik, trescZnacznika);
                }
                catch { trescZnacznika = "{" + nazwa + "}"; };

                buf.Replace(znacznik, trescZnacznika);

                m = Regex.Match(buf.ToString(), "<(.+)", RegexOptions.IgnoreCase);
            };
        }
        /// <summary>
        /// Example: "[[Tytul]]" becomes "&lt;Tytul&gt;", the form Const_X looks up.
        /// </summary>
        public string makeLinkConst(string naz)
        {   // Ze znacznika [[nazwa]] stwarza <nazwa>
            StringBuilder buf = new StringBuilder(naz);
            buf.Replace("[[", "<");
            buf.Replace("]]", ">");
            return buf.ToString();
        }
        /// <summary>
        /// Keeps the entry with an empty value, so the tag is then replaced by nothing instead of
        /// staying in the text.
        /// </summary>
        public void ClearConst(string nazwa)
        {
            myConst[nazwa.ToUpper()] = "";
        }
        /// <summary>
        /// Removes every constant; their tags then pass through unchanged.
        /// </summary>
        public void ClearConst()
        {
            myConst.Clear();
        }
        /// <summary>
        /// Runs before variables and constants, so bracketed expressions and tags can use the page
        /// and item numbers.
        /// </summary>
        public virtual string WklejLiczniki(string line)
		{	// Wymienia znaczniki <strona>,<licznik> na zmienne
			line = Regex.Replace(line, "<strona>", strona.ToString(), RegexOptions.IgnoreCase);
			line = Regex.Replace(line, "<licznik>", licznik.ToString(), RegexOptions.IgnoreCase);
			return line;
        }
        /// <summary>
        /// Substitution with variable updates enabled, as used for printing and text output.
        /// </summary>
        public virtual string WklejVar(string line)
        {
            return WklejVar(line, true);
        }
        /// <summary>
        /// Repeatedly takes the first [...] group holding no other bracket, evaluates it with
        /// SingleVar and replaces every identical group at once, so nested groups resolve
        /// inside-out and a repeated expression runs its updates once. Bracketed text matching none
        /// of the recognised forms becomes "???"; druk false skips all updates.
        /// </summary>
        public virtual string WklejVar(string line, bool druk)
        {
            StringBuilder buf = new StringBuilder(line);
            Match m = Regex.Match(buf.ToString(), @"\[([^\[\]]+)\]", RegexOptions.IgnoreCase);
            while (m.Success)
            {
                string znak = m.Groups[1].Value;
                string wartosc = SingleVar(znak,druk);
                znak = "[" + znak + "]";
                buf.Replace(znak, wartosc);
                m = Regex.Match(buf.ToString(), @"\[([^\[\]]+)\]", RegexOptions.IgnoreCase);
            };
            return buf.ToString();
        }
        // Konwetuje $var, ${wyrażenie}, $var=$var3, ${var}*2.5 na wartosć $var
        // $zmienna:ilemiejsc:D5 -> '{0:ilemiejsc:D5}
        // &$zmienna::6,3 -> {0:6,3}
        // $zmienna=l5 - Lewy string block 5-znakowy
        // $zmienna=p5 - Prawy string block 5-znakowy
        // Zmienna=p5 - Prawy string block 5-znakowy _dla znaku_
        // .. Wykon znak lub znak=wyraz lub znak=l10
        // dodatkowo:
        // *=10+2:10:2
        // +=10+2+2
        // -=10-2-2
        // /=15/3/5
        // np: $Numer_zew::-15=l12 !
        // Nie ma <> i []
        private string SingleVar(string line, bool druk)
        {   // Zamienia pojedyncza wielkosć wewnatrz [] lub <>
            // Strips operator tokens, then a trailing =value, then formats what is left; the
            // returned text is the target's value before any update.
            StringBuilder buf = new StringBuilder(line);
            Match m;
            ArrayList list = new ArrayList();
            // Najpierw <xxx>=... Trzeba sie pozbyc <>
            m = Regex.Match(buf.ToString(), @"([\+\-\*\/=]\$\w+)", RegexOptions.IgnoreCase);
            string lew, praw;
            int ix = 0;
            // Collects each operator followed by a $variable, left to right, and removes it:
            // "$a+$b*$c" leaves "$a" with the list "+$b", "*$c".
            while ( m.Success )
            {
                lew = m.Groups[1].Value;
                list.Add(lew);
                buf.Replace(lew, "");
                // To czesc sie tu nie wykona gdyż $var:op:var!
                // Testuje czy zmiena jest przypiana:$var=wartość
                // Jest to ważne bo np dla <a:l20=naz_gr> podstawienie na a i $naz_gr
                m = Regex.Match(buf.ToString(), @"([\+\-\*\/=]\$\w+)", RegexOptions.IgnoreCase);
            }
            string WstawAfter="";
            // A trailing =text that is not a $variable is kept to be stored into the target after
            // the updates: "$a=0" leaves "$a" and WstawAfter "0".
            if ((m = Regex.Match(buf.ToString(), @"=(.+)$", RegexOptions.IgnoreCase)).Success) {
                WstawAfter = m.Groups[1].Value;
                buf.Replace("="+WstawAfter, "");
            }
            // Returned when no form below matches.
            line = "???";


            lew = "";
            // Form $var:width:format; bare digits become N with that many decimals. Example:
            // [$1:10:2] with $1 = 1234.5 uses {0,10:N2}, two decimals right-aligned in 10
            // characters with culture-dependent separators. A non-numeric value comes back as
            // plain text; a missing variable gives ?e1?.
            if ((m = Regex.Match(buf.ToString(), @"^(\$\w+):(\d+):([cCdDeEfFgGnNpPxX]{0,1}\d+)$", RegexOptions.IgnoreCase)).Success) 
            {   lew = m.Groups[1].Value;
                string wymiar = m.Groups[2].Value;
                praw = m.Groups[3].Value;
                if (Char.IsDigit(praw[0])) praw = "N" + praw;   // Gdyby podano sam rozmiar!!!
                    try {
                        double liczba = double.Parse(myVar[lew].ToString());
                        line = String.Format("{0," + wymiar + ":" + praw + "}", liczba);
                    }
                    catch { 
                        try
                        {
                            line = String.Format("{0}", myVar[lew].ToString());
                        }
                        catch
                        {
                            line = "?e1?";
                        }
                    }
            }
            else if ((m = Regex.Match(buf.ToString(), @"^(\$\w+)::([cCdDeEfFgGnNpPxX]{0,1}\d+)$", RegexOptions.IgnoreCase)).Success) 
            {   
				// Form $var::format: the same number formatting with no padding, ?e2? for a
				// missing variable.
				lew = m.Groups[1].Value;
                praw = m.Groups[2].Value;
                if (Char.IsDigit(praw[0])) praw = "N" + praw;
                try
                {
                    double liczba = double.Parse(myVar[lew].ToString());
                    line = String.Format("{0,0:" + praw + "}", liczba);
                }
                catch {
                    try
                    {
                        line = String.Format("{0}", myVar[lew].ToString());
                    }
                    catch
                    {
                        line = "?e2?";
                    }
                }
            }
            else if ((m = Regex.Match(buf.ToString(), @"^(\$\w+):([LP]{0,1}\d+)$", RegexOptions.IgnoreCase)).Success) 
            {   lew = m.Groups[1].Value;
                // Form $var:[L|P]width for text: L or no letter left-aligns, P right-aligns, and a
                // longer value is cut to width first; [$2:P6] with "abc" gives "   abc", [$2:3]
                // with "abcdef" gives "abc".
                string wymiar = m.Groups[2].Value;
                string Opis = "-";
                if (!Char.IsDigit(wymiar[0])) 
                {   if (Char.ToUpper(wymiar[0]) == 'P') Opis = "";
                    wymiar=wymiar.Remove(0,1);
                };
                try
                {
                    int rozmiar2 = int.Parse(wymiar);
                    string Tekst = myVar[lew].ToString();
                    if (rozmiar2 < Tekst.Length)   // Gdyby było za dlugie!!!! (Dotyczy <L>)
                        Tekst = Tekst.Substring(0, rozmiar2);
                    line = String.Format("{0," + Opis + wymiar + "}", Tekst);
                }
                catch
                {
                    line = "?e3?";
                }
            }
            else if ((m = Regex.Match(buf.ToString(), @"^(\$\w+):([K]{0,1}\d+)$", RegexOptions.IgnoreCase)).Success)
            {
                // Form $var:Kn drops the first n characters when the value is longer than n,
                // otherwise returns it whole; "abcdef" with K2 gives "cdef". A plain $var:n is
                // taken by the form above, so only the K prefix reaches here.
                lew = m.Groups[1].Value;
                string doKiedy = m.Groups[2].Value;
                if (!Char.IsDigit(doKiedy[0]))
                    doKiedy = doKiedy.Remove(0, 1);
                try
                {
                    int rozmiar2 = int.Parse(doKiedy);
                    string Tekst = myVar[lew].ToString();
                    if (rozmiar2 < Tekst.Length)
                        Tekst = Tekst.Remove(0, rozmiar2);
                    line = Tekst;
                }
                catch
                {
                    line = "?e3?";
                }
            }
            else if ((m = Regex.Match(buf.ToString(), @"^(\$\w+)$", RegexOptions.IgnoreCase)).Success) 
            {   
				// Plain $var gives its text, or ?e4? when it is missing.
				lew = m.Groups[1].Value;
                try
                {
                    line = myVar[lew].ToString();
                }
                catch
                {
                    line = "?e4?";
                }
            }
            else if ((m = Regex.Match(buf.ToString(), @"^\#([\w+\s+]+):([LP]{0,1}\d+)$", RegexOptions.IgnoreCase)).Success) 
            {
                // Form #text:[L|P]width pads or cuts the literal text itself, e.g. [#Suma:P6]
                // gives "  Suma"; no variable is read, and lew holds the text.
                lew = m.Groups[1].Value;
                string wymiar = m.Groups[2].Value;
                string Opis = "-";
                if (!Char.IsDigit(wymiar[0]))
                {
                    if (Char.ToUpper(wymiar[0]) == 'P') Opis = "";
                    wymiar = wymiar.Remove(0, 1);
                };
                try
                {
                    int rozmiar2 = int.Parse(wymiar);
                    if (rozmiar2 < lew.Length)   // Gdyby było za dlugie!!!! (Dotyczy <L>)
                        lew = lew.Substring(0, rozmiar2);
                    line = String.Format("{0," + Opis + wymiar + "}", lew);
                }
                catch
                {
                    line = "?e5?";
                }
            }
            // Measuring and condition evaluation stop here, so they never change variables.
            if (!druk) return line;
            // Blok wykonalny, gdy <$var=$2+...>  zamiast <$var = $2+...!
            for (ix = list.Count; ix-- > 0; )
            {
                // Tokens are applied right to left, and the variable after the operator is the one
                // updated, using the target's value: with $a = 3 and $b = 10, [$a+$b] prints 3 and
                // sets $b to 13, [$a-$b] sets it to 7, and [$a=$b] copies 3 into $b.
                string op1 = (string)list[ix];
                char operacja = op1[0];
                op1 = op1.Remove(0, 1);
                string op2 = "";
                string op3 = "";
                // A missing operand is first created as 0, so both can be read below.
                try { op3 = myVar[lew].ToString(); }
                catch { myVar[lew] = 0; }
                try { op2 = myVar[op1].ToString(); }
                catch { myVar[op1] = 0; }
                op2 = myVar[op1].ToString();
                op3 = myVar[lew].ToString();
                double liczba1 = 0;
                double liczba2 = 0;
                // Only plain numbers with a ',' or '.' decimal separator are parsed, the comma
                // turned into a dot and read invariantly, so "1,5" is 1.5; anything else counts as
                // 0.
                if (Regex.IsMatch(op2, @"^[\+\-]?\d+\,?\d*$|^[\+\-]?\,?\d+$") ||
                    Regex.IsMatch(op2, @"^[\+\-]?\d+\.?\d*$|^[\+\-]?\.?\d+$"))
                {
                    try
                    {
                        liczba1 = double.Parse(op2.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    catch { };
                }
                if (Regex.IsMatch(op3, @"^[\+\-]?\d+\,?\d*$|^[\+\-]?\,?\d+$") ||
                    Regex.IsMatch(op3, @"^[\+\-]?\d+\.?\d*$|^[\+\-]?\.?\d+$"))
                {
                    try
                    {
                        liczba2 = double.Parse(op3.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch { };
                };
                switch (operacja)
                {
                    case '+':
                        if (myVar.Contains(op1))
                        {
                            myVar[op1] = liczba1 + liczba2;
                        }
                        else
                        {
                            try
                            {
                                myVar[op1] = liczba1 + liczba2;   // Tu ukryty INC zmiennej!!!!
                            }
                            catch
                            {
                                myVar[op1] = 0; // Gdyby NAN
                            }
                        }
                        break;
                    case '-':
                        if (myVar.Contains(op1))
                        {
                            myVar[op1] = liczba1 - liczba2;
                        }
                        else
                        {
                            try
                            {
                                myVar[op1] = liczba1 - liczba2;   // Tu ukryty DEC zmiennej!!!!
                            }
                            catch { myVar[op1] = 0; }; // Gdyby NAN
                        }
                        break;
                    case '=':
                        try
                        {
                            // Copies the target's stored value as it is, text included, without
                            // numeric conversion.
                            myVar[op1] = myVar[lew];
                        }
                        catch { myVar[op1] = 0; };
                        break;
                    case '/':
                        if (myVar.Contains(op1))
                        {
                            // A zero divisor leaves the variable unchanged.
                            if (liczba2 != 0) myVar[op1] = liczba1 / liczba2;
                        }
                        else
                        {
                            try
                            {
                                myVar[op1] = liczba1 / liczba2;
                            }
                            catch { myVar[op1] = 0; }; // Gdyby NAN
                        }
                        break;
                    case '*':
                        if (myVar.Contains(op1))
                        {
                            myVar[op1] = liczba1 * liczba2;
                        }
                        else
                        {
                            try
                            {
                                myVar[op1] = liczba1 * liczba2;
                            }
                            catch { myVar[op1] = 0; }; // Gdyby NAN
                        }
                        break;
                    case ',': // Będzie "= $var:10"
                        break;
                    case '.': // W zwiazku z $var.4
                        break;
                }
            };  // End for
            // The =text part is stored last, after the updates that read the target: [$a+$b=0]
            // prints $a, adds it to $b, then sets $a to the text "0".
            if (WstawAfter.Length > 0)
            {
                try
                {
                    myVar[lew] = WstawAfter;
                }
                catch {}
                WstawAfter = "";
            };
            return line;
        }

	}
}
