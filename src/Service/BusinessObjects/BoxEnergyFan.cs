using System.ComponentModel;

namespace ZalleDex.Service.BusinessObjects
{
    /// <summary>
    /// Modbus BOX energy class which captures the fan configuration
    /// </summary>
    public class BoxEnergyFan
    {
        /// <summary>
        /// Supply fan speed in rpm - D1
        /// </summary>
        [Description("Supply fan speed in rpm")]
        public int SupplyFanSpeed { get; set; }

        /// <summary>
        /// Supply fan target pressure - D2
        /// </summary>
        [Description("Supply fan target pressure")]
        public int SupplyFanPressTarget { get; set; }

        /// <summary>
        /// Supply fan actual pressure - D3
        /// </summary>
        [Description("Supply fan actual pressure")]
        public int SupplyFanPressActual { get; set; }

        /// <summary>
        /// Supply fan PWM level - D4
        /// </summary>
        [Description("Supply fan PWM level")]
        public int SupplyFanPwmLevel { get; set; }

        /// <summary>
        /// Supply fan PWM percentage - D5
        /// </summary>
        [Description("Supply fan PWM percentage")]
        public int SupplyFanPwmPercentage { get; set; }

        /// <summary>
        /// Exhaust fan speed in rpm - D6
        /// </summary>
        [Description("Exhaust fan speed in rpm")]
        public int ExhaustFanSpeed { get; set; }

        /// <summary>
        /// Exhaust fan target pressure - D7
        /// </summary>
        [Description("Exhaust fan target pressure")]
        public int ExhaustFanPressTarget { get; set; }

        /// <summary>
        /// Exhaust fan actual pressure - D8
        /// </summary>
        [Description("Exhaust fan actual pressure")]
        public int ExhaustFanPressActual { get; set; }

        /// <summary>
        /// Exhaust fan PWM level - D9
        /// </summary>
        [Description("Exhaust fan PWM level")]
        public int ExhaustFanPwmLevel { get; set; }

        /// <summary>
        /// Exhaust fan PWM percentage - D10
        /// </summary>
        [Description("Exhaust fan PWM percentage")]
        public int ExhaustFanPwmPercentage { get; set; }
    }
}
