namespace CYVETO.Wcf {
    
    
    /// <summary>
    /// Operace přístupné pro WebClienta pro WCF
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="IcServerAgent")]
    public interface IcServerAgent {
        
        
        /// <summary>
        /// Vrati DataSet o struktuře 
        ///<para>Na serveri se zjisti cesta k DLL pro ZIP klienta</para>
        ///<para>DataTable SeznamPotrebnychSouboru: name, hash</para>
        /// </summary>
        /// <returns></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IcServerAgent/VratSeznamPotrebnychSouboru", ReplyAction="http://tempuri.org/IcServerAgent/VratSeznamPotrebnychSouboruResponse")]
        System.Data.DataTable VratSeznamPotrebnychSouboru();
        
        /// <summary>
        /// Vrati DataSet o struktuře 
        ///<para>Na serveri se zjisti cesta k DLL pro ZIP klienta a podslozkami</para>
        ///<para>DataTable SeznamPotrebnychSouboru: name, hash</para>
        /// </summary>
        /// <returns></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IcServerAgent/VratSeznamPotrebnychSouboruDleSpecSlozky", ReplyAction="http://tempuri.org/IcServerAgent/VratSeznamPotrebnychSouboruDleSpecSlozkyResponse")]
        System.Data.DataTable VratSeznamPotrebnychSouboruDleSpecSlozky(string specialFolder);
        
        /// <summary>
        /// Vrati DataSet o struktuře 
        ///<para>Na serveri se zjisti cesta k DLL pro ZIP klienta, podslozkami a poslednimi verzemi tohoto adresare, jakozto i jeho podadresaru</para>
        ///<para>DataTable SeznamPotrebnychSouboru: name, hash</para>
        /// </summary>
        /// <returns></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IcServerAgent/VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze", ReplyAction="http://tempuri.org/IcServerAgent/VratSeznamPotrebnychSouboruDleSpecSlozkyAVerzeResponse")]
        System.Data.DataTable VratSeznamPotrebnychSouboruDleSpecSlozkyAVerze(string specialFolder, string verze);
        
        /// <summary>
        /// Vrati v 64bitu Hash verze souboru tak jak je ulozen v programu
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IcServerAgent/VratHashVerze", ReplyAction="http://tempuri.org/IcServerAgent/VratHashVerzeResponse")]
        CYVETO.DownloadAgent.cFileInfo VratHashVerze(string fileName);
        
        /// <summary>
        /// Slouzi pro navaleni jednoho souboru a vraceni pole bytu
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>jedno pole bytu</returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IcServerAgent/NavalSoubor", ReplyAction="http://tempuri.org/IcServerAgent/NavalSouborResponse")]
        CYVETO.DownloadAgent.cFileInfo NavalSoubor(string fileName);
        
        /// <summary>
        /// Slouzi pro navaleni jednoho souboru a vraceni pole bytu
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>jedno pole bytu</returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IcServerAgent/NavalSouborDleJmenaAHashe", ReplyAction="http://tempuri.org/IcServerAgent/NavalSouborDleJmenaAHasheResponse")]
        CYVETO.DownloadAgent.cFileInfo NavalSouborDleJmenaAHashe(string fileName, string hash);
        
        /// <summary>
        /// Slouzi pro navaleni jednoho souboru a vraceni pole bytu
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>jedno pole bytu</returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IcServerAgent/NavalSouborDleJmenaHasheAComprese", ReplyAction="http://tempuri.org/IcServerAgent/NavalSouborDleJmenaHasheACompreseResponse")]
        CYVETO.DownloadAgent.cFileInfo NavalSouborDleJmenaHasheAComprese(string fileName, string hash, bool comprese);
        
        /// <summary>
        /// Vrati DataSet o struktuře 
        ///<para>SeznamPotrebnychSouboru: name, hash</para>
        /// </summary>
        /// <returns></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IcServerAgent/ZmenNastaveniKlienta", ReplyAction="http://tempuri.org/IcServerAgent/ZmenNastaveniKlientaResponse")]
        System.Data.DataTable ZmenNastaveniKlienta();
        
        /// <summary>
        /// Pouze zkouska, jednoduchy ping bez jakehokoliv vyznamu
        /// </summary>
        /// <returns></returns>
        [System.ServiceModel.OperationContractAttribute()]
        int Ping();
    }
}
