using System.Data;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Proxy pripojeni na remoting
    /// </summary>
    public class ClientServerProxyRemoting : IClientServerProxy
    {
        /// <summary>
        /// Primy odkaz na remoting proxy object.
        /// </summary>
        private readonly cServerAgent remotingProxy;

        /// <summary>
        /// Vytvori novou proxy instanci
        /// </summary>
        /// <param name="remoting">Remoting proxy</param>
        public ClientServerProxyRemoting(cServerAgent remoting)
        {
            // The proxy is stored without a null check, so a null argument only fails on the first
            // forwarded call.
            remotingProxy = remoting;
        }

        #region Implementation of IClientServerProxy

        /// <summary>
        /// Vrati seznam pozadovanych souboru (nazvy souboru)
        /// </summary>
        public DataTable VratSeznamPotrebnychSouboru()
        {
            // Each member forwards unchanged to the remoting object, so results and exceptions
            // come straight from the server call.
            return remotingProxy.VratSeznamPotrebnychSouboru();
        }

        /// <summary>
        /// Vrati seznam pozadovanych souboru dle specialni slozky a verze -
        /// soubory, ktere by meli byt v dane specialni slozce -> treba doplnit v klientovi
        /// </summary>
        /// <param name="specialFolder">nazev spec. slozky</param>
        /// <param name="verze">jaka verze aplikace to je</param>
        public DataTable VratSeznamPotrebnychSouboru(string specialFolder, string verze)
        {
            // Overloads map one-to-one onto same-named remoting overloads, unlike the WCF proxy,
            // which needs distinct operation names.
            return remotingProxy.VratSeznamPotrebnychSouboru(specialFolder, verze);
        }

        /// <summary>
        /// Vrati kompletni soubor pozadovany soubor
        /// </summary>
        public cFileInfo NavalSoubor(string fileName, string hash)
        {
            return remotingProxy.NavalSoubor(fileName, hash);
        }

        /// <summary>
        /// Vrati kompletni soubor pozadovany soubor bez hashe
        /// </summary>
        public cFileInfo NavalSoubor(string fileName)
        {
            return remotingProxy.NavalSoubor(fileName);
        }

        /// <summary>
        /// Vrati kompletni soubor pozadovany soubor a zkomprimovany
        /// </summary>
        public cFileInfo NavalSoubor(string fileName, string hash, bool comprese)
        {
            return remotingProxy.NavalSoubor(fileName, hash, comprese);
        }

        /// <summary>
        /// Vrati nastaveni pro pozadovaneho klienta
        /// </summary>
        public DataTable ZmenNastaveniKlienta()
        {
            return remotingProxy.ZmenNastaveniKlienta();
        }

        /// <summary>
        /// test na dostupnost serveru
        /// </summary>
        public int Ping()
        {
            // The returned number is passed through as is; nothing here interprets it.
            return remotingProxy.Ping();
        }
        #endregion
    }
}
