namespace SolvoRo
{
    /// <summary>
    /// Interfaccia per aprire le impostazioni di sistema per connettersi tramite wifi
    /// </summary>
    public interface IWifiSettingsOpener
    {
        /// <summary>
        /// Apre le impostazioni di sistema per configurare la connessione tramite wifi
        /// </summary>
        void OpenWifiSettings();
    }
}
