/*
 * Dialog entry used by Utils.MessageBoxShow when IsWPF is set; every call returns
 * MessageBoxResult.No.
 */
using System.Windows;

namespace CYVETO.DownloadAgent
{
    public class winMessageBox
    {
        public static MessageBoxResult Show(string text, bool isQuestion = false, bool isWarning = false)
        {
            return MessageBoxResult.No;
        }
    }
}
