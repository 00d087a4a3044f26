/*
 * Static helpers for the download agent. They work out the application name, the executable path
 * and the local install path, show message boxes and exception tips, read command-line switches,
 * run a client process and compress bytes with SharpZipLib. JmenoAplikace, ExecutablePath and
 * GetLocalAppPath each compute their value once and cache it in a static field, and many other
 * members build on them, so the first call fixes the value for the rest of the process.
 * ProcessCommandLineArguments fills the static flags IsCitrix and DownloadImmediately and can
 * write the agent settings. MessageBoxShow runs dialogs on the owner window's dispatcher and
 * changes that window's taskbar state while a dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace CYVETO.DownloadAgent
{
    public class Utils
    {
        public static readonly string DllClientForZIPDirectoryInDllServer = "ZIP_DLL_Nemenit_Nezapisovat_Nemazat";

        static string presumedEXEFileNameWithoutExtension = null;
        /// <summary>
        /// Nazev EXE souboru pro download, jaky se presne provede treba pri startupu winFormsClienta
        /// </summary>
        public static string PresumedEXEFileNameWithoutExtension
        {
            get
            {
                // Spaces are removed before the suffix is added, so the setting's default
                // "CYVETOAgent" gives "CYVETOAgentClient".
                return JmenoAplikace.Replace(" ", "") + "Client";
            }
        }

        /// <summary>
        /// V pripade WPF a XBAP nastavi cestu k lokalu dle clientConfigPath udaje
        /// </summary>
        /// <param name="e"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool OpravCestuAccesDenied(Exception e, cAgentSettings settings)
        {
            bool vlozilVychoziHodnotu = false;

            // Only an UnauthorizedAccessException followed by a Yes answer changes
            // settings.TargetPath and returns true. Any other exception type, or a No answer,
            // leaves the settings alone and returns false, so the caller can tell from the result
            // whether a new path was put in.
            if (e is UnauthorizedAccessException)
            {
                MessageBoxResult m = MessageBox.Show("Za běhu aplikace došlo k chybě \r\n" + e.Message + ".\r\nPřístup do cílového adresáře byl pravděpodobně odmítnut.\r\nPřejete si automaticky změnit cílovou cestu?", "Dotaz", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (MessageBoxResult.Yes == m)
                {
                    // The fallback is LocalApplicationData plus the application name, without the
                    // "CYVETO" level that GetLocalAppPath inserts, so the two defaults point to
                    // different folders.
                    settings.TargetPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), JmenoAplikace);
                    vlozilVychoziHodnotu = true;
                }
            }
            return vlozilVychoziHodnotu;
        }

        public static MessageBoxResult MessageBoxErrorShow(Exception ex, string addMessagePrefix = null, string caption = "Utils.JmenoAplikace", Window owner = null)
        {
            // The text is the optional prefix plus ": ", then the exception message, then two line
            // breaks and the stack trace, because ShowExceptionCallStack is always true. For
            // example, prefix "Load" and message "X" give "Load: X" followed by the trace. The
            // dialog is always shown as a warning.
            return Utils.MessageBoxShow((String.IsNullOrWhiteSpace(addMessagePrefix) ? "" : addMessagePrefix + ": ") + ex.Message + (ShowExceptionCallStack ? "\r\n\r\n" + ex.StackTrace : ""), caption, isWarning: true, owner: owner);
        }

        public static MessageBoxResult MessageBoxShow(string text, string caption = "Utils.JmenoAplikace", bool isQuestion = false, bool isWarning = false, Window owner = null)
        {
            // Without an explicit owner the main WPF window becomes the owner, and that also
            // decides below that the dialog runs on that window's dispatcher.
            if (owner == null && MainWPFControl != null)
                owner = MainWPFControl.MainWPFWindow;

            Func<MessageBoxResult> showMessageBox = () =>
            {
                // The default caption is a marker string, not a real caption. It is replaced here
                // by "Agent " plus the application name, and a caller passing exactly that string
                // gets the same replacement.
                if (caption == "Utils.JmenoAplikace")
                    caption = "Agent " + Utils.JmenoAplikace;

                double bckpProgressValue = double.NaN;
                ImageSource bckpOverlay = null;
                System.Windows.Shell.TaskbarItemProgressState bckpState = System.Windows.Shell.TaskbarItemProgressState.None;
                try
                {
                    // The taskbar entry is changed only when the main window, its TaskbarItemInfo
                    // and both overlay images exist. The old progress value, overlay and state are
                    // saved first so the finally block can restore them after the dialog closes or
                    // throws.
                    if (MainWPFControl != null && MainWPFControl.MainWPFWindow != null && MainWPFControl.MainWPFWindow.TaskbarItemInfo != null && Utils.OverlayQuestionmark != null && Utils.OverlayInfo != null)
                    {
                        bckpProgressValue = MainWPFControl.MainWPFWindow.TaskbarItemInfo.ProgressValue;
                        bckpOverlay = MainWPFControl.MainWPFWindow.TaskbarItemInfo.Overlay;
                        bckpState = MainWPFControl.MainWPFWindow.TaskbarItemInfo.ProgressState;
                        MainWPFControl.MainWPFWindow.TaskbarItemInfo.ProgressValue = 50d;
                        MainWPFControl.MainWPFWindow.TaskbarItemInfo.Overlay = isQuestion ? Utils.OverlayQuestionmark : Utils.OverlayInfo;
                        MainWPFControl.MainWPFWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                    }
                    // With IsWPF set, the call goes to winMessageBox, and caption and owner are
                    // not passed. Otherwise a question gets Yes/No buttons with a question icon,
                    // and anything else gets an OK button with a warning or information icon. The
                    // owner-less overload is used when there is no owner or the agent runs
                    // browser-hosted.
                    if (Utils.IsWPF)
                        return winMessageBox.Show(text, isQuestion, isWarning);
                    else
                        if (owner == null || IsXBAP)
                        return System.Windows.MessageBox.Show(text, caption, isQuestion ? MessageBoxButton.YesNo : MessageBoxButton.OK, isQuestion ? MessageBoxImage.Question : (isWarning ? MessageBoxImage.Warning : MessageBoxImage.Information));
                    else
                        return System.Windows.MessageBox.Show(owner, text, caption, isQuestion ? MessageBoxButton.YesNo : MessageBoxButton.OK, isQuestion ? MessageBoxImage.Question : (isWarning ? MessageBoxImage.Warning : MessageBoxImage.Information));
                }
                finally
                {
                    // The same condition is evaluated again, so the saved values are restored only
                    // if all those objects are still present.
                    if (MainWPFControl != null && MainWPFControl.MainWPFWindow != null && MainWPFControl.MainWPFWindow.TaskbarItemInfo != null && Utils.OverlayQuestionmark != null && Utils.OverlayInfo != null)
                    {
                        MainWPFControl.MainWPFWindow.TaskbarItemInfo.ProgressValue = bckpProgressValue;
                        MainWPFControl.MainWPFWindow.TaskbarItemInfo.Overlay = bckpOverlay;
                        MainWPFControl.MainWPFWindow.TaskbarItemInfo.ProgressState = bckpState;
                    }
                }
            };

            // Dispatcher.Invoke runs the dialog synchronously on the owner's UI thread, so callers
            // on worker threads can use this method and still get the result back. With no owner,
            // it runs on the calling thread.
            if (owner != null)
                return owner.Dispatcher.Invoke(showMessageBox);
            else
                return showMessageBox.Invoke();
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static BitmapSource GetBitmapSourceFromBitmap(System.Drawing.Bitmap b)
        {
            // GetHbitmap creates a GDI bitmap handle, released once the BitmapSource holds a copy.
            IntPtr hBitmap = b.GetHbitmap();
            try
            {
                // Int32Rect.Empty takes the whole bitmap, and the size options keep its original
                // width and height.
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(b.Width, b.Height));
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        public static BitmapImage GetIconForWPFWindow()
        {
            BitmapImage r = null;
            // Returns null when the executing assembly has no embedded resource under exactly this
            // namespace-qualified name.
            System.IO.Stream iStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CYVETO.DownloadAgent.App.ico");
            if (iStream != null)
            {
                r = new BitmapImage();
                r.BeginInit();
                r.StreamSource = iStream;
                r.EndInit();
            }
            return r;
        }

        public static System.Drawing.Icon GetIconForWinForms()
        {
            System.Drawing.Icon r = null;
            // Loads the same embedded icon as GetIconForWPFWindow, as a System.Drawing.Icon, and
            // returns null when the resource is missing.
            System.IO.Stream iStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CYVETO.DownloadAgent.App.ico");
            if (iStream != null)
            {
                r = new System.Drawing.Icon(iStream);
            }
            return r;
        }

        /// <summary>
        /// Returns obj's Tag as B when obj is a T and its Tag is a B, and null in every other case,
        /// including a null obj. For example, a Button (T) whose Tag holds the Window (B) it
        /// belongs to.
        /// </summary>
        public static B GetControlFromTo<T, B>(object obj) where T : FrameworkElement where B : FrameworkElement
        {
            B res = null;
            if (obj is T)
            {
                T x = obj as T;
                if (x.Tag is B)
                {
                    res = x.Tag as B;
                }
            }
            return res;
        }

        #region "WPF Window nastaveni"

        /// <summary>
        /// MessageBoxShow uses this control's window as the default owner and as the taskbar
        /// target, and skips both while the property is null.
        /// </summary>
        public static IMainWPFControl MainWPFControl { get; set; }
        public static BitmapSource OverlayDownloading { get; set; }
        public static BitmapSource OverlayCancel { get; set; }
        /// <summary>
        /// MessageBoxShow uses OverlayQuestionmark for questions and OverlayInfo for other
        /// messages, and changes the taskbar only when both are set.
        /// </summary>
        public static BitmapSource OverlayQuestionmark { get; set; }
        public static BitmapSource OverlayInfo { get; set; }


        public static bool IsXBAP
        {
            get
            {
                // True when the agent runs browser-hosted (XBAP). In that case message boxes are
                // shown without an owner, and GetLocalAppPath uses the server-configured target.
                return System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted;
            }
        }

        /// <summary>
        /// When set, MessageBoxShow hands every dialog to winMessageBox instead of
        /// System.Windows.MessageBox.
        /// </summary>
        public static bool IsWPF { get; set; }

        /// <summary>
        /// If True, client use only WCF channel - without sockets channel. We need in case of: 
        /// Only WCF channel is open on IIS and MyIP reading from user IP causes exception that WCF channel can't read LocalEndPoint (probably bug on IIS - has to be reviewed - depends on IIS version - probably IIS8+)
        /// </summary>
        public static bool OnlyWcf { get; set; }

        #endregion

        #region Agent Utils

        /// <summary>
        /// Derives from FileNotFoundException, so GetTipMessageRTFStream tests for it after its
        /// base type. The message names the application and the missing startup file and asks the
        /// user to choose another classic/WPF and 32/64-bit configuration and try again.
        /// </summary>
        public class ClientExeFileNotFoundException : FileNotFoundException
        {
            public ClientExeFileNotFoundException(string startUpFileName) : base("Zaváděcí soubor aplikace " + Utils.JmenoAplikace + " (" + startUpFileName + ") ve vybrané konfiguraci nebyl nalezen, nastavte jinou konfiguraci klasický/WPF a 32/64bit klient a akci opakujte.") { }
        }

        /// <summary>
        /// Each value except Obecna selects one embedded RTF tip in GetTipMessageRTFStream. Obecna
        /// means no listed type matched, which leads to a null result.
        /// </summary>
        enum priciny
        {
            Obecna,
            tipNeniSpustenaAplikace,
            tipNeniSdilenObjekt,
            tipNaServeruNeniAdresar,
            tipSouborJeZamcen,
            zakazanyPristupDoCilovehoAdresare,
            tipClientExeNenalezen
        }

        /// <summary>
        /// Returns an embedded RTF tip for the exception, or null for a null exception and for an
        /// unmatched type.
        /// </summary>
        public static Stream GetTipMessageRTFStream(Exception e)
        {
            Stream res = null;
            if (e != null)
            {
                priciny duvod = priciny.Obecna;

                Assembly ass = System.Reflection.Assembly.GetExecutingAssembly();
                

                // The checks run in sequence and the last match wins, so derived types must come
                // after their bases: DirectoryNotFoundException and FileNotFoundException after
                // IOException, and ClientExeFileNotFoundException after FileNotFoundException.
                if (e is System.Net.Sockets.SocketException) duvod = priciny.tipNeniSpustenaAplikace;
                if (e is System.Runtime.Remoting.RemotingException) duvod = priciny.tipNeniSdilenObjekt;
                if (e is IOException) duvod = priciny.tipSouborJeZamcen;
                if (e is DirectoryNotFoundException) duvod = priciny.tipNaServeruNeniAdresar;
                if (e is FileNotFoundException) duvod = priciny.tipNaServeruNeniAdresar;
                if (e is ClientExeFileNotFoundException) duvod = priciny.tipClientExeNenalezen;
                if (e is UnauthorizedAccessException) duvod = priciny.zakazanyPristupDoCilovehoAdresare;

                // Resource names must match the embedded RTF files exactly, because
                // GetManifestResourceStream returns null for an unknown name. The returned stream
                // is not disposed here.
                switch (duvod)
                {
                    case priciny.tipSouborJeZamcen: res = ass.GetManifestResourceStream("CYVETO.DownloadAgent.tipSouborJeZamcen.rtf"); break;
                    case priciny.tipNeniSdilenObjekt: res = ass.GetManifestResourceStream("CYVETO.DownloadAgent.tipNeniSdilenObjekt.rtf"); break;
                    case priciny.tipNeniSpustenaAplikace: res = ass.GetManifestResourceStream("CYVETO.DownloadAgent.tipNeniSpustenaAplikace.rtf"); break;
                    case priciny.zakazanyPristupDoCilovehoAdresare: res = ass.GetManifestResourceStream("CYVETO.DownloadAgent.tipZakazanyPristupDoCilovehoAdresare.rtf"); break;
                    case priciny.tipClientExeNenalezen: res = ass.GetManifestResourceStream("CYVETO.DownloadAgent.tipClientExeNenalezen.rtf"); break;
                    case priciny.tipNaServeruNeniAdresar: res = ass.GetManifestResourceStream("CYVETO.DownloadAgent.tipNaServeruNeniAdresar.rtf"); break;
                    default: break;
                }
            }
            return res;
        }

        public static bool ShowExceptionCallStack
        {
            get
            {
                // The getter returns true in every case, so MessageBoxErrorShow and
                // GetFullExceptionText always include the stack trace.
                return true; //vždy zobrazovat CallStack
            }
            private set { }
        }

        /// <summary>
        /// Ziska sikovy popis exceptionS
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static string GetFullExceptionText(Exception e)
        {
            string text = "";
            if (e != null)
            {
                // Each level adds its message, its type name with "+" turned into ".", and its
                // stack trace. For example, a nested type such as
                // Utils+ClientExeFileNotFoundException prints as
                // CYVETO.DownloadAgent.Utils.ClientExeFileNotFoundException. The recursion then
                // appends the inner exceptions, outermost first, and a null exception gives an
                // empty string.
                text = "Message:\r\n" + e.Message + "\r\n\r\nType:\r\n" + e.GetType().ToString().Replace("+", ".") + (Utils.ShowExceptionCallStack ? "\r\n\r\nStackTrace:\r\n" + e.StackTrace + "\r\n\r\n\r\n" : "");
                if (e.InnerException != null)
                {
                    text = text + GetFullExceptionText(e.InnerException);
                }
            }
            return text;
        }

        /// <summary>
        /// Zpracuje Cmd argumenty a vrati true, pokud byla zobrazena napoveda nebo nastavena cesta
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool ProcessCommandLineArguments(string[] args)
        {
            string configFullFileName = null;
            bool jupDopici = false;

            // A null args array throws here. An empty array returns false with nothing changed.
            if (args.Length > 0)
            {

                foreach (var item in args)
                {

                    // Every switch is matched with Contains, so it can sit anywhere inside an
                    // argument, as in "/secs" or "-isCitrix". Any argument containing "?" shows
                    // the help and makes the result true, which skips every later block.
                    if (item.Contains("?")) //help
                    {
                        var help = "configPath: - cesta k agentConfig.xml\ncesta: - cesta k serveru\r\nsecs - zobrazi v chybe i callstack\r\ndownloadImmediately - rovnou spusti stahovani bez ohledu na nastaveni zobrazovani dotazu";
                        Console.WriteLine(help);
                        System.Windows.MessageBox.Show(help);
                        jupDopici = true;
                    }
                }

                if (!jupDopici)
                {
                    //config path
                    foreach (var item in args)
                    {
                        if (item.Contains("configPath:"))
                        {
                            // Replace removes every occurrence of the prefix, so
                            // "configPath:D:\cfg\agentConfig.xml" becomes
                            // "D:\cfg\agentConfig.xml". Only the first matching argument is used.
                            configFullFileName = item.Replace("configPath:", "");
                            cAgentSettings.AgentConfigPath = configFullFileName;
                            break;
                        }
                    }
                }

                if (!jupDopici)
                {
                    //cesta - spusteni s nastavenim cesty (to je pro moji spravu u mne vzdy)
                    foreach (var item in args)
                    {
                        // For each matching argument a fresh settings object is made, and
                        // AgentConfigPath gets the configPath: value found above, which is null
                        // when none was given. SourcePath gets the text after "cesta:", and
                        // ZapisSeDoSouboru(true) is called. This loop has no break, so every
                        // cesta: argument is handled. The result becomes true, so the isCitrix,
                        // secs and downloadImmediately switches are then ignored.
                        if (item.Contains("cesta:"))
                        {
                            jupDopici = true;
                            cAgentSettings agentSettings = new cAgentSettings(null);
                            cAgentSettings.AgentConfigPath = configFullFileName;
                            agentSettings.SourcePath = item.Replace("cesta:", "");
                            agentSettings.ZapisSeDoSouboru(true);
                        }
                    }
                }

                if (!jupDopici)
                {
                    //spusteni v citrix modu, bez dotazovani, zobrazeni ani chyby v pripade nedostupnosti serveru
                    foreach (var item in args)
                    {
                        if (item.Contains("isCitrix"))
                        {
                            Utils.IsCitrix = true;
                            break;
                        }
                    }
                }

                if (!jupDopici)
                {
                    //secs - Show Exception Call Stack
                    foreach (var item in args)
                    {
                        if (item.Contains("secs"))
                        {
                            Utils.ShowExceptionCallStack = true;
                            break;
                        }
                    }
                }

                if (!jupDopici)
                {
                    //downloadImmediately - rovnou spusti stahovani bez ohledu na nastaveni zobrazovani dotazu
                    foreach (var item in args)
                    {
                        if (item.Contains("downloadImmediately"))
                        {
                            Utils.DownloadImmediately = true;
                            break;
                        }
                    }
                }
            }

            // True means the help was shown or a cesta: argument was processed. The isCitrix, secs
            // and downloadImmediately switches on their own leave the result false.
            return jupDopici;
        }

        /// <summary>
        /// Set only by ProcessCommandLineArguments, from the downloadImmediately switch; IsCitrix
        /// below is set from the isCitrix switch.
        /// </summary>
        public static bool DownloadImmediately { get; private set; }

        public static bool IsCitrix { get; private set; }

        /// <summary>
        /// Cela cesta k zjistovaci aplikaci
        /// </summary>
        public static string ExecutablePath
        {
            get
            {
                if (_executablePath == null)
                {
                    _executablePath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase.Replace("file:///", "").Replace("/", "\\");
                }
                return _executablePath;
            }
        }

        /// <summary>
        /// Zda bezi z webu nebo z disku
        /// </summary>
        public static bool BezimZWebu
        {
            // StartsWith("http") also covers https, and ToLower makes the check case-insensitive.
            get { return ExecutablePath.ToLower().StartsWith("http"); }
        }

        public static bool Force32bitClient
        {
            get { return false; }
        }

        public static bool ForceAnyCPUClient
        {
            get
            {
                bool res = false;
                // The lower-cased application name is matched against fixed lists. "vis", "mtz",
                // "essterminal", "eds" and "smvs" are forced to AnyCPU and WPF, "ci" to AnyCPU and
                // classic, and "dotace" only to AnyCPU. Any other name gets false from all three
                // properties.
                switch (JmenoAplikace.ToLower())
                {
                    case "vis":
                    case "ci":
                    case "dotace":
                    case "eds":
                    case "smvs":
                    case "mtz":
                    case "essterminal":
                        res = true;
                        break;
                }
                return res;
            }
        }

        public static bool ForceClassicClient
        {
            get
            {
                bool res = false;
                switch (JmenoAplikace.ToLower())
                {
                    case "ci":
                        res = true;
                        break;
                }
                return res;
            }
        }

        public static bool ForceWPFClient
        {
            get
            {
                bool res = false;
                switch (JmenoAplikace.ToLower())
                {
                    case "vis":
                    case "mtz":
                    case "essterminal":
                    case "eds":
                    case "smvs":
                        res = true;
                        break;
                }
                return res;
            }
        }
        /// <summary>
        /// Hodnota cesty z ktere je aktualne spusten tento program
        /// </summary>
        public static string GetWebAppPath
        {
            get
            {
                return Path.GetDirectoryName(ExecutablePath).Replace(":\\", "://").Replace("\\", "/");
            }
        }

        /// <summary>
        /// Static field initializers run in textual order, so this null is assigned before
        /// MojePuvodniJmeno's initializer calls ExecutablePath and fills the cache.
        /// </summary>
        static string _executablePath = null;

        /// <summary>
        /// Computed once when the class is initialized, as the file-name part of ExecutablePath,
        /// for example "VISAgent.exe".
        /// </summary>
        public static string MojePuvodniJmeno = Path.GetFileName(ExecutablePath);

        public static string JmenoAplikace
        {
            get
            {
                if (_jmenoAplikace == null)
                {
                    // The setting has the default "CYVETOAgent", so the file-name fallback below
                    // runs only when the configured value is null.
                    _jmenoAplikace = CYVETO.DownloadAgent.Properties.Settings.Default.ApplicationName;
                    if (_jmenoAplikace == null)
                    {
                        _jmenoAplikace = Path.GetFileName(ExecutablePath).Trim();
                        // The file-name fallback strips a case-insensitive "agent.exe",
                        // "agentwpf.exe" or "agentxbap.exe" suffix: "VISAgent.exe" gives "VIS" and
                        // "EDSAgentWPF.exe" gives "EDS". Any other file name stays whole,
                        // extension included.
                        if (_jmenoAplikace.ToLower().EndsWith("agent.exe"))
                        {
                            int ind = _jmenoAplikace.Length - "agent.exe".Length;
                            _jmenoAplikace = _jmenoAplikace.Substring(0, ind);
                        }
                        else
                        if (_jmenoAplikace.ToLower().EndsWith("agentwpf.exe"))
                        {
                            int ind = _jmenoAplikace.Length - "agentwpf.exe".Length;
                            _jmenoAplikace = _jmenoAplikace.Substring(0, ind);
                        }
                        else
                        if (_jmenoAplikace.ToLower().EndsWith("agentxbap.exe"))
                        {
                            int ind = _jmenoAplikace.Length - "agentxbap.exe".Length;
                            _jmenoAplikace = _jmenoAplikace.Substring(0, ind);
                        }
                    }
                }

                return _jmenoAplikace;
            }
        }

        static string _jmenoAplikace = null;

        #region "Get Local app path"

        static string _localAppPath = null;

        /// <summary>
        /// Vraci cestu kam na klientovi da klientska aplikace
        /// </summary>
        /// <returns></returns>
        public static string GetLocalAppPath()
        {
            // The first result is cached, so later changes to the server-configured target or the
            // executable location do not affect it.
            if (_localAppPath == null)
            {
                //kreativni cesta ziskana z klienta (vypocteno pri prvnim Downloadu, optimalizace z casove slozitosti)
                if (Utils.BezimZWebu || Utils.IsXBAP)
                {
                    _localAppPath = (cAgentSettings.TargetPathFromServerConfig ?? "").Trim(); //z hodnoty na serveru

                    // In web or XBAP mode the server value is either one of two tokens, compared
                    // case-insensitively, or a path. An empty value or %localapplicationdata%
                    // gives LocalApplicationData\CYVETO\<application name>, and
                    // %commonapplicationdata% gives the same path under CommonApplicationData.
                    if ((_localAppPath.ToLower() == "%localapplicationdata%") || (_localAppPath.ToLower() == "%commonapplicationdata%"))
                    {
                        //bude dopocteno nize
                        _localAppPath = _localAppPath.ToLower();
                    }
                    else if (!String.IsNullOrWhiteSpace(_localAppPath))
                    {
                        // GetDirectoryName treats the value as a file path: "D:\Apps\X\client.exe"
                        // gives "D:\Apps\X", and a value that names a folder, such as "D:\Apps\X",
                        // gives "D:\Apps".
                        _localAppPath = Path.GetDirectoryName(_localAppPath);
                    }
                    if (_localAppPath == "%commonapplicationdata%")
                    {
                        _localAppPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CYVETO", Utils.JmenoAplikace);
                    }
                    else
                    if (String.IsNullOrWhiteSpace(_localAppPath) || (_localAppPath.ToLower() == "%localapplicationdata%"))
                    {
                        _localAppPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CYVETO", Utils.JmenoAplikace);
                    }
                    // In this mode the folder is created right away, so later downloads and
                    // GetShortLocalAppPath find it already there.
                    if (!Directory.Exists(_localAppPath))
                    {
                        Directory.CreateDirectory(_localAppPath);
                    }
                }
                else
                {
                    //pouze zjisteni aktualni cesty odkud je program spusten
                    _localAppPath = (Path.GetDirectoryName(Utils.ExecutablePath) ?? "").Trim();
                }
            }
            return _localAppPath;
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int GetShortPathName(
        string LongPath,
        System.Text.StringBuilder ShortPath,
        int BufferSize
        );

        /// <summary>
        /// Zajisti ziskani krátkého jména cesty bez sumu cesty
        /// </summary>
        /// <returns></returns>
        public static String GetShortLocalAppPath()
        {
            // GetShortPathName needs an existing path, which GetLocalAppPath creates in web and
            // XBAP mode. The 255-character buffer receives the short 8.3 form, and the builder's
            // text is returned as it is.
            var apppath = Utils.GetLocalAppPath();
            System.Text.StringBuilder result = new System.Text.StringBuilder(255);
            GetShortPathName(apppath, result, result.Capacity);
            return result.ToString();
        }
        #endregion
        /// <summary>
        /// Zpeojuje dve cesty na jednu, s ohledem na lomitka
        /// </summary>
        /// <param name="cesta1"></param>
        /// <param name="cesta2"></param>
        /// <returns></returns>
        public static string CombinePath(string cesta1, string cesta2)
        {
            string pathRes = "";
            // Examples: ("C:\app", "bin\a.dll") gives "C:\app\bin\a.dll", and ("C:\app\", "a.dll")
            // gives "C:\app\a.dll". A first path shorter than three characters, or an empty second
            // path, returns the second path alone. A null first path throws.
            if ((cesta1.Length < 3) || (cesta2.Length < 1))
            {
                pathRes = cesta2;
            }
            else
            {
                if (cesta2.Length > 1)
                {
                    // A second path with a colon or a leading "\\" UNC prefix counts as absolute
                    // and is returned unchanged. A one-character second path skips this test.
                    if ((cesta2.IndexOf(":") > -1) || (cesta2.Substring(0, 2) == "\\\\"))
                    {
                        pathRes = cesta2; //absolutni cesta je daleko - jednoduche
                    }
                }
                if (String.IsNullOrEmpty(pathRes))
                {
                    // At most one backslash is inserted. If cesta1 ends with a backslash and
                    // cesta2 also starts with one, both are kept.
                    if (cesta1.EndsWith("\\") || (cesta2.Substring(0, 1) == "\\"))
                    {
                        pathRes = cesta1 + cesta2;
                    }
                    else
                    {
                        pathRes = cesta1 + @"\" + cesta2;
                    }
                }
            }
            return pathRes;
        }

        /// <summary>
        /// Spusti zadanou aplikaci s parametry
        /// </summary>
        /// <param name="commandline"></param>
        /// <param name="args"></param>
        public static void RunAndWait(String commandline, String args)
        {
            int Visible = 1;
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(commandline, args);
            string oldCD = Environment.CurrentDirectory;
            // The working directory is changed only around Start so the child process inherits the
            // exe's folder; it is restored right after, also when Start throws. Other threads see
            // the change during that time.
            Environment.CurrentDirectory = Path.GetDirectoryName(commandline);

            // UseShellExecute must be false for the output redirection, and CreateNoWindow keeps
            // the child's console hidden.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.ErrorDialog = true;
            startInfo.CreateNoWindow = true;
            System.Diagnostics.Process oProcess = new System.Diagnostics.Process();
            oProcess.StartInfo = startInfo;
            try
            {
                oProcess.Start();
            }
            finally
            {
                Environment.CurrentDirectory = oldCD;
            }
            if (Visible != 0)
            {
                // Both outputs are read while the process runs, the error output in the
                // background, so a child that fills a redirected pipe is never blocked.
                System.Threading.Tasks.Task<string> sErrorTask = oProcess.StandardError.ReadToEndAsync();
                string sOutput = oProcess.StandardOutput.ReadToEnd();
                // Waiting on the error task after WaitForExit means the method returns only once
                // the child has exited and both streams have been fully read.
                oProcess.WaitForExit();
                string sError = sErrorTask.Result;
            }
        }
        public static void RunAndWait_old(String commandline, String args)
        {
            System.Diagnostics.Process oProcess = System.Diagnostics.Process.Start(commandline, args);
            // Starts the process without redirection and checks HasExited once a second, so it
            // returns up to a second after the child ends.
            while (oProcess.HasExited == false)
            {
                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Ziska velikost zadaneho souboru
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static long GetFileSize(string filename)
        {
            // FileShare.ReadWrite lets the size be read while another process has the file open
            // for writing. A missing file throws from File.Open.
            System.IO.FileStream fs = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            long res = fs.Length;
            fs.Close();
            return res;
        }


        /// <summary>
        /// Nahradi v zadanem konfigurcnim souboru prvni retezec druhym. 
        /// </summary>
        /// <param name="Filename">Konfiguracni soubor</param>
        /// <param name="OldString">Stary text</param>
        /// <param name="NewString">novy text</param>
        public static void UpravKonfig(string Filename, string OldString, string NewString)
        {
            System.IO.StreamReader reader = System.IO.File.OpenText(Filename);
            // Text is replaced line by line, so OldString cannot match across a line break. The
            // output always ends up as client.config in Filename's folder, whatever Filename is
            // called. For example, "C:\App\agent.config" leaves "C:\App\client.config", written
            // first to a temporary tmpconfig.xml next to it.
            string tmpfile = System.IO.Path.Combine(System.IO.Directory.GetParent(Filename).ToString(), "tmpconfig.xml");
            System.IO.StreamWriter sw = System.IO.File.CreateText(tmpfile);
            while (reader.Peek() > -1)
            {
                var line = reader.ReadLine();
                line = line.Replace(OldString, NewString);
                sw.WriteLine(line);

            }
            reader.Close();
            sw.Close();
            // File.Delete does nothing when client.config is missing. It has to run before
            // File.Move, which fails if the target already exists.
            System.IO.File.Delete(System.IO.Path.Combine(System.IO.Directory.GetParent(tmpfile).ToString(), "client.config"));
            System.IO.File.Move(tmpfile, System.IO.Path.Combine(System.IO.Directory.GetParent(tmpfile).ToString(), "client.config"));
        }

        /// <summary>
        /// Provede zkompresovani pameti daneho retezce s maximalni kompresi
        /// </summary>
        /// <param name="bytData"></param>
        /// <returns></returns>
        public static Byte[] TextCompress(Byte[] bytData)
        {
            System.IO.MemoryStream ms;
            Stream s;
            byte[] compressBytes;
            try
            {
                ms = new System.IO.MemoryStream();
                s = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(ms);
                s.Write(bytData, 0, bytData.Length);
                // Close finishes the deflate stream so the last compressed block is written before
                // the bytes are taken. MemoryStream.ToArray still works after the stream is
                // closed.
                s.Close();
                compressBytes = ms.ToArray();
                return compressBytes;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// dekompresuje retezec, ktery byl kompresovan metodou TextCompress
        /// </summary>
        /// <param name="compressBytes"></param>
        /// <returns></returns>
        public static byte[] TextDecompress(Byte[] compressBytes)
        {
            StringBuilder sb;
            Stream s;
            System.IO.MemoryStream ms;
            // Buffer for each Read call. The inflated data can arrive in several chunks, and each
            // chunk is appended in turn.
            byte[] writeData = new Byte[10971520];
            try
            {
                sb = new StringBuilder();
                ms = new System.IO.MemoryStream(compressBytes);
                s = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(ms);
                int size = s.Read(writeData, 0, writeData.Length);
                while (size > 0)
                {
                    // Each chunk is decoded with Encoding.Default and appended, and the bytes
                    // returned are that text encoded again with Encoding.Default.
                    sb.Append(System.Text.Encoding.Default.GetString(writeData, 0, size));
                    size = s.Read(writeData, 0, writeData.Length);
                }
                s.Close();
                return System.Text.Encoding.Default.GetBytes(sb.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Zjisti verzi agenta
        /// </summary>
        public static string VerzeAgenta
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
    }
}
