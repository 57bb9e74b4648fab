namespace SolvoRo.Communication
{
    /// <summary>
    /// Interfaccia per la gestione dei file.
    /// </summary>
    public interface IFileHelper
    {
        /// <summary>
        /// Prende i dati da un file.
        /// </summary>
        /// <param name="filename">Nome del file.</param>
        byte[] GetAssetFileBytes(string filename);

        /// <summary>
        /// Prende i dati da un file.
        /// </summary>
        /// <param name="filename">Nome del file.</param>
        /// <param name="fileExtension">Estensione del file.</param>
        byte[] GetAssetFileBytes(string filename, string fileExtension);

        /// <summary>
        /// Restituisce il percorso per i file di tipo locale o esterno.
        /// </summary>
        string GetStoragePath();

        /// <summary>
        /// Chiedi l'accesso alla memoria dei file.
        /// </summary>
        void RequestStorageAccess();

        /// <summary>
        /// Apri il file Pdf dalla gestione del dispositivo
        /// </summary>
        /// <returns>Ritorna true se il dispositivo riesce a gestire il file</returns>
        /// <param name="filePath">Percorso del file da aprire</param>
        bool OpenPdfFile(string filePath);
    }
}
