namespace SolvoRo.Communication
{
    /// <summary>
    /// Interfaccia per la gestione del wifi attivo
    /// </summary>
    public interface IWifiInfoGetter
    {
        /// <summary>
        /// Ritorna l'SSID del dispositivo al quale siamo connessi
        /// </summary>
        /// <returns>SSID preso dal dispositivo</returns>
        string GetSSID();
        /// <summary>
        /// Ritorna il mac address del dispositivo al quale siamo connessi
        /// </summary>
        /// <returns>Mac presa dal dispositivo</returns>
        string GetMacAddress();
    }
}
