/*
 * Tests whether a .NET Remoting server at the static url can be reached through an HTTP proxy, and
 * sets proxy credentials on the first registered remoting HTTP channel by writing its private
 * fields through reflection. OtestujProxy stores the url and probes the server. On a 407 answer it
 * loads a saved login and password and hands them to the progress window. PripojSeNaProxy installs
 * a WebProxy with the credentials, can save them per Windows user, and then probes again through
 * jeToPruchozi. The url must be set before any probe.
 */
using System;
using System.Text;
using System.Net;
using System.Windows.Forms;
using CYVETO.Wcf;

namespace CYVETO.DownloadAgent
{
    public class NetKredence
    {
        /// <summary>
        /// Private constructor; the class is used only through its static members.
        /// </summary>
        private NetKredence()
        {
        }

        /// <summary>
        /// Path od serveru
        /// </summary>
        private static string url = null;

        public static string URL
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }      

        /// <summary>
        /// Returns false only when the failure is a proxy 407. Other exceptions, such as a refused
        /// connection, still return true. When zobrazExce is set, the message box shows the inner
        /// exception if one exists.
        /// </summary>
        private static bool jeToPruchozi(bool zobrazExce)
        {
            bool jetoohk = true;
            try
            {
                zkusVytvoritObjektNaServeru();
            }
            // v metode zkusVytvoritObjektNaServeru se vyvola vytvoření objektu na serveru,
            // dochází přes vytvoření objektu = .NET Remoting k nahodení .aspx stránky na serveru
            // a ověření práv na serveru pro proxy uživatele (v této InfoTextuProxy nalezenou na kredenc. serveru).
            // Proto pokud vyskočí výjimka, pokud exception.innerexception is Http407Exception.Message, 
            // pak je toho názoru, že nezadal správné heslo pro proxy a vyskočí ohlášení
            // (protože podkladem proxy jsou /windows konto/heslo/doména)         
            catch (Exception chyna)
            {
                if (NetKredence.JeToChyba407(chyna))
                {
                    jetoohk = false;
                }

                if (zobrazExce)
                {
                    if(chyna.InnerException!=null)
                        chyna = chyna.InnerException;
                    Utils.MessageBoxErrorShow(chyna, null, "Utils.JmenoAplikace", null);
                }                
            }
            return jetoohk;
        }


        private static void zkusVytvoritObjektNaServeru()
        {
            // When Utils.JmenoAplikace is "Foo.exe", the object URI becomes url +
            // "/CYVETO_Foo_DownloadAgent_cServerAgent.rem".
            string neco = System.IO.Path.GetFileNameWithoutExtension(Utils.JmenoAplikace);
            string jmeno = string.Format("CYVETO_{0}_DownloadAgent_cServerAgent.rem", neco);
            // Activator.GetObject only builds a local proxy, so the ZmenNastaveniKlienta call is
            // what forces the real round trip through the HTTP proxy.
            cServerAgent kontrolniAplikace = (cServerAgent)Activator.GetObject(typeof(cServerAgent), url + "/" + jmeno);
            kontrolniAplikace.ZmenNastaveniKlienta();
        }

        private static Object getHttpClientChannel()
        {
            System.Runtime.Remoting.Channels.Http.HttpClientChannel nastaveniProxy = null; 
            // Registers a plain client channel when none exists, so that index 0 below is valid.
            if (System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels.Length == 0)
            {
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(new System.Runtime.Remoting.Channels.Http.HttpClientChannel());
            }
             #pragma warning disable 0618
            if (System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels[0] is System.Runtime.Remoting.Channels.Http.HttpClientChannel)
            {
                nastaveniProxy = (System.Runtime.Remoting.Channels.Http.HttpClientChannel)System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels[0];
            }
            else
            {
                // A combined HttpChannel keeps its client side in the private field
                // _clientChannel. Any other channel type at index 0 makes this cast throw
                // InvalidCastException.
                System.Runtime.Remoting.Channels.Http.HttpChannel kanal = (System.Runtime.Remoting.Channels.Http.HttpChannel)System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels[0];
                nastaveniProxy = (System.Runtime.Remoting.Channels.Http.HttpClientChannel)typeof(System.Runtime.Remoting.Channels.Http.HttpChannel).GetField("_clientChannel",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(kanal);
            }
            #pragma warning restore 0618

            return nastaveniProxy;
        }


        public static void SkipProxy()
        {
            Object _httpclientChannel = getHttpClientChannel();

            // The type check skips the assignment when the reflected field returned null.
            if (_httpclientChannel is System.Runtime.Remoting.Channels.Http.HttpClientChannel)
                ((System.Runtime.Remoting.Channels.Http.HttpClientChannel)_httpclientChannel).Properties["proxyName"] = null;
        }

        /// <summary>
        /// Only a 407 failure opens the authentication window; any other exception is ignored here.
        /// </summary>
        public static void OtestujProxy(string _url, IDownloadProgressWindow frmProgress)
        {
            url = _url;
            try
            {
                zkusVytvoritObjektNaServeru();
            }
            catch (Exception e)
            {
                if (NetKredence.JeToChyba407(e))
                {

                    string login=null;
                    string heslo=null;
                    string  zeSouboru = vratHesloZeSouboru();
                    // Saved text is split at the first separator. For example, "dom\jan<<<<>>>>pw"
                    // gives login "dom\jan" and heslo "pw". If there is no file or no separator,
                    // both values are passed as null.
                    if (zeSouboru != null && zeSouboru.IndexOf(rozdelovnik) != -1)
                    {
                        login = zeSouboru.Substring(0, zeSouboru.IndexOf(rozdelovnik));
                        heslo = zeSouboru.Substring(zeSouboru.IndexOf(rozdelovnik) + rozdelovnik.Length);
                    }
                    frmProgress.LoginOrShowProxyAuthenticationWindow(login, heslo);
                }
            }
        }

        public static bool PripojSeNaProxy(bool defaultC)
        {
            // The null name is only valid with defaultC true, because the three-argument path
            // calls jmeno.IndexOf.
            return PripojSeNaProxy(null, null, false, defaultC, true);
        }

        public static bool PripojSeNaProxy(string jmeno, string heslo, bool ulozitHeslo)
        {
            return PripojSeNaProxy(jmeno, heslo, ulozitHeslo, false, true);
        }

        /// <param name="ulozitHeslo">uložit heslo do souboru?</param>
        /// <param name="defaultC">Použít Windows login (default credentials?) - ignoruje parametry jmeno/heslo. Např při zadání do formuláře na něco kliknu a podesáte se kliknu ulož.</param>
        public static bool PripojSeNaProxy(string jmeno, string heslo, bool ulozitHeslo,bool defaultC,bool zobrazEx)
        {
            // Unlike getHttpClientChannel, this registers no channel, so at least one must already
            // be registered.
            System.Runtime.Remoting.Channels.Http.HttpClientChannel nastaveniProxy = null;

            if (System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels[0] is System.Runtime.Remoting.Channels.Http.HttpClientChannel)
            {
                nastaveniProxy = (System.Runtime.Remoting.Channels.Http.HttpClientChannel)System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels[0];
            }
            else
            {
                System.Runtime.Remoting.Channels.Http.HttpChannel kanal = (System.Runtime.Remoting.Channels.Http.HttpChannel)System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels[0];
                #pragma warning disable 0618
                nastaveniProxy = (System.Runtime.Remoting.Channels.Http.HttpClientChannel)typeof(System.Runtime.Remoting.Channels.Http.HttpChannel).GetField("_clientChannel",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(kanal);
                #pragma warning restore 0618
            }

            // The channel's private _proxyObject field is replaced with the WebProxy built below.
            System.Reflection.FieldInfo proxyObject = typeof(System.Runtime.Remoting.Channels.Http.HttpClientChannel).
            GetField("_proxyObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            // Host and port come from the system default proxy address, so such an address must
            // exist.
            WebProxy _proxyObjectHodnota = new WebProxy(System.Net.WebProxy.GetDefaultProxy().Address.Host, System.Net.WebProxy.GetDefaultProxy().Address.Port);
            if (defaultC) 
            {
                _proxyObjectHodnota.Credentials = CredentialCache.DefaultCredentials;
            }
            else
            {
                if (jmeno.IndexOf("\\") == -1)
                {
                    _proxyObjectHodnota.Credentials = new NetworkCredential(jmeno, heslo);
                }
                else
                {
                    string domena = jmeno.Substring(0, jmeno.IndexOf("\\"));
                    string uzivatel = jmeno.Substring(jmeno.IndexOf("\\") + 1);
                    _proxyObjectHodnota.Credentials = new NetworkCredential(uzivatel, heslo, domena);
                }
            }

            proxyObject.SetValue(nastaveniProxy, _proxyObjectHodnota);

            if (ulozitHeslo)
            {
                // Stored as name, separator, password. A login containing the separator would
                // split wrongly when read back, while a password containing it survives.
                ulozHesloDoSouboru(jmeno + rozdelovnik + heslo);
            }
            
            // The result comes from a fresh probe, so it is false only if the proxy answers 407
            // again.
            return jeToPruchozi(zobrazEx);
        }


        private static string rozdelovnik = "<<<<>>>>";

        #region ULOZENI HESLA DO SOUBORU
        private static String getCestuKUlozeni()
        {
            // The file sits in the current user's local application data folder.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\tempinf.log";
        }

        private static void ulozHesloDoSouboru(String coUlozit)
        {
            // FileMode.Create truncates any earlier file before the new bytes are written.
            System.IO.FileStream fs = new System.IO.FileStream(getCestuKUlozeni(), System.IO.FileMode.Create, System.IO.FileAccess.Write);
            try
            {
                // DPAPI with CurrentUser scope lets only the same Windows user unprotect the data.
                // Errors are swallowed, which can leave the truncated file empty.
                byte[] heslo = System.Security.Cryptography.ProtectedData.Protect(
                    System.Text.Encoding.UTF8.GetBytes(coUlozit), null,
                    System.Security.Cryptography.DataProtectionScope.CurrentUser);
                fs.Write(heslo, 0, heslo.Length);
            }
            catch (Exception ex)
            {
                string Str = ex.Message;
            }
            finally
            {
                fs.Close();
            }
        }

        private static string vratHesloZeSouboru()
        {
            String heslo = null;

            if (System.IO.File.Exists(getCestuKUlozeni()))
            {
                System.IO.FileStream fs = new System.IO.FileStream(getCestuKUlozeni(), System.IO.FileMode.Open, System.IO.FileAccess.Read);

                try
                {
                    Byte[] fsb = new Byte[fs.Length];
                    // A single Read is expected to fill the whole buffer.
                    fs.Read(fsb, 0, fsb.Length);
                    try
                    {
                        heslo = System.Text.Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect(
                            fsb, null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        // When DPAPI rejects the bytes, they are read as Default-encoded Base64
                        // text and decrypted with the "proxy" key.
                        CopyCipher sifra = new CopyCipher("proxy");
                        heslo = sifra.Decrypt(System.Text.Encoding.Default.GetString(fsb, 0, fsb.Length));
                    }
                }
                catch (Exception ex)
                {
                    string Str = ex.Message;
                }
                finally
                {
                    fs.Close();
                }
            }

            // Null when the file is missing or reading fails, because every exception above is
            // swallowed.
            return heslo;
        }
        #endregion


        /// <summary>
        /// Checks e itself and then its direct inner exception; an inner WebException takes
        /// precedence. Both a "407" in the message and a Proxy-Authenticate response header are
        /// required.
        /// </summary>
        public static bool JeToChyba407(Exception e)
        {
            bool jeTo407 = false;

            System.Net.WebException webEx = null;
            if (e is System.Net.WebException)
            {
                webEx = (System.Net.WebException)e;
            }
            if (e.InnerException != null && e.InnerException is System.Net.WebException)
            {
                webEx = (System.Net.WebException)e.InnerException;
            }
            if (webEx != null && webEx.Message.IndexOf("407") != -1 
                && webEx.Response.Headers["Proxy-Authenticate"] != null)
            {
                jeTo407 = true;
            }
            return jeTo407;
        }
    }
}
