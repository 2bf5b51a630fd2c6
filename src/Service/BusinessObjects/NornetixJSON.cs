using static ZalleDex.Helpers.Constants;
using ZalleDex.Service.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NodeDeviceType = ZalleDex.Helpers.Constants.NodeTypes.NodeDeviceType;

namespace ZalleDex.Service.BusinessObjects
{
    /// <summary>
    /// all information gathered from the box, used as primary storeage when storeing to the file system.
    /// </summary>
    public class NornetixJSON
    {
        /// <summary>
        /// This is a public field, not a property, so code that reflects over properties alone will
        /// not see it.
        /// </summary>
        public string UniqueID;

        /// <summary>
        /// the date and time this information was first polled as Local DateTime
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// the date and time this information was recently polled as Local DateTime
        /// </summary>
        public DateTime ModifiedOn { get; set; }

        /// <summary>
        /// the IP address of the box
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Version of the application to identify data stored
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// General board information about the box or wall unit
        /// </summary>
        public BoardInfo BoardInfo { get; set; }

        /// <summary>
        /// Information about the box
        /// </summary>
        public BoxInfo Box { get; set; }

        /// <summary>
        /// Gets the parsed box configuration
        /// </summary>
        public BoxConfig BoxConfig { get; set; }

        /// <summary>
        /// Eco sensor information node 
        /// </summary>
        public EcoInfo EcoInfo { get; set; }

        /// <summary>
        /// Gets the parsed eco weather config
        /// </summary>
        public EcoConfig EcoConfig { get; set; }

        /// <summary>
        /// Gets the parsed box week programm
        /// </summary>
        public BoxProgramTable BoxProgramTable { get; set; }

        /// <summary>
        /// Gets the parsed node information
        /// </summary>
        public List<NodeInfo> Nodes { get; set; }

        /// <summary>
        /// Gets the parsed node configurations
        /// </summary>
        public List<NodeConfig> NodeConfigs { get; set; }

        /// <summary>
        /// All Project information for the whole building
        /// </summary>
        public ProjectInformation ProjectInformation { get; set; }

        #region Dependence on created information ( that means not polled from web service )

        /// <summary>
        /// Power value from the box (only set by box)
        /// </summary>
        public int? BoxPowerMeasured { get; set; }

        /// <summary>
        /// Voltage value from the box (only set by box)
        /// </summary>
        public int? BoxVoltageMeasured { get; set; }

        /// <summary>
        /// Stores the Box description from Node information
        /// </summary>
        public string BoxDescription
        {
            // The value is computed on every read and never stored. It depends only on this
            // record's own Nodes.
            get
            {
                // When Nodes is null the label is always the empty string, even for an energy or
                // eco unit.
                if (Nodes != null)
                {
                    // Energy and eco units take their fixed names before any node is examined,
                    // told apart by the box node's software version as IsEnergy and IsEco do.
                    var box = Nodes.FirstOrDefault(w => w.node == (long)MainNode.Box)?.swversion ?? "";
                    if (box.StartsWith("16023") || box.StartsWith("19156"))
                    {
                        return Resources.AppResources.CommercialName_Box_Energy;
                    }
                    else if (box.StartsWith("17017"))
                    {
                        return Resources.AppResources.CommercialName_Box_Eco;
                    }

                    // The four valve and control-unit checks together cover every combination, so
                    // the final empty-string return is reached only when Nodes is null. An empty
                    // Nodes list matches the no-valves, no-control-unit case.
                    if (!Nodes.Any(n => ((NodeDeviceType)n.devtype).IsValve()) &&
                        !Nodes.Any(n => ((NodeDeviceType)n.devtype).IsControlUnit()))
                    {
                        return Resources.AppResources.CommercialName_Box_NoValves_NoControlUnit;
                    }
                    if (!Nodes.Any(n => ((NodeDeviceType)n.devtype).IsValve()) &&
                        Nodes.Any(n => ((NodeDeviceType)n.devtype).IsControlUnit()))
                    {
                        return Resources.AppResources.CommercialName_Box_NoValves_ControlUnit;
                    }
                    if (Nodes.Any(n => ((NodeDeviceType)n.devtype).IsValve()) &&
                        !Nodes.Any(n => ((NodeDeviceType)n.devtype).IsControlUnit()))
                    {
                        return Resources.AppResources.CommercialName_Box_Valves_NoControlUnit;
                    }
                    if (Nodes.Any(n => ((NodeDeviceType)n.devtype).IsValve()) &&
                        Nodes.Any(n => ((NodeDeviceType)n.devtype).IsControlUnit()))
                    {
                        return Resources.AppResources.CommercialName_Box_Valves_ControlUnit;
                    }
                }
                // Returned only when Nodes is null.
                return String.Empty;
            }
        }

        /// <summary>
        /// Stores the InletExhaustVents information
        /// </summary>
        public Dictionary<int, List<NodeExhaustVent>> InletExhaustVents { get; set; }

        /// <summary>
        /// Stores the FlowMeasurementDevices information
        /// </summary>
        public List<MeasurementDevice> FlowMeasurementDevices { get; set; }

        /// <summary>
        /// Stores the PowerMeasurementDevices information
        /// </summary>
        public List<MeasurementDevice> PowerMeasurementDevices { get; set; }

        #endregion
    }
}
