using System.ComponentModel;

namespace ZalleDex.Service.BusinessObjects
{
    /// <summary>
    /// Holds one reading of the unit's energy state; every temperature is an integer in hundredths
    /// of a degree, so 2150 means 21.50 °C. The D numbers map each field to its data position, and
    /// D9 to D11 have no field here.
    /// </summary>
    public class BoxEnergyInfo
    {
        /// <summary>
        /// ODA temperature (Outdoor Air) in .01 °C - D1
        /// </summary>
        [Description("ODA temperature in .01°C")]
        public int TempODA { get; set; }

        /// <summary>
        /// SUP temperature (Supply Air) in .01 °C - D2
        /// </summary>
        [Description("SUP temperature in .01°C")]
        public int TempSUP { get; set; }

        /// <summary>
        /// ETA temperature (Remove Air) in .01 °C - D3
        /// </summary>
        [Description("ETA temperature in .01°C")]
        public int TempETA { get; set; }

        /// <summary>
        /// EHA temperature (Extract Air) in .01 °C - D4
        /// </summary>
        [Description("EHA temperature in .01°C")]
        public int TempEHA { get; set; }

        /// <summary>
        /// Bypass valve position in % - D5
        /// </summary>
        [Description("Bypass valve position in % ")]
        public int BypassStatus { get; set; }

        /// <summary>
        /// TRUE: frost protection active, FALSE: not active - D6
        /// </summary>
        [Description("Frost protection active or not")]
        public bool FrostProtState { get; set; }

        /// <summary>
        /// Frost protection pressure reduction factor - D7
        /// </summary>
        [Description("Frost protection pressure reduction factor")]
        public int FrostProtPressReduct { get; set; }

        /// <summary>
        /// Frost protection heater level - D8
        /// </summary>
        [Description("Frost protection heater level ")]
        public int FrostProtHeaterLevel { get; set; }

        /// <summary>
        /// Filter remaining time in days - D12
        /// </summary>
        [Description("Filter remaining time in days")]
        public int FilterRemainingTime { get; set; }
    }
}
