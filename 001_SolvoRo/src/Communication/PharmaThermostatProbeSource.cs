namespace SolvoRo.Communication
{
    /// <summary>
    /// Indica la sonda del termostato relativa a un dispositivo celsius 0.1 Pharma.
    /// </summary>
    public enum PharmaThermostatProbeSource
    {
        /// <summary>
        /// Temperatura da PT1000 rilevata sull'aria calda del condensatore.
        /// </summary>
        PT1000_T,

        /// <summary>
        /// Temperatura da NTC rilevata al fondo della camera.
        /// </summary>
        NTC,

        /// <summary>
        /// Sorgente sconosciuta.
        /// </summary>
        Unknown
    }
}
