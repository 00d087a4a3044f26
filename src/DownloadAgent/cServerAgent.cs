/*
 * Serves application files to remote download clients from a folder tree described by an XML
 * config found under the root path. VratSeznamPotrebnychSouboru reads the config and walks the
 * sample, framework or Crystal folder. It pairs files with zipped copies and fills a DataTable
 * whose hashVersion values come from vratHashVerze. A client then calls NavalSoubor with the hash
 * it holds and gets the bytes only when the file lies in a served folder and its hash has changed.
 * The default list is cached in a static field shared by all instances, guarded by a lock and
 * cleared by a FileSystemWatcher.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace CYVETO.DownloadAgent
{
    public class cServerAgent : MarshalByRefObject, IcServerAgent
    {
        // jmeno konfu na serveru
        private string jmenoConfigu = "agentServerConfig.xml";

        //List známých agentů (tzn. app, u kterých se může ověřit verze přes hashVersion)
        private static List<string> listAgentu = new List<string>() {
                "avismeagent", "ciagent", "edsagent", "smvsagent", "sswagent", "tortevan", "visagent",
                "dotaceagent", "mtzagent", "essterminalagent", "nsaagent", "riszedagent", "edpagent", "dpnsaagent", "jdpagent" };

        //hlidac adresare framework -> abychom to mohli zacachovat
        private static FileSystemWatcher fileSystemWatcher = null;
        /// <summary>
        /// Serializes building of the cached list, so concurrent first calls scan the folder once.
        /// </summary>
        private static object dtSeznamPotrebnychSouboru_locker = new object();
        /// <summary>
        /// Shared by every instance; null means the next default request must rebuild the list.
        /// </summary>
        private static DataTable dtSeznamPotrebnychSouboru = null;

        public cServerAgent() { }

        // zjisti, ve ktere adresari se nachazim
        private string getRootPath()
        {
            string rootPath = Utils.GetLocalAppPath();

            // Example: "C:\App\bin" becomes "c:\app". "C:\App\bin\Debug" becomes "c:\app\debug",
            // because only the four characters "\bin" are removed. Nothing is cut when the config
            // already sits in the local app path.
            if (!File.Exists(rootPath + "\\" + jmenoConfigu) && rootPath.ToLower().IndexOf("\\bin") != -1)
            {
                // Only the last \bin is cut out. The lowered path is kept, so later paths built
                // from rootPath are all lower case.
                rootPath = rootPath.ToLower().Remove(rootPath.ToLower().LastIndexOf("\\bin"), 4);
            }

            return rootPath;
        }

        // vrati 1
        public int Ping()
        {
            // Constant result with no side effects; a successful call shows the remote object
            // answers.
            return 1;
        }
        
        // Vrati datatable se seznamem souboru, ktere jsou potreba
        // a nachazi se v podadresari date aplikace
        public DataTable VratSeznamPotrebnychSouboru()
        {
            // An empty specialFolder selects the default sample folder, the only list that gets
            // cached.
            return VratSeznamPotrebnychSouboru("");
        }

        public DataTable VratSeznamPotrebnychSouboru(string specialFolder)
        {
            // An empty version appends nothing to the framework folder name.
            return VratSeznamPotrebnychSouboru(specialFolder, "");
        }

        /// <summary>
        /// Only the default list (empty specialFolder) is cached, until a watched change clears it,
        /// and its callers share that table instance; the Framework and Crystal lists are built on
        /// each call.
        /// </summary>
        public DataTable VratSeznamPotrebnychSouboru(string specialFolder, string verze)
        {
            // The cache is read once into seznam, as a watcher event may clear the field at any time.
            DataTable seznam = dtSeznamPotrebnychSouboru;
            // Fast path without the lock: a cached default list is returned at once. Any non-empty
            // specialFolder always goes on to a fresh scan.
            if (seznam == null || specialFolder.Length > 0)
            {
                lock (dtSeznamPotrebnychSouboru_locker)
                {
                    seznam = dtSeznamPotrebnychSouboru;
                    // Checked again under the lock, because another thread may have built the list
                    // while this one waited.
                    if (seznam == null || specialFolder.Length > 0)
                    {
                        string vzorovyFramework = "";
                        string vzorovyKrystal = "";
                        string vzorovyAdresar = "";
                        Dictionary<String, essentialAppFilesItem> essentialAppFiles = null;
                        int zipFilesFromSizeKB = 50;
                        // These locals are overwritten by nactiNastaveniZKonfigu. That call throws
                        // FileNotFoundException when the config is missing, so no list is built
                        // without a config.
                        bool allowOnDemandDownloading = true;
                        //* nacteni konfiguracniho souboru serveru
                        nactiNastaveniZKonfigu(ref vzorovyFramework, ref vzorovyKrystal, ref vzorovyAdresar, ref allowOnDemandDownloading, ref zipFilesFromSizeKB, ref essentialAppFiles);

                        // nactu adresar na serveru
                        string readedDirectory = Utils.CombinePath(getRootPath(), vzorovyAdresar);

                        // Created only once and only for the sample folder with its
                        // subdirectories, so changes in the framework and crystal folders do not
                        // clear the cache.
                        if (fileSystemWatcher == null)
                        {
                            fileSystemWatcher = new FileSystemWatcher(readedDirectory);
                            fileSystemWatcher.IncludeSubdirectories = true;
                            // Name, folder-name and last-write changes are reported;
                            // attribute-only changes are not.
                            fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;

                            // Each handler only drops the cache; the next default request rebuilds
                            // it. A build already running still finishes and stores its table.
                            fileSystemWatcher.Created += delegate(Object o, FileSystemEventArgs e)
                            {
                                dtSeznamPotrebnychSouboru = null;
                            };
                            fileSystemWatcher.Changed += delegate(Object o, FileSystemEventArgs e)
                            {
                                dtSeznamPotrebnychSouboru = null;
                            };
                            fileSystemWatcher.Deleted += delegate(Object o, FileSystemEventArgs e)
                            {
                                dtSeznamPotrebnychSouboru = null;
                            };
                            fileSystemWatcher.Renamed += delegate(Object o, RenamedEventArgs e)
                            {
                                dtSeznamPotrebnychSouboru = null;
                            };
                            // Error is raised, among other cases, when the watcher's internal
                            // buffer overflows and events are lost. Clearing here keeps a possibly
                            // stale list from staying cached.
                            fileSystemWatcher.Error += delegate(Object o, ErrorEventArgs e)
                            {
                                dtSeznamPotrebnychSouboru = null;
                            };

                            // No events are raised before this flag is set.
                            fileSystemWatcher.EnableRaisingEvents = true;
                        }


                        //pokud je definovan specialFolder, tak muze NECO jineho, jinak se pouziva vzorovyAdresar
                        switch (specialFolder.ToLower())
                        {
                            case "framework":
                                // vzorovyFramework names a file, so its folder is taken, and verze
                                // is appended with no separator. Example:
                                // "…\Install\NET_Framework\dotnetfx.exe" with verze "4.8" gives
                                // "…\Install\NET_Framework4.8".
                                readedDirectory = Path.GetDirectoryName(Utils.CombinePath(getRootPath(), vzorovyFramework));
                                readedDirectory += verze;
                                break;

                            case "crystal":
                                // The Crystal folder takes no version suffix; verze is ignored
                                // here. Any other specialFolder value keeps the sample folder but
                                // still skips the cache.
                                readedDirectory = Path.GetDirectoryName(Utils.CombinePath(getRootPath(), vzorovyKrystal));
                                break;
                        }


                        // kontrola, zda adresar existuje na serveru
                        if (!Directory.Exists(readedDirectory))
                        {
                            // Thrown before any table is built, so the cache stays as it was.
                            throw new DirectoryNotFoundException("Na serveru je zadaný vzorový adresář " + readedDirectory + ". Ten ale neexistuje.");
                        }

                        // Create a new DataTable.
                        DataTable table = new DataTable("Table");

                        // fileName
                        table.Columns.Add("file");

                        // serverFile
                        table.Columns.Add("serverFile");

                        // serverFileZIP
                        table.Columns.Add("serverFileZIP");

                        // hashVersion
                        table.Columns.Add("hashVersion");

                        // createdTime
                        table.Columns.Add("createdTime", typeof(System.DateTime));

                        //je to spoustak???
                        table.Columns.Add("jeToSpoustak", typeof(bool));


                        if (allowOnDemandDownloading)
                        {
                            // These columns exist only when on-demand downloading is allowed. The
                            // rows are filled under the same flag further down, so both checks
                            // must stay in step.
                            table.Columns.Add("onDemand", typeof(bool));
                            table.Columns.Add("projects");
                            table.Columns.Add("clientType");
                        }

                        // available data into a table object...
                        List<string> lstSeznamSoub = new List<string>();

                        // Full paths of every file below the folder, recursively.
                        nactiSeznamVsechSouboru(readedDirectory, lstSeznamSoub);

                        // Files whose immediate parent folder has the zip folder's name, compared
                        // case-insensitively. They are removed from the listed files on the next
                        // line, so zipped copies never get rows of their own.
                        var receptyNaZipy = lstSeznamSoub.Where(w => Path.GetFileName(Path.GetDirectoryName(w.ToLower())) == Utils.DllClientForZIPDirectoryInDllServer.ToLower()).ToDictionary(k => k, v => (string)null);
                        lstSeznamSoub = lstSeznamSoub.Except(receptyNaZipy.Keys).ToList();

                        // Keeps only ".zip" files whose name without ".zip" matches some listed
                        // file anywhere in the tree. Example: "Foo.dll.zip" pairs with
                        // "…\sub\foo.dll" under the key "foo.dll.zip". Two zip folders holding the
                        // same zip name make ToDictionary throw on the duplicate key.
                        var zipy = receptyNaZipy.Keys.Select(s => new { fileNameToLower = Path.GetFileName(s.ToLower()), fullPath = s }).
                                                    Where(w => w.fileNameToLower.Length >= 4 && w.fileNameToLower.EndsWith(".zip")
                                                        && lstSeznamSoub.Any(a => Path.GetFileName(a.ToLower()) == w.fileNameToLower.Substring(0, w.fileNameToLower.Length - 4)))
                                                    .ToDictionary(k => k.fileNameToLower, v => v.fullPath);

                        foreach (string fileName in lstSeznamSoub)
                        {
                            String extFileName = Path.GetExtension(fileName).ToLower();

                            DataRow fileRow = table.NewRow();
                            // Strips the base folders so the path becomes relative; Replace is
                            // case-sensitive and hits every occurrence. Example:
                            // "c:\srv\DllClient\sub\a.dll" gives "\sub\a.dll". A file in
                            // "…\NET_Framework4.8" loses the "…\NET_Framework" prefix and keeps
                            // "4.8\dotnetfx.exe".
                            fileRow["file"] = fileName.Replace(vzorovyAdresar, "").Replace(Path.GetDirectoryName(vzorovyFramework), "").Replace(Path.GetDirectoryName(vzorovyKrystal), "");
                            fileRow["serverFile"] = fileName;

                            // A negative zipFilesFromSizeKB turns off zip pairing for every file.
                            if (zipFilesFromSizeKB >= 0)
                            {
                                if (extFileName == ".dll" || extFileName == ".exe" || extFileName == ".pdt")
                                {
                                    // The lookup key is the lowered file name plus ".zip", so
                                    // "Foo.DLL" looks for "foo.dll.zip". Files without a zip leave
                                    // serverFileZIP empty.
                                    if (zipy.ContainsKey(Path.GetFileName(fileName).ToLower() + ".zip"))
                                    {
                                        fileRow["serverFileZIP"] = zipy[Path.GetFileName(fileName).ToLower() + ".zip"];
                                    }
                                }
                            }

                            if (allowOnDemandDownloading)
                            {
                                // Essential-file keys are lowered names without extension, so
                                // "Core.dll" is checked as "core". With no eaf entries in the
                                // config, every file is on demand.
                                fileRow["onDemand"] = essentialAppFiles == null || (!essentialAppFiles.ContainsKey(Path.GetFileNameWithoutExtension(fileName).ToLower()));

                                if (!(bool)fileRow["onDemand"])
                                {
                                    if (essentialAppFiles != null && essentialAppFiles.ContainsKey(Path.GetFileNameWithoutExtension(fileName).ToLower()))
                                    {
                                        essentialAppFilesItem eafitem = essentialAppFiles[Path.GetFileNameWithoutExtension(fileName).ToLower()];

                                        if (eafitem.Projects != null)
                                        {
                                            // Projects are written joined with ';', for example
                                            // ["A","B"] as "A;B".
                                            fileRow["projects"] = string.Join(";", eafitem.Projects);
                                        }

                                        fileRow["clientType"] = eafitem.ClientType;
                                    }
                                }
                            }

                            // The version is the file version for exe and dll, the agent version
                            // for known agents, otherwise a timestamp and size string.
                            cFileInfo fileInfo = vratHashVerze(fileName);
                            fileRow["hashVersion"] = fileInfo.HashVerze;

                            fileRow["jeToSpoustak"] = false;
                            if (specialFolder.ToLower() == "framework")
                            {
                                // Only the file whose name equals the configured framework file,
                                // compared case-sensitively, is marked. In the default list every
                                // row stays false.
                                fileRow["jeToSpoustak"] = Path.GetFileName(fileName) == Path.GetFileName(vzorovyFramework);
                            }
                            if (specialFolder.ToLower() == "crystal")
                            {
                                fileRow["jeToSpoustak"] = Path.GetFileName(fileName) == Path.GetFileName(vzorovyKrystal);
                            }

                            // Add the row to the rows collection.
                            table.Rows.Add(fileRow);
                        }

                        if (specialFolder.Length > 0)
                        {
                            // Framework and Crystal lists go back to the caller without touching
                            // the cache.
                            return table;
                        }
                        // The local copy keeps the result for the return, even if a watcher event
                        // clears the field straight after.
                        dtSeznamPotrebnychSouboru = seznam = table;
                    }
                }
            }

            return seznam;
        }

        // vrati verzi pozadovaneho souboru
        public static cFileInfo vratHashVerze(String fileName, bool skipJeToAgent = false)
        {
            cFileInfo fileInfo = null;

            //soubory mohou byt v kazdem adresari -> uz jsme normalizovaly soubory v adresarich OptionalDlls
            fileName = Utils.CombinePath(Utils.GetLocalAppPath(), fileName);
            // When a file under an "OptionalDlls" folder is missing, the same name is tried in the
            // folder that holds OptionalDlls. Example: "c:\app\OptionalDlls\x\a.dll" becomes
            // "c:\app\a.dll". The match on "OptionalDlls" is case-sensitive.
            if (!File.Exists(fileName) && fileName.IndexOf("OptionalDlls") != -1)
            {
                fileName = Utils.CombinePath(fileName.Substring(0, fileName.IndexOf("OptionalDlls")), Path.GetFileName(fileName));
            }

            if (File.Exists(fileName))
            {
                if (Path.GetExtension(fileName).ToLower() == ".exe" || Path.GetExtension(fileName).ToLower() == ".dll")
                {
                    fileInfo = new cFileInfo();
                    DateTime lastTimeTouch = File.GetLastWriteTime(fileName);

                    fileInfo.HashVerze = FileVersionInfo.GetVersionInfo(fileName).FileVersion;
                    fileInfo.LastWriteTime = lastTimeTouch;

                    // A blank or missing file version drops this result, so the timestamp fallback
                    // below is used.
                    if (fileInfo.HashVerze == null || fileInfo.HashVerze.Trim().Length == 0)
                    {
                        fileInfo = null;
                    }
                }

                bool jeToAgent = false;
                // skipJeToAgent lets a caller keep the file version even for a known agent name.
                if (!skipJeToAgent)
                {
                    jeToAgent = cServerAgent.jeToAgent(Path.GetFileNameWithoutExtension(fileName).ToLower());
                }

                // Known agents always report Utils.VerzeAgenta, even when they carry a file
                // version. Any other file without a usable version gets the timestamp and size
                // string.
                if (jeToAgent || fileInfo == null)
                {
                    fileInfo = new cFileInfo();
                    DateTime lastTimeTouch = File.GetLastWriteTime(fileName);
                    String fileLength = (new FileInfo(fileName)).Length.ToString();

                    if (jeToAgent)
                    {
                        fileInfo.HashVerze = Utils.VerzeAgenta;
                    }
                    else
                    {
                        // 5 March 2024 14:07:09.250 with 1200 bytes gives
                        // "5_3_2024__14_7_9_250_size_1200".
                        fileInfo.HashVerze = lastTimeTouch.Day.ToString() + "_" + lastTimeTouch.Month.ToString() + "_" + lastTimeTouch.Year.ToString() + "__" + lastTimeTouch.Hour.ToString() + "_" + lastTimeTouch.Minute.ToString() + "_" + lastTimeTouch.Second.ToString() + "_" + lastTimeTouch.Millisecond.ToString()
                           + "_size_" + fileLength;
                    }

                    fileInfo.LastWriteTime = lastTimeTouch;
                }
            }

            // Null only when the file does not exist.
            return fileInfo;
        }

        private static bool jeToAgent(String nazevAgenta)
        {
            // Exact, case-sensitive match. Callers pass the lowered name without extension, so
            // "CIAgent.exe" arrives as "ciagent" and matches.
            bool result = listAgentu.Contains(nazevAgenta);

            return result;
        }

        public cFileInfo NavalSoubor(String fileName)
        {
            // A fresh Guid never equals a real version string, so this overload always returns the
            // file's bytes.
            return NavalSoubor(fileName, Guid.NewGuid().ToString());
        }
        public cFileInfo NavalSoubor(String fileName, String hash)
        {
            return NavalSoubor(fileName, hash, false);
        }
        public cFileInfo NavalSoubor(String fileName, String hash, bool comprese)
        {
            return NavalSoubor(fileName, hash, false, false);
        }

        public cFileInfo NavalSoubor(String fileName, String hash, bool comprese, bool withNoException)
        {
            cFileInfo result = null;

            //soubor muze byt v ruznych verzich
            fileName = Utils.CombinePath(Utils.GetLocalAppPath(), fileName);

            // Both conditions must hold. Otherwise the call throws, or returns null when
            // withNoException is set.
            if (File.Exists(fileName) && jeVNabizenemAdresari(fileName))
            {
                if (hash == null || hash.Length == 0)
                {
                    // An empty hash is treated like no hash, which forces the content to be sent.
                    hash = Guid.NewGuid().ToString();
                }

                string realFileName = fileName;
                // For "…\foo.dll.zip" with "…\foo.dll" beside it, the version comes from foo.dll,
                // so zipped and plain downloads carry the same hash. The bytes read below are
                // still those of the zip.
                if (Path.GetExtension(fileName).ToLower() == ".zip" && File.Exists(fileName.Substring(0, fileName.Length - 4)))
                {
                    realFileName = fileName.Substring(0, fileName.Length - 4);
                }


                cFileInfo fileInfo = cServerAgent.vratHashVerze(realFileName);

                // An equal hash leaves result null, which tells the caller its copy is current.
                // Only a differing hash returns the version together with the content.
                if (fileInfo.HashVerze != hash)
                {
                    result = fileInfo;

                    FileStream fs;
                    BinaryReader br;

                    fs = new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    br = new BinaryReader(fs);

                    // The whole file is loaded into memory. Convert.ToInt32 throws
                    // OverflowException for files longer than Int32.MaxValue bytes.
                    result.Buffer = br.ReadBytes(Convert.ToInt32(br.BaseStream.Length));

                    fs.Close();
                    br.Close();
                }
            }
            else if (!withNoException)
            {
                throw new System.IO.FileNotFoundException("Soubor " + fileName + " nebyl nalezen", fileName);
            }

            return result;
        }

        // zjisti, zda soubor lezi v adresari, ze ktereho server soubory nabizi
        private bool jeVNabizenemAdresari(string fileName)
        {
            // Any failure, such as a config that cannot be read or a malformed path, makes the
            // answer false, so the file is refused.
            try
            {
                string rootPath = getRootPath();
                // The root path and the local app path are always served. The configured folders
                // are added only when the config exists.
                List<string> adresare = new List<string>() { rootPath, Utils.GetLocalAppPath() };
                string adresarFrameworku = null;

                if (File.Exists(Utils.CombinePath(rootPath, jmenoConfigu)))
                {
                    string vzorovyFramework = "";
                    string vzorovyKrystal = "";
                    string vzorovyAdresar = "";
                    Dictionary<String, essentialAppFilesItem> essentialAppFiles = null;
                    int zipFilesFromSizeKB = 50;
                    bool allowOnDemandDownloading = true;
                    nactiNastaveniZKonfigu(ref vzorovyFramework, ref vzorovyKrystal, ref vzorovyAdresar, ref allowOnDemandDownloading, ref zipFilesFromSizeKB, ref essentialAppFiles);

                    adresare.Add(Utils.CombinePath(rootPath, vzorovyAdresar));
                    adresare.Add(Path.GetDirectoryName(Utils.CombinePath(rootPath, vzorovyKrystal)));
                    adresarFrameworku = Path.GetDirectoryName(Utils.CombinePath(rootPath, vzorovyFramework));
                    adresare.Add(adresarFrameworku);
                }

                // GetFullPath resolves ".." segments before the prefix checks. Framework example:
                // with folder "c:\srv\Install\NET_Framework", the path
                // "…\NET_Framework4.8\dotnetfx.exe" leaves "4.8" as first segment and is accepted.
                // "…\NET_FrameworkOld\x" leaves "Old" and falls through to the general check.
                string fullPath = Path.GetFullPath(fileName);

                // adresar frameworku muze mit za nazvem pripojenou verzi
                if (!string.IsNullOrEmpty(adresarFrameworku) && fullPath.StartsWith(Path.GetFullPath(adresarFrameworku), StringComparison.OrdinalIgnoreCase)
                    && fullPath.Substring(Path.GetFullPath(adresarFrameworku).Length).Split('\\')[0].All(c => char.IsDigit(c) || c == '.'))
                {
                    // After the folder name only a version made of digits and dots may follow, so
                    // versioned folders such as Framework4.8 are served, but no sibling folder.
                    return true;
                }

                // The trailing backslash stops "c:\srv\DllClient2\a.dll" from matching the folder
                // "c:\srv\DllClient". The comparison ignores case.
                return adresare.Any(a => !string.IsNullOrEmpty(a) &&
                    fullPath.StartsWith(Path.GetFullPath(a).TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Depth first: files of the subfolders are added before the folder's own files.
        /// </summary>
        private void nactiSeznamVsechSouboru(string dir, List<string> lstSeznamSoub)
        {
            string[] files = Directory.GetFiles(dir);
            string[] dirs = Directory.GetDirectories(dir);

            foreach (string subdir in dirs)
            {
                nactiSeznamVsechSouboru(subdir, lstSeznamSoub);


            }

            foreach (string soubor in files)
            {
                // The check runs on the whole lowered path, so any path containing "thumbs.db",
                // folder names included, is left out.
                if (!soubor.ToLower().Contains("thumbs.db"))
                {

                    lstSeznamSoub.Add(soubor);
                }
            }
        }

        // naki nastaveni ze souboru
        private void nactiNastaveniZKonfigu(ref string vzorovyFramework,
                                            ref string vzorovyKrystal,
                                            ref string vzorovyAdresar,
                                            ref bool allowOnDemandDownloading,
                                            ref int zipFilesFromSizeKB,
                                            ref Dictionary<String, essentialAppFilesItem> essentialAppFiles)
        {
            // Defaults used for elements missing from the config; they and the configured values
            // are made absolute against the root path.
            string rootPath = getRootPath();
            vzorovyFramework = Utils.CombinePath(rootPath, "Framework");
            vzorovyKrystal = Utils.CombinePath(rootPath, "CRSetup");
            vzorovyAdresar = Utils.CombinePath(rootPath, "DllClient");
            essentialAppFiles = null;
            zipFilesFromSizeKB = 50;
            allowOnDemandDownloading = true;

            // cesta ke konfigu
            string cestaKeKonfigu = Utils.CombinePath(getRootPath(), jmenoConfigu);

            // kontrola, zda config existuje
            if (File.Exists(cestaKeKonfigu))
            {
                // nacteme data o cestach k nastaveni aplikace
                XmlDataDocument xmldoc = new XmlDataDocument();
                // With no resolver, external DTDs and entities named in the config are not
                // fetched.
                xmldoc.XmlResolver = null;

                // A malformed config throws XmlException here, which propagates to every caller.
                xmldoc.Load(cestaKeKonfigu);

                // vzorovy framework
                XmlNodeList vzorovyFrameworkNodeList = xmldoc.GetElementsByTagName("vzorovyFramework");
                // Each setting reads only the first element with its name anywhere in the
                // document. Empty text keeps the default.
                if (vzorovyFrameworkNodeList.Count > 0 && vzorovyFrameworkNodeList[0].InnerText.Length > 0)
                {
                    vzorovyFramework = Utils.CombinePath(getRootPath(), vzorovyFrameworkNodeList[0].InnerText);
                }

                // vzorovy krystal
                XmlNodeList vzorovyKrystalNodeList = xmldoc.GetElementsByTagName("vzorovyKrystal");
                if (vzorovyKrystalNodeList.Count > 0 && vzorovyKrystalNodeList[0].InnerText.Length > 0)
                {
                    vzorovyKrystal = Utils.CombinePath(getRootPath(), vzorovyKrystalNodeList[0].InnerText);
                }

                // vzorovy adresar
                XmlNodeList vzorovyAdresarNodeList = xmldoc.GetElementsByTagName("vzorovyAdresar");
                if (vzorovyAdresarNodeList.Count > 0 && vzorovyAdresarNodeList[0].InnerText.Length > 0)
                {
                    vzorovyAdresar = Utils.CombinePath(getRootPath(), vzorovyAdresarNodeList[0].InnerText);
                }

                //allowOnDemandDownloading
                XmlNodeList allowOnDemandDownloadingNodeList = xmldoc.GetElementsByTagName("allowOnDemandDownloading");
                if (allowOnDemandDownloadingNodeList.Count > 0 && allowOnDemandDownloadingNodeList[0].InnerText.Length > 0)
                {
                    // Any text other than "true", after trimming and ignoring case, turns
                    // on-demand downloading off.
                    allowOnDemandDownloading = allowOnDemandDownloadingNodeList[0].InnerText.Trim().ToLower() == "true";
                }

                //zipFilesFromSizeKB
                XmlNodeList zipFilesFromSizeKBNodeList = xmldoc.GetElementsByTagName("zipFilesFromSizeKB");
                if (zipFilesFromSizeKBNodeList.Count > 0 && zipFilesFromSizeKBNodeList[0].InnerText.Length > 0)
                {
                    // Text that is not an integer throws FormatException.
                    zipFilesFromSizeKB = int.Parse(zipFilesFromSizeKBNodeList[0].InnerText);
                }

                //essentialAppFiles
                XmlNodeList essentialAppFilesNodeList = xmldoc.GetElementsByTagName("eaf");
                if (essentialAppFilesNodeList.Count > 0)
                {
                    foreach (XmlNode node in essentialAppFilesNodeList)
                    {
                        if (node.InnerText != null)
                        {
                            string filename = node.InnerText.Trim().ToLower();

                            if (!string.IsNullOrWhiteSpace(filename))
                            {
                                // "Core.DLL" becomes "core", matching how list rows look up
                                // essential files. Other extensions stay part of the key.
                                if (filename.EndsWith(".exe") || filename.EndsWith(".dll"))
                                {
                                    filename = filename.Substring(0, filename.Length - 4);
                                }

                                if (essentialAppFiles == null)
                                {
                                    essentialAppFiles = new Dictionary<string, essentialAppFilesItem>();
                                }

                                // When a name repeats, the first eaf element wins and later ones
                                // are ignored.
                                if (!essentialAppFiles.ContainsKey(filename))
                                {
                                    string[] projects = null;

                                    if (node.Attributes["projects"] != null &&
                                        !string.IsNullOrWhiteSpace(node.Attributes["projects"].Value))
                                    {
                                        // Spaces are removed and commas act as separators.
                                        // Example: " A, B;;C " gives ["A","B","C"].
                                        projects = node.Attributes["projects"].Value.Trim().Replace(" ", "").Replace(",", ";").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
                                    }

                                    string clientType = null;

                                    if (node.Attributes["clientType"] != null &&
                                        !string.IsNullOrWhiteSpace(node.Attributes["clientType"].Value))
                                    {
                                        // Inner spaces are removed as well, so "thin client" is
                                        // stored as "thinclient".
                                        clientType = node.Attributes["clientType"].Value.Trim().Replace(" ", "");
                                    }

                                    essentialAppFiles.Add(filename, new essentialAppFilesItem()
                                    {
                                        Projects = projects,
                                        ClientType = clientType
                                    });
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // vytvori vzorovy config
                vytvorVzorovejConfig();

                // Thrown after the sample is written, so every config-dependent call keeps failing
                // until a real config is in place.
                throw new FileNotFoundException("Soubor " + jmenoConfigu + " na serveru nebyl nalezen. Bez nastavení agenta (na serveru!!!) není možné stahovat nové verze! (Byl vytvořen vzorový s příponou .vzor)");
            }
        }

        // vrati data, ktera chce nastavit na klientovi
        public DataTable ZmenNastaveniKlienta()
        {
            // One row per setting: the element name and its text.
            DataTable table = new DataTable("Table");
            DataRow zaznam;
            DataColumn sloupec;

            sloupec = new DataColumn("jmenoAttributu");
            table.Columns.Add(sloupec);

            sloupec = new DataColumn("hodnota");
            table.Columns.Add(sloupec);

            // cesta ke konfigu
            string cestaKeKonfigu = Utils.CombinePath(getRootPath(), jmenoConfigu);

            // kontrola, zda config existuje
            if (File.Exists(cestaKeKonfigu))
            {
                // nacteme data o cestach k nastaveni aplikace
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;

                xmldoc.Load(cestaKeKonfigu);

                // zmeny na klientu
                XmlNodeList zmenyNaKlientaNodeList = xmldoc.GetElementsByTagName("zmenyNaKlienta");
                if (zmenyNaKlientaNodeList.Count > 0)
                {
                    // Only the first zmenyNaKlienta element is read, and only its element
                    // children; text and comment nodes are skipped.
                    foreach (XmlNode node in zmenyNaKlientaNodeList[0].ChildNodes.OfType<XmlElement>())
                    {
                        zaznam = table.NewRow();
                        zaznam["jmenoAttributu"] = node.Name;
                        zaznam["hodnota"] = node.InnerText;
                        table.Rows.Add(zaznam);
                    }
                }

            }

            return table;
        }

        // vytvori vzorovy config
        private void vytvorVzorovejConfig()
        {
            string vzorovyFramwork = "Install\\NET_Framework\\dotnetfx.exe";
            string vzorovyKrystal = "Install\\CrystalReports\\install.bat";
            string vzorovyAdr = "DllClient";

            XmlDataDocument xmldoc;
            XmlElement node;
            XmlNode rootNode;
            // The sample gets a ".vzor" suffix, so it never takes the place of a real config.
            String pathToAgent = getRootPath() + "\\" + jmenoConfigu + ".vzor";

            // An existing sample is never overwritten.
            if (!File.Exists(pathToAgent))
            {
                xmldoc = new XmlDataDocument();

                rootNode = xmldoc.CreateElement("agentServerConfig");
                xmldoc.AppendChild(rootNode);

                // vzorovy framework
                node = xmldoc.CreateElement("vzorovyFramework");
                node.InnerText = vzorovyFramwork;
                rootNode.AppendChild(node);

                // krystal
                node = xmldoc.CreateElement("vzorovyKrystal");
                node.InnerText = vzorovyKrystal;
                rootNode.AppendChild(node);

                // vzorovy adresar
                node = xmldoc.CreateElement("vzorovyAdresar");
                node.InnerText = vzorovyAdr;
                rootNode.AppendChild(node);

                xmldoc.Save(pathToAgent);
            }
        }

        // vrati verzi agenta
        private string vratVerziAttribute()
        {
            // Reads the file version of Framework.dll in the local app path; null when it carries
            // no version resource.
            return FileVersionInfo.GetVersionInfo(Utils.GetLocalAppPath() + "\\" + "Framework.dll").FileVersion;
        }

        public override object InitializeLifetimeService()
        {
            System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();

            // Lease times can only be set while the lease is still in its initial state, so later
            // calls return it unchanged.
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                // The object lives 30 minutes and each call renews it to at least 30 minutes. A
                // sponsor gets up to 30 minutes to answer before the lease ends.
                lease.InitialLeaseTime = TimeSpan.FromMinutes(30);
                lease.SponsorshipTimeout = TimeSpan.FromMinutes(30);
                lease.RenewOnCallTime = TimeSpan.FromMinutes(30);
            }

            return lease;
        }

        public cFileInfo VratHashVerze(string fileName)
        {
            // Instance entry point for remote callers. It uses the default agent check, so known
            // agents report the agent version.
            return cServerAgent.vratHashVerze(fileName);
        }

        /// <summary>
        /// One entry per essential file. Projects and ClientType stay null when their attribute is
        /// missing or blank.
        /// </summary>
        private struct essentialAppFilesItem
        {
            public string[] Projects;
            public string ClientType;
        }

    }
}
