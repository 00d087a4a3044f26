using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Okno s prubehem stahovani (WinForms agent). Po prvnim zobrazeni spusti cClientAgent ve vlastnim vlakne,
    /// aby se okno stale prekreslovalo, a po jeho skonceni se zavre.
    /// </summary>
    public class frmProgress : Form, IDownloadProgressWindow
    {
        private Label lblHlavniText;
        private Label lblText;
        private ProgressBar pbPrubeh;

        public frmProgress()
        {
            Text = "Agent " + Utils.JmenoAplikace;
            Icon = Utils.GetIconForWinForms();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(480, 112);

            lblHlavniText = new Label() { Location = new Point(12, 12), Size = new Size(456, 20), Font = new Font(Font, FontStyle.Bold) };
            lblText = new Label() { Location = new Point(12, 36), Size = new Size(456, 36), AutoEllipsis = true };
            pbPrubeh = new ProgressBar() { Location = new Point(12, 78), Size = new Size(456, 22) };
            Controls.AddRange(new Control[] { lblHlavniText, lblText, pbPrubeh });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            Thread stahovani = new Thread(() =>
            {
                try
                {
                    new cClientAgent(this).TakToVsechnoSpust(true);
                }
                finally
                {
                    BeginInvoke((Action)Close);
                }
            });
            stahovani.SetApartmentState(ApartmentState.STA);
            stahovani.Start();
        }

        // volani ze stahovaciho vlakna se provedou ve vlakne okna
        private T naVlaknuOkna<T>(Func<T> akce)
        {
            return InvokeRequired ? (T)Invoke(akce) : akce();
        }

        private void naVlaknuOkna(Action akce)
        {
            naVlaknuOkna(() => { akce(); return true; });
        }

        #region Implementation of IDownloadProgressWindow

        public void SetText(string text)
        {
            naVlaknuOkna(() => lblText.Text = text);
        }

        public void SetMainText(string text)
        {
            naVlaknuOkna(() => lblHlavniText.Text = text);
        }

        public void SetMoveAndStart()
        {
            naVlaknuOkna(() =>
            {
                Text = "Agent " + Utils.JmenoAplikace + " - výměna za novou verzi";
                pbPrubeh.Style = ProgressBarStyle.Marquee;
            });
        }

        /// <summary>
        /// Pri justPreInit jeste neni znam pocet souboru, ukazatel jen bezi dokola
        /// </summary>
        public void InicializeDownload(int max, bool justPreInit)
        {
            naVlaknuOkna(() =>
            {
                pbPrubeh.Style = justPreInit ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
                pbPrubeh.Maximum = Math.Max(max, 0);
                pbPrubeh.Value = 0;
            });
        }

        public void SetNormalState()
        {
            naVlaknuOkna(() =>
            {
                Text = "Agent " + Utils.JmenoAplikace;
                pbPrubeh.Style = ProgressBarStyle.Continuous;
            });
        }

        public void NastavPozici(int pozice)
        {
            naVlaknuOkna(() => pbPrubeh.Value = Math.Min(Math.Max(pozice, 0), pbPrubeh.Maximum));
        }

        public void LoginOrShowProxyAuthenticationWindow(string userName, string password)
        {
            // ulozene jmeno a heslo se nejdrive zkusi bez dotazu
            if (userName != null && password != null && NetKredence.PripojSeNaProxy(userName, password, false))
            {
                return;
            }

            naVlaknuOkna(() =>
            {
                using (frmProxyPrihlaseni okno = new frmProxyPrihlaseni(userName))
                {
                    okno.ShowDialog(this);
                }
            });
        }

        public bool ShowSettingsWindowWinForms(cAgentSettings settings, Exception e)
        {
            return naVlaknuOkna(() => frmNastaveni.Zobraz(this, settings, e));
        }

        #endregion
    }
}
