namespace SolvoRo.Communication
{
    /// <summary>
    /// Board ids (BOARD ID of the device infos) the code tells apart; see BoardInfos.BoardName.
    /// </summary>
    public enum BoardType
    {
        /// <summary>
        /// ECO4: controller with 4 relays.
        /// </summary>
        ControllerBt = 8,

        /// <summary>
        /// ECO5: controller with 5 relays.
        /// </summary>
        Controller2Outputs = 19,

        /// <summary>
        /// PHARMA controller.
        /// </summary>
        PharmaController = 22
    }
}
