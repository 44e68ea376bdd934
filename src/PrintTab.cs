/*
 * Describes one printable field: its width, alignment, frame and Next flags, font, string format
 * and two brushes, plus a vertical position, height and text. One constructor parses a compact
 * definition string into these settings. The other makes a per-text copy of an existing field with
 * its own font, format and brush objects. The finalizer disposes of the font, the format and
 * fBrush.
 */
using System;
using System.Drawing;

namespace LorleTix
{
    public class PrintTab
    {
        public Font tFont = null;
        public StringFormat tFormat = null;
        public int xSize = 0;
        /// <summary>
        /// Holds lewo, prawo, centruj or nic once an alignment letter has been parsed; defaults to
        /// lewo.
        /// </summary>
        public tStan Justuj = tStan.lewo;
        public bool Ramka = false;
        public bool Next = false;

        public Brush fBrush = null;
        public Brush fKolor = null;

        /// <summary>
        /// The parsing constructor leaves yPos and ySize at zero; they are set from the copy
        /// constructor's arguments.
        /// </summary>
        public float yPos = 0;
        public float ySize = 0;
        public string Text;

        /// <summary>
        /// Konstruktor kopiujący dane z obszaru PrintTab i z ewentualnym przesunięciem yPos
        /// Na dany obszar można wypisać łancuch i jest to właśnie typowe wykorzystanie tego obszaru.
        /// </summary>
        /// <param name="xTab">tab z którego kopiowane są prawie wszystkie informacje</param>
        /// <param name="dane">łancuch do wypisania na danym obszarze</param>
        /// <param name="yPosAdd">pozycja początktu wypisywania</param>
        /// <param name="ySizeAdd">wysokość obszaru wypisywania</param>
        public PrintTab(PrintTab xTab, String dane, float yPosAdd, float ySizeAdd)
        {
            xSize = xTab.xSize;
            ySize = ySizeAdd;
            yPos = yPosAdd;
            Justuj = xTab.Justuj;
            Ramka = xTab.Ramka;
            Next = xTab.Next;
            Text = dane;
            // The font, format and brushes are rebuilt or cloned rather than shared, so the copy's
            // finalizer disposes of its own objects and not those of xTab.
            if (xTab.tFont != null) tFont = new Font(xTab.tFont.FontFamily, xTab.tFont.Size, xTab.tFont.Style);
            if (xTab.tFormat != null) tFormat = new StringFormat(xTab.tFormat);
            if (xTab.fBrush != null) fBrush = (SolidBrush)xTab.fBrush.Clone();
            if (xTab.fKolor != null) fKolor = (SolidBrush)xTab.fKolor.Clone();
        }

        /// <summary>
        /// Konstruktor na podstawie wpisu definicji
        /// </summary>
        /// <param name="param">Dane z nazwy pliku rozdzielone ','</param>
        public PrintTab(String param)
        {
            tFormat = new StringFormat();
            // Tokens are split on any of , ; = > < :, so F=Arial,10,B,0,0,0;L=40;R and
            // F:Arial:10:B:0:0:0:L:40:R produce the same token list.
            string[] dane = param.Split(new Char[] { ',', ';', '=', '>', '<' , ':'});

            // tMem is the parser state. It says how the next token is read, and most states return
            // to start after consuming their token.
            tStan tMem = tStan.start;
            FontStyle tFS = FontStyle.Regular;
            String tFont = "";
            int tFSize = 0;
            int colR = 255;
            int colG = 255;
            int colB = 255;
            // Trace of F=Arial,10,B,0,0,0;L=40;R: F moves to the font state, Arial is the name, 10
            // the size and B the style, at which point the font is created. Then 0,0,0 becomes the
            // fKolor colour, L sets near alignment and waits for the width 40, and R sets Ramka.
            foreach (String buf in dane)
            {
                String buf_1 = buf.Trim().ToUpper();
                switch (tMem)
                {
                    case tStan.start:
                        // In the start state, unknown tokens, including empty ones, are ignored.
                        switch (buf_1)
                        {
                            case "F":
                                tMem = tStan.font;
                                break;
                            case "L":
                                tMem = tStan.lewo;
                                Justuj = tMem;
                                tFormat.Alignment = StringAlignment.Near;
                                tFormat.LineAlignment = StringAlignment.Center;
                                tFormat.Trimming = StringTrimming.Character;
                                break;
                            case "P":
                                tMem = tStan.prawo;
                                Justuj = tMem;
                                tFormat.Alignment = StringAlignment.Far;
                                tFormat.LineAlignment = StringAlignment.Center;
                                tFormat.Trimming = StringTrimming.Character;
                                break;
                            case "C":
                                tMem = tStan.centruj;
                                Justuj = tMem;
                                tFormat.Alignment = StringAlignment.Center;
                                tFormat.LineAlignment = StringAlignment.Center;
                                tFormat.Trimming = StringTrimming.Character;
                                break;
                            case "X":
                                tMem = tStan.nic;
                                Justuj = tMem;
                                break;
                            case "R":
                            // Frame and Next flags take no argument, so the state stays at start;
                            // the + forms also set Next.
                            case "RAMKA":
                                tMem = tStan.start;
                                Ramka = true;
                                break;
                            case "R+":
                            case "RAMKA+":
                                tMem = tStan.start;
                                Ramka = true;
                                Next = true;
                                break;
                            case "+":
                                tMem = tStan.start;
                                Next = true;
                                break;
                            case "K":
                            case "KOLOR":
                                tMem = tStan.kolorR;
                                break;
                            default:
                                break;
                        }
                        break;
                    case tStan.font:
                        tFont = buf.Trim();
                        tMem = tStan.fSize;
                        break;
                    case tStan.fSize:
                        tMem = tStan.fStyle;
                        // Size and colour tokens go through Int32.Parse, so a non-numeric token in
                        // these positions throws FormatException.
                        tFSize = Int32.Parse(buf);
                        break;
                    case tStan.fStyle:
                        tMem = tStan.fKolorR;
                        // Only one style is applied; an unrecognised style token falls back to
                        // Regular.
                        switch (buf_1)
                        {
                            case "B":
                            case "BOLD":
                                tFS = FontStyle.Bold;
                                break;
                            case "I":
                            case "ITALIC":
                                tFS = FontStyle.Italic;
                                break;
                            case "N":
                            case "REGULAR":
                                tFS = FontStyle.Regular;
                                break;
                            case "S":
                            case "STRIKEOUT":
                                tFS = FontStyle.Strikeout;
                                break;
                            case "U":
                            case "UNDERLINE":
                                tFS = FontStyle.Underline;
                                break;
                            default:
                                tFS = FontStyle.Regular;
                                break;
                        }
                        // The font is created only when both a name and a positive size were read.
                        if (tFSize > 0 && tFont.Length > 0)
                        {
                            // The this. prefix is required because the local string tFont hides
                            // the field of the same name.
                            this.tFont = new Font(tFont, tFSize, tFS);
                        }
                        break;
                    case tStan.fKolorR:
                        // After the style, an empty token ends the font section without a colour.
                        // Otherwise the next three tokens are read as red, green and blue.
                        if (buf.Trim().Length == 0)
                        {
                            tMem = tStan.start;
                            break;
                        }
                        tMem = tStan.fKolorG;
                        colR = Int32.Parse(buf);
                        break;
                    case tStan.fKolorG:
                        tMem = tStan.fKolorB;
                        colG = Int32.Parse(buf);
                        break;
                    case tStan.fKolorB:
                        tMem = tStan.start;
                        colB = Int32.Parse(buf);
                        // Color.FromArgb needs each component in the range 0 to 255 and throws
                        // otherwise.
                        Color c1 = Color.FromArgb(colR, colG, colB);
                        fKolor = new SolidBrush(c1);
                        break;
                    case tStan.kolorR:
                        tMem = tStan.kolorG;
                        colR = Int32.Parse(buf);
                        break;
                    case tStan.kolorG:
                        tMem = tStan.kolorB;
                        colG = Int32.Parse(buf);
                        break;
                    case tStan.kolorB:
                        tMem = tStan.start;
                        colB = Int32.Parse(buf);
                        Color c2 = Color.FromArgb(colR, colG, colB);
                        fBrush = new SolidBrush(c2);
                        break;
                    case tStan.lewo:
                    case tStan.prawo:
                    case tStan.centruj:
                    case tStan.nic:
                        // Every alignment letter, including X, is followed by the field width.
                        xSize = Int32.Parse(buf);
                        tMem = tStan.start;
                        break;
                    default:
                        tMem = tStan.start;
                        break;
                }
            }
        }

        /// <summary>
        /// Releases the font, the format and fBrush only when the object is collected.
        /// </summary>
        ~PrintTab()
        {
            if (tFont != null) tFont.Dispose();
            if (tFormat != null) tFormat.Dispose();
            if (fBrush != null) fBrush.Dispose();
        }

        /// <summary>
        /// Used both as the parser state in the string constructor and as the stored alignment in
        /// Justuj.
        /// </summary>
        public enum tStan { start, font, fStyle, fSize, 
            fKolorR, fKolorG, fKolorB, 
            lewo, prawo, centruj, nic, 
            kolorR, kolorG, kolorB}
    }
}
