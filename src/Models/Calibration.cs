/*
 * Plain data holder for one zone in a calibration view: the zone's ID and two pressure values,
 * plus the image, texts and active flag shown for it.
 */
using Xamarin.Forms;

namespace ZalleDex.Models
{
    public class Calibration
    {
        #region Properties
        // Pressure:
        public int ZoneID { get; set; }
        public int PressureOut { get; set; }
        public int PressureValve { get; set; } 

        // View:
        public ImageSource ZoneImage { get; set; }
        public string ZoneName { get; set; }
        public string ZoneDetail { get; set; }
        public bool IsZoneActive { get; set; }

        #endregion
    }
}
