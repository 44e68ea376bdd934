using System;
using System.Windows.Forms;
using System.IO;

namespace LorleTix
{
    /// <summary>
    /// <NAZWA="nazwa dokuemntu">
    /// <BOTTOM=1000>
    /// <LEFT=20>
    /// <TOP=10>
    /// <RIGHT=10>
    /// <ZOOM=1.2>
    /// <PODGLĄD>
    /// <RASTER>
    /// <POZIOM>
    /// <DRUKARKA>
    /// <DRUKARKA="Brother HL-5440D?">
    /// <T>
    /// <F=font, size, Bold, Step>
    /// </summary> 
    static class Program
    {


        /// <summary>
        /// Punkt wejścia dla aplikacji.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            String pName = "";
            String okno = "Okno";//pulpit normal
            int takt = 0;
            if (args.Length > 0)
                pName = args[0];
            // args[0] is the file pattern; the other arguments are flags in any order.
            for (int i = 1; args.Length > i; i++)
            {
                String temat = args[i];
                if (PrintLib.boolParam(temat, @"MAX"))
                    okno = temat;
                else if (PrintLib.boolParam(temat, @"T="))
                    takt = PrintLib.intParam(temat, @"T=([0-9]+)");
            }
            // A wait of zero, a missing one or one that cannot be read falls back to 100.
            if (takt <= 0)
                takt = 100;
            // With no argument, every .prn file in the current folder is used.
            if (pName.Length == 0)
                pName = Directory.GetCurrentDirectory() + @"\*.prn";
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new myPulpit(pName,okno,takt));
        }
    }
}
