namespace SolvoRo.Communication
{
    /// <summary>
    /// Lista dei possibili codici di risposta.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Errore generico.
        /// </summary>
        GenericError = 0,

        /// <summary>
        /// Errore di formato.
        /// </summary>
        FormatError = 1,

        /// <summary>
        /// Errore di tipo sconosciuto.
        /// </summary>
        UnknownError = 2,

        /// <summary>
        /// Errore durante l'accesso in lettura o scrittura su strutture dati.
        /// </summary>
        IOError = 3,

        /// <summary>
        /// Il tempo limite presumibile per l'elaborazione e' terminato senza risposta.
        /// </summary>
        TimeoutError = 4,
        
        /// <summary>
        /// Accesso negato a una risorsa.
        /// </summary>
        NoResourceError = 5,
        
        /// <summary>
        /// Invio di una richiesta da parte del dispositivo.
        /// </summary>
        RequestError = 6,
        
        /// <summary>
        /// Risposta dal dispositivo.
        /// </summary>
        ResponseError = 7,

        /// <summary>
        /// Successo dell'operazione.
        /// </summary>
        Success = 8
    }
}
