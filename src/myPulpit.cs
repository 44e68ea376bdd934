/*
 * Runs as a hidden Windows Forms window that checks the spool pattern, removes empty matching
 * files and then starts SetTimer polling, with a tray icon as the only visible entry. The
 * constructor chains the steps. Kontrola validates the directory and the mask and puts its result
 * text on one large button. Kasuj_puste_pliki runs only if that check passed, and Start runs only
 * if the cleanup listed the directory without error. Clicking the tray icon or the button toggles
 * the window between hidden and shown, and the tray menu closes the form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace LorleTix
{
    class myPulpit : Form
    {
        #region "Wyglad"
        /// <summary>
        /// Primary screen working-area size, kept for sizing both the window and the button.
        /// </summary>
        private int _width;
        private int _height;
        #endregion

        private NotifyIcon myIcon;
        /// <summary>
        /// Shown in the description text built by Kontrola.
        /// </summary>
        private string _ver = "1.0.0.25";
        private string _dnia = "11/01/2015";

        public myPulpit(string mySpool, string mySize, int myTakt)
        {
            Text = "LorleTix";
            StartPosition = FormStartPosition.CenterScreen;
            Icon = new Icon(typeof(myPulpit), "LorleTix.ico");

            _width = Screen.PrimaryScreen.WorkingArea.Width;
            _height = Screen.PrimaryScreen.WorkingArea.Height;
            // A quarter of the working area each way, e.g. 1920x1040 gives a 480x260 client area.
            ClientSize = new Size(_width / 4, _height / 4);

            MaximizeBox = false;
            MinimizeBox = false;

            // Hidden before any check; the description button is still added to the hidden window.
            HideMe();
            if (Kontrola(mySpool, mySize, myTakt) == true)
            {
                if (Kasuj_puste_pliki(mySpool) == true)
                {
                    Start(mySpool, mySize, myTakt);
                }
            }
        }

        private bool Kasuj_puste_pliki(string mySpool)
        {
            //wyznacz podstawowe info
            string sPath = Path.GetDirectoryName(mySpool);
            string sMask = Path.GetFileName(mySpool);

            bool OK = true;

            try
            {
                foreach (string x in Directory.GetFiles(sPath, sMask))
                {
                    var fi = new FileInfo(x);
                    if (fi.Exists == true)
                    {
                        if (fi.Length == 0)
                        {
                            // Zero-length files are removed up front, because the polling never
                            // tracks zero-length files and would otherwise leave them untouched.
                            KasujPlik(fi);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Błędna Scieżka lub maska pliku:\n" + mySpool + "\n" + ex.Message);
                OK = false;
            }

            return OK;
        }

        private void Start(string mySpool, string mySize, int myTakt)
        {
            // Minimized and off the taskbar, leaving only the tray icon created next.
            WindowState = FormWindowState.Minimized;
            ShowInTaskbar = false;

            appToolIcon();

            try
            {
                //uruchom Timer
                SetTimer timer = new SetTimer();
                // The tray icon already exists if this fails, so only the message box reports the
                // error.
                timer.StartTimer(mySpool, mySize, myTakt);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Błąd Timera:\n\n" + ex.Message);
            }
        }

        private void KasujPlik(FileInfo fi)
        {
            try
            {
                // Delete errors are ignored, so an empty file that cannot be removed does not
                // block startup, unlike the polling's delete, which stops on error.
                fi.Delete();
            }
            catch
            {
            }
        }

        private bool Kontrola(string mySpool, string mySize, int myTakt)
        {
            string opis = "";
            bool OK_to_start = false;

            try
            {
                //wyznacz podstawowe info
                string sPath = Path.GetDirectoryName(mySpool);
                string sMask = Path.GetFileName(mySpool);

                // Accepts a mask containing "*." anywhere, or a name ending in a dot and one to
                // three characters: "*.txt" and "job.prn" pass, while "spool" and "a.html" fail.
                Match m = Regex.Match(sMask, @"\*\.|^.{1,}\..{1,3}$", RegexOptions.IgnoreCase);

                // The directory is checked first, so a bad path is reported even when the mask is
                // also wrong.
                if (Directory.Exists(sPath) == false)
                {
                    opis = "NIE PODEJMĘ PRACY\n\nBłędna Scieżka do Spoola:\n" + sPath;
                }
                else
                {
                    if (m.Success == false)
                    {
                        opis = "NIE PODEJMĘ PRACY\n\nBłędna specyfikacja plików do druku:\n" + sMask;
                    }
                    else
                    {
                        opis = "Katalog roboczy\n" + sPath + "\\" + sMask +
                            "\n Podgląd = " + mySize + "\n Takt = " + myTakt.ToString() + " ms" +
                            "\n\n\nver. " + _ver + "\n\n" + _dnia + "";
                        OK_to_start = true;
                    }

                }

            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Błędna Scieżka:\n" + mySpool + "\n" + ex.Message);
                opis = "NIE PODEJMĘ PRACY\n\nBłędna Scieżka do Spoola:\n" + mySpool + "\n" + ex.Message;
            }
            // The button is added in every case, so the window shows either the working settings
            // or the reason for refusing to start.
            MainButton(opis);

            return OK_to_start;
        }


        private void appToolIcon()
        {
            // Create the NotifyIcon
            myIcon = new NotifyIcon();

            // The Icon property sets the icon that will appear
            // in the systray for this application.
            myIcon.Icon = Icon;
            myIcon.Text = "LorleTix";
            myIcon.Visible = true;
            myIcon.Click += new EventHandler(myIcon_Click);
            myIcon.ContextMenu = new ContextMenu(new MenuItem[] { new MenuItem("Zamknij", Exit_Click) });
        }
        void myIcon_Click(object sender, EventArgs e)
        {
            // Only Minimized and Normal are toggled; any other state leaves the window as is.
            if (WindowState == FormWindowState.Minimized)
            {
                ShowMe();
            }
            else if (WindowState == FormWindowState.Normal)
            {
                HideMe();
            }
        }

        private void ShowMe()
        {
            Visible = true;
            Show();
            this.WindowState = FormWindowState.Normal;

            this.ShowInTaskbar = true;
        }

        private void HideMe()
        {
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;

            Visible = false;
            Hide();
        }

        private void MainButton(string ms)
        {
            Button b1 = new Button();
            b1.Location = new Point(10, 10);
            // 20 pixels smaller than the client area in each direction, leaving a 10-pixel border
            // around the button at its location.
            b1.Size = new Size(_width / 4 - 20, _height / 4 - 20);
            b1.Text = ms;
            this.Controls.Add(b1);
            // Clicking the text button toggles the window the same way as the tray icon.
            b1.Click += new EventHandler(myIcon_Click);
        }

        private void Exit_Click(Object sender, EventArgs e)
        {
            this.Close();
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Disposing the NotifyIcon removes it from the tray; it is null when Start never ran.
            if (myIcon != null)
            {
                myIcon.Dispose();
            }
        }
    }
}
