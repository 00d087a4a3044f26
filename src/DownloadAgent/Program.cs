using System;
using System.Windows.Forms;

namespace CYVETO.DownloadAgent
{
    static class Program
    {
        /// <summary>
        /// Spusteni agenta: zpracuje parametry prikazove radky a pokud tim neskonci (napoveda, zapis cesty),
        /// spusti okno s prubehem stahovani
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (Utils.ProcessCommandLineArguments(args))
            {
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmProgress());
        }
    }
}
