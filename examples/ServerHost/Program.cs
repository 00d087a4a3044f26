// Stands in for the application server: it hosts cServerAgent over .NET Remoting and WCF as the
// application server does, so that an agent can be pointed at it. Its output folder, which also
// holds CYVETOAgent.exe, ICSharpCode.SharpZipLib.dll and MoveAndStart.exe, is the folder that
// cServerAgent serves (agentServerConfig.xml and the folders it names go there).
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceModel;
using CYVETO.DownloadAgent;

namespace CYVETO.ServerHost
{
    static class Program
    {
        // ServerHost.exe [port] [jmeno aplikace]: Remoting TCP na portu, Remoting HTTP na portu + 1, WCF na portu + 2
        static void Main(string[] args)
        {
            int port = 8011;
            string jmenoAplikace = "CYVETOAgent";
            foreach (string arg in args)
            {
                int cislo;
                if (int.TryParse(arg, out cislo))
                {
                    port = cislo;
                }
                else
                {
                    jmenoAplikace = arg;
                }
            }

            string jmenoObjektu = "CYVETO_" + jmenoAplikace + "_DownloadAgent_cServerAgent.rem";
            ChannelServices.RegisterChannel(new TcpChannel(port), false);
            ChannelServices.RegisterChannel(new HttpChannel(port + 1), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(cServerAgent), jmenoObjektu, WellKnownObjectMode.SingleCall);

            ServiceHost wcf = new ServiceHost(typeof(cServerAgent), new Uri("http://localhost:" + (port + 2)));
            wcf.AddServiceEndpoint(typeof(IcServerAgent), new BasicHttpBinding(), "DownloadAgent/BasicAgentEndpoint");
            wcf.Open();

            Console.WriteLine("Remoting: tcp://localhost:" + port + "/" + jmenoObjektu);
            Console.WriteLine("Remoting: http://localhost:" + (port + 1) + "/" + jmenoObjektu);
            Console.WriteLine("WCF:      http://localhost:" + (port + 2) + "/DownloadAgent/BasicAgentEndpoint");
            Console.WriteLine("Slouzi soubory ze slozky " + AppDomain.CurrentDomain.BaseDirectory + ". Enter server ukonci.");
            Console.ReadLine();
            wcf.Close();
        }
    }
}
