using System;
using System.Data;
using System.ServiceModel;
using System.Windows;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Operace přístupné pro WebClienta pro WCF
    /// </summary>
    [ServiceContract]
    public interface IcServerAgent
    {
        /// <summary>
        /// Vrati DataSet o struktuře 
        ///<para>Na serveri se zjisti cesta k DLL pro ZIP klienta</para>
        ///<para>DataTable SeznamPotrebnychSouboru: name, hash</para>
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "VratSeznamPotrebnychSouboru")]
        DataTable VratSeznamPotrebnychSouboru();

        /// <summary>
        /// Vrati DataSet o struktuře 
        ///<para>Na serveri se zjisti cesta k DLL pro ZIP klienta a podslozkami</para>
        ///<para>DataTable SeznamPotrebnychSouboru: name, hash</para>
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "VratSeznamPotrebnychSouboruDleSpecSlozky")]
        DataTable VratSeznamPotrebnychSouboru(string specialFolder);

        /// <summary>
        /// Vrati DataSet o struktuře 
        ///<para>Na serveri se zjisti cesta k DLL pro ZIP klienta, podslozkami a poslednimi verzemi tohoto adresare, jakozto i jeho podadresaru</para>
        ///<para>DataTable SeznamPotrebnychSouboru: name, hash</para>
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze")]
        DataTable VratSeznamPotrebnychSouboru(string specialFolder, string verze);

        /// <summary>
        /// Vrati v 64bitu Hash verze souboru tak jak je ulozen v programu
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [OperationContract]
        cFileInfo VratHashVerze(string fileName);

        /// <summary>
        /// Slouzi pro navaleni jednoho souboru a vraceni pole bytu
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>jedno pole bytu</returns>
        [OperationContract(Name = "NavalSoubor")]
        cFileInfo NavalSoubor(string fileName);

        /// <summary>
        /// Slouzi pro navaleni jednoho souboru a vraceni pole bytu
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>jedno pole bytu</returns>
        [OperationContract(Name = "NavalSouborDleJmenaAHashe")]
        cFileInfo NavalSoubor(string fileName, string hash);

        /// <summary>
        /// Slouzi pro navaleni jednoho souboru a vraceni pole bytu
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>jedno pole bytu</returns>
        [OperationContract(Name = "NavalSouborDleJmenaHasheAComprese")]
        cFileInfo NavalSoubor(string fileName, string hash, bool comprese);

        /// <summary>
        /// Vrati DataSet o struktuře 
        ///<para>SeznamPotrebnychSouboru: name, hash</para>
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "ZmenNastaveniKlienta")]
        DataTable ZmenNastaveniKlienta();

        #region Follow Me - jednoduchy ping, slouzi pro detekci spusteni aplikace
        /// <summary>
        /// Pouze zkouska, jednoduchy ping bez jakehokoliv vyznamu, slouzi pro detekci spusteni aplikace
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        int Ping();
        #endregion
    }

    /// <summary>
    /// Client-side counterpart of IcServerAgent, without the WCF attributes. Implementations may
    /// use different transports behind the same calls.
    /// </summary>
    public interface IClientServerProxy
    {
        /// <summary>
        /// Vyžádá si datatable se seznamem souboru od serveru 
        /// </summary>
        /// <returns></returns>
        DataTable VratSeznamPotrebnychSouboru();

        /// <summary>
        /// Vyžádá si datatable se seznamem souboru od serveru 
        /// </summary>
        /// <returns></returns>
        DataTable VratSeznamPotrebnychSouboru(string specialFolder, string verze);
        /// <summary>
        /// Slouzi pro navaleni jednoho souboru a vraceni pole bytu
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>jedno pole bytu</returns>
        cFileInfo NavalSoubor(string fileName, string hash);

        /// <summary>
        /// Overload with file name only; the server resolves the version.
        /// </summary>
        cFileInfo NavalSoubor(string fileName);

        /// <summary>
        /// Slouzi pro navaleni jednoho souboru a vraceni pole bytu
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>jedno pole bytu</returns>
        cFileInfo NavalSoubor(string fileName, string hash, bool comprese);


        /// <summary>
        /// Vyžádá si datatable se seznamem souboru od serveru 
        /// </summary>
        /// <returns></returns>
        DataTable ZmenNastaveniKlienta();

        #region Follow Me - jednoduchy ping, slouzi pro detekci spusteni aplikace
        /// <summary>
        /// Pouze zkouska, jednoduchy ping bez jakehokoliv vyznamu
        /// </summary>
        /// <returns></returns>
        int Ping();
        #endregion
    }

    /// <summary>
    /// Callbacks the download logic uses to drive a progress window, whatever UI technology is
    /// used.
    /// </summary>
    public interface IDownloadProgressWindow
    {
        void SetText(string text);
        void SetMainText(string text);
        void SetMoveAndStart();
        /// <summary>
        /// The max value sets the range of later NastavPozici positions; justPreInit prepares the
        /// window before the total is known.
        /// </summary>
        void InicializeDownload(int max, bool justPreInit);
        void SetNormalState();
        void NastavPozici(int pozice);
        /// <summary>
        /// Nastavi hodnotu druhakratem v pripade, že je přihlašovací jméno nebo heslo neplatné
        /// </summary>
        void LoginOrShowProxyAuthenticationWindow(string userName, string password);
        /// <summary>
        /// A vrati vysledek ukonceni Dialogu
        /// </summary>
        bool ShowSettingsWindowWinForms(cAgentSettings settings, Exception e);
    }

    /// <summary>
    /// Lower-case names let the value be parsed from, or written as, plain configuration text.
    /// </summary>
    public enum Protokol { http, tcp, https}

    /// <summary>
    /// Lets Utils reach the main window for message-box ownership and the taskbar overlay without
    /// referencing the concrete window type.
    /// </summary>
    public interface IMainWPFControl
    {
        Window MainWPFWindow { get; }
    }
}
