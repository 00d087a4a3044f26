using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceModel;
using CYVETO.DownloadAgent;
using CYVETO.Wcf;
using Xunit;

namespace CYVETO.DownloadAgent.Tests
{
    public class PrenosTests
    {
        [Fact]
        public void Ping_PresRemotingTcp()
        {
            int port = SitTests.volnyPort();
            TcpChannel kanal = new TcpChannel(new Hashtable() { { "port", port }, { "bindTo", "127.0.0.1" } }, null, null);
            ChannelServices.RegisterChannel(kanal, false);
            try
            {
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(cServerAgent), "CYVETO_CYVETOAgent_DownloadAgent_cServerAgent.rem", WellKnownObjectMode.SingleCall);
                cServerAgent serverAgent = (cServerAgent)Activator.GetObject(typeof(cServerAgent), "tcp://127.0.0.1:" + port + "/CYVETO_CYVETOAgent_DownloadAgent_cServerAgent.rem");

                Assert.True(RemotingServices.IsTransparentProxy(serverAgent));
                Assert.Equal(1, new ClientServerProxyRemoting(serverAgent).Ping());
            }
            finally
            {
                ChannelServices.UnregisterChannel(kanal);
            }
        }

        [Fact]
        public void Ping_PresWcf()
        {
            Uri adresa = new Uri("http://127.0.0.1:" + SitTests.volnyPort() + "/DownloadAgent/BasicAgentEndpoint");
            ServiceHost host = new ServiceHost(typeof(cServerAgent));
            host.AddServiceEndpoint(typeof(CYVETO.DownloadAgent.IcServerAgent), new BasicHttpBinding(), adresa);
            host.Open();
            try
            {
                WcfProxy wcfProxy = new WcfProxy(new BasicHttpBinding(), new EndpointAddress(adresa));

                Assert.Equal(1, new ClientServerProxyWcf(wcfProxy).Ping());
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void MoveAndStart_NahradiAgentaASpustiHo()
        {
            string adresar = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(adresar);
            // novou verzi agenta zastupuje kopie MoveAndStart.exe: spustena bez parametru vypise navod na chybovy vystup
            byte[] novaVerze = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MoveAndStart.exe"));
            File.WriteAllBytes(Path.Combine(adresar, "CYVETOAgent.ex_"), novaVerze);
            File.WriteAllText(Path.Combine(adresar, "CYVETOAgent.exe"), "stara verze");

            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MoveAndStart.exe"), "/S:CYVETOAgent.ex_ /T:CYVETOAgent.exe");
            psi.WorkingDirectory = adresar;
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            Process moveAndStart = Process.Start(psi);
            // chybovy vystup zdedi i spusteny agent, ReadToEnd skonci az s nim
            string vystup = moveAndStart.StandardError.ReadToEnd();
            moveAndStart.WaitForExit();

            Assert.Equal(0, moveAndStart.ExitCode);
            Assert.False(File.Exists(Path.Combine(adresar, "CYVETOAgent.ex_")));
            Assert.Equal(novaVerze, File.ReadAllBytes(Path.Combine(adresar, "CYVETOAgent.exe")));
            Assert.Contains("MoveAndStart.exe /S:", vystup);
        }
    }
}
