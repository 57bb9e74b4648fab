namespace SolvoRo.Communication
{
    /// <summary>
    /// Device state, as the realtime value DVS_CTR reports it.
    /// The code only tells Off from any other value (Device.UpdateDeviceDateTimeAndColdRoomValues: IsOn when DVS_CTR is missing or not Off),
    /// so Off is 0 and every non-zero state means on.
    /// </summary>
    public enum DeviceState
    {
        /// <summary>
        /// Device switched off.
        /// </summary>
        Off = 0
    }
}
