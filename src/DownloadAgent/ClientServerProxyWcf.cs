using System.Data;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Proxy pripojeni na wcf
    /// </summary>
    public class ClientServerProxyWcf : IClientServerProxy
    {
        /// <summary>
        /// Primy odkaz na wcf proxy object.
        /// </summary>
        private readonly CYVETO.Wcf.WcfProxy wcfProxy;

        /// <summary>
        /// Vytvori novou proxy instanci
        /// </summary>
        /// <param name="wcf">WCF proxy</param>
        public ClientServerProxyWcf(CYVETO.Wcf.WcfProxy wcf)
        {
            // The proxy is stored without a null check, so a null argument only fails on the first
            // forwarded call.
            wcfProxy = wcf;
        }

        #region Implementation of IClientServerProxy

        /// <summary>
        /// Vrati seznam pozadovanych souboru (nazvy souboru)
        /// </summary>
        public DataTable VratSeznamPotrebnychSouboru()
        {
            return wcfProxy.VratSeznamPotrebnychSouboru();
        }

        /// <summary>
        /// Vrati seznam pozadovanych souboru dle specialni slozky a verze -
        /// soubory, ktere by meli byt v dane specialni slozce -> treba doplnit v klientovi
        /// </summary>
        /// <param name="specialFolder">nazev spec. slozky</param>
        /// <param name="verze">jaka verze aplikace to je</param>
        public DataTable VratSeznamPotrebnychSouboru(string specialFolder, string verze)
        {
            // WCF operation names must be unique within a contract, so each overload maps to a
            // distinctly named operation; keep this mapping aligned when adding overloads.
            return wcfProxy.VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze(specialFolder, verze);
        }

        /// <summary>
        /// Vrati kompletni soubor pozadovany soubor
        /// </summary>
        public cFileInfo NavalSoubor(string fileName, string hash)
        {
            // The two-argument overload maps to the name-and-hash operation.
            return wcfProxy.NavalSouborDleJmenaAHashe(fileName, hash);
        }

        /// <summary>
        /// Vrati kompletni soubor pozadovany soubor bez hashe
        /// </summary>
        public cFileInfo NavalSoubor(string fileName)
        {
            // The single-argument form keeps the plain name, since it is the only operation with
            // that name.
            return wcfProxy.NavalSoubor(fileName);
        }

        /// <summary>
        /// Vrati kompletni soubor pozadovany soubor a zkomprimovany
        /// </summary>
        public cFileInfo NavalSoubor(string fileName, string hash, bool comprese)
        {
            // The three-argument overload maps to the name, hash and compression operation.
            return wcfProxy.NavalSouborDleJmenaHasheAComprese(fileName, hash, comprese);
        }

        /// <summary>
        /// Vrati nastaveni pro pozadovaneho klienta
        /// </summary>
        public DataTable ZmenNastaveniKlienta()
        {
            return wcfProxy.ZmenNastaveniKlienta();
        }

        /// <summary>
        /// test na dostupnost serveru
        /// </summary>
        public int Ping()
        {
            return wcfProxy.Ping();
        }
        #endregion
    }
}
