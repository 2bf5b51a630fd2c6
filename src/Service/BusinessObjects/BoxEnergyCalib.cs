using System.ComponentModel;

namespace ZalleDex.Service.BusinessObjects
{
    /// <summary>
    /// Calibration results for two inlet zones and one outlet. Only CalibState is text; every other
    /// field stays a raw integer exactly as read, with no unit conversion applied here.
    /// </summary>
    public class BoxEnergyCalib
    {
        /// <summary>
        /// the calibration state returned as a readable string 
        /// </summary>
        [Description("the calibration state")]
        public string CalibState { get; set; }

        /// <summary>
        /// calibration Pin zone 1 MAX level - D1
        /// </summary>
        [Description("calibration Pin Zone 1 MAX level")]
        public int CalibPinMaxZone1 { get; set; }

        /// <summary>
        /// calibration Pin zone 1 intern level - D2
        /// </summary>
        [Description("calibration Pin Zone 1 Intern level")]
        public int CalibPinInternZone1 { get; set; }

        /// <summary>
        /// calibration Pin zone 1 X level - D3
        /// </summary>
        [Description("calibration Pin Zone 1 X level")]
        public int CalibPinXZone1 { get; set; }

        /// <summary>
        /// calibration Qin zone 1 level - D4
        /// </summary>
        [Description("calibration Qin Zone 1 level")]
        public int CalibQinZone1 { get; set; }

        /// <summary>
        /// calibration Kin zone 1 level - D5
        /// </summary>
        [Description("calibration Kin Zone 1")]
        public int CalibKinZone1 { get; set; }

        /// <summary>
        /// calibration Pin zone 2 MAX level - D6
        /// </summary>
        [Description("calibration Pin Zone 2 MAX level")]
        public int CalibPinMaxZone2 { get; set; }

        /// <summary>
        /// calibration Pin zone 2 intern level - D7
        /// </summary>
        [Description("calibration Pin Zone 2 Intern level")]
        public int CalibPinInternZone2 { get; set; }

        /// <summary>
        /// calibration Pin zone 2 X level - D8
        /// </summary>
        [Description("calibration Pin Zone 2 X level")]
        public int CalibPinXZone2 { get; set; }

        /// <summary>
        /// calibration Qin zone 2 level - D9
        /// </summary>
        [Description("calibration Qin Zone 2 level")]
        public int CalibQinZone2 { get; set; }

        /// <summary>
        /// calibration Kin zone 2 - D10
        /// </summary>
        [Description("calibration Kin Zone 2")]
        public int CalibKinZone2 { get; set; }

        /// <summary>
        /// calibration Pout MAX level - D11
        /// </summary>
        [Description("calibration Pout MAX level")]
        public int CalibPoutMax { get; set; }

        /// <summary>
        /// calibration Pout level - D12
        /// </summary>
        [Description("calibration Pout level")]
        public int CalibPout { get; set; }

        /// <summary>
        /// calibration Qout level - D13
        /// </summary>
        [Description("calibration Qout level")]
        public int CalibQout { get; set; }

        /// <summary>
        /// calibration Kout - D14
        /// </summary>
        [Description("calibration Kout")]
        public int CalibKout { get; set; }
    }
}
