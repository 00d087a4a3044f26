/*
 * Keeps a client's local application files in step with a server and then starts the client
 * program. TakToVsechnoSpust drives one pass. It loads settings and connects over WCF or remoting.
 * If a newer agent exists, it hands over to MoveAndStart and stops. Otherwise it pulls server
 * settings, then for each target path deletes files missing from the server list and downloads
 * files whose hash differs. It then checks the .NET runtime, adjusts client.config and launches
 * the start-up executable. Log text is kept in memory from the first message and goes to a file
 * only once settings allow it; logWriter is closed at the end of each pass.
 */
using CYVETO.Sys;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Runtime.Remoting;
using System.Threading;
using System.Xml.Linq;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Each instance keeps its connection, settings, log cache and first-run flag across repeated
    /// calls to TakToVsechnoSpust, so one instance can serve several update passes.
    /// </summary>
    public class cClientAgent
    {
        /// <summary>
        /// Set by connectViaWcf or connectViaRemoting inside pripojSeNaServer; every later server
        /// call (file lists, downloads, settings) goes through it, so the download steps assume
        /// pripojSeNaServer has already run.
        /// </summary>
        IClientServerProxy clientServerProxy;
        /// <summary>
        /// Receives every status line and progress position; pisDoProgresu also copies main and
        /// detail texts into the log.
        /// </summary>
        private readonly IDownloadProgressWindow frmProgress;
        /// <summary>
        /// Opened lazily by PisDoLogu once logging is enabled and closed in TakToVsechnoSpust's
        /// outer finally; after that, the next logged message reopens the file in append mode.
        /// </summary>
        private TextWriter logWriter;

        /// <summary>
        /// Null after a failed online load, which sends TakToVsechnoSpust into the offline branch;
        /// PisDoLogu also checks it for null before reading the logging flag.
        /// </summary>
        public cAgentSettings Setting { get; set; }

        /// <summary>
        /// connectViaWcf compares an assembly name against this list to pick the IIS-style
        /// "BasicAgentEndpoint.svc" endpoint instead of "DownloadAgent/BasicAgentEndpoint".
        /// </summary>
        private readonly string[] iisAgents = new string[] { "EDSAgent", "SMVSAgent", "DotaceAgent", "NSAAgent", "RISZEDAgent", "EDPAgent"};

        /// <summary>
        /// Only stores the window; Setting stays null until NactiNastaveni or TakToVsechnoSpust
        /// loads it, so PisDoLogu only caches text before then.
        /// </summary>
        public cClientAgent(IDownloadProgressWindow frmProgress) {
            this.frmProgress = frmProgress;
        }

        /// <summary>
        /// Loads settings with no previous exception passed in, unlike the retry loop, which hands
        /// its last failure to the same loader.
        /// </summary>
        public void NactiNastaveni() {
            this.Setting = cAgentSettings.NactiNastaveni(null, frmProgress);
        }

        /// <summary>
        /// Collects every logged line for the object's whole life and is never cleared; PisDoLogu
        /// writes all of it as a header when the log file opens, and zaPisDoLoguCoMuzes dumps it to
        /// error.log after a failure.
        /// </summary>
        private StringBuilder cachePredLogem = new StringBuilder();
        /// <summary>
        /// Cleared in TakToVsechnoSpust's outermost finally, so only the very first call registers
        /// the certificate handlers, even if that call throws.
        /// </summary>
        private bool firstCycle = true;
        /// <summary>
        /// Continue is true only while the retry loop has not ended; ProcessException holds the
        /// last exception caught, including one the user chose to retry past.
        /// </summary>
        public struct TakToVsechnoSpustResult {
            public Exception ProcessException;
            public bool Continue;
        }

        /// <summary>
        /// oldWinFormsAgent decides whether a failure can loop back and retry; otherwise the
        /// finally below ends the loop after a single attempt whatever happened.
        /// </summary>
        public TakToVsechnoSpustResult TakToVsechnoSpust(bool oldWinFormsAgent)
        {
            try {
                frmProgress.InicializeDownload(100, true);

                // certifikat serveru se prijme jen bez chyb overeni
                if (firstCycle) { 
                    // Registered once only, because the += below would otherwise add one more
                    // validation delegate on each call; the delegate accepts a server certificate
                    // only when SslPolicyErrors is None.
                    ServicePointManager.CertificatePolicy = new CYVETOCertificatePolicy();
                    ServicePointManager.ServerCertificateValidationCallback += delegate(object a, X509Certificate b, X509Chain e, SslPolicyErrors k) { return k == SslPolicyErrors.None; };
                }


                // Continue starts true and is set false on success or when the user declines to
                // retry, so a caller can tell a finished pass from an abandoned one.
                TakToVsechnoSpustResult result = new TakToVsechnoSpustResult();
                result.Continue = true;
                result.ProcessException = null;

                bool pokracuj = true;
                try {
                    while (pokracuj) {
                        try {
                            // vratParametryProSpusteni runs first for its side effect: it fills
                            // cAgentSettings.NastaveniZParametru from an xmlNastaveni= argument
                            // before the settings are loaded.
                            pisDoProgresu("Probíhá načítání nastavení agenta...", true);

                            // výchozí nastavení z parametrů aplikace
                            vratParametryProSpusteni();

                            // načtení "online" nastavení - pokud je spuštěno "online" - na vzdáleném PC (CITRIX ...)
                            this.Setting = cAgentSettings.NactiNastaveni(result.ProcessException, frmProgress);

                            // KlasickyKlient chooses the "WF" or "WPF" client type when files are
                            // filtered in stahniNoveVerze, so forcing it false here makes
                            // WPF-tagged files the ones downloaded.
                            if (Setting != null && (Utils.DownloadImmediately || !Setting.ZobrazovatDotaz)) {
                                Setting.KlasickyKlient = false; // debug || no dialog
                            }

                            if (Setting != null) {
                                pisDoProgresu("Probíhá připojení na aplikační server...", true);
                                pripojSeNaServer();

                                pisDoProgresu("Probíhá kontrola aktuálnosti agenta...", true);
                                // A false result means a new agent was saved and MoveAndStart
                                // launched; the rest of the update is skipped and the pass still
                                // ends as successful.
                                if (stahniNovehoAgenta()) {
                                    pisDoProgresu("Probíhá kontrola nastavení klient-server...", true);
                                    Setting.PretahniNastaveniZeServeru(clientServerProxy,this);

                                    pisDoProgresu("Probíhá zápis na serverový log...", true);
                                    pisDoProgresu("Probíhá kontrola verzí souborů...", true);

                                    // rozdělení příslušných cílových cest
                                    string[] targetPaths = Setting.TargetPath.Split(';');
                                    // Stay null when every target path is empty; each path
                                    // overwrites them, so only the last non-empty path decides,
                                    // and the two are always set together.
                                    bool? tempStahovatKnihovnyNaVyzadani = null;
                                    bool? tempZipovaniSouboruPovoleno = null;
                                    foreach (string path in targetPaths)
                                    {
                                        if (path.Length > 0)
                                        {
                                            stahniNoveVerzeResult stahniNoveVerzeResult = stahniNoveVerze(path.Trim());
                                            tempStahovatKnihovnyNaVyzadani = stahniNoveVerzeResult.OnDemandAllowed;
                                            tempZipovaniSouboruPovoleno = stahniNoveVerzeResult.ZIPAllowed;
                                        }
                                    }

                                    // && binds tighter than ||, so settings are rewritten when
                                    // either flag has a value that differs from the stored one;
                                    // both are then copied and ZapisSeDoSouboru(true) persists
                                    // them.
                                    if (tempStahovatKnihovnyNaVyzadani.HasValue && tempStahovatKnihovnyNaVyzadani.Value != Setting.StahovatKnihovnyNaVyzadani || tempZipovaniSouboruPovoleno.HasValue && tempZipovaniSouboruPovoleno.Value != Setting.ZipovaniSouboruPovoleno) {
                                        Setting.StahovatKnihovnyNaVyzadani = tempStahovatKnihovnyNaVyzadani.Value;
                                        Setting.ZipovaniSouboruPovoleno = tempZipovaniSouboruPovoleno.Value;
                                        Setting.ZapisSeDoSouboru(true);
                                    }

                                    // kontroluje se zda nedochazi k nahrazovani dll knihoven za vybrany framework
                                    // pokud je nutne stahnout dany framework - pak se stahuje, jinak se stahuji dll a spusti se EXE soubor
                                    pisDoProgresu("Probíhá kontrola aktuálnosti .net Frameworku...", true);
                                    // Runs after the downloads so the start-up executable it
                                    // inspects is already the current version.
                                    zkontrolujFramework();

                                    pisDoProgresu("Probíhá kontrola aktuálnosti Crystal reports.", true);
                                    // The settings object copies itself into the client folder
                                    // before client.config is edited and before the program
                                    // starts.
                                    Setting.ZkopirujSeDoDllClient();

                                    // upraví se konfigurace
                                    nastavClientConfig(Setting.NeProxy, Setting.IsRobot);

                                    // při nemožnosti získat synamické info přes Citrix se nepouští program
                                    if (!Utils.IsCitrix && !string.IsNullOrWhiteSpace(Setting.StartUpFile)) {
                                        // The program is never started under Citrix, and nothing
                                        // is started when StartUpFile is blank.
                                        string exeSoubor = Utils.CombinePath(Utils.GetLocalAppPath(), Setting.StartUpFile);

                                        if (File.Exists(exeSoubor)) {
                                            pisDoProgresu("Probíhá spouštění aplikace " + exeSoubor + ".", true);
                                            ProcessStartInfo psi = new ProcessStartInfo(exeSoubor);
                                            psi.WorkingDirectory = Path.GetDirectoryName(exeSoubor);
                                            // Recomputed here so the launched program receives the
                                            // parzwebu part of the agent's own command line.
                                            psi.Arguments = vratParametryProSpusteni();
                                            Process.Start(psi);
                                        }
                                        else {
                                            // Raised into the catch below, so a missing executable
                                            // is logged and offered for retry like any other
                                            // failure.
                                            throw new Utils.ClientExeFileNotFoundException(exeSoubor);
                                        }
                                    }
                                }
                            }
                            else {
                                // neúspěšné načtení "online" nastavení - pak načteme "offline" nastavení z dane konfigurace agenta
                                cAgentSettings offlineNastaveni = new cAgentSettings(frmProgress);
                                // Without online settings there is no connection, download or
                                // launch; only the proxy and robot flags from the local XML are
                                // applied to client.config.
                                offlineNastaveni.NactiSeZXmlFajlu();
                                nastavClientConfig(offlineNastaveni.NeProxy, offlineNastaveni.IsRobot);
                            }

                            // Reached only when the whole pass completes, or the agent was
                            // replaced, or the offline branch ran.
                            result.Continue = false;
                            pokracuj = false;
                        }
                        catch (Exception ex) {
                            // Passed to cAgentSettings.NactiNastaveni on the next iteration, so
                            // the settings loader knows what failed before.
                            result.ProcessException = ex;

                            PisDoLogu(ex.Message + "\r\n" + ex.StackTrace);
                            // Each inner exception is logged in turn; afterwards ex refers to the
                            // innermost one, and that is the one tested and shown to the user
                            // below.
                            while (ex.InnerException != null) {
                                ex = ex.InnerException;
                                PisDoLogu(ex.Message + "\r\n" + ex.StackTrace);
                            }
                            // Rewrites error.log with the full cache on every failure, even when
                            // file logging is off.
                            zaPisDoLoguCoMuzes();

                            // když je UnauthorizedAccessException, neptá se
                            if (ex is UnauthorizedAccessException || System.Windows.MessageBoxResult.Yes == Utils.MessageBoxShow("Za běhu aplikace došlo k chybě: " + ex.Message + "\r\n\r\nPřejete si pokračovat?", "Utils.JmenoAplikace", true, false)) { }
                            else {
                                // The empty if body means UnauthorizedAccessException, or a Yes
                                // answer, leaves pokracuj true and the loop runs the whole pass
                                // again; any other answer stops it.
                                pokracuj = false;
                                result.Continue = false;
                            }
                        }
                        finally
                        {
                            // Without the legacy flag, the finally cancels any retry chosen above,
                            // so the dialog's answer only affects Continue through the else
                            // branch.
                            if (!oldWinFormsAgent) {
                                // old winforms agent combines 2 FW projects (v2 and v4). So only the first .exe should try to run again (or show message)
                                // Mask is {Agent}-legacy.exe and {Agent}.exe. Only {Agent}-legacy.exe is resending request.
                                pokracuj = false;
                            }
                        }
                    }
                }
                finally {
                    // Closing here flushes the log; clearing the field lets the next PisDoLogu
                    // reopen the file with a fresh header.
                    if (logWriter != null) {
                        logWriter.Close();
                        logWriter = null;
                    }
                }

                return result;
            }
            finally {
                // Also runs on exceptions, so a failed first call still stops later calls from
                // re-registering the certificate handlers.
                firstCycle = false;
            }
        }

        /// <summary>
        /// Scans every command-line argument; for one containing parzwebu in any case, it keeps the
        /// text from there, turns a lowercase "parzwebu=" into "parzwebu:" and cuts it before
        /// "xmlNastaveni=". Example: "/parzwebu=abcxmlNastaveni=065" yields "parzwebu:abc", and
        /// "065" goes to prevedCislaNaString.
        /// </summary>
        private string vratParametryProSpusteni() {
            // Empty when no argument matches; with several matches the last one wins.
            string parZWebu = "";
            foreach (string ss in Environment.GetCommandLineArgs()) {
                if (ss.ToLower().IndexOf("parzwebu") != -1) {

                    parZWebu = ss.Substring(ss.ToLower().IndexOf("parzwebu"));
                    parZWebu = parZWebu.Replace("parzwebu=", "parzwebu:");

                    if (parZWebu.IndexOf("xmlNastaveni=") > -1) {
                        parZWebu = parZWebu.Substring(0, parZWebu.IndexOf("xmlNastaveni="));
                    }
                }
                // Independent of the parzwebu test, so an xmlNastaveni= argument sets
                // NastaveniZParametru even when no parzwebu argument exists.
                if (ss.IndexOf("xmlNastaveni=") > -1) {
                    cAgentSettings.NastaveniZParametru = prevedCislaNaString(ss.Substring(ss.IndexOf("xmlNastaveni=")).Replace("xmlNastaveni=", ""));
                }
            }

            return parZWebu;
        }

        /// <summary>
        /// Převede třímístná čísla oddělená mřížkou na text
        /// </summary>
        /// <param name="vstup"></param>
        /// <returns></returns>
        private static string prevedCislaNaString(string vstup) {
            // 055101015046050049050051
            // 7#|5237123
            if (vstup.IndexOf("#") != -1)
                vstup = vstup.Substring(0, vstup.IndexOf("#"));
            // Text from the first '#' on is dropped before conversion, so the in-loop '#' check
            // never finds one.
            int i;
            // Each three-digit decimal group becomes one byte, e.g. "072105" gives bytes 72 and
            // 105; the input length must be a multiple of three, and a group above 255 makes
            // Convert.ToByte throw OverflowException.
            byte[] nastaveni = new byte[vstup.Length / 3];
            for (i = 0; i < vstup.Length; i += 3) {
                string s = vstup.Substring(i, 3);
                if (s.IndexOf("#") != -1) {
                    break;
                }

                nastaveni[i / 3] = Convert.ToByte(s);
            }
            return Encoding.ASCII.GetString(nastaveni);
        }

        /// <summary>
        /// Overwrites error.log in the local application folder with everything cached so far; a
        /// write failure only shows an error box and is not rethrown.
        /// </summary>
        private void zaPisDoLoguCoMuzes() {
            try {
                StreamWriter W = File.CreateText(Utils.GetLocalAppPath() + "\\error.log");
                W.Write(cachePredLogem.ToString());
                W.Close();
            }
            catch (Exception ex) {
                Utils.MessageBoxErrorShow(ex, "Nepodařilo se zapsat error.log", "Utils.JmenoAplikace");
            }
        }

        /// <summary>
        /// Every line is cached with a timestamp whether or not file logging is on; the file is
        /// written only when Setting exists and LogovatPrubeh is set.
        /// </summary>
        public void PisDoLogu(string text) {
            string prefix = DateTime.Now.ToString() + " ";
            cachePredLogem.Append(prefix + text + "\r\n");
            if (Setting != null && Setting.LogovatPrubeh) {
                try {
                    if (logWriter == null) {
                        // The log name is resolved against the local application folder, and a
                        // missing parent folder is created before the file is opened.
                        string logPath = Utils.CombinePath(Utils.GetLocalAppPath(), Setting.LogName);
                        var logPath2 = Path.GetDirectoryName(logPath);
                        if (logPath2.Length > 0 && !Directory.Exists(logPath2))
                            Directory.CreateDirectory(logPath2);

                        if (File.Exists(logPath))
                            logWriter = File.AppendText(logPath);
                        else
                            logWriter = File.CreateText(logPath);

                        // The first write after opening adds a header plus the whole cache, so
                        // lines logged before settings loaded still reach the file.
                        logWriter.WriteLine(prefix + "Začátek logu");
                        logWriter.WriteLine("***********************************");
                        logWriter.WriteLine(cachePredLogem.ToString());
                    }
                    logWriter.WriteLine(prefix + text);
                }
                catch (Exception ex) {
                    // Turning logging off after a failure stops every later call from retrying the
                    // file and showing the same error box again.
                    Setting.LogovatPrubeh = false;
                    Utils.MessageBoxErrorShow(ex, "Nepodařilo se zapsat do souboru '" + Setting.LogName + "'", "Utils.JmenoAplikace");
                }
            }
        }

        /// <summary>
        /// hlavni selects the main caption or the detail line of the progress window; both kinds
        /// are logged.
        /// </summary>
        private void pisDoProgresu(string text, bool hlavni) {
            if (hlavni) frmProgress.SetMainText(text);
            else frmProgress.SetText(text);
            PisDoLogu(text);
        }

        /// <summary>
        /// Reads the runtime version the start-up executable targets and checks it three ways: the
        /// running CLR version, the Framework folder on disk, then WMI. Only when all fail does it
        /// install that version; every exception is logged and swallowed, so startup continues.
        /// </summary>
        private void zkontrolujFramework() {
            try {
                PisDoLogu("Kontroluje se verze frameworku.");

                string spousteciExe = Utils.CombinePath(Utils.GetLocalAppPath(), Setting.StartUpFile);
                if (File.Exists(spousteciExe)) {
                    bool nalezenaOK = false;

                    // v moji knihovně se načte verze .net frameworku, na který je vše namířeno
                    Assembly spousteciDll = assemblyLoadFile(spousteciExe);
                    // ImageRuntimeVersion looks like "v4.0.30319", so frameFrom becomes
                    // "4.0.30319" and can be matched inside Environment.Version's text.
                    string frameFrom = spousteciDll.ImageRuntimeVersion.Replace("v", "");

                    // zkontroluji nalezenou verzi se spuštěnou
                    if (!nalezenaOK && Environment.Version.ToString().IndexOf(frameFrom) > -1) {
                        nalezenaOK = true;
                    }

                    // vedle .NetFramework (System32\Framework) může existovat i .NetFramework(64) (say64\Framework64), nespolehám se jen na zjištění
                    // cesty, kde je .NetFramework nainstelován
                    string frameMSCE_Folder = System.Environment.GetFolderPath(Environment.SpecialFolder.System).ToLower().Replace("\\system32", "");
                    // The Windows folder is found by removing "\system32" from the lowercased
                    // system folder, e.g. "c:\windows\system32" gives
                    // "c:\windows\Microsoft.NET\Framework\v4.0.30319".
                    string frameMSCE = frameMSCE_Folder + "\\Microsoft.NET\\Framework\\v" + frameFrom;

                    try {
                        // Needs more than 100 files so that a nearly empty leftover folder does
                        // not count as an installed framework.
                        if (Directory.Exists(frameMSCE) && Directory.GetFiles(frameMSCE).Length > 100) {
                            // stále je možné, že to je "dávno zapomenutý framework 1.1", proto i kontrola na +100 souborů
                            nalezenaOK = true;
                        }
                    }
                    catch { /* nemame robit pripadne huste vytvory, stáhnout si framework normalne doinstaluje*/ }

                    if (!nalezenaOK) {
                        // umí se nalézt verze .netFramework?
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher(new WqlObjectQuery("select Name, Version from Win32_Product where Name like '%Framework%'"));
                        // Used only when both earlier checks fail; a product counts only if its
                        // name contains "Microsoft .NET Framework" and its Version equals
                        // frameFrom exactly.
                        foreach (ManagementObject obj in searcher.Get()) {
                            // zpracování výsledků
                            if (obj["Name"] != null && obj["Version"] != null) {
                                string framev = obj["Name"].ToString();
                                string VersionMgm = obj["Version"].ToString();

                                if (framev.IndexOf("Microsoft .NET Framework") > -1 && frameFrom == VersionMgm) {
                                    nalezenaOK = true;
                                    PisDoLogu("Nalezena odpovídající verze frameworku.");
                                    break;
                                }
                            }
                        }
                    }

                    if (!nalezenaOK) {
                        PisDoLogu("Nenalezena odpovídající verze frameworku.");
                        Utils.MessageBoxShow(String.Format("Nyní proběhne update na framework verze {0}. Toto může trvat i několik minut. Pokud budete dotázáni na běžící programy, zvolte tlačítko ignore/přeskočit.", frameFrom), "Utils.JmenoAplikace", false, false);
                        instalujNeco("Framework", frameFrom);
                    }
                }
            }
            catch (Exception ex) {
                PisDoLogu("Chyba při načítání síťového objektu." + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Wraps Assembly.LoadFile so that a failure names the file it tried; the original
        /// exception is not kept as InnerException.
        /// </summary>
        private Assembly assemblyLoadFile(string fileName) {
            try {
                return Assembly.LoadFile(fileName);
            }
            catch (Exception ex) {
                throw new Exception("Assembly.LoadFile: " + ex.Message + "\r\nAssembly: " + fileName);
            }
        }

        /// <summary>
        /// Same wrapping for GetReferencedAssemblies, adding the assembly location to the message.
        /// </summary>
        private AssemblyName[] getReferencedAssemblies(Assembly asm) {
            try {
                return asm.GetReferencedAssemblies();
            }
            catch (Exception ex) {
                throw new Exception("GetReferencedAssemblies: " + ex.Message + "\r\nAssembly: " + asm.Location);
            }
        }

        /// <summary>
        /// Shortcut that asks the server for files of a keyword with an empty version string.
        /// </summary>
        private void instalujNeco(string KeyWord) {
            instalujNeco(KeyWord, "");
        }

        /// <summary>
        /// Downloads every file the server lists for KeyWord and verze into LpTempPath, then runs
        /// the row flagged jeToSpoustak with "Win32" or "Win64" as its argument. Errors are only
        /// logged, so a failed install does not stop the update.
        /// </summary>
        private void instalujNeco(string KeyWord,string verze) {
            try {
                string spoustak = "";
                foreach (DataRow dr in clientServerProxy.VratSeznamPotrebnychSouboru(KeyWord, verze).Rows) {
                    pisDoProgresu("Stahování souborů pro instalaci " + KeyWord + dr["serverFile"], false);
                    cFileInfo stazenyFile = clientServerProxy.NavalSoubor(dr["serverFile"].ToString());
                    // KeyWord is prefixed directly to the file column with no separator, so each
                    // installer file name starts with the keyword.
                    string cestaKNahravce = Setting.LpTempPath + "\\" + KeyWord + dr["file"];
                    if (Convert.ToBoolean(dr["jeToSpoustak"])) {
                        // With several flagged rows the last one is run; the loop over all rows
                        // finishes before anything starts.
                        spoustak = cestaKNahravce;
                    }
                    saveToDisk(@cestaKNahravce, stazenyFile.Buffer, stazenyFile.LastWriteTime);
                } 

                // IntPtr.Size is 4 or 8, giving "Win32" in a 32-bit process and "Win64" in a
                // 64-bit one.
                string OsType = "Win" + (IntPtr.Size * 8);

                Utils.RunAndWait(spoustak, OsType);
                
            }
            catch (Exception ex) {
                PisDoLogu(ex.Message);
            }
        }

        /// <summary>
        /// With WCF enabled in settings or forced by Utils.OnlyWcf, any WCF failure falls back to
        /// remoting; a remoting failure propagates to TakToVsechnoSpust's retry handling.
        /// </summary>
        private void pripojSeNaServer() {
            if ((Setting.PouzivatWcf || Utils.OnlyWcf)) {
                try {
                    connectViaWcf();
                }
                catch {
                    connectViaRemoting();
                }
            }
            else {
                connectViaRemoting();
            }
        }

        /// <summary>
        /// Builds a remoting proxy to the server's well-known object and pings it; the ping is the
        /// first real call, because Activator.GetObject only creates a proxy and does not contact
        /// the server.
        /// </summary>
        private void connectViaRemoting() {
            try {
                PisDoLogu("REMOTING: Načítám síťový objekt.");

                string sourcePath = Utils.CombinePath(Utils.GetLocalAppPath(), Setting.SourcePath);

                object[] UrlAttribs = new object[] { new System.Runtime.Remoting.Activation.UrlAttribute(sourcePath) };

                // NeProxy makes NetKredence skip the proxy; otherwise it tests the proxy against
                // the source address first.
                if (Setting.NeProxy) {
                    NetKredence.SkipProxy();
                }
                else {
                    NetKredence.OtestujProxy(sourcePath, frmProgress);
                }

                // Example: application "X" outside XBAP gives
                // "CYVETO_X_DownloadAgent_cServerAgent.rem"; under XBAP the name becomes
                // "CYVETO_XXBAP_DownloadAgent_cServerAgent.rem".
                string jmenoObjektu = "CYVETO_" + Utils.JmenoAplikace + (Utils.IsXBAP ? "XBAP" : "") + "_DownloadAgent_cServerAgent.rem";
                cServerAgent serverAgent = (cServerAgent)Activator.GetObject(typeof(cServerAgent), combineUrl(sourcePath, jmenoObjektu));

                clientServerProxy = new ClientServerProxyRemoting(serverAgent);

                PisDoLogu("Síťový objekt (SAO - CYVETO) úspěšně nalezen. (" + jmenoObjektu + ")");

                try {
                    clientServerProxy.Ping();
                }
                catch (Exception) {
                    // When the ping fails and UrlInfoMessage answers a plain download, that page
                    // opens for the user before the failure is rethrown.
                    string url = Setting.UrlInfoMessage;
                    if (!string.IsNullOrEmpty(url) && checkWebsite(url)) {
                        Process.Start(url);
                    }
                    throw;
                }


            }
            catch (Exception ex) {
                PisDoLogu("Chyba při načítání síťového objektu." + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }
        }

        private void connectViaWcf() {
            try {
                PisDoLogu("WCF: Pokus o připojení.");

                // The protocol picks both the "net." prefix and the binding type below.
                Protokol protokol = zjistiProtokol(Setting.SourcePath);

                string sourcePath = "";

                // A source already containing ".svc" is used as is; otherwise an endpoint path is
                // appended.
                if (!Setting.SourcePath.Contains(".svc")) {
                    var isIIS = iisAgents.Contains(protokol.GetType().Assembly.GetName().Name);
                    if (protokol == Protokol.tcp) {
                        sourcePath = "net.";
                    }
                    sourcePath = sourcePath + appendUrl(Setting.SourcePath, (isIIS ? "BasicAgentEndpoint.svc" : "DownloadAgent/BasicAgentEndpoint"));
                }
                else {
                    sourcePath = Setting.SourcePath;
                }

                if (String.IsNullOrEmpty(sourcePath)) {
                    throw new Exception("Neplatná URL adresa pro připojení k serveru. Adresa by měla obsahovat protokol TCP, či HTTP.");
                }

                System.ServiceModel.Channels.Binding binding = null;
                if (protokol == Protokol.tcp) {
                    binding = CYVETO.Wcf.WcfProxy.GetNetTcpBinding();
                }
                else {
                    binding = Wcf.WcfProxy.GetBasicHttpBinding(protokol, Setting);
                }

                var wcfProxy = new Wcf.WcfProxy(binding, new System.ServiceModel.EndpointAddress(new Uri(sourcePath)));
                clientServerProxy = new ClientServerProxyWcf(wcfProxy);

                // The ping proves the endpoint works; if it throws, pripojSeNaServer falls back to
                // remoting.
                clientServerProxy.Ping();
            }
            catch (Exception ex) {
                PisDoLogu("Chyba při načítání WCF: " + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Reads Setting.SourcePath; "https:" does not contain "http:", so each test matches one
        /// scheme, and an address matching none is treated as http.
        /// </summary>
        private Protokol zjistiProtokol(string adresa) {
            Protokol ret = Protokol.http;
            if (Setting.SourcePath.Contains("tcp:")) {
                ret = Protokol.tcp;
            }
            if (Setting.SourcePath.Contains("http:")) {
                ret = Protokol.http;
            }
            if (Setting.SourcePath.Contains("https:")) {
                ret = Protokol.https;
            }

            return ret;
        }

        private string combineUrl(string baseUrl, string relativeUrl) {
            UriBuilder b = new UriBuilder(baseUrl);
            Uri r;
            // A base that UriBuilder cannot parse throws from its constructor before this test, so
            // the ArgumentException below covers only a failed combination.
            if (Uri.TryCreate(b.Uri, relativeUrl, out r))
                return r.ToString();
            throw new ArgumentException("Nepodařilo se vytvořit správnou URL adresu pro připojení k serveru. Zkontrolujte nastavení položky Zdroj pro {Avis Me}");
        }

        private string appendUrl(string baseUrl, string appendUrl) {
            var resultUrl = baseUrl.TrimEnd('/') + "/" + appendUrl.TrimStart('/');
            try {
                new UriBuilder(resultUrl);
            }
            catch {
                throw new ArgumentException("Nepodařilo se vytvořit správnou URL adresu pro připojení k serveru. Zkontrolujte nastavení položky Zdroj pro {Avis Me}");
            }
            return resultUrl;
        }

        /// <summary>
        /// Skipped when running from the web or as XBAP. Otherwise it sends the local executable's
        /// hash to the server; a non-null reply is a newer agent, which is saved beside the
        /// original and handed to MoveAndStart. It returns false in that case so the caller stops.
        /// </summary>
        private bool stahniNovehoAgenta() {
            bool continueCurrentApp = true;
            if (!Utils.BezimZWebu && !Utils.IsXBAP) {
                PisDoLogu("Zjišťuje se verze agenta.");
                string cestaKExe = Utils.ExecutablePath;
                cFileInfo soubor = cServerAgent.vratHashVerze(cestaKExe, false);
                soubor = clientServerProxy.NavalSoubor(Utils.MojePuvodniJmeno, soubor.HashVerze);
                if (soubor != null) {
                    PisDoLogu("Byl nalezen nový agent.");
                    // The new agent is saved as "ex_" instead of "exe", e.g. "C:\App\Agent.exe"
                    // becomes "c:\app\agent.ex_", so the running executable is never overwritten;
                    // the whole path is lowercased.
                    saveToDisk(cestaKExe.ToLower().Replace(Utils.MojePuvodniJmeno.ToLower(), Utils.MojePuvodniJmeno.ToLower().Replace("exe", "ex_")), soubor.Buffer, soubor.LastWriteTime);

                    PisDoLogu("Zjišťuje se verze MoveAndStart.");
                    // A missing local MoveAndStart.exe gives a null hash, and the one-argument
                    // NavalSoubor then requests a full copy.
                    soubor = cServerAgent.vratHashVerze("MoveAndStart.exe", false);
                    soubor = soubor == null ? clientServerProxy.NavalSoubor("MoveAndStart.exe") :
                        clientServerProxy.NavalSoubor("MoveAndStart.exe", soubor.HashVerze);
                    if (soubor != null) {
                        PisDoLogu("Nahrává se na disk soubor MoveAndStart.");
                        saveToDisk(Utils.GetLocalAppPath() + @"\MoveAndStart.exe", soubor.Buffer, soubor.LastWriteTime);
                    }

                    spustMoveAndStart();
                    continueCurrentApp = false;
                }
            }
            return continueCurrentApp;
        }

        /// <summary>
        /// Runs before each target path's file check so the compression library used for ZIP
        /// downloads is present or current.
        /// </summary>
        private void stahniZipovaciDll() {
            PisDoLogu("Zjišťuje se verze ICSharpCode.SharpZipLib.dll");
            cFileInfo soubor = cServerAgent.vratHashVerze("ICSharpCode.SharpZipLib.dll", false);
            soubor = cServerAgent.vratHashVerze("ICSharpCode.SharpZipLib.dll", false);
            // The same hash pattern as for MoveAndStart: a full download when no local copy
            // exists, otherwise only a newer version is returned and saved.
            soubor = soubor == null ? clientServerProxy.NavalSoubor("ICSharpCode.SharpZipLib.dll") :
                clientServerProxy.NavalSoubor("ICSharpCode.SharpZipLib.dll", soubor.HashVerze);
            if (soubor != null) {
                PisDoLogu("Nahrává se na disk soubor ICSharpCode.SharpZipLib.dll.");
                saveToDisk(Utils.GetLocalAppPath() + @"\ICSharpCode.SharpZipLib.dll", soubor.Buffer, soubor.LastWriteTime);
            }
        }

        private void spustMoveAndStart() {
            spustMoveAndStart(null);
        }

        /// <summary>
        /// odkud defaults to the agent name with "exe" replaced by "ex_", matching the file saved
        /// in stahniNovehoAgenta.
        /// </summary>
        private void spustMoveAndStart(string odkud) {
            pisDoProgresu("Spouští se výměna agenta za novou verzi.", true);
            frmProgress.SetMoveAndStart();
            if (odkud == null) odkud = Utils.MojePuvodniJmeno.Replace("exe", "ex_");

            // Waits a second after the progress window switches mode, then starts MoveAndStart
            // hidden in the local application folder with /S: source and /T: target; it does not
            // wait for that process.
            Thread.Sleep(1000);
            PisDoLogu("Spouští se výměna agenta za nového.");
            ProcessStartInfo psi = new ProcessStartInfo("MoveAndStart.exe", " /S:" + odkud + " /T:" + Utils.MojePuvodniJmeno);
            psi.WorkingDirectory = Utils.GetLocalAppPath();
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            Process MaSproc = new Process();
            MaSproc.StartInfo = psi;
            MaSproc.Start();
        }

        /// <summary>
        /// Builds the set of full paths the server expects, plus the application manifest, then
        /// deletes everything else under the target folder. Failures are shown and logged but not
        /// rethrown, so the download step still runs.
        /// </summary>
        private void smazNadbytecneSoubory(DataTable seznamSouboru, string ciloVyAdresar) {
            try {
                DataTable dt = new DataTable();
                dt.Columns.Add("celaCesta");

                foreach (DataRow row in seznamSouboru.Rows) {
                    DataRow dr = dt.NewRow();
                    dr["celaCesta"] = Utils.CombinePath(ciloVyAdresar, row["file"].ToString());
                    dt.Rows.Add(dr);
                }

                // The manifest has no row in the server list, so it is added by hand to keep it
                // from being deleted.
                string exeToDelete = Utils.JmenoAplikace;
                exeToDelete += ".manifest";

                DataRow drr = dt.NewRow();
                drr["celaCesta"] = Utils.CombinePath(ciloVyAdresar, exeToDelete);
                dt.Rows.Add(drr);

                DataView dw = new DataView(dt);
                foreach (DataRowView dr in dw) {
                    string path = dr["celaCesta"].ToString();
                    if (path.IndexOf("OptionalDlls") != -1) {
                        // An OptionalDlls entry is remapped to the folder above OptionalDlls, e.g.
                        // "c:\t\OptionalDlls\a.dll" becomes "c:\t\a.dll", so an on-demand copy
                        // already in the target root survives.
                        dr["celaCesta"] = Path.Combine(path.Substring(0, path.IndexOf("OptionalDlls")), Path.GetFileName(path));
                    }
                }

                // Sorting by celaCesta lets DataView.Find look up each disk path; DataTable
                // comparisons are case-insensitive by default, so casing differences do not
                // trigger deletes.
                dw.Sort = "celaCesta";
                if (Directory.Exists(ciloVyAdresar)) {
                    smazNadbytecneSoubory(dw, ciloVyAdresar);
                }
            }
            catch (Exception nadbytecnej) {
                Utils.MessageBoxShow("Při odstraňování přebytečných souborů došlo k chybě: " + nadbytecnej.Message + "\r\n\r\nVíce viz log.", "Utils.JmenoAplikace", false, true);
                PisDoLogu("Při odstraňování přebytečných souborů došlo k chybě: " + nadbytecnej.Message + "\r\n\r\n" + nadbytecnej.StackTrace);
            }
        }

        /// <summary>
        /// Walks the folder depth first: it deletes files not found in the list, recurses into
        /// subfolders, then deletes the folder if it ended up empty, which can include the target
        /// folder itself. Any path containing "\_nemazat_" in any case is left alone, files and
        /// folders alike.
        /// </summary>
        private void smazNadbytecneSoubory(DataView fastSeznam, string cesta) {
            if (!cesta.ToLower().Contains(@"\_nemazat_")) {
                foreach (string file in Directory.GetFiles(cesta)) {
                    if (!file.ToLower().Contains(@"\_nemazat_")) {
                        if (fastSeznam.Find(file) == -1) {
                            PisDoLogu("Odmazává se soubor z disku (" + file + ")");
                            File.Delete(file);
                        }
                    }
                }

                string[] adresare = Directory.GetDirectories(cesta);

                foreach (string adr in adresare) {
                    if (!adr.ToLower().Contains(@"\_nemazat_")) {
                        smazNadbytecneSoubory(fastSeznam, adr);
                    }
                }

                // Listed again after the recursion because subfolders removed below may have just
                // emptied this one.
                string[] soubory = Directory.GetFiles(cesta);
                adresare = Directory.GetDirectories(cesta);
                if (soubory.Length + adresare.Length == 0) {
                    // adresář je prázdný (jak ideální)
                    // takže nechat padat
                    PisDoLogu("Ruší se prázdný adresář (" + cesta + ")");
                    Directory.Delete(cesta);
                }
            }
        }

        /// <summary>
        /// Tells the caller whether the server's file list supports on-demand libraries and ZIP
        /// transfers.
        /// </summary>
        internal struct stahniNoveVerzeResult
        {
            public bool OnDemandAllowed;
            public bool ZIPAllowed;
        }
        /// <summary>
        /// Compares each server row's hashVersion with the local file's hash and decides per file
        /// whether to download it, delete it for later on-demand download, or keep it. It also
        /// records transfer sizes and reports what the list supports.
        /// </summary>
        private stahniNoveVerzeResult stahniNoveVerze(string ciloVyAdresar) {
            ciloVyAdresar = Utils.CombinePath(Utils.GetLocalAppPath(), ciloVyAdresar);
            stahniZipovaciDll();
            DataTable seznamSouboru = clientServerProxy.VratSeznamPotrebnychSouboru();
            // Without a list from the server nothing is deleted or downloaded and the stored flags
            // are returned unchanged.
            if (seznamSouboru == null) {
                // bez seznamu ze serveru se nic nemaže ani nestahuje a nastavení zůstává
                return new stahniNoveVerzeResult() { OnDemandAllowed = Setting.StahovatKnihovnyNaVyzadani, ZIPAllowed = Setting.ZipovaniSouboruPovoleno };
            }
            // Unless PDB download is enabled, .pdb rows are removed before the deletion pass, so
            // local .pdb files are deleted as extras rather than kept.
            if (seznamSouboru != null && !Setting.StahovatPDBKnihovny) {
                seznamSouboru.AsEnumerable().ToList().ForEach(delegate (DataRow dr) {
                    if (dr["file"].ToString().TrimEnd().ToLower().EndsWith(".pdb")) {
                        dr.Delete();
                    }
                });
            }
            smazNadbytecneSoubory(seznamSouboru, ciloVyAdresar);

            frmProgress.InicializeDownload(seznamSouboru.Rows.Count, false);

            pisDoProgresu("Kontrola souboru...", false);
            int hledaciIndex = 0;
            int pocetStazenychSouboru = 0;
            long neKomprimovanaVelikost = 0;
            long KomprimovanaVelikost = 0;
            bool serverNastavilPoleZip = false;
            foreach (DataRow soubor in seznamSouboru.Rows) {
                try {
                    frmProgress.NastavPozici(hledaciIndex++);
                    pisDoProgresu("Kontrola souboru " + soubor["file"].ToString().Replace(@"\", "") + ".", false);

                    // Stays as this placeholder when the local file is missing; it never equals a
                    // server hash, so a missing file always counts as outdated.
                    string lastWriteTime = "lokální verze neexistuje";
                    string souborCestaKMestnimu = Utils.CombinePath(ciloVyAdresar, soubor["file"].ToString());

                    // Files under a "\_Nemazat_" folder are neither checked nor downloaded.
                    if (souborCestaKMestnimu.IndexOf(@"\_Nemazat_") != -1) {
                        continue;
                    }

                    // Prozkoumá, zda existuje soubor v požadované cílové destinaci. Vrací informace o souboru (datum změny), verzi souboru, nebo null.
                    cFileInfo fif = cServerAgent.vratHashVerze(souborCestaKMestnimu, true);
                    // A null result means no local file, leaving the placeholder text above in
                    // place.
                    if (fif != null) {
                        lastWriteTime = fif.HashVerze;
                    }

                    bool RozdilneVerze = lastWriteTime != soubor["hashVersion"].ToString();

                    bool ZIP = false;
                    // A row counts as zipped only when the serverFileZIP column exists and holds
                    // non-blank text; the ZIP name is then what NavalSoubor requests.
                    if (seznamSouboru.Columns.Contains("serverFileZIP") && !String.IsNullOrWhiteSpace(soubor["serverFileZIP"].ToString())) {
                        ZIP = true;
                        serverNastavilPoleZip = true;
                    }

                    if (RozdilneVerze) {
                        string souborRelRealugly = (soubor["file"].ToString().Replace(@"\", ""));

                        // soubory v OD nezahrnujeme, jelikož je to první "nonames" účel a mají se stahovat až při prvním použití
                        // právě kontrolou "modulu", který má v otestované verzi OD referenci do .exe souboru

                        if (souborCestaKMestnimu.IndexOf(@"OptionalDlls") != -1) {

                            // An outdated optional DLL is not downloaded; its copy in the target
                            // root is deleted so the client fetches it on first use.
                            string smazAReStahni = Path.Combine(ciloVyAdresar, Path.GetFileName(souborCestaKMestnimu));
                            if (File.Exists(smazAReStahni)) {
                                pisDoProgresu("Soubor " + souborRelRealugly + " není aktuální - soubor byl smazán a bude stažen klientem při prvním použití.", false);
                                File.Delete(smazAReStahni);
                            }

                            continue;
                        } else {

                            bool nestahujuSe = false;
                            string souborExt = Path.GetExtension(souborRelRealugly).ToLower();
                            // onDemand only defers .dll, .exe and .pdb files; other on-demand rows
                            // still go through the project and client-type rules.
                            if (soubor.Table.Columns.Contains("onDemand") && (bool)soubor["onDemand"]) {
                                if (souborExt == ".dll" || souborExt == ".exe" || souborExt == ".pdb") {
                                    nestahujuSe = true;
                                }
                            }

                            // projects: skupina aplikací nebo jednotliví klienti
                            // clientType: podpora pro dva režimy WF a WPG (stávající by neměl mít clientType nastavený)
                            if (nestahujuSe) {
                                // pro OnDemand nehledime na nasledujici pravidla
                            } else {
                                bool stahujSi = true;
                                // The projects and clientType filters apply only when the server
                                // list has the onDemand column; a null value in either column does
                                // not restrict the file.
                                if (soubor.Table.Columns.Contains("onDemand")) {
                                    // na tomto místě nelze použít na přímo entitu, protože tato může v budoucnu zmizet
                                    if (soubor["projects"] != DBNull.Value) {
                                        // Both sides are wrapped in semicolons for whole-name
                                        // matching: projects "Alfa;Beta" and application "Beta"
                                        // give ";ALFA;BETA;" containing ";BETA;". Spaces in the
                                        // application name are dropped and commas become
                                        // semicolons.
                                        stahujSi = (";" + soubor["projects"].ToString().ToUpper() + ";").Contains(";" + Utils.JmenoAplikace.Replace(" ", "").Replace(",", ";").ToUpper() + ";");
                                    }

                                    if (stahujSi && soubor["clientType"] != DBNull.Value) {
                                        stahujSi = soubor["clientType"].ToString().ToUpper() == (Setting.KlasickyKlient ? "WF" : "WPF");
                                    }
                                }

                                if (stahujSi) {
                                    pisDoProgresu("Soubor " + souborRelRealugly + " není aktuální - stahuje se nová verze" + (ZIP ? " [ZIP]." : "."), false);
                                    fif = clientServerProxy.NavalSoubor(ZIP ? soubor["serverFileZIP"].ToString() : soubor["serverFile"].ToString());
                                    // saveToDisk returns the size after decompression, while
                                    // fif.Buffer.Length is the transferred size; both feed the
                                    // summary below.
                                    int sizeUpacked = saveToDisk(souborCestaKMestnimu, fif.Buffer, fif.LastWriteTime, ZIP);
                                    pocetStazenychSouboru++;
                                    KomprimovanaVelikost += fif.Buffer.Length;
                                    neKomprimovanaVelikost += sizeUpacked;
                                    if (Setting != null && Setting.LogovatPrubeh) {
                                        PisDoLogu("Soubor " + souborRelRealugly + " není aktuální - stahuje se nová verze" + (ZIP ? " [ZIP]," : ",") + " velikost: " + (((decimal)fif.Buffer.Length) / 1024).ToString("N2") + "/" + (((decimal)sizeUpacked) / 1024).ToString("N2") + " kB. (" + lastWriteTime + " - verze ze serveru: " + soubor["hashVersion"].ToString() + ")");
                                    }
                            } else {
                                    // A file filtered out by project or client type is handled
                                    // like an on-demand one: any outdated local copy is deleted.
                                    nestahujuSe = true;
                                }
                            }

                            if (nestahujuSe) {
                                if (File.Exists(souborCestaKMestnimu)) {
                                    pisDoProgresu("Soubor " + souborRelRealugly + " není aktuální - soubor byl smazán a bude stažen klientem při prvním použití.", false);
                                    File.Delete(souborCestaKMestnimu);
                                }
                            }
                        }
                    } else {
                        PisDoLogu("Soubor je aktuální. (" + lastWriteTime + ")");
                    }
                }
                catch {
                    throw;
                }
            }

            if (Setting != null && Setting.LogovatPrubeh) {
                // Sizes are divided by 1024 in long arithmetic, so kB values are whole numbers,
                // and the percentage is integer too: 300 bytes sent for 1000 written gives 100 -
                // 30000/1000 = 70.
                PisDoLogu("Celkem staženo souborů: " + pocetStazenychSouboru + ", přenášená" + (serverNastavilPoleZip ? " (komprimovaná [ZIP])" : "") + " velikost: " + (KomprimovanaVelikost / 1024).ToString("N2") + " kB, skutečná velikost: " + (neKomprimovanaVelikost / 1024).ToString("N2") + " kB, komunikace snížena o: " + ((neKomprimovanaVelikost - KomprimovanaVelikost) / 1024).ToString("N2") + " kB (" + (neKomprimovanaVelikost <= 0 ? "0" : (100 - (100 * KomprimovanaVelikost) / neKomprimovanaVelikost).ToString("N2")) + " %) .");
            }

            // ZIPAllowed needs at least one row with a non-blank serverFileZIP, whereas
            // OnDemandAllowed needs only the column.
            return new stahniNoveVerzeResult() { OnDemandAllowed = seznamSouboru.Columns.Contains("onDemand"), ZIPAllowed = (seznamSouboru.Columns.Contains("serverFileZIP") && seznamSouboru.AsEnumerable().Any(a => !String.IsNullOrWhiteSpace(a.Field<string>("serverFileZIP")))) };
        }

        /// <summary>
        /// Static entry point for callers outside this instance; it writes without logging.
        /// </summary>
        public static int SaveFileToDisk(string destinationFullFileName, byte[] buffer, DateTime createdTime, bool unpackZIP = false) {
            return saveToDiskBase(destinationFullFileName, buffer, createdTime, unpackZIP);
        }
        /// <summary>
        /// Logs the target and skips a null buffer, returning 0 so the caller's size totals are
        /// unaffected.
        /// </summary>
        private int saveToDisk(string sPath, byte[] buffer, DateTime createdTime, bool unpackZIP = false) {
            int sizeArrived = 0;

            if (buffer != null) {
                PisDoLogu("Nahrává se soubor na disk. (" + sPath + ")");
                sizeArrived = saveToDiskBase(sPath, buffer, createdTime, unpackZIP);
            }

            return sizeArrived;
        }

        /// <summary>
        /// Creates the target folder if needed, unzips when asked, overwrites any existing file and
        /// stamps it with the server's last-write time. It returns the byte count actually written.
        /// </summary>
        private static int saveToDiskBase(string destinationFullFileName, byte[] buffer, DateTime createdTime, bool unpackZIP = false) {
            int sizeArrived = 0;

            if (buffer != null) {
                // kontrola, zda nove soubory nepotrebuji nejdrive vytvorit adresar, kam se maji ukladat
                var sPath2 = Path.GetDirectoryName(destinationFullFileName);
                // GetDirectoryName gives an empty string for a bare file name, and the length test
                // skips folder creation in that case.
                if (sPath2.Length > 0 && !Directory.Exists(sPath2))
                    Directory.CreateDirectory(sPath2);

                if (unpackZIP) {
                    buffer = Compression.DecompressByteArray(buffer);
                }

                // Measured after decompression, so for zipped files it is the unpacked size.
                sizeArrived = buffer.Length;
                using (FileStream fs = new FileStream(destinationFullFileName, FileMode.Create, FileAccess.Write)) {
                    using (var bwr = new BinaryWriter(fs)) {
                        bwr.Write(buffer);
                        bwr.Close();
                        fs.Close();
                    }
                }
                File.SetLastWriteTime(destinationFullFileName, createdTime);
                buffer = null;
            }
            return sizeArrived;
        }

        /// <summary>
        /// Edits DllClient\client.config under the current working directory, not the local
        /// application folder: it tags robot users and adds or removes proxy-bypass attributes on
        /// the binding of the non-TCP endpoint named BasicEndpoint. Errors are logged only.
        /// </summary>
        private void nastavClientConfig(bool neProxy, bool isRobot) {
            string clientPath = Path.Combine(Directory.GetCurrentDirectory(), @"DllClient\client.config");
            if (File.Exists(clientPath)) {
                try {
                    XDocument clientConfigXml = XDocument.Load(clientPath);
                    // SingleOrDefault throws when there is more than one misc element; the catch
                    // below logs that and nothing is saved.
                    XElement misc = clientConfigXml.Descendants("misc").SingleOrDefault();
                    if (misc != null) {
                        XAttribute userType = misc.Attribute("userType");
                        // For a robot run userType is forced to "TestComplete"; otherwise the
                        // attribute is removed, so the file reflects only the current run.
                        if (isRobot) {
                            if (userType == null) {
                                userType = new XAttribute("userType", "TestComplete");
                                misc.Add(userType);
                            }
                            else {
                                userType.SetValue("TestComplete");
                            }
                        }
                        else {
                            if (userType != null) {
                                userType.Remove();
                            }
                        }
                    }

                    XElement protokol = clientConfigXml.Descendants("endpoint").SingleOrDefault(p => p.Attribute("name").Value == "BasicEndpoint");
                    if (protokol != null) {
                        // TCP endpoints are left alone, since proxy attributes apply only to the
                        // HTTP bindings.
                        if (!protokol.Attribute("address").Value.Contains("tcp:")) {
                            string NameBindingConfiguration = protokol.Attribute("bindingConfiguration").Value;

                            XElement toSetBinding = clientConfigXml.Descendants("binding").SingleOrDefault(p => p.Attribute("name").Value == NameBindingConfiguration);
                            if (toSetBinding != null) {
                                // Attribute names are matched case-insensitively, so an existing
                                // attribute in any casing is found and not duplicated.
                                XAttribute bypassProxyOnLocal = toSetBinding.Attributes().SingleOrDefault(p => p.Name.ToString().ToLower() == "bypassproxyonlocal");
                                XAttribute useDefaultWebProxy = toSetBinding.Attributes().SingleOrDefault(p => p.Name.ToString().ToLower() == "usedefaultwebproxy");
                                // When bypassing the proxy, the attributes are added only if
                                // absent, so values already present in the file are kept as they
                                // are.
                                if (neProxy) {
                                    if (bypassProxyOnLocal == null) {
                                        toSetBinding.Add(new XAttribute("bypassProxyOnLocal", true));
                                    }

                                    if (useDefaultWebProxy == null) {
                                        toSetBinding.Add(new XAttribute("useDefaultWebProxy", false));
                                    }
                                }
                                else {
                                    if (bypassProxyOnLocal != null) {
                                        bypassProxyOnLocal.Remove();
                                    }

                                    if (useDefaultWebProxy != null) {
                                        useDefaultWebProxy.Remove();
                                    }
                                }
                            }
                        }
                    }

                    // Saved even when nothing changed, so the file is rewritten on every call that
                    // reaches this line.
                    clientConfigXml.Save(clientPath);
                }
                catch (Exception ex) {
                    PisDoLogu("Chyba při nastavení client.configu: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reports whether the URL answers a plain GET; any exception, including HTTP errors, gives
        /// false, and the downloaded text is discarded.
        /// </summary>
        private bool checkWebsite(string URL) {
            try {
                WebClient client = new WebClient();
                client.DownloadString(URL);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
