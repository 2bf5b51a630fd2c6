using System;
using System.Reflection;

namespace ZalleDex.Service.BusinessObjects
{
    /// <summary>
    /// Class to hold all configurable box parameters.
    /// </summary>
    public class BoxConfig
    {
        /// <summary>
        /// ventilation control parameters
        /// </summary>
        public VentCtrlParameter VentCtrl { get; set; }

        /// <summary>
        /// MODBUS Sensor/Valve Node subnetwork parameters
        /// </summary>
        public ModbusParameter Modbus { get; set; }

        /// <summary>
        /// Fan control parameters
        /// </summary>
        public FanParameter Fan { get; set; }

        /// <summary>
        /// Ventilative Cooling parameters
        /// </summary>
        public VentCoolParameter VentCool { get; set; }

        /// <summary>
        /// NightBoost parameters
        /// </summary>
        public NightBoostParameter NightBoost { get; set; }

        /// <summary>
        /// Time parameters
        /// </summary>
        public TimeParameter Time { get; set; }

        /// <summary>
        /// Energy parameters
        /// </summary>
        public EnergyParameter Energy { get; set; }

        /// <summary>
        /// User Interface Settings parameters
        /// </summary>
        public SettingsParameter Settings { get; set; }

        /// <summary>
        /// Ethernet parameters
        /// </summary>
        public EthernetParameter Ethernet { get; set; }

        /// <summary>
        /// Provides dynamic by reference access to Box configuration parameters
        /// </summary>
        /// <param name="propertyName">Box configuration parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // The name must match a public property exactly, including case. An unknown name makes
            // GetRuntimeProperty return null, so the following GetValue call throws
            // NullReferenceException rather than returning null.
            get {
                return GetType().GetRuntimeProperty(propertyName).GetValue(this);
            }
            set
            {
                // The value must already be of the property's type, here one of the parameter
                // classes. SetValue does not convert it, so passing a BoxDeviceConfig or an int
                // throws ArgumentException.
                GetType().GetRuntimeProperty(propertyName).SetValue(this, value);
            }
        }
    }

    #region Ventilation Control Class

    /// <summary>
    /// Ventilation control parameters
    /// </summary>
    public class VentCtrlParameter
    {
        /// <summary>
        /// Balance threshold
        /// </summary>
        public BoxDeviceConfig BalanceThresh { get; set; }

        /// <summary>
        /// Temperature dependency
        /// </summary>
        public BoxDeviceConfig TempDependent { get; set; }

        /// <summary>
        /// Temperature control low
        /// </summary>
        public BoxDeviceConfig TempCtrlLow { get; set; }

        /// <summary>
        /// Temperature control high
        /// </summary>
        public BoxDeviceConfig TempCtrlHigh { get; set; }

        /// <summary>
        /// Provides dynamic by reference access to parameters
        /// </summary>
        /// <param name="propertyName">Parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // Every property of this class is a BoxDeviceConfig, so a caller casts the result to
            // that type. A null group member is returned as null rather than raising an error.
            get
            {
                return GetType().GetRuntimeProperty(propertyName).GetValue(this);
            }
            // The assigned object replaces the whole BoxDeviceConfig, so Val, Min, Inc and Max all
            // change together. A value of any other type throws ArgumentException.
            set
            {
                GetType().GetRuntimeProperty(propertyName).SetValue(this, value);
            }
        }
    }

    #endregion
    #region MODBUS Class
    /// <summary>
    /// MODBUS Sensor/Valve node parameters
    /// </summary>
    public class ModbusParameter
    {
        /// <summary>
        /// Device address
        /// </summary>
        public BoxDeviceConfig Address { get; set; }

        /// <summary>
        /// Address offset
        /// </summary>
        public BoxDeviceConfig Offset { get; set; }

        /// <summary>
        /// Communication speed
        /// </summary>
        public BoxDeviceConfig Speed { get; set; }

        /// <summary>
        /// Parity
        /// </summary>
        public BoxDeviceConfig Parity { get; set; }

        /// <summary>
        /// Stop bits
        /// </summary>
        public BoxDeviceConfig Stopbit { get; set; }

        /// <summary>
        /// Provides dynamic by reference access to object parameters
        /// </summary>
        /// <param name="propertyName">Parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // Same lookup rule as BoxConfig: the name must match exactly, and an unknown name
            // throws NullReferenceException.
            get { return GetType().GetRuntimeProperty(propertyName).GetValue(this); }
            // Only a BoxDeviceConfig or null can be assigned through this setter.
            set { GetType().GetRuntimeProperty(propertyName).SetValue(this, value); }
        }
    }

    #endregion

    #region Fan Class

    /// <summary>
    /// Fan Control Parameters
    /// </summary>
    public class FanParameter
    {
        /// <summary>
        /// Leave high speed status value
        /// </summary>
        public BoxDeviceConfig MaxHighLevel { get; set; }

        /// <summary>
        /// Leave low flow regulation (at start of measurement) status value
        /// </summary>
        public BoxDeviceConfig CalibOnMan2 { get; set; }

        /// <summary>
        /// Regulate only flows (not pressure) for given amount of time after start
        /// </summary>
        public BoxDeviceConfig GroundBound { get; set; }

        /// <summary>
        /// Device type and maximum number of VHE's
        /// </summary>
        public BoxDeviceConfig HeadCount { get; set; }

        /// <summary>
        /// Inverted PWM modulation status value
        /// </summary>
        public BoxDeviceConfig PwmInverted { get; set; }

        /// <summary>
        /// Provides dynamic by reference access to object parameters
        /// </summary>
        /// <param name="propertyName">Parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // Same lookup rule as BoxConfig: the name must match exactly, and an unknown name
            // throws NullReferenceException.
            get { return GetType().GetRuntimeProperty(propertyName).GetValue(this); }
            // Only a BoxDeviceConfig or null can be assigned through this setter.
            set { GetType().GetRuntimeProperty(propertyName).SetValue(this, value); }
        }
    }

    #endregion

    #region VentCool Class

    /// <summary>
    /// Ventilative Cooling Parameters
    /// </summary>
    public class VentCoolParameter
    {
        /// <summary>
        /// Monday active status value
        /// </summary>
        public BoxDeviceConfig ActiveMonday { get; set; }

        /// <summary>
        /// Tuesday active status value
        /// </summary>
        public BoxDeviceConfig ActiveTuesday { get; set; }

        /// <summary>
        /// Wednesday active status value
        /// </summary>
        public BoxDeviceConfig ActiveWednesday { get; set; }

        /// <summary>
        /// Thursday active status value
        /// </summary>
        public BoxDeviceConfig ActiveThursday { get; set; }

        /// <summary>
        /// Friday active status value
        /// </summary>
        public BoxDeviceConfig ActiveFriday { get; set; }

        /// <summary>
        /// Saturday active status value
        /// </summary>
        public BoxDeviceConfig ActiveSaturday { get; set; }

        /// <summary>
        /// Sunday active status value
        /// </summary>
        public BoxDeviceConfig ActiveSunday { get; set; }

        /// <summary>
        /// Day of the month to start the correction
        /// </summary>
        public BoxDeviceConfig StartTime { get; set; }

        /// <summary>
        /// Day of the month to stop the correction
        /// </summary>
        public BoxDeviceConfig StopTime { get; set; }

        /// <summary>
        /// Ventilative cooling mode value
        /// </summary>
        public BoxDeviceConfig Mode { get; set; }

        /// <summary>
        /// Provides dynamic by reference access to object parameters
        /// </summary>
        /// <param name="propertyName">Parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // StartTime and StopTime here resolve to this class's own properties. They are
            // separate from the members of the same name on NightBoostParameter, so the lookup
            // always needs the right group object first.
            get { return GetType().GetRuntimeProperty(propertyName).GetValue(this); }
            // Only a BoxDeviceConfig or null can be assigned through this setter.
            set { GetType().GetRuntimeProperty(propertyName).SetValue(this, value); }
        }
    }

    #endregion

    #region NightBoost Class

    /// <summary>
    /// NightBoost parameters
    /// </summary>
    public class NightBoostParameter
    {
        /// <summary>
        /// Night Boost active status value
        /// </summary>
        public BoxDeviceConfig Active { get; set; }

        /// <summary>
        /// Temperature to start NightBoost at
        /// </summary>
        public BoxDeviceConfig StartTemp { get; set; }

        /// <summary>
        /// Month to start NightBoost
        /// </summary>
        public BoxDeviceConfig StartMonth { get; set; }

        /// <summary>
        /// Month to stop NightBoost
        /// </summary>
        public BoxDeviceConfig StopMonth { get; set; }

        /// <summary>
        /// Night boost start time
        /// </summary>
        public BoxDeviceConfig StartTime { get; set; }

        /// <summary>
        /// Night boost stop time
        /// </summary>
        public BoxDeviceConfig StopTime { get; set; }

        /// <summary>
        /// Provides dynamic by reference access to object parameters
        /// </summary>
        /// <param name="propertyName">Parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // Same lookup rule as BoxConfig: the name must match exactly, and an unknown name
            // throws NullReferenceException.
            get { return GetType().GetRuntimeProperty(propertyName).GetValue(this); }
            // Only a BoxDeviceConfig or null can be assigned through this setter.
            set { GetType().GetRuntimeProperty(propertyName).SetValue(this, value); }
        }
    }

    #endregion

    #region Time Class

    /// <summary>
    /// Time parameters
    /// </summary>
    public class TimeParameter
    {
        /// <summary>
        /// Time zone configuration
        /// </summary>
        public BoxDeviceConfig TimeZone { get; set; }

        /// <summary>
        /// Automatic summer/winter time switching status value
        /// </summary>
        public BoxDeviceConfig AutoDaylightSavingTime { get; set; }

        /// <summary>
        /// Provides dynamic by reference access to object parameters
        /// </summary>
        /// <param name="propertyName">Parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // Same lookup rule as BoxConfig: the name must match exactly, and an unknown name
            // throws NullReferenceException.
            get { return GetType().GetRuntimeProperty(propertyName).GetValue(this); }
            set
            {
                // Only a BoxDeviceConfig or null can be assigned through this setter.
                GetType().GetRuntimeProperty(propertyName).SetValue(this, value);
            }
        }
    }

    #endregion

    #region Energy Class
    /// <summary>
    /// BOX energy parameters
    /// </summary>
    public class EnergyParameter
    {
        /// <summary>
        /// Bypasss mode
        /// </summary>
        public BoxDeviceConfig BypassMode { get; set; }

        /// <summary>
        /// Bypass adaptive
        /// </summary>
        public BoxDeviceConfig BypassAdaptive { get; set; }

        /// <summary>
        /// Comfort level
        /// </summary>
        public BoxDeviceConfig ComfortTemperature { get; set; }

        /// <summary>
        /// Frost protection heater allowed to measure status value
        /// </summary>
        public BoxDeviceConfig FrostProtHeaterAllowed { get; set; }

        /// <summary>
        /// Filter reset
        /// </summary>
        public BoxDeviceConfig FilterReset { get; set; }

        /// <summary>
        /// Pin sensor calibration value - max level
        /// </summary>
        public BoxDeviceConfig CalibPinMax { get; set; }

        /// <summary>
        /// Pin sensor calibration zone 1 value - max level
        /// </summary>
        public BoxDeviceConfig CalibPinMaxZone1 { get; set; }

        /// <summary>
        /// Pin sensor calibration zone 2 value - max level
        /// </summary>
        public BoxDeviceConfig CalibPinMaxZone2 { get; set; }

        /// <summary>
        /// Pout sensor calibration value - max level
        /// </summary>
        public BoxDeviceConfig CalibPoutMax { get; set; }

        /// <summary>
        /// Qin zone 1 sensor calibration value
        /// </summary>
        public BoxDeviceConfig CalibQinZone1 { get; set; }

        /// <summary>
        /// Qin zone 2 sensor calibration value
        /// </summary>
        public BoxDeviceConfig CalibQinZone2 { get; set; }

        /// <summary>
        /// Qout sensor calibration value
        /// </summary>
        public BoxDeviceConfig CalibQout { get; set; }

        /// <summary>
        /// Calibration Sub State ; used internally
        /// </summary>
        public BoxDeviceConfig CalibSubState { get; set; }

        /// <summary>
        /// Program mode zone 1
        /// </summary>
        public BoxDeviceConfig ProgramModeZone1 { get; set; }

        /// <summary>
        /// Program mode zone 2
        /// </summary>
        public BoxDeviceConfig ProgramModeZone2 { get; set; }

        /// <summary>
        /// Provides dynamic by reference access to object parameters
        /// </summary>
        /// <param name="propertyName">Parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // Names are resolved on this class only. So "CalibPinMaxZone1" here returns a
            // BoxDeviceConfig, never the plain int of the same name on BoxEnergyCalib.
            get { return GetType().GetRuntimeProperty(propertyName).GetValue(this); }
            // Only a BoxDeviceConfig or null can be assigned through this setter.
            set { GetType().GetRuntimeProperty(propertyName).SetValue(this, value); }
        }
    }

    #endregion

    #region UI Class

    /// <summary>
    /// Wall UI Parameters
    /// </summary>
    public class SettingsParameter
    {
        /// <summary>
        /// Wall Unit installation complete flag value
        /// </summary>
        public BoxDeviceConfig InitComplete { get; set; }

        /// <summary>
        /// Wall Unit preferable language value
        /// </summary>
        public BoxDeviceConfig Language { get; set; }

        /// <summary>
        /// Wall Unit preferable country value
        /// </summary>
        public BoxDeviceConfig Country { get; set; }

        /// <summary>
        /// Provides dynamic by reference access to object parameters
        /// </summary>
        /// <param name="propertyName">Parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // Same lookup rule as BoxConfig: the name must match exactly, and an unknown name
            // throws NullReferenceException.
            get { return GetType().GetRuntimeProperty(propertyName).GetValue(this); }
            // Only a BoxDeviceConfig or null can be assigned through this setter.
            set { GetType().GetRuntimeProperty(propertyName).SetValue(this, value); }
        }
    }

    #endregion

    #region ETH Class

    /// <summary>
    /// BOX network parameters
    /// </summary>
    public class EthernetParameter
    {
        /// <summary>
        /// DHCP client enable status value
        /// </summary>
        public BoxDeviceConfig DHCP { get; set; }

        /// <summary>
        /// First IP address octet value
        /// </summary>
        public BoxDeviceConfig StaticIpA { get; set; }

        /// <summary>
        /// Second IP address octet value
        /// </summary>
        public BoxDeviceConfig StaticIpB { get; set; }

        /// <summary>
        /// Third IP address octet value
        /// </summary>
        public BoxDeviceConfig StaticIpC { get; set; }

        /// <summary>
        /// Fourth IP address octet value
        /// </summary>
        public BoxDeviceConfig StaticIpD { get; set; }

        /// <summary>
        /// First netmask octet value
        /// </summary>
        public BoxDeviceConfig NetwMaskA { get; set; }

        /// <summary>
        /// Second netmask octet value
        /// </summary>
        public BoxDeviceConfig NetwMaskB { get; set; }

        /// <summary>
        /// Third netmask octet value
        /// </summary>
        public BoxDeviceConfig NetwMaskC { get; set; }

        /// <summary>
        /// Fourth netmask octet value
        /// </summary>
        public BoxDeviceConfig NetwMaskD { get; set; }

        /// <summary>
        /// First IP gateway octet value
        /// </summary>
        public BoxDeviceConfig GatewayA { get; set; }

        /// <summary>
        /// Second IP gateway octet value
        /// </summary>
        public BoxDeviceConfig GatewayB { get; set; }

        /// <summary>
        /// Third IP gateway octet value
        /// </summary>
        public BoxDeviceConfig GatewayC { get; set; }

        /// <summary>
        /// Fourth IP gateway octet value
        /// </summary>
        public BoxDeviceConfig GatewayD { get; set; }

        /// <summary>
        /// Host name number value
        /// </summary>
        public BoxDeviceConfig HostNameNumber { get; set; }

        /// <summary>
        /// Provides dynamic by reference access to object parameters
        /// </summary>
        /// <param name="propertyName">Parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // The address, netmask and gateway are each split into four BoxDeviceConfig members, A
            // to D. A full address therefore needs four lookups, for example "StaticIpA" through
            // "StaticIpD".
            get { return GetType().GetRuntimeProperty(propertyName).GetValue(this); }
            // Only a BoxDeviceConfig or null can be assigned through this setter.
            set { GetType().GetRuntimeProperty(propertyName).SetValue(this, value); }
        }
    }

    #endregion

    #region BoxDeviceConfig Class

    /// <summary>
    /// Box Device configuration class
    /// </summary>
    public class BoxDeviceConfig
    {
        /// <summary>
        /// Set Point value
        /// </summary>
        public int Val { get; set; }

        /// <summary>
        /// Minimum value
        /// </summary>
        public int Min { get; set; }

        /// <summary>
        /// Increment value
        /// </summary>
        public int Inc { get; set; }

        /// <summary>
        /// Maximum value
        /// </summary>
        public int Max { get; set; }
    }

    #endregion
}
