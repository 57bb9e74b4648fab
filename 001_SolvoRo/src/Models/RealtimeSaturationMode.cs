namespace SolvoRo.Models
{
    /// <summary>
    /// Enumerazione dei tipi di saturazione.
    /// </summary>
    public enum RealtimeSaturationMode
    {
        /// <summary>
        /// Dati sulle saturazioni non disponibili.
        /// </summary>
        None,
        /// <summary>
        /// Sonda 1, disponibile in [C] e in [C * 0.1].
        /// </summary>
        NTC,
        /// <summary>
        /// Sonda 2, disponibile solo in [C * 0.1].
        /// </summary>
        PT,
        /// <summary>
        /// Sonda umidita', disponibile solo in [H].
        /// </summary>
        Humidity
    }
}
