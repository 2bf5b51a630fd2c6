/*
 * Data holders for the heat-pump ("eco") side of a box: EcoInfo groups one object per eco module,
 * EcoHeatPumpParameter holds the tunable BoxDeviceConfig settings, and the remaining classes hold
 * live readings and states labelled by Description attributes. EcoHeatPumpParameter adds a string
 * indexer that reaches any of its properties by name through reflection, so callers can loop over
 * parameter names instead of naming each property. The enum-typed state properties all store
 * through a setter that re-parses the value's ToString() text, and FanPWMLevel scales its stored
 * raw value down when read. Nothing here validates ranges or links minimum and maximum limits.
 */
using SkiaSharp;
using System;
using System.ComponentModel;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZalleDex.Helpers.Constants.BoxTypes;
using Constants = ZalleDex.Helpers.Constants;

namespace ZalleDex.Service.BusinessObjects
{
    /// <summary>
    /// Heatpump "eco" specific parameters
    /// </summary>
    public class EcoHeatPumpParameter
    {
        /// <summary>
        /// EEV settings, each a BoxDeviceConfig reference that stays null until assigned, since the
        /// class has no constructor.
        /// </summary>
        public BoxDeviceConfig EevSuperHeatTemp { get; set; }
        public BoxDeviceConfig EevDeadBandTemp { get; set; }
        public BoxDeviceConfig EevCtrlTime { get; set; }
        public BoxDeviceConfig EevKp { get; set; }
        public BoxDeviceConfig EevKi { get; set; }
        public BoxDeviceConfig EevBoostUnderSetpoint { get; set; }
        public BoxDeviceConfig EevMinPosition { get; set; }
        public BoxDeviceConfig EevMaxPosition { get; set; }

        /// <summary>
        /// Circulation-pump control settings; like all the others they are reachable through the
        /// indexer only when the string matches the property name exactly.
        /// </summary>
        public BoxDeviceConfig CircPumpCtrlTime { get; set; }
        public BoxDeviceConfig CircPumpKp { get; set; }
        public BoxDeviceConfig CircPumpKi { get; set; }
 
        /// <summary>
        /// Compressor speeds numbered 1 to 5 in the names: a name built from "CompressorSpeed" plus
        /// a digit from 1 to 5 resolves through the indexer, while 0 or 6 does not and makes it
        /// throw.
        /// </summary>
        public BoxDeviceConfig CompressorSpeed1 { get; set; }
        public BoxDeviceConfig CompressorSpeed2 { get; set; }
        public BoxDeviceConfig CompressorSpeed3 { get; set; }
        public BoxDeviceConfig CompressorSpeed4 { get; set; }
        public BoxDeviceConfig CompressorSpeed5 { get; set; }

        /// <summary>
        /// Air and water flow settings, each as a requested value and a minimum.
        /// </summary>
        public BoxDeviceConfig ReqAirFlow { get; set; }
        public BoxDeviceConfig MinAirFlow { get; set; }
        public BoxDeviceConfig ReqWaterFlow { get; set; }
        public BoxDeviceConfig MinWaterFlow { get; set; }

        /// <summary>
        /// Limits come in Min/Max pairs per temperature sensor; each bound is an independent
        /// object, and the pairing exists only in the names.
        /// </summary>
        public BoxDeviceConfig MinDischargeTemp { get; set; }
        public BoxDeviceConfig MaxDischargeTemp { get; set; }
        public BoxDeviceConfig MinLiquidTemp { get; set; }
        public BoxDeviceConfig MaxLiquidTemp { get; set; }
        public BoxDeviceConfig MinSuctionTemp { get; set; }
        public BoxDeviceConfig MaxSuctionTemp { get; set; }
        public BoxDeviceConfig MinODATemp { get; set; }
        public BoxDeviceConfig MaxODATemp { get; set; }
        public BoxDeviceConfig MinETA1Temp { get; set; }
        public BoxDeviceConfig MaxETA1Temp { get; set; }
        public BoxDeviceConfig MinETA2Temp { get; set; }
        public BoxDeviceConfig MaxETA2Temp { get; set; }
        public BoxDeviceConfig MinEHATemp { get; set; }
        public BoxDeviceConfig MaxEHATemp { get; set; }
        public BoxDeviceConfig MinSupplyTemp { get; set; }
        public BoxDeviceConfig MaxSupplyTemp { get; set; }
        public BoxDeviceConfig MinReturnTemp { get; set; }
        public BoxDeviceConfig MaxReturnTemp { get; set; }



        /// <summary>
        /// Name-based access to the properties above through reflection, e.g. this["EevKp"] returns
        /// the EevKp object; the name must match a public property exactly, including case.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                // GetRuntimeProperty returns null for an unknown name, so the GetValue call then
                // throws NullReferenceException instead of returning null; a known property that
                // was never set returns null.
                return this.GetType().GetRuntimeProperty(propertyName).GetValue(this, null);
            }
            set
            {
                // SetValue throws ArgumentException when value is not assignable to the property's
                // type, e.g. a plain int for a BoxDeviceConfig property; an unknown name throws
                // NullReferenceException as in the getter.
                this.GetType().GetRuntimeProperty(propertyName).SetValue(this, value, null);
            }
        }
    }

    /// <summary>
    /// Heatpump "eco" specific data
    /// </summary>
    public class EcoInfo
    {
        /// <summary>
        /// Each module may be null until assigned; no constructor creates them.
        /// </summary>
        public BoxEcoFanInfo EcoFanInfo { get; set; }
        public BoxEcoFanCalibInfo EcoFanCalibInfo { get; set; }
        public BoxEcoSensorInfo EcoSensorInfo { get; set; }
        public BoxEcoHeatPump EcoHeatPump { get; set; }
        public BoxEcoHPMonitor EcoHPMonitor { get; set; }
    }

    /// <summary>
    /// Heatpump "eco.fan" fan info
    /// </summary>
    public class BoxEcoFanInfo
    {
        /// <summary>
        /// Fan readings are stored exactly as assigned, except FanPWMLevel, whose getter rescales.
        /// </summary>
        [Description("Fan speed in rpm")]
        public int FanSpeed { get; set; }
        [Description("Fan pressure (calculated)")]
        public int FanPressureFan { get; set; }
        [Description("Fan measured pressure")]
        public int FanPressureMeasurement { get; set; }
        [Description("Fan output flow")]
        public int FanQOut { get; set; }
        [Description("Fan power now")]
        public int FanPowerNow { get; set; }
        [Description("Fan power average")]
        public int FanPowerAvg { get; set; }

        /// <summary>
        /// Raw PWM value as assigned; only the getter applies scaling.
        /// </summary>
        private int fanPWMLevel = 0;
        [Description("Fan PMW level")]
        public int FanPWMLevel
        {
            get
            {
                // Divides the raw value by 425.97 in double and truncates toward zero with the int
                // cast: 42597 reads as 100, 21298 reads as 49 (49.998 before truncation), and any
                // raw value below 425.97 reads as 0; the quotient is always smaller than the int
                // it came from, so the cast cannot overflow.
                return (int)(this.fanPWMLevel / 425.97);
            }
            set
            {
                // Stores the value unscaled, so reading and writing use different scales: writing
                // back a value that was read (100) stores 100, which then reads as 0.
                this.fanPWMLevel = value;
            }
        }
        /// <summary>
        /// Flows per air path and maximum flows per zone, stored as plain ints with no unit
        /// conversion.
        /// </summary>
        [Description("Fan ODA flow")]
        public int FanQODA { get; set; }
        [Description("Fan ETA1 flow")]
        public int FanQETA1 { get; set; }
        [Description("Fan ETA2 flow")]
        public int FanQETA2 { get; set; }
        [Description("Fan max flow zone 1")]
        public int FanMaxQZone1 { get; set; }
        [Description("Fan max flow zone 2")]
        public int FanMaxQZone2 { get; set; }
    }

    /// <summary>
    /// Heatpump "eco.fan" calibration info
    /// </summary>
    public class BoxEcoFanCalibInfo
    {
        /// <summary>
        /// Holds the fan's calibration fields in the same form as BoxCalibration, plus the total
        /// and remaining calibration time.
        /// </summary>
        [Description("the calibration state")]
        public string CalibState { get; set; }
        [Description("calibration is valid")]
        public bool CalibIsValid { get; set; }
        /// <summary>
        /// The error stays as hex text; compare or parse it as a string, not as an int.
        /// </summary>
        [Description("string representing hex value of the error")]
        public string CalibError { get; set; }
        [Description("K value of ODA valve")]
        public int CalibKodaValve { get; set; }
        [Description("K value of ETA1 valve")]
        public int CalibKeta1Valve { get; set; }
        [Description("K value of ETA2 valve")]
        public int CalibKeta2Valve { get; set; }
        [Description("K value of out")]
        public int CalibKout { get; set; }
        /// <summary>
        /// Times are plain ints with no unit set here, so elapsed time is CalibTotalTime minus
        /// CalibRemainingTime in whatever unit the source reports.
        /// </summary>
        [Description("Total calibration time")]
        public int CalibTotalTime { get; set; }
        [Description("Remaining calibration time")]
        public int CalibRemainingTime { get; set; }
    }

    /// <summary>
    /// Heatpump "eco.sens" box sensor info
    /// </summary>
    public class BoxEcoSensorInfo
    {
        /// <summary>
        /// Sensor temperatures are ints, so any fractional reading has to be converted before
        /// assignment.
        /// </summary>
        [Description("Temperature liquid")]
        public int TempLiquid { get; set; }
        [Description("Temperature discharge")]
        public int TempDischarge { get; set; }
        [Description("Temperature suction")]
        public int TempSuction { get; set; }
        [Description("Temperature ODA")]
        public int TempODA { get; set; }
        [Description("Temperature EHA")]
        public int TempEHA { get; set; }
        [Description("Temperature ETA1")]
        public int TempETA1 { get; set; }
        [Description("Temperature ETA2")]
        public int TempETA2 { get; set; }
        [Description("Temperature return")]
        public int TempReturn { get; set; }
        [Description("Temperature supply")]
        public int TempSupply { get; set; }
        /// <summary>
        /// Air and liquid pressures and the pump flow are stored as given; CircPumpFlow also
        /// appears on BoxEcoHeatPump, and the two are separate properties that nothing here keeps
        /// in sync.
        /// </summary>
        [Description("Pressure air1")]
        public int PressureAir1 { get; set; }
        [Description("Pressure air2")]
        public int PressureAir2 { get; set; }
        [Description("Pressure liquid")]
        public int PressureLiquid { get; set; }
        [Description("CIRCPUMP waterflow")]
        public int CircPumpFlow { get; set; }
    }

    /// <summary>
    /// Heatpump "eco.hp" heatpump info
    /// </summary>
    public class BoxEcoHeatPump
    {
        /// <summary>
        /// Backing field for EevCtrlState; it starts at the enum's zero value.
        /// </summary>
        private Constants.BoxTypes.BoxControlState _EevCtrlState;
        [Description("EEV control state")]
        public Constants.BoxTypes.BoxControlState EevCtrlState
        {
            get
            {
                return _EevCtrlState;

            }
            set
            {
                // value is already a BoxControlState, so ToString() and Enum.Parse map it back to
                // the same value, whether it is a named member (its name round-trips) or an
                // undefined number (its digit text round-trips); the net effect is a plain
                // assignment, and the same holds for the other state setters in this class.
                this._EevCtrlState = (Constants.BoxTypes.BoxControlState)Enum.Parse(typeof(Constants.BoxTypes.BoxControlState), value.ToString());
            }
        }
        /// <summary>
        /// Error masks are strings, not numeric flags; no bit testing is done here.
        /// </summary>
        [Description("EEV control error mask")]
        public string EevCtrlError { get; set; }
        /// <summary>
        /// Position and temperatures are whole-number ints with no conversion.
        /// </summary>
        [Description("EEV position")]
        public int EevPosition { get; set; }
        [Description("EEV suction temperature")]
        public int TempSuction { get; set; }
        [Description("EEV evaporation temperature")]
        public int TempEvaporation { get; set; }
        [Description("EEV superheat temperature")]
        public int SuperHeatTemp { get; set; }

        /// <summary>
        /// The circulation-pump state uses the same BoxControlState enum and parse-on-set setter as
        /// the EEV state.
        /// </summary>
        private Constants.BoxTypes.BoxControlState _CircPumpCtrlState;
        [Description("CIRCPMUP control state")]
        public Constants.BoxTypes.BoxControlState CircPumpCtrlState
        {
            get
            {
                return _CircPumpCtrlState;

            }
            set
            {
                this._CircPumpCtrlState = (Constants.BoxTypes.BoxControlState)Enum.Parse(typeof(Constants.BoxTypes.BoxControlState), value.ToString());
            }
        }
        [Description("CIRCPMUP control error mask")]
        public string CircPumpCtrlError { get; set; }
        [Description("CIRCPUMP waterflow")]
        public int CircPumpFlow { get; set; }

        /// <summary>
        /// Invertor state, again BoxControlState with the round-trip setter.
        /// </summary>
        private Constants.BoxTypes.BoxControlState _InvertorCtrlState;
        [Description("INVERTOR control state")]
        public Constants.BoxTypes.BoxControlState InvertorCtrlState
        {
            get
            {
                return _InvertorCtrlState;

            }
            set
            {
                this._InvertorCtrlState = (Constants.BoxTypes.BoxControlState)Enum.Parse(typeof(Constants.BoxTypes.BoxControlState), value.ToString());
            }
        }
        [Description("INVERTOR control error mask el")]
        public string InvertorCtrlError { get; set; }
        /// <summary>
        /// Invertor speed as read; the requested speed is a separate property further down.
        /// </summary>
        [Description("INVERTOR speed")]
        public int InvertorSpeed { get; set; }

        /// <summary>
        /// Overall heat-pump state; its detail is kept separately in HeatPumpSubState, and neither
        /// setter checks that the two agree.
        /// </summary>
        private Constants.BoxTypes.BoxControlState _HeatPumpCtrlState;
        [Description("HEATPUMP control state")]
        public Constants.BoxTypes.BoxControlState HeatPumpCtrlState
        {
            get
            {
                return _HeatPumpCtrlState;
            }
            set
            {
                this._HeatPumpCtrlState = (Constants.BoxTypes.BoxControlState)Enum.Parse(typeof(Constants.BoxTypes.BoxControlState), value.ToString());
            }
        }
        [Description("HEATPUMP control error mask el")]
        public string HeatPumpCtrlError { get; set; }

        private Constants.BoxTypes.BoxHeatPumpSubstate _HeatPumpSubState;
        [Description("HEATPUMP substate")]
        public Constants.BoxTypes.BoxHeatPumpSubstate HeatPumpSubState
        {
            get
            {
                return _HeatPumpSubState;
            }
            set
            {
                // Same round-trip as the control-state setters, but against BoxHeatPumpSubstate.
                this._HeatPumpSubState = (Constants.BoxTypes.BoxHeatPumpSubstate)Enum.Parse(typeof(Constants.BoxTypes.BoxHeatPumpSubstate), value.ToString());
            }
        }

        /// <summary>
        /// Requested values sit next to the actual and average thermal power, so comparing
        /// requested with delivered power means reading ReqThermalPower against ActThermalPower.
        /// </summary>
        [Description("HEATPUMP requested airflow")]
        public int ReqAirflow { get; set; }
        [Description("HEATPUMP requested waterflow")]
        public int ReqWaterflow { get; set; }
        [Description("HEATPUMP requested invertor speed")]
        public int ReqInvertorSpped { get; set; }
        [Description("HEATPUMP requested thermal power")]
        public int ReqThermalPower { get; set; }
        [Description("HEATPUMP actual thermal power")]
        public int ActThermalPower { get; set; }
        [Description("HEATPUMP average thermal power")]
        public int AvgThermalPower { get; set; }
    }

    /// <summary>
    /// Heatpump "eco.hp" monitor info
    /// </summary>
    public class BoxEcoHPMonitor
    {
        /// <summary>
        /// Each monitored item below is a BoxHPMonitorState backed by its own field, which holds
        /// the enum's zero value until set; each setter re-parses the value's ToString() text,
        /// which yields the same value.
        /// </summary>
        private Constants.BoxTypes.BoxHPMonitorState _EevOperational;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState EevOperational
        {
            get
            {
                return _EevOperational;

            }
            set
            {
                this._EevOperational = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }

        private Constants.BoxTypes.BoxHPMonitorState _CircPumpOperational;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState CircPumpOperational
        {
            get
            {
                return _CircPumpOperational;

            }
            set
            {
                this._CircPumpOperational = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }

        private Constants.BoxTypes.BoxHPMonitorState _InvertorOperational;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState InvertorOperational
        {
            get
            {
                return _InvertorOperational;

            }
            set
            {
                this._InvertorOperational = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }

        /// <summary>
        /// Sufficiency checks for airflow, water flow and compressor speed follow, in the same
        /// pattern.
        /// </summary>
        private Constants.BoxTypes.BoxHPMonitorState _SuffAirflow;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState SuffAirflow
        {
            get
            {
                return _SuffAirflow;

            }
            set
            {
                this._SuffAirflow = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }

        private Constants.BoxTypes.BoxHPMonitorState _SuffWaterflow;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState SuffWaterflow
        {
            get
            {
                return _SuffWaterflow;

            }
            set
            {
                this._SuffWaterflow = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }

        private Constants.BoxTypes.BoxHPMonitorState _SuffCompSpeed;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState SuffCompSpeed
        {
            get
            {
                return _SuffCompSpeed;

            }
            set
            {
                this._SuffCompSpeed = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        /// <summary>
        /// From here each sensor temperature gets its own monitor state, sharing its name with the
        /// temperature limits in EcoHeatPumpParameter.
        /// </summary>
        private Constants.BoxTypes.BoxHPMonitorState _DischargeTemp;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState DischargeTemp
        {
            get
            {
                return _DischargeTemp;

            }
            set
            {
                this._DischargeTemp = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }

        private Constants.BoxTypes.BoxHPMonitorState _LiquidTemp;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState LiquidTemp
        {
            get
            {
                return _LiquidTemp;

            }
            set
            {
                this._LiquidTemp = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        private Constants.BoxTypes.BoxHPMonitorState _SuctionTemp;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState SuctionTemp
        {
            get
            {
                return _SuctionTemp;

            }
            set
            {
                this._SuctionTemp = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        private Constants.BoxTypes.BoxHPMonitorState _ODATemp;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState ODATemp
        {
            get
            {
                return _ODATemp;

            }
            set
            {
                this._ODATemp = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        private Constants.BoxTypes.BoxHPMonitorState _ETA1Temp;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState ETA1Temp
        {
            get
            {
                return _ETA1Temp;

            }
            set
            {
                this._ETA1Temp = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        private Constants.BoxTypes.BoxHPMonitorState _ETA2Temp;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState ETA2Temp
        {
            get
            {
                return _ETA2Temp;

            }
            set
            {
                this._ETA2Temp = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        private Constants.BoxTypes.BoxHPMonitorState _EHATemp;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState EHATemp
        {
            get
            {
                return _EHATemp;

            }
            set
            {
                this._EHATemp = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        private Constants.BoxTypes.BoxHPMonitorState _SupplyTemp;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState SupplyTemp
        {
            get
            {
                return _SupplyTemp;

            }
            set
            {
                this._SupplyTemp = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        private Constants.BoxTypes.BoxHPMonitorState _ReturnTemp;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState ReturnTemp
        {
            get
            {
                return _ReturnTemp;

            }
            set
            {
                this._ReturnTemp = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        /// <summary>
        /// Evaporation and air pressure states; every property in this class shares the "error
        /// status" description, so the Description text alone cannot tell them apart.
        /// </summary>
        private Constants.BoxTypes.BoxHPMonitorState _EvaporationPressure;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState EvaporationPressure
        {
            get
            {
                return _EvaporationPressure;

            }
            set
            {
                this._EvaporationPressure = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        private Constants.BoxTypes.BoxHPMonitorState _AirPressure;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState AirPressure
        {
            get
            {
                return _AirPressure;

            }
            set
            {
                this._AirPressure = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        /// <summary>
        /// Invertor and circulation-pump status entries sit alongside InvertorOperational and
        /// CircPumpOperational above; they are separate fields set independently.
        /// </summary>
        private Constants.BoxTypes.BoxHPMonitorState _InvertorStatus;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState InvertorStatus
        {
            get
            {
                return _InvertorStatus;

            }
            set
            {
                this._InvertorStatus = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
        private Constants.BoxTypes.BoxHPMonitorState _CircPumpStatus;
        [Description("error status")]
        public Constants.BoxTypes.BoxHPMonitorState CircPumpStatus
        {
            get
            {
                return _CircPumpStatus;

            }
            set
            {
                // Last of the monitor setters; like the rest, assigning an enum value stores that
                // same value.
                this._CircPumpStatus = (Constants.BoxTypes.BoxHPMonitorState)Enum.Parse(typeof(Constants.BoxTypes.BoxHPMonitorState), value.ToString());
            }
        }
    }
}
