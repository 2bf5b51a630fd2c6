using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using System.Reflection;
using System.Net;
using System;
using System.ComponentModel;

namespace ZalleDex.Service.BusinessObjects
{
    /// <summary>
    /// Configuration class for NODE.API_CONFIG_OUT transmissions
    /// </summary>
    public class NodeConfig
    {
        private int _node;
        /// <summary>
        /// Node address
        /// </summary>
        public int node
        {
            get { return _node; }
            set
            {
                // Clamps the address into the range 0 to 255 instead of throwing. For example, -3
                // becomes 0 and 300 becomes 255.
                _node = (value < 0) ? 0 : ((value > 255) ? 255 : value);
            }
        }

        /// <summary>
        /// AutoMin configuration value
        /// </summary>
        [Description("NodeConfig_AutoMin")]
        public NodeDeviceConfig AutoMin { get; set; }

        /// <summary>
        /// AutoMax configuration value
        /// </summary>
        [Description("NodeConfig_AutoMax")]
        public NodeDeviceConfig AutoMax { get; set; }

        /// <summary>
        /// Capacity configuration value
        /// </summary>
        [Description("NodeConfig_Capacity")]
        public NodeDeviceConfig Capacity { get; set; }

        /// <summary>
        /// CO2Setpoint configuration value
        /// </summary>
        [Description("NodeConfig_CO2Setpoint")]
        public NodeDeviceConfig CO2Setpoint { get; set; }

        /// <summary>
        /// RHSetpoint configuration value
        /// </summary>
        [Description("NodeConfig_RHSetpoint")]
        public NodeDeviceConfig RHSetpoint { get; set; }

        /// <summary>
        /// RHDelta configuration value
        /// </summary>
        [Description("NodeConfig_RHDelta")]
        public NodeDeviceConfig RHDelta { get; set; }

        /// <summary>
        /// Manual1 configuration value
        /// </summary>
        [Description("NodeConfig_Manual1")]
        public NodeDeviceConfig Manual1 { get; set; }

        /// <summary>
        /// Manual2 configuration value
        /// </summary>
        [Description("NodeConfig_Manual2")]
        public NodeDeviceConfig Manual2 { get; set; }

        /// <summary>
        /// Manual3 configuration value
        /// </summary>
        [Description("NodeConfig_Manual3")]
        public NodeDeviceConfig Manual3 { get; set; }

        /// <summary>
        /// ManualTimeout configuration value
        /// </summary>
        [Description("NodeConfig_ManualTimeout")]
        public NodeDeviceConfig ManualTimeout { get; set; }

        /// <summary>
        /// SwitchMode configuration value
        /// </summary>
        [Description("NodeConfig_SwitchMode")]
        public NodeDeviceConfig SwitchMode { get; set; }

        /// <summary>
        /// SwitchValue configuration value
        /// </summary>
        [Description("NodeConfig_SwitchValue")]
        public NodeDeviceConfig SwitchValue { get; set; }

        /// <summary>
        /// Range configuration value
        /// </summary>
        [Description("NodeConfig_Range")]
        public NodeDeviceConfig Range { get; set; }

        /// <summary>
        /// HybridValue configuration value
        /// </summary>
        [Description("NodeConfig_HybridValue")]
        public NodeDeviceConfig HybridValue { get; set; }

        /// <summary>
        /// TempDependent configuration value
        /// </summary>
        [Description("NodeConfig_TempDependent")]
        public NodeDeviceConfig TempDependent { get; set; }

        /// <summary>
        /// Actuator type configuration value
        /// </summary>
        [Description("NodeConfig_ActuatorType")]
        public NodeDeviceConfig ActuatorType { get; set; }

        /// <summary>
        /// KeepPowered configuration value
        /// </summary>
        [Description("NodeConfig_KeepPowered")]
        public NodeDeviceConfig KeepPowered { get; set; }

        /// <summary>
        /// OutputAsPwm configuration value
        /// </summary>
        [Description("NodeConfig_OutputAsPwm")]
        public NodeDeviceConfig OutputAsPwm { get; set; }

        /// <summary>
        /// SensorVisuLevel configuration value
        /// </summary>
        [Description("NodeConfig_SensorVisuLevel")]
        public NodeDeviceConfig SensorVisuLevel { get; set; }

        /// <summary>
        /// Room location saved in device
        /// </summary>
        private string _location;
        /// <summary>
        /// The stored text is always URL-decoded. Assigning "Living%20room" stores "Living room",
        /// and a '+' becomes a space.
        /// </summary>
        public string Location
        {
            get 
            { return _location; }
            set
            {
                // Decoding happens again on every assignment, so writing back a value that already
                // contains '%' or '+' can change it.
                _location = WebUtility.UrlDecode(value);
            }
        }

        /// <summary>
        /// Provides dynamic by reference access to object parameters, 
        /// </summary>
        /// <param name="propertyName">Property/Parameter name</param>
        /// <returns>object value</returns>
        public object this[string propertyName]
        {
            // The name must match a public property exactly, and an unknown name throws
            // NullReferenceException. "node" returns a boxed int, while the Description names are
            // the resource keys, not property names.
            get { return GetType().GetRuntimeProperty(propertyName).GetValue(this); }
            set
            {
                // Assigning through the setter still runs the property's own setter logic. "node"
                // is clamped to 0 to 255, and "Location" is URL-decoded.
                GetType().GetRuntimeProperty(propertyName).SetValue(this, value);
            }
        }
    }

    #region NodeDeviceConfig Class

    /// <summary>
    /// Node Device configuration configuration class
    /// </summary>
    public class NodeDeviceConfig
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
