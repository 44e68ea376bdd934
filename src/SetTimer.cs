// PROGRAM OBSŁUGUJĄCY WYSYŁKĘ ZADAŃ I PODGLĄD

using System;
using System.IO;
using System.Windows.Forms;

namespace LorleTix
{
    /// <summary>
    /// Timer
    /// </summary>
    public class SetTimer
    {
        /// <summary>
        /// Directory and file mask split from the spool pattern; each tick lists the directory with
        /// this mask.
        /// </summary>
        private string _Path = "";
        private string _Mask = "";
        /// <summary>
        /// Windows Forms timer, so ticks run on the UI thread one at a time.
        /// </summary>
        private Timer _Timer;
        private string _Spool;
        private string _Size;

        /// <summary>
        /// Size and full path of the one file currently being watched; a length of 0 and an empty
        /// name mean none is tracked.
        /// </summary>
        private long _LastLength;
        private string _LastName = "";

        public void StartTimer(string mySpool, string mySize, int myTakt)
        {
            //wyznacz podstawowe info
            _Path = Path.GetDirectoryName(mySpool);
            _Mask = Path.GetFileName(mySpool);
            _Spool = mySpool;
            _Size = mySize;

            _Timer = new Timer();
            _Timer.Tick += new EventHandler(OnTimeEvent);

            //zależy od taktu sprawdzania plików
            if (myTakt <= 0)
            {
                // A zero or negative interval falls back to 100 ms.
                _Timer.Interval = 100;
            }
            else
            {
                _Timer.Interval = myTakt;
            }

            _Timer.Enabled = true;
        }

        // Your Timer EventHandler
        private void OnTimeEvent(Object sender, System.EventArgs e)
        {
            // Stopped for the whole pass so a long print cannot overlap the next tick; it is
            // restarted at the end only when the pass finished without an exception.
            _Timer.Enabled = false;
            try
            {
                // A tracked file that is gone (removed or renamed) is no longer waited for.
                if (_LastName.Length > 0 && !File.Exists(_LastName))
                {
                    _LastLength = 0;
                    _LastName = "";
                }
                foreach (string x in Directory.GetFiles(_Path, _Mask))
                {
                    var fi = new FileInfo(x);
                    // Because && binds tighter than ||, a file qualifies when nothing is tracked
                    // yet or when it is the tracked file itself; other files wait their turn.
                    if (fi.Exists == true && _LastName.Length == 0 || _LastName == x)
                    {
                        if (fi.Length != 0)
                        {
                            // A file counts as complete once its size is unchanged across two
                            // consecutive ticks. For example, 500 bytes is first tracked, then 800
                            // updates the tracked length, then 800 again prints and deletes it.
                            // Zero-length files are never tracked.
                            if (_LastLength == 0)
                            {
                                _LastLength = fi.Length;
                                _LastName = x;
                            }
                            else
                            {
                                if (_LastLength == fi.Length)
                                {
                                    //drukuj plik
                                    PrintPlik d = new PrintPlik(x);
                                    // The preview size string from the command line is passed on
                                    // unchanged.
                                    d.Run(_Size);

                                    //kasuj plik
                                    KasujPlik(fi);

                                    // Reset so the next tick can pick up another file.
                                    _LastLength = 0;
                                    _LastName = "";
                                }
                                else
                                    _LastLength = fi.Length;

                            }
                        }


                    }
                }


                _Timer.Enabled = true;
            }
            catch (System.Exception ex)
            {
                // The timer stays disabled here, so no further ticks occur after an error.
                MessageBox.Show("Błędna Scieżka lub maska pliku:\n" + _Spool + "\n" + ex.Message);
            }
        }

        private void KasujPlik(FileInfo fi)
        {
            try
            {
                fi.Delete();
            }
            catch (Exception ex)
            {
                // Left in place, the printed file would be printed again: polling stops with the error.
                throw new IOException("Nie można skasować pliku " + fi.FullName + ":\n" + ex.Message, ex);
            }
        }

    }
}
