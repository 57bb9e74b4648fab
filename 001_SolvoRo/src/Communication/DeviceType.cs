namespace SolvoRo.Communication
{
    /// <summary>
    /// Tipo di dispositivo firmato.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Monotemperatura.
        /// </summary>
        Monotemperatura,

        /// <summary>
        /// Tavola calda secondo tipo S2 (termostato).
        /// </summary>
        TavolaCalda_TermostatoSecondaZona_S2,
        
        /// <summary>
        /// Tavola calda secondo tipo S2 (monitor).
        /// </summary>
        TavolaCalda_MonitorSecondaZona_S2,

        /// <summary>
        /// Tavola calda secondo tipo S3 (termostato).
        /// </summary>
        TavolaCalda_TermostatoSecondaZona_S3,

        /// <summary>
        /// Tavola calda secondo tipo S3 (monitor).
        /// </summary>
        TavolaCalda_MonitorSecondaZona_S3,

        /// <summary>
        /// Clima con Set-RH.
        /// </summary>
        Clima_SetRh,

        /// <summary>
        /// Clima senza Set-RH.
        /// </summary>
        Clima_NoSetRh,

        /// <summary>
        /// Bacchus.
        /// </summary>
        Bacchus_Mono_S2,

        /// <summary>
        /// Bacchus S3 Mono.
        /// </summary>
        Bacchus_Mono_S3,

        /// <summary>
        /// Bacchus.
        /// </summary>
        Bacchus_Multi_S2,

        /// <summary>
        /// Bacchus S3 Multi.
        /// </summary>
        Bacchus_Multi_S3,

        /// <summary>
        /// Monotemperatura con doppio evaporatore.
        /// </summary>
        Monotemperatura_DoppioEvaporatore,

        /// <summary>
        /// Pharma.
        /// </summary>
        Pharma,

        /// <summary>
        /// Sconosciuto.
        /// </summary>
        Unknown
    }
}
