/*
 * Turns the block's buffered definition text into a DataSet with one table, T0. Each nonempty line
 * becomes one row, and each '|'-separated field of that line goes into its own string column.
 * ReadDane empties and refills the same DataSet on every call, so a caller holding an earlier
 * result sees it replaced.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.IO;
using System.Data.OleDb;

namespace LorleTix
{
    class BlokDane :BlokRap
    {
        private DataSet _dane;

        public BlokDane(BlokRap owner, string znacznik)
            : base(owner, znacznik)
        {
            _dane = new DataSet();
        }

        /// <summary>
        /// Określa tabelę z kontenera bufora i przenosi ją do zbióru danych
        /// </summary>
        public DataSet ReadDane()
        {
            _dane.Tables.Clear();
            DataTable tx = new DataTable("T0");
            DataColumn col;
            DataRow row;
            StringReader sin = new StringReader(_def.ToString());
            String s;
            // Counts the columns created so far. A column pN is added only when a line has more
            // fields than every earlier line, so shorter lines leave their trailing columns null.
            int kol = 0;
            while ((s = sin.ReadLine()) != null)
            {
                if (s.Length > 0)
                {
                    s = WklejConst(s);

                    string[] parametry = s.Split('|');
                    String nazwa;
                    String buf;
                    bool isNumber = false;
                    double dval = 0;
                    row = tx.NewRow();
                    int nf = 0;
                    foreach (string parametr in parametry)
                    {
                        nazwa = "p" + nf.ToString();
                        nf++;
                        
                        // Fields that parse as numbers are stored in re-formatted form. A dot-only
                        // value such as "3.5" becomes "3,5" before parsing, and a value with both
                        // separators such as "1.234,5" loses its dots to become "1234,5".
                        try
                        {
                            //Nie tyle liczba co parametry numeryczne
                            buf = parametr;
                            //Czasem bywają przecinki
                            if (!Regex.IsMatch(buf, @"\,") && Regex.IsMatch(buf, @"\."))
                            {
                                buf = buf.Replace('.', ',');
                            }
                            else if (Regex.IsMatch(buf, @"\,") && Regex.IsMatch(buf, @"\."))
                            {
                                int ix;
                                // Stops when no dot is left or when the first remaining dot sits
                                // at index 0.
                                while ((ix = buf.IndexOf('.')) > 0)
                                {
                                    buf = buf.Remove(ix, 1);
                                }
                            }
                            dval = Double.Parse(buf);
                            isNumber = true;

                        }
                        catch
                        {
                            // Any field that Double.Parse rejects, including an empty one, is kept
                            // as its original text.
                            isNumber = false;
                        }
          
                        if (nf > kol)
                        {
                            col = new DataColumn();
                            // Every column is typed as string, so numeric fields are stored as
                            // text as well.
                            col.DataType = System.Type.GetType("System.String");
                            col.ColumnName = nazwa;
                            tx.Columns.Add(col);
                            kol++;
                        }

                        if (isNumber)
                            row[nazwa] = dval.ToString();
                        else
                            row[nazwa] = parametr;
                    }

                    tx.Rows.Add(row);
  
                }
            }
            _dane.Tables.Add(tx);

            return _dane;
        }

    }
}
