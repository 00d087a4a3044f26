/*
 * Loads, edits and saves the download agent's settings, which live in an XML config file.
 * NactiNastaveni builds an instance. The constructor first calls downloadConfig: when running as
 * XBAP, it fetches the config from the web and saves it locally, at most once per process.
 * nastavSeDleFajlu then reads the local file through NactiSeZXmlFajlu and may open the settings
 * dialog through the progress window. The result is stored in the static ReadedSettings, or null
 * if the dialog fails. The config path is resolved once and cached in a static field. The Utils
 * force flags override KlasickyKlient and Bit32 on every read and write.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Security.Principal;
using System.Xml.Linq;
using System.Net;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// vlastnosti agenta
    /// </summary>
    public class cAgentSettings
    {

        /// <summary>
        /// Default endpoint, kept only when the config has no non-empty sourcePath element.
        /// </summary>
        private String sourcePath = "tcp://ServerName:8011";
        /// <summary>
        /// Value from the config file; the TargetPath property replaces it with the local app path
        /// whenever the agent runs from the web or as XBAP.
        /// </summary>
        private String _targetPath = "DllClient";
        private String logName = "Client.log";
        private IDownloadProgressWindow frmProgress;
        private bool _klasickyKlient = true;
        /// <summary>
        /// Captured once, when the instance is created.
        /// </summary>
        private String lpTempPath = Path.GetTempPath();
        private string urlInfoMessage = "";

        /// <summary>
        /// frmProgress may be null; only vyhodOknoNaDotaz needs it, and it throws when the dialog
        /// must be shown without it.
        /// </summary>
        public cAgentSettings(IDownloadProgressWindow frmProgress)
        {
            this.frmProgress = frmProgress;
            downloadConfig();
        }

        /// <summary>
        /// Static, so all instances share it. It is set only after stahniConfigZWebu returns,
        /// including when a 404 was swallowed. If the fetch throws, the flag stays false and the
        /// next construction tries again.
        /// </summary>
        private static bool _XConfigHasBeenDownloaded = false;

        private static void downloadConfig()
        {
            if (Utils.IsXBAP && !_XConfigHasBeenDownloaded)
            {
                Uri source = System.Windows.Interop.BrowserInteropHelper.Source;
                // When the XBAP was launched from the file system, nothing is downloaded and the
                // flag is not set, so this check repeats on every construction.
                if (source.Scheme != "file")
                {
                    string url;
                    string lastPartOfSourcePath = Path.GetFileName(source.AbsoluteUri);
                    if (string.IsNullOrWhiteSpace(lastPartOfSourcePath))
                    {
                        url = source.AbsoluteUri.Trim().TrimEnd('/') + "/agentConfig.xbap.xml";
                    }
                    else
                    {
                        url = source.AbsoluteUri.Replace(lastPartOfSourcePath, "agentConfig.xbap.xml");
                    }

                    stahniConfigZWebu(url);
                    _XConfigHasBeenDownloaded = true;
                }
            }
        }


        /// <summary>
        /// Downloads the config text, records its targetPath in TargetPathFromServerConfig, and
        /// saves the whole XML to the local config path. Later reads in NactiSeZXmlFajlu use that
        /// saved file.
        /// </summary>
        private static void stahniConfigZWebu(string adresaUrl)
        {
            string contentFromUrl = null;

            WebRequest req = WebRequest.Create(adresaUrl);

            try
            {
                using (WebResponse response = req.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        contentFromUrl = sr.ReadToEnd();
                    }
                }

                // Cleared before parsing, so a missing or blank targetPath element leaves it null.
                // A parse error is not a WebException, so it propagates with the value still null.
                TargetPathFromServerConfig = null;
                XDocument targetDocument = XDocument.Parse(contentFromUrl);

                XElement targetPathEL = targetDocument.Root.Element("targetPath");
                if (targetPathEL != null && !string.IsNullOrWhiteSpace(targetPathEL.Value))
                {
                    TargetPathFromServerConfig = targetPathEL.Value;
                }

                targetDocument.Save(getConfigPath());

            }
            catch (WebException e)
            {
                // A 404 is recognised only by the message text. The user is warned only when no
                // local config exists; otherwise the earlier local copy is used silently. Any
                // other WebException is rethrown.
                if (e.Message.Contains("404"))
                {
                    if (!File.Exists(getConfigPath()))
                    {
                        Utils.MessageBoxShow("Na serveru nebyl nalezen soubor s konfigurací agenta.", Utils.JmenoAplikace, false, true, null);
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Set only by the web download; null when nothing was downloaded or the downloaded
        /// targetPath was blank.
        /// </summary>
        public static string TargetPathFromServerConfig
        {
            get;
            private set;
        }



        /// <summary>
        /// AgentConfigPath, when set, wins and is never cached. Otherwise the path is computed once
        /// and reused from configPath. For the web case it is the web app path plus
        /// "/agentConfig.xml"; for XBAP it is the local app path with "\agentConfig.xbap.xml";
        /// otherwise the local app path with "\agentConfig.xml".
        /// </summary>
        private static string getConfigPath()
        {
            if (AgentConfigPath != null)
            {
                return AgentConfigPath;
            }

            if (configPath == null)
            {
                configPath = Utils.GetLocalAppPath();
                if (Utils.BezimZWebu)
                {
                    configPath = Utils.GetWebAppPath + "/agentConfig.xml";
                }
                else
                {
                    if (Utils.IsXBAP)
                    {
                        configPath += @"\agentConfig.xbap.xml";
                    }  
                    else
                    {

                        configPath += @"\agentConfig.xml";
                    }
                }
            }

            return configPath;
        }

        /// <summary>
        /// nastavení Settings instance ze souboru - pokud se nepodari nastavit ze souboru, nastavi se na null, tim se 
        /// poznaji, ze se nepodarilo nastavit a dany proces se nespusti
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static cAgentSettings NactiNastaveni(Exception e, IDownloadProgressWindow frmProgress)
        {

            // The static ReadedSettings is replaced on every call, and is set to null when the
            // settings step reports failure, so callers can test the return value.
            ReadedSettings = new cAgentSettings(frmProgress);
            // A non-null e forces the settings dialog, even when a config file exists.
            if (!ReadedSettings.nastavSeDleFajlu(e))
            {
                ReadedSettings = null;
            }
            return ReadedSettings;
        }

        public static cAgentSettings ReadedSettings { get; set; }

        public string SourcePath
        {
            get { return sourcePath; }
            set { sourcePath = value; }
        }
        public string TargetPath
        {
            get
            {
                // Reading the property also overwrites the field, so in web or XBAP mode any
                // targetPath loaded from the file is discarded.
                if (Utils.BezimZWebu || Utils.IsXBAP)
                {
                    _targetPath = Utils.GetLocalAppPath();
                }
                return _targetPath;
            }
            set
            {
                if (Utils.BezimZWebu || Utils.IsXBAP)
                {
                    _targetPath = Utils.GetLocalAppPath();
                }
                else
                {
                    _targetPath = value;
                }
            }
        }
        public string LogName
        {
            get { return logName; }
        }
        public string StartUpFile
        {
            get
            {
                // Example: base name "Client", WPF client, Bit32 true, no force flags gives
                // "ClientWPF32.exe" under TargetPath. When Force32bitClient is set, Bit32 returns
                // true, but the "32" suffix is still omitted.
                string tmp = Utils.PresumedEXEFileNameWithoutExtension;

                if (!KlasickyKlient || (Utils.ForceWPFClient && !Utils.ForceClassicClient))
                {
                    tmp += "WPF";
                }

                if (Bit32 && !Utils.Force32bitClient && !Utils.ForceAnyCPUClient)
                {
                    tmp += "32";
                }


                tmp += ".exe";
                tmp = Path.Combine(TargetPath, tmp);
                return tmp;
            }
        }

        private bool synchronizeRecursive = false;

        public bool SynchronizeRecursive
        {
            get { return synchronizeRecursive; }
            set { synchronizeRecursive = value; }
        }

        private bool copyOnlyNewer = false;

        public bool CopyOnlyNewer
        {
            get { return copyOnlyNewer; }
            set { copyOnlyNewer = value; }
        }

        private bool neProxy = false;
        public bool NeProxy
        {
            get { return neProxy; }
            set { neProxy = value; }
        }

        public bool IsRobot { get; set; }

        private bool logovatPrubeh = false;
        public bool LogovatPrubeh
        {
            get { return logovatPrubeh; }
            set { logovatPrubeh = value; }
        }
        /// <summary>
        /// ForceClassicClient takes priority over ForceWPFClient in both the getter and the setter,
        /// so a forced value is also what gets saved.
        /// </summary>
        public bool KlasickyKlient
        {
            get
            {
                if (Utils.ForceClassicClient)
                {
                    return true;
                }
                else if (Utils.ForceWPFClient)
                {
                    return false;
                }
                else
                {
                    return _klasickyKlient;
                }
            }
            set
            {
                if (Utils.ForceClassicClient)
                {
                    _klasickyKlient = true;
                }
                else if (Utils.ForceWPFClient)
                {
                    _klasickyKlient = false;
                }
                else
                {
                    _klasickyKlient = value;
                }
            }
        }

        private bool _bit32 = false;
        /// <summary>
        /// Same priority scheme as KlasickyKlient: Force32bitClient beats ForceAnyCPUClient, which
        /// beats the stored value.
        /// </summary>
        public bool Bit32
        {
            get
            {
                if (Utils.Force32bitClient)
                {
                    return true;
                }
                else if (Utils.ForceAnyCPUClient)
                {
                    return false;
                }
                else
                {
                    return _bit32;
                }
            }
            set
            {
                if (Utils.Force32bitClient)
                {
                    _bit32 = true;
                }
                else if (Utils.ForceAnyCPUClient)
                {
                    _bit32 = false;
                }
                else
                {
                    _bit32 = value;
                }
            }
        }

        private bool stahovatPDBKnihovny = false;
        public bool StahovatPDBKnihovny
        {
            get { return stahovatPDBKnihovny; }
            set { stahovatPDBKnihovny = value; }
        }

        public bool StahovatKnihovnyNaVyzadani { get; set; }

        public bool ZipovaniSouboruPovoleno { get; set; }

        private bool zobrazovatDotaz = false;

        public bool ZobrazovatDotaz
        {
            get { return zobrazovatDotaz; }
            set { zobrazovatDotaz = value; }
        }

        private bool pouzivatWcf = false;

        public bool PouzivatWcf
        {
            get { return pouzivatWcf; }
            set { pouzivatWcf = value; }
        }

        public String LpTempPath
        {
            get { return this.lpTempPath; }
            set { this.lpTempPath = value; }
        }

        /// <summary>
        /// Explicit config path that overrides the computed and cached one in getConfigPath.
        /// </summary>
        private static string agentConfigPath;

        public static string AgentConfigPath
        {
            get { return agentConfigPath; }
            set { agentConfigPath = value; }
        }

        /// <summary>
        /// XML text that NactiSeZXmlFajlu parses instead of the config file when it is longer than
        /// one character. Even so, reading only happens when the config file exists.
        /// </summary>
        private static string nastaveniZParametru;

        public static string NastaveniZParametru
        {
            get { return nastaveniZParametru; }
            set { nastaveniZParametru = value; }
        }

        public string UrlInfoMessage { get => urlInfoMessage; set => urlInfoMessage = value; }

        /// <summary>
        /// Cache for the computed config path; it is filled on first use and never reset.
        /// </summary>
        private static string configPath;

        /// <summary>
        /// Returns false only when the settings dialog returns false. In web mode nothing is read,
        /// no dialog is shown, and the result is true.
        /// </summary>
        private bool nastavSeDleFajlu(Exception e)
        {
            bool vysledek = true;

            if (Utils.BezimZWebu == false)
            {
                if (File.Exists(getConfigPath()))
                {
                    NactiSeZXmlFajlu();
                }
                else
                {
                    // Without a config file, an application name that contains this literal
                    // (compared case-insensitively) starts with the proxy bypassed.
                    if (Utils.JmenoAplikace.ToLower().IndexOf("isprofin") != -1)
                    {
                        neProxy = true;
                    }
                }

                // Local copy of the flag, so deleting moveAndStart.exe can skip the dialog for
                // this run without changing the saved zobrazovatDotaz setting.
                bool zobrazovatDotazPomocna = this.zobrazovatDotaz;
                // The paths are relative, so both checks resolve against the current working
                // directory.
                if (File.Exists("moveAndStart.exe") && !File.Exists("server.config"))
                {
                    // soubor je těžké smazat. Až se mu to povede smaže se a následujícící podmínka nebude splněna a proto dotaz podvádím
                    // (pokud se soubor nepodaří smazat prostě bude existovat do příštího upgrade update agenta, při kterém se pokusím
                    // smazat znovu a znovu, dokud to nevyjde)
                    int cykly = 0;
                    // A failed delete is retried every 100 ms. After 20 failures, about two
                    // seconds, the loop gives up and the file stays until a later run. Entering
                    // the loop at all suppresses the dialog.
                    while (File.Exists("moveAndStart.exe"))
                    {
                        try
                        {
                            File.Delete("moveAndStart.exe");
                        }
                        catch
                        {
                            if (cykly == 20)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(100);
                            cykly++;
                        }
                        zobrazovatDotazPomocna = false;
                    }
                }

                // The dialog is shown when the config file is missing, when prompting is on, or
                // when an exception was passed in. Example: file present, prompting off, e null
                // skips the dialog and keeps the result true.
                if (!File.Exists(getConfigPath()) | ((zobrazovatDotazPomocna | (e != null))))
                {
                    //ukazkui je to ulozim ulozim
                    vytvorVzorovejConfig();
                    vysledek = vyhodOknoNaDotaz(e);
                }
            }
            return vysledek;
        }

        /// <summary>
        /// Each setting overrides the current value only when its element is present and non-empty.
        /// Only the first element with that tag, anywhere in the document, counts. The text "ano"
        /// in any letter case means true, and any other non-empty text means false.
        /// </summary>
        public void NactiSeZXmlFajlu()
        {
            System.Xml.XmlDataDocument dd = new XmlDataDocument();
            // A parameter string of length 0 or 1 is ignored and the config file is read instead.
            if (nastaveniZParametru != null && nastaveniZParametru.Length > 1)
            {
                dd.LoadXml(nastaveniZParametru);
            }
            else
            {
                dd.Load(getConfigPath());
            }

            System.Xml.XmlNodeList xnl = dd.GetElementsByTagName("sourcePath");

            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                sourcePath = xnl[0].InnerText;
            }

            xnl = dd.GetElementsByTagName("targetPath");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                _targetPath = xnl[0].InnerText;
            }

            xnl = dd.GetElementsByTagName("synchronizeRecursive");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    synchronizeRecursive = true;
                }
                else
                {
                    synchronizeRecursive = false;
                }
            }

            xnl = dd.GetElementsByTagName("copyOnlyNewer");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    copyOnlyNewer = true;
                }
                else
                {
                    copyOnlyNewer = false;
                }
            }

            xnl = dd.GetElementsByTagName("logovatPrubeh");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    logovatPrubeh = true;
                }
                else
                {
                    logovatPrubeh = false;
                }
            }

            xnl = dd.GetElementsByTagName("stahovatPDBKnihovny");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    stahovatPDBKnihovny = true;
                }
                else
                {
                    stahovatPDBKnihovny = false;
                }
            }

            xnl = dd.GetElementsByTagName("stahovatKnihovnyNaVyzadani");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    StahovatKnihovnyNaVyzadani = true;
                }
                else
                {
                    StahovatKnihovnyNaVyzadani = false;
                }
            }


            xnl = dd.GetElementsByTagName("zipovaniSouboruPovoleno");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    ZipovaniSouboruPovoleno = true;
                }
                else
                {
                    ZipovaniSouboruPovoleno = false;
                }
            }

            xnl = dd.GetElementsByTagName("zobrazovatDotaz");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    zobrazovatDotaz = true;
                }
                else
                {
                    zobrazovatDotaz = false;
                }
            }

            xnl = dd.GetElementsByTagName("pouzivatWcf");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    pouzivatWcf = true;
                }
                else
                {
                    pouzivatWcf = false;
                }
            }

            xnl = dd.GetElementsByTagName("isRobot");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    IsRobot = true;
                }
                else
                {
                    IsRobot = false;
                }
            }


            // The proxy flag comes from a separate file under the target folder. TargetPath is
            // read after targetPath was loaded, so in web or XBAP mode this is the local app path.
            string noproxyFile = TargetPath + "\\_Nemazat_\\skipProxy.xml";
            if (System.IO.Directory.Exists(Path.GetDirectoryName(noproxyFile)) && File.Exists(noproxyFile))
            {
                XmlDocument dd1 = new XmlDocument();
                dd1.Load(noproxyFile);
                xnl = dd1.GetElementsByTagName("skipProxy");

                if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
                {
                    if (xnl[0].InnerText.ToLower() == "ano")
                    {
                        NeProxy = true;
                    }
                    else
                    {
                        NeProxy = false;
                    }
                }
            }

            // When klasickyKlient is missing, the client type is inferred from startUpFile.
            // Example: "ClientWPF.exe" ends with "wpf.exe", so the client is WPF;
            // "ClientWPF32.exe" does not, so it counts as classic. With neither element present,
            // the client is classic.
            xnl = dd.GetElementsByTagName("klasickyKlient");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    KlasickyKlient = true;
                }
                else
                {
                    KlasickyKlient = false;
                }
            }
            else
            {
                xnl = dd.GetElementsByTagName("startUpFile");
                if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
                {
                    if (xnl[0].InnerText.Trim().ToLower().EndsWith("wpf.exe") || xnl[0].InnerText.Trim().ToLower().EndsWith("wpf_anycpu.exe"))
                    {
                        KlasickyKlient = false;
                    }
                    else
                    {
                        KlasickyKlient = true;
                    }
                }
                else
                {
                    KlasickyKlient = true;
                }
            }

            // Unlike most flags, a missing or empty bit32 element resets the value to false
            // instead of keeping the previous one.
            xnl = dd.GetElementsByTagName("bit32");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                if (xnl[0].InnerText.ToLower() == "ano")
                {
                    Bit32 = true;
                }
                else
                {
                    Bit32 = false;
                }
            }
            else
            {
                Bit32 = false;
            }

            xnl = dd.GetElementsByTagName("urlInfoMessage");
            if (xnl.Count > 0 && xnl[0].InnerText.Length > 0)
            {
                urlInfoMessage = xnl[0].InnerText;
            }
        }




        private void vytvorVzorovejConfig()
        {
            ZapisSeDoSouboru();
        }

        /// <summary>
        /// Overwrites any existing agentConfig.xml in the target folder with the current config
        /// file.
        /// </summary>
        public void ZkopirujSeDoDllClient()
        {
            File.Copy(getConfigPath(), Utils.CombinePath(Utils.GetLocalAppPath(), Path.Combine(TargetPath, "agentConfig.xml")), true);
        }

        public void ZapisSeDoSouboru()
        {
            ZapisSeDoSouboru(false);
        }

        /// <summary>
        /// Merges into the existing file, so elements this class does not know survive the save.
        /// Every value goes through updateElement, and only then is the main file saved.
        /// </summary>
        public void ZapisSeDoSouboru(bool bezProxy)
        {
            XmlDataDocument doc;
            XmlNode root;

            if (File.Exists(getConfigPath()))
            {
                doc = new XmlDataDocument();
                doc.Load(getConfigPath());
                root = doc.DocumentElement;
            }
            else
            {
                doc = new XmlDataDocument();
                root = doc.CreateElement("agentConfig");
                doc.AppendChild(root);
            }


            updateElement(doc, root, "sourcePath", sourcePath);
            updateElement(doc, root, "targetPath", TargetPath);
            updateElement(doc, root, "logName", logName);
            // Saves the derived executable name; reading the file back uses it only when
            // klasickyKlient is missing.
            updateElement(doc, root, "startUpFile", StartUpFile);
            updateElement(doc, root, "logovatPrubeh", logovatPrubeh ? "Ano" : "Ne");
            updateElement(doc, root, "stahovatPDBKnihovny", stahovatPDBKnihovny ? "Ano" : "Ne");
            updateElement(doc, root, "stahovatKnihovnyNaVyzadani", StahovatKnihovnyNaVyzadani ? "Ano" : "Ne");
            updateElement(doc, root, "zipovaniSouboruPovoleno", ZipovaniSouboruPovoleno ? "Ano" : "Ne");

            updateElement(doc, root, "synchronizeRecursive", synchronizeRecursive ? "Ano" : "Ne");
            updateElement(doc, root, "copyOnlyNewer", copyOnlyNewer ? "Ano" : "Ne");

            updateElement(doc, root, "zobrazovatDotaz", zobrazovatDotaz ? "Ano" : "Ne");

            updateElement(doc, root, "pouzivatWcf", pouzivatWcf ? "Ano" : "Ne");

            // With IsRobot false, an existing element is set to "Ne", but a missing one is not
            // added. The element therefore appears only once a robot setting was true.
            updateElement(doc, root, "isRobot", IsRobot ? "Ano" : "Ne", !IsRobot);

            updateElement(doc, root, "klasickyKlient", KlasickyKlient ? "Ano" : "Ne");
            updateElement(doc, root, "bit32", Bit32 ? "Ano" : "Ne");
            updateElement(doc, root, "urlInfoMessage", urlInfoMessage);

            // bezProxy true leaves the skipProxy file untouched.
            if (!bezProxy)
            {
                try
                {
                    //pokud je targetPath zadano jako klient1, klient2, tak nelze zajistit, zeby vedel, ktery klient se pouziva.
                    if (TargetPath.IndexOf(";") == -1)
                    {

                        // Written only when TargetPath holds a single path without ";". The folder
                        // is created when it is missing.
                        string noproxyFile = TargetPath + "\\_Nemazat_\\skipProxy.xml";
                        if (!System.IO.Directory.Exists(Path.GetDirectoryName(noproxyFile)))
                        {
                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(noproxyFile));
                        }
                        XmlDocument dd1 = new XmlDocument();
                        if (System.IO.File.Exists(noproxyFile))
                        {
                            dd1.Load(noproxyFile);
                        }
                        else
                        {
                            // A new skipProxy file starts with an empty root element, so
                            // FirstChild is that root.
                            dd1.LoadXml("<root></root>");
                        }

                        updateElement(dd1, dd1.FirstChild, "skipProxy", NeProxy ? "Ano" : "Ne");

                        dd1.Save(noproxyFile);
                    }
                }
                catch (Exception e1)
                {
                    // A failure here is shown to the user, but the main config is still saved
                    // afterwards.
                    Utils.MessageBoxErrorShow(e1, "Při nastavování parametru bez proxy došlo k chybě");
                }
            }

            doc.Save(getConfigPath());
        }

        /// <summary>
        /// Searches the whole document, not just the root's children. It updates the first match;
        /// otherwise it appends a new element under root, unless updateOnly is set.
        /// </summary>
        private void updateElement(XmlDocument doc, XmlNode root, string elementName, string elementValue, bool updateOnly = false)
        {
            XmlNodeList xnl = doc.GetElementsByTagName(elementName);
            if (xnl.Count > 0)
            {
                xnl[0].InnerText = elementValue;
            }
            else
            {
                if (!updateOnly)
                {
                    XmlElement element = doc.CreateElement(elementName);
                    element.InnerText = elementValue;
                    root.AppendChild(element);
                }
            }
        }

        /// <summary>
        /// The dialog's return value becomes the result of nastavSeDleFajlu and, through it,
        /// NactiNastaveni.
        /// </summary>
        private bool vyhodOknoNaDotaz(Exception e)
        {
            if (frmProgress == null)
                throw new NotImplementedException("neni nastavena instance hlavniho okna s progresem stahovani, nastaveni nelze zobrazit");

            return frmProgress.ShowSettingsWindowWinForms(this, e);
        }

        /// <summary>
        /// Each row supplies a jmenoAttributu element name and a hodnota value. These are written
        /// into the saved config file only, so this instance's fields keep their old values until
        /// the file is read again. With no rows, the file is not opened. Adding an element needs an
        /// agentConfig element in the file.
        /// </summary>
        public void PretahniNastaveniZeServeru(IClientServerProxy clientServerProxy, cClientAgent clientAgent)
        {
            DataTable zmenyNastaveni = clientServerProxy.ZmenNastaveniKlienta();
            if (zmenyNastaveni.Rows.Count > 0)
            {
                XmlDataDocument doc = new XmlDataDocument();
                doc.Load(getConfigPath());
                foreach (DataRow dr in zmenyNastaveni.Rows)
                {
                    clientAgent.PisDoLogu("Přepisuje se attribut v nastavení ze serveru (" + dr["jmenoAttributu"].ToString() + ").");
                    //pretizit hodnotu u attributu
                    XmlNodeList xnl = doc.GetElementsByTagName(dr["jmenoAttributu"].ToString());
                    if (xnl.Count > 0)
                    {
                        xnl[0].InnerText = dr["hodnota"].ToString();
                    }
                    else
                    {
                        XmlNode element = doc.CreateElement(dr["jmenoAttributu"].ToString());
                        element.InnerText = dr["hodnota"].ToString();
                        doc.GetElementsByTagName("agentConfig")[0].AppendChild(element);
                    }
                }
                doc.Save(getConfigPath());
            }
        }
    }
}
