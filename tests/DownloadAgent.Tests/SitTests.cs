using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CYVETO.DownloadAgent;
using Xunit;

namespace CYVETO.DownloadAgent.Tests
{
    public class SitTests
    {
        internal static int volnyPort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static WebException odpovedServeru(int status)
        {
            string adresa = "http://127.0.0.1:" + volnyPort() + "/";
            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(adresa);
                server.Start();
                Task odpoved = server.GetContextAsync().ContinueWith(t =>
                {
                    HttpListenerResponse r = t.Result.Response;
                    r.StatusCode = status;
                    if (status == 407)
                    {
                        r.AddHeader("Proxy-Authenticate", "Basic realm=\"proxy\"");
                    }
                    r.Close();
                });

                HttpWebRequest pozadavek = (HttpWebRequest)WebRequest.Create(adresa);
                pozadavek.Proxy = null;
                WebException chyba = Assert.Throws<WebException>(() => pozadavek.GetResponse().Close());
                odpoved.Wait(5000);
                return chyba;
            }
        }

        [Fact]
        public void JeToChyba407_PoznaPozadavekNaPrihlaseniKProxy()
        {
            WebException chyba407 = odpovedServeru(407);
            Assert.True(NetKredence.JeToChyba407(chyba407));
            // chyba proxy muze prijit i jako vnitrni vyjimka
            Assert.True(NetKredence.JeToChyba407(new System.Runtime.Remoting.RemotingException("chyba kanalu", chyba407)));
            Assert.False(NetKredence.JeToChyba407(odpovedServeru(404)));
        }
    }
}
