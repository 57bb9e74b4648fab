namespace SolvoRo.Models
{
    /// <summary>
    /// Model class that holds information regarding a board that is seen by the device.
    /// </summary>
    public class AvailableBoard
    {
        #region properties

        public string Name { get; private set; }
        public int Address { get; private set; }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region properties

        /// <summary>
        /// Fixed list of the two selectable boards. ToString returns Name, so list controls show
        /// the board name.
        /// </summary>
        public static AvailableBoard[] AvailableBoards { get; } = new AvailableBoard[]
        {
            new AvailableBoard() { Name = "Board A", Address = 1 },
            new AvailableBoard() { Name = "Board B", Address = 3 },
        };

        #endregion
    }
}
