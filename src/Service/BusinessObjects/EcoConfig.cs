/*
 * Holds eco settings as EcoFan and EcoHeatPump parameter groups, which GetEcoConfig and
 * SetEcoConfig deserialize from the box's JSON. EcoFanParameter has a reflection-based string
 * indexer that reads or writes any of its BoxDeviceConfig properties by name.
 */
using System.Reflection;

namespace ZalleDex.Service.BusinessObjects
{
    public class EcoConfig
    {
        public EcoFanParameter EcoFan { get; set; }
        public EcoHeatPumpParameter EcoHeatPump { get; set; }
    }

    public class EcoFanParameter
    {
        public BoxDeviceConfig QZone1Max { get; set; }
        public BoxDeviceConfig QZone2Max { get; set; }
        public BoxDeviceConfig PZone1Max { get; set; }
        public BoxDeviceConfig PZone2Max { get; set; }

        public BoxDeviceConfig ConfigMaxSubState { get; set; }

        public object this[string propertyName]
        {
            get { return this.GetType().GetRuntimeProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetRuntimeProperty(propertyName).SetValue(this, value, null); }
        }
    }
}
