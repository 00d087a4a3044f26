using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using CYVETO.DownloadAgent;

namespace CYVETO.Wcf
{
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class WcfProxy : ClientBase<IcServerAgent>, IcServerAgent
    {
        public static BasicHttpBinding GetBasicHttpBinding(Protokol protokol, cAgentSettings settings)
        {
            var binding = new BasicHttpBinding((protokol == Protokol.http) ? BasicHttpSecurityMode.None : BasicHttpSecurityMode.Transport)
            {
                CloseTimeout = new TimeSpan(10, 0, 0),
                OpenTimeout = new TimeSpan(10, 0, 0),
                ReceiveTimeout = new TimeSpan(10, 0, 0),
                SendTimeout = new TimeSpan(10, 0, 0),

                MaxBufferPoolSize = 5242880,
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = 2147483647
            };

            if (settings.NeProxy)
            {
                binding.BypassProxyOnLocal = true;
                binding.UseDefaultWebProxy = false;
            }

            binding.ReaderQuotas = getQuotas();

            return binding;
        }

        public static NetTcpBinding GetNetTcpBinding()
        {

            var binding = new NetTcpBinding(SecurityMode.None)
            {
                CloseTimeout = new TimeSpan(10, 0, 0),
                OpenTimeout = new TimeSpan(10, 0, 0),
                ReceiveTimeout = new TimeSpan(10, 0, 0),
                SendTimeout = new TimeSpan(10, 0, 0),
                MaxBufferPoolSize = int.MaxValue,

                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = 2147483647,
                ReaderQuotas = getQuotas(),
                ReliableSession = new OptionalReliableSession
                {
                    Enabled = false,
                    InactivityTimeout = TimeSpan.FromHours(10),
                },
                Security = new NetTcpSecurity
                 {
                     Mode = SecurityMode.None,
                     Message = new MessageSecurityOverTcp { ClientCredentialType = MessageCredentialType.None },
                     Transport = new TcpTransportSecurity { ClientCredentialType = TcpClientCredentialType.None, ProtectionLevel = System.Net.Security.ProtectionLevel.None }
                 }
            };

            return binding;
        }

        private static XmlDictionaryReaderQuotas getQuotas()
        {
            return new XmlDictionaryReaderQuotas
            {
                MaxDepth = int.MaxValue,
                MaxStringContentLength = int.MaxValue,
                MaxArrayLength = int.MaxValue,
                MaxBytesPerRead = int.MaxValue,
                MaxNameTableCharCount = int.MaxValue
            };
        }


        public WcfProxy()
        {
        }

        public WcfProxy(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public WcfProxy(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public WcfProxy(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public WcfProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public System.Data.DataTable VratSeznamPotrebnychSouboru()
        {
            return base.Channel.VratSeznamPotrebnychSouboru();
        }

        public System.Data.DataTable VratSeznamPotrebnychSouboruDleSpecSlozky(string specialFolder)
        {
            return base.Channel.VratSeznamPotrebnychSouboruDleSpecSlozky(specialFolder);
        }

        public System.Data.DataTable VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze(string specialFolder, string verze)
        {
            return base.Channel.VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze(specialFolder, verze);
        }

        public CYVETO.DownloadAgent.cFileInfo VratHashVerze(string fileName)
        {
            return base.Channel.VratHashVerze(fileName);
        }

        public CYVETO.DownloadAgent.cFileInfo NavalSoubor(string fileName)
        {
            return base.Channel.NavalSoubor(fileName);
        }

        public CYVETO.DownloadAgent.cFileInfo NavalSouborDleJmenaAHashe(string fileName, string hash)
        {
            return base.Channel.NavalSouborDleJmenaAHashe(fileName, hash);
        }

        public CYVETO.DownloadAgent.cFileInfo NavalSouborDleJmenaHasheAComprese(string fileName, string hash, bool compree)
        {
            return base.Channel.NavalSouborDleJmenaHasheAComprese(fileName, hash, compree);
        }

        public System.Data.DataTable ZmenNastaveniKlienta()
        {
            return base.Channel.ZmenNastaveniKlienta();
        }

        public int Ping()
        {
            return base.Channel.Ping();
        }
    }
}
