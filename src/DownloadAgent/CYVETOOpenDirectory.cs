/*
 * Lets a user pick a local folder through the design-time folder browser. The constructor sets the
 * dialog's description and turns on a text box for typing a path. Every read of DirectoryName
 * opens the dialog again.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace CYVETO.DownloadAgent
{
    public class CYVETOOpenDirectory : System.Windows.Forms.Design.FolderNameEditor
    {
        FolderNameEditor.FolderBrowser pfb;
        FolderNameEditor.FolderBrowserFolder fbf;
        FolderNameEditor.FolderBrowserStyles fbs;

        public CYVETOOpenDirectory()
        {
            pfb = new FolderNameEditor.FolderBrowser();
            // Pocatecni adresar folderbrowseru
            fbf = FolderNameEditor.FolderBrowserFolder.Desktop;
            fbs = 0;
            // Popis adresare
            pfb.Description = "Zvolte lokální složku pro uložení souborů aplikace stažených z aplikačního serveru.";
            // Nastaveni pocatecniho folderu
            fbf &= ~fbf;
            fbf |= FolderNameEditor.FolderBrowserFolder.NetworkNeighborhood;
            // Nastaveni stylu
            fbs &= ~fbs;
            fbs |= FolderNameEditor.FolderBrowserStyles.ShowTextBox;

            pfb.Style = fbs;

        }

        public String DirectoryName
        {
            get
            {
                // The dialog is modal and shown on each read, so read the property once and keep
                // the result. Null means the user did not confirm with OK.
                if (pfb.ShowDialog() ==  DialogResult.OK)
                {
                    return pfb.DirectoryPath;
                }
                return null;
            }
        }
    }
}
