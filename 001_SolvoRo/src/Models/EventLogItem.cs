/*
 * Describes one event read from a device, with optional temperature, start and end times, and a
 * defrost flag. Missing times show as empty text, and a missing end time marks the event as still
 * occurring.
 */
using System;
using System.Linq;

namespace SolvoRo.Models
{
    /// <summary>
    /// Model class for events retrieved from device.
    /// </summary>
    public class EventLogItem
    {
        #region properties

        public string Description { get; set; }
        public Single? Temperature { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public bool IsDefrost { get; set; }

        public string StartTimeString
        {
            get
            {
                if (this.StartTime.HasValue)
                {
                    // In this custom format "/" and ":" stand for the current culture's date and
                    // time separators, so the text can differ between cultures, while the hyphens
                    // are copied literally.
                    return this.StartTime.Value.ToString("dd-MM-yyyy / HH:mm");
                }
                else
                {
                    return "";
                }
            }
        }

        public string EndTimeString
        {
            get
            {
                if (this.EndTime.HasValue)
                {
                    return this.EndTime.Value.ToString("dd-MM-yyyy / HH:mm");
                }
                else
                {
                    return "";
                }
            }
        }

        public bool IsOccurring
        {
            get
            {
                // IsOccurring and HasEnded are exact opposites, both decided only by whether
                // EndTime has a value.
                return !this.EndTime.HasValue;
            }
        }
        public bool HasEnded
        {
            get
            {
                return EndTime.HasValue;
            }
        }

        #endregion
    }
}
