/*
 * Exercises the tray form myPulpit and SetTimer on a live WinForms message loop. The tests cover
 * startup cleanup and the status text, closing through the icon's menu, and the timer handing over
 * a .prn file only once its size stops changing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LorleTix.Tests
{
    public class PulpitTests
    {
        [Fact]
        public void Start_kasuje_puste_pliki_i_pokazuje_katalog_albo_blad()
        {
            string k = Wspolne.Katalog();
            string pusty = Wspolne.Plik(k, "stary.prn", "");
            // Building the form deletes empty .prn files in the watched folder; a folder that does
            // not exist gives the refusal text instead.
            using (var f = new myPulpit(Path.Combine(k, "*.prn"), "Okno", 100))
            {
                Assert.False(File.Exists(pusty));
                Assert.StartsWith("Katalog roboczy", f.Controls[0].Text);
            }
            using (var f = new myPulpit(Path.Combine(k, "brak", "*.prn"), "Okno", 100))
                Assert.StartsWith("NIE PODEJMĘ PRACY", f.Controls[0].Text);
        }

        [Fact]
        public void Zamknij_w_menu_ikony_konczy_program()
        {
            var f = new myPulpit(Path.Combine(Wspolne.Katalog(), "*.prn"), "Okno", 100);
            // myIcon is private, so reflection fetches it to watch its Disposed event and click
            // its first menu item.
            var ikona = (NotifyIcon)typeof(myPulpit).GetField("myIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
            bool zaDlugo = false, ikonaZamknieta = false;
            ikona.Disposed += (s, e) => ikonaZamknieta = true;
            var klik = new System.Windows.Forms.Timer { Interval = 300 };
            klik.Tick += (s, e) => { klik.Stop(); ikona.ContextMenu.MenuItems[0].PerformClick(); };
            // If the menu click has not closed the form within 10 s, this timer closes it and
            // flags the run, so Application.Run cannot hang.
            var awaria = new System.Windows.Forms.Timer { Interval = 10000 };
            awaria.Tick += (s, e) => { awaria.Stop(); zaDlugo = true; f.Close(); };
            klik.Start();
            awaria.Start();
            Application.Run(f);
            awaria.Stop();
            Assert.False(zaDlugo);
            Assert.True(ikonaZamknieta);
        }

        [Fact]
        public void Timer_oddaje_gotowy_plik_a_rosnacy_czeka_takze_gdy_sledzony_zniknie()
        {
            string k = Wspolne.Katalog();
            string wynik = Path.Combine(k, "wynik.txt");
            string znika = Wspolne.Plik(k, "znika.prn", "x\n");
            new SetTimer().StartTimer(Path.Combine(k, "*.prn"), "Okno", 50);
            string plik = null;
            // One tick at most per pass, and the file grows before each: it is never the same size twice.
            // The first file is tracked, then removed before it is finished; the second one follows.
            for (int i = 0; i < 25; i++)
            {
                // The tracked file is deleted mid-growth and a task file takes its place; passes 5
                // to 24 append 20 lines after its header.
                if (i == 5)
                {
                    File.Delete(znika);
                    plik = Wspolne.Plik(k, "zadanie.prn", "<PLIK> <WRITE=" + wynik + ">\n");
                }
                File.AppendAllText(plik ?? znika, "linia " + i + "\n");
                Thread.Sleep(70);
                Application.DoEvents();
            }
            Assert.True(File.Exists(plik));
            Assert.False(File.Exists(wynik));
            // Once appends stop, the size settles and the file is handed over and removed, with
            // all 20 appended lines in wynik.
            for (int i = 0; i < 100 && File.Exists(plik); i++)
            {
                Thread.Sleep(50);
                Application.DoEvents();
            }
            Assert.False(File.Exists(plik));
            Assert.Equal(20, File.ReadAllLines(wynik).Length);
        }
    }
}
