/*
 * Holds the values that one zone row displays. Every property except DetailImage is a plain
 * settable value, filled in by whoever builds the list. The class raises no change notifications,
 * so changes made to an item after it is built are not pushed to views bound to it.
 */
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Models
{
    /// <summary>
    /// One zone row of the zones overview and the zone detail page.
    /// </summary>
    public class ZoneListItem
    {
        public int NodeID { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string AirQuality { get; set; }
        public Color AirQualityColor { get; set; }
        public ImageSource AirQualityStatusImage { get; set; }
        public ImageSource ZoneImage { get; set; }
        /// <summary>
        /// Creates a new file image source on each read, so every row shows the same grey arrow.
        /// </summary>
        public ImageSource DetailImage => ImageSource.FromFile("arrow_grey.png");
        public ControlStatus ZoneStatus { get; set; }
        public ControlLevel ZoneMode { get; set; }
        public string ZoneModeText { get; set; }
        public bool IsCo2Node { get; set; }
        public bool IsRHNode { get; set; }
        public decimal Co2Value { get; set; }
        public decimal RHValue { get; set; }
        public decimal Temperature { get; set; }
        public int CurrentExhaust { get; set; }
        public int FlowRate { get; set; }
        public bool IsZoneActive { get; set; }
    }
}
