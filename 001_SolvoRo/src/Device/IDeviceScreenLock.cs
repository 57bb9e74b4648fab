namespace SolvoRo
{
    /// <summary>
    /// Interface per mantenere accesa la luce dello schermo del telefono consentendo il salvataggio dei grafici in png
    /// </summary>
    public interface IDeviceScreenLock
    {
        /// <summary>
        /// Disabilita il blocco schermo
        /// </summary>
        void DisableScreenLock();

        /// <summary>
        /// Abilita il blocco schermo
        /// </summary>
        void EnableScreenLock();
    }
}
