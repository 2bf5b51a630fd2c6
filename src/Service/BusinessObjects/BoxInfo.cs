/*
 * Plain data objects for a box's readings, grouped by module: BoxInfo holds one object per module,
 * and each module class is a set of auto-properties whose System.ComponentModel Description
 * attributes carry a readable label and unit that can be read back through reflection or
 * TypeDescriptor. The only logic is the InstallerState setter on BoxGeneral, which turns whatever
 * is assigned into a BoxInstallerState by parsing its ToString() text. Nothing else validates or
 * converts values, so ranges, units and hex formats are kept exactly as the code that fills them
 * supplies them.
 */
using static ZalleDex.Helpers.Constants;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZalleDex.Helpers.Constants.BoxTypes;

namespace ZalleDex.Service.BusinessObjects
{
    /// <summary>
    /// No constructor runs here, so every module property starts as null until a caller or
    /// deserializer assigns it; check for null before drilling into a module that may not have been
    /// reported.
    /// </summary>
    public class BoxInfo
    {
        public BoxGeneral General { get; set; }
        public BoxCalibration Calibration { get; set; }

        public BoxPerformance Performance { get; set; }

        public BoxWeatherStation WeatherStation { get ; set; }

        public BoxEnergyInfo EnergyInfo { get; set ; }

        public BoxEnergyFan EnergyFan { get; set; }

        public BoxEnergyCalib EnergyCalib { get; set; }
    }

    /// <summary>
    /// BoxInfo "general" module 
    /// </summary>
    public class BoxGeneral
    {
        /// <summary>
        /// Time stays a string; nothing here converts it to a DateTime, so callers parse it
        /// themselves.
        /// </summary>
        [Description("epoch time representation of the RTC time")]
        public string Time { get; set; }
        [Description("string representing hexadecimal value of RF HomeID")]
        public string RFHomeID { get; set; }

        /// <summary>
        /// Holds the parsed enum; until the setter runs it is the enum's zero value.
        /// </summary>
        private BoxInstallerState _InstallerState;
        [Description("box installer state string")]
        public object InstallerState { 
            get
            {
                return _InstallerState;

            }
            set
            {
                // Enum.Parse on value.ToString(): a member name maps case-sensitively to that
                // member, and a digit string like "2" maps to the value 2 even when no member has
                // it. A null value throws NullReferenceException at ToString and an unknown name
                // throws ArgumentException, in both cases before the field is assigned, so the
                // previous state stays in place.
                this._InstallerState = (BoxInstallerState)Enum.Parse(typeof(BoxInstallerState), value.ToString());
            }
        }
    }

    /// <summary>
    /// BoxInfo "assi" calibration module 
    /// </summary>
    public class BoxCalibration
    {
        [Description("true/false to indicate calibration is valid")]
        public bool CalibIsValid { get; set; }
        [Description("the calibration state")]
        public string CalibState { get; set; }
        /// <summary>
        /// The error stays as hex text and is not parsed into a number here.
        /// </summary>
        [Description("string representing hex value of the error")]
        public string CalibError { get; set; }

        /// <summary>
        /// K-values are whole numbers; any fractional source value has to be converted to int
        /// before it is assigned.
        /// </summary>
        [Description("K-value of outgoing")]
        public int KvalueOut { get; set; }
        [Description("K-value of valve 2 in Pa")]
        public int KvalueValve2 { get; set; }
        [Description("K-value of valve 3 in Pa")]
        public int KvalueValve3 { get; set; }
        [Description("K-value of valve 4 in Pa")]
        public int KvalueValve4 { get; set; }
        [Description("K-value of valve 5 in Pa")]
        public int KvalueValve5 { get; set; }
        [Description("K-value of valve 6 in Pa")]
        public int KvalueValve6 { get; set; }
        [Description("K-value of valve 7 in Pa")]
        public int KvalueValve7 { get; set; }
        [Description("K-value of valve 8 in Pa")]
        public int KvalueValve8 { get; set; }
        [Description("K-value of valve 9 in Pa")]
        public int KvalueValve9 { get; set; }
    }

    public class BoxPerformance
    {
        /// <summary>
        /// Pressures and power figures are ints, so they carry no fractions and no unit conversion
        /// happens on assignment.
        /// </summary>
        [Description("value of total pressure in Pa")]
        public int PressureTotal { get; set; }
        [Description("value of pressure over output in Pa")]
        public int PressureOut { get; set; }
        [Description("value of pressure over valve 2 in Pa")]
        public int PressureValve2 { get; set; }
        [Description("value of pressure over valve 3 in Pa")]
        public int PressureValve3 { get; set; }
        [Description("value of pressure over valve 4 in Pa")]
        public int PressureValve4 { get; set; }
        [Description("value of pressure over valve 5 in Pa")]
        public int PressureValve5 { get; set; }
        [Description("value of pressure over valve 6 in Pa")]
        public int PressureValve6 { get; set; }
        [Description("value of pressure over valve 7 in Pa")]
        public int PressureValve7 { get; set; }
        [Description("value of pressure over valve 8 in Pa")]
        public int PressureValve8 { get; set; }
        [Description("value of pressure over valve 9 in Pa")]
        public int PressureValve9 { get; set; }
        [Description("value of instant power consumption in watt")]
        public int PowerNow { get; set; }
        [Description("value of average power consumption in watt")]
        public int PowerAvg { get; set; }
        [Description("value of maximum power consumption in watt")]
        public int PowerMax { get; set; }
    }

    public class BoxWeatherStation
    {
        /// <summary>
        /// Measurements that may have fractions (temperature, wind, angles, coordinates) use
        /// decimal, while the sun and light levels are whole ints.
        /// </summary>
        [Description("weather station present or not")]
        public bool Present { get; set; }
        [Description("WS temperature in °C")]
        public Decimal Temperature { get; set; }
        [Description("WS windspeed in m/s")]
        public Decimal Windspeed { get; set; }
        [Description("WS GPS active or not")]
        public bool GPSactive { get; set; }
        [Description("WS rain detected or not")]
        public bool Rain { get; set; }
        [Description("WS sun south in klux")]
        public int SunSouth { get; set; }
        [Description("WS sun east in klux")]
        public int SunEast { get; set; }
        [Description("WS sun west in klux")]
        public int SunWest { get; set; }
        [Description("WS light in lux")]
        public int Light { get; set; }
        [Description("WS azimuth in degrees")]
        public Decimal Azimuth { get; set; }
        [Description("WS elevation in degrees")]
        public Decimal Elevation { get; set; }
        [Description("WS longitude in degrees")]
        public Decimal Longitude { get; set; }
        [Description("WS latitude in degrees")]
        public Decimal Latitude { get; set; }
    }
}
