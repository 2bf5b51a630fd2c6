/*
 * Holds one device node's status and normalises each value as it is set. Integer fields are
 * clamped into fixed ranges, enum-valued fields are parsed from their text names with a few
 * placeholder strings mapped to dedicated members, and the location is URL-decoded. For UCCO2 and
 * UCRH nodes on the VIRT network, the temp, rh and co2 getters return the readings of node 1 from
 * the shared NornetixService node list instead of the node's own stored values. Two JSON-ignored
 * getters build UI presentation. NodeImageInfo picks a localized name, icon, image and optional
 * label from device type, software version prefix, subtype, node number and the service's eco
 * flags. NodeStatusIcon picks a fan level icon from the operation state.
 */
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using System;
using System.Linq;
using System.Net;
using Xamarin.Forms;

namespace ZalleDex.Service.BusinessObjects
{
    public class NodeInfo
    {
        /// <summary>
        /// Backing stores for the public properties. In this class the int fields are written only
        /// through setters that clamp them, so they stay inside each setter's range; the decimal
        /// readings are stored unclamped.
        /// </summary>
        private int _node;
        private NodeTypes.NodeDeviceType _devtype;
        private int _subtype;
        private NodeTypes.NodeNetwork _netw;
        private int _addr;
        private int _sub;
        private int _prnt;
        private int _asso;
        /// <summary>
        /// These two are private auto-properties rather than plain fields. The public swversion and
        /// serialnb properties read and write them unchanged, with no trimming or null handling.
        /// </summary>
        private string _swversion { get; set; }
        private string _serialnb { get; set; }
        private string _location;
        private NodeTypes.NodeOperationState _state;
        private int _cntdwn;
        private NodeTypes.NodeOperationMode _mode;
        private int _trgt;
        private int _actl;
        private int _ovrl;
        private int _snsr;
        private int _cerr;
        private decimal _temp;
        private decimal _rh;
        private decimal _co2;
        private int _rssi_n2m;
        private int _hop_via;
        private int _rssi_n2h;
        public bool show { get; set; }
        public bool link { get; set; }

        /// <summary>
        /// Setters of this shape clamp instead of throwing: 300 stores 255 and -4 stores 0. The
        /// node value is what the sensor getters match as 1, and what the valve cases match as 2,
        /// 3, 4, 67 and 68.
        /// </summary>
        public int node { get => _node; set { _node = value < 0 ? 0 : value > 255 ? 255 : value; } }
        /// <summary>
        /// The incoming value is turned into text with ToString and parsed by member name with
        /// Enum.Parse, which is case-sensitive here and throws ArgumentException for a name the
        /// enum lacks. A numeric string parses to that number even when no member has it. A null
        /// value throws before parsing. The getter returns the stored enum boxed as object.
        /// </summary>
        public object devtype { get => _devtype; set { _devtype = (NodeTypes.NodeDeviceType)Enum.Parse(typeof(NodeTypes.NodeDeviceType), value.ToString()); ; } }
        public int subtype { get => _subtype; set { _subtype = value < 0 ? 0 : value > 255 ? 255 : value; } }
        /// <summary>
        /// The text "-" maps to UNKN; any other text goes through the same Enum.Parse path as
        /// devtype. A stored VIRT value changes what temp, rh, co2 and the UCCO2 and UCRH image
        /// cases return.
        /// </summary>
        public object netw { get => _netw; set { _netw = value.ToString().Equals("-") ? NodeTypes.NodeNetwork.UNKN : (NodeTypes.NodeNetwork)Enum.Parse(typeof(NodeTypes.NodeNetwork), value.ToString()); ; } }
        public int addr { get => _addr; set { _addr = value < 0 ? 0 : value > 255 ? 255 : value; } }
        public int sub { get => _sub; set { _sub = value < 0 ? 0 : value > 255 ? 255 : value; } }
        public int prnt { get => _prnt; set { _prnt = value < 0 ? 0 : value > 255 ? 255 : value; } }
        public int asso { get => _asso; set { _asso = value < 0 ? 0 : value > 255 ? 255 : value; } }
        /// <summary>
        /// Read by NodeImageInfo for BOX nodes, where the version prefix selects the product
        /// variant, so it must be non-null before that getter runs for a BOX.
        /// </summary>
        public string swversion
        {
            get
            {
                return _swversion;
            }
            set { _swversion = value; }
        }
        public string serialnb
        {
            get
            {
                return _serialnb;
            }
            set { _serialnb = value; }
        }
        /// <summary>
        /// Stored URL-decoded, so "Living%20room" or "Living+room" both become "Living room".
        /// Reading the property gives back the decoded text, not the form that was set.
        /// </summary>
        public string location { get => _location; set { _location = WebUtility.UrlDecode(value);} }
        /// <summary>
        /// "-" is mapped to the Minus member before parsing, because "-" cannot be an enum member
        /// name and Enum.Parse would reject it. The stored state drives NodeStatusIcon.
        /// </summary>
        public object state { get => _state; set { _state = value.ToString().Equals("-") ? NodeTypes.NodeOperationState.Minus : (NodeTypes.NodeOperationState)Enum.Parse(typeof(NodeTypes.NodeOperationState), value.ToString()); ; } }
        /// <summary>
        /// Wider range than the other counters: 0..65535, so 70000 stores 65535.
        /// </summary>
        public int cntdwn { get => _cntdwn; set { _cntdwn = value < 0 ? 0 : value > 65535 ? 65535 : value; } }
        /// <summary>
        /// "N/A" is tested before "-", and each maps to its own member without reaching Enum.Parse.
        /// Any other text must match a member name exactly.
        /// </summary>
        public object mode { get => _mode; set { _mode = value.ToString().Equals("N/A") ? NodeTypes.NodeOperationMode.NotAvailable : value.ToString().Equals("-") ? NodeTypes.NodeOperationMode.Minus : (NodeTypes.NodeOperationMode)Enum.Parse(typeof(NodeTypes.NodeOperationMode), value.ToString()); ; } }
        /// <summary>
        /// trgt, actl, ovrl and snsr share the same 0..255 clamp as node.
        /// </summary>
        public int trgt { get => _trgt; set { _trgt = value < 0 ? 0 : value > 255 ? 255 : value; } }
        public int actl { get => _actl; set { _actl = value < 0 ? 0 : value > 255 ? 255 : value; } }
        public int ovrl { get => _ovrl; set { _ovrl = value < 0 ? 0 : value > 255 ? 255 : value; } }
        public int snsr { get => _snsr; set { _snsr = value < 0 ? 0 : value > 255 ? 255 : value; } }
        /// <summary>
        /// Clamped to 0..10 rather than 0..255, so 12 stores 10.
        /// </summary>
        public int cerr { get => _cerr; set { _cerr = value < 0 ? 0 : value > 10 ? 10 : value; } }
        /// <summary>
        /// Serves either the node's own stored reading or node 1's reading, depending on device
        /// type and network. The setter always writes the local value.
        /// </summary>
        public decimal temp
        {
            get
            {
                // Both UCCO2 and UCRH nodes on VIRT take their temperature from node 1; rh and co2
                // below each apply to only one of these types.
                if ((_devtype == NodeTypes.NodeDeviceType.UCCO2 || _devtype == NodeTypes.NodeDeviceType.UCRH) && _netw == NodeTypes.NodeNetwork.VIRT)
                {
                    // Looks up the live node list held by the service singleton. The ?. makes a
                    // null Nodes list yield null, and FirstOrDefault returns the first entry
                    // numbered 1, or null when none exists.
                    NodeInfo temperatureInfo = NornetixService.Instance.NornetixJSON.Nodes?.FirstOrDefault(w => w.node == 1);
                    if (temperatureInfo != null)
                    {
                        return temperatureInfo.temp;
                    }
                }
                // Reached for every other device type or network, and for virtual nodes when node
                // 1 is absent, so the locally stored value is the fallback.
                return _temp;
            }
            // For a virtual node the value written here is hidden by node 1's reading for as long
            // as node 1 is in the list.
            set => _temp = value;
        }
        public decimal rh
        {
            get
            {
                // Only UCRH on VIRT is redirected; a virtual UCCO2 node returns its own stored rh.
                if (_devtype == NodeTypes.NodeDeviceType.UCRH && _netw == NodeTypes.NodeNetwork.VIRT)
                {
                    // Same lookup as temp: first node numbered 1, or null when the list is null or
                    // has no such entry.
                    NodeInfo rhInfo = NornetixService.Instance.NornetixJSON.Nodes?.FirstOrDefault(w => w.node == 1);
                    if (rhInfo != null)
                    {
                        return rhInfo.rh;
                    }
                }
                // Fallback to the local value when the node is not redirected or node 1 is
                // missing.
                return _rh;
            }
            // As with temp, the stored value is shadowed while the redirect applies.
            set => _rh = value;
        }
        public decimal co2
        {
            get
            {
                // Only UCCO2 on VIRT is redirected; a virtual UCRH node returns its own stored
                // co2.
                if (_devtype == NodeTypes.NodeDeviceType.UCCO2 && _netw == NodeTypes.NodeNetwork.VIRT)
                {
                    // Same node-1 lookup as temp and rh, with the same null fallback.
                    NodeInfo co2Info = NornetixService.Instance.NornetixJSON.Nodes?.FirstOrDefault(w => w.node == 1);
                    if (co2Info != null)
                    {
                        return co2Info.co2;
                    }
                }
                // Local value for every node that is not redirected, or when node 1 is missing.
                return _co2;
            }
            set => _co2 = value;
        }
        /// <summary>
        /// rssi_n2m and rssi_n2h both clamp to 0..255.
        /// </summary>
        public int rssi_n2m { get => _rssi_n2m; set { _rssi_n2m = value < 0 ? 0 : value > 255 ? 255 : value; } }
        /// <summary>
        /// Clamped to 0..31, so 40 stores 31.
        /// </summary>
        public int hop_via { get => _hop_via; set { _hop_via = value < 0 ? 0 : value > 31 ? 31 : value; } }
        public int rssi_n2h { get => _rssi_n2h; set { _rssi_n2h = value < 0 ? 0 : value > 255 ? 255 : value; } }
        /// <summary>
        /// Kept out of JSON so that serialising the node does not emit image objects. The getter
        /// builds a new NodeImageInfo and new image sources on every read. It returns null when no
        /// case matches, so callers must handle null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NodeImageInfo NodeImageInfo {
            get
            {
                // Each case either returns at once or breaks to the null at the end. Within a
                // case, the order of the tests decides which match wins.
                switch (_devtype)
                {
                    // BOX variants are told apart by the leading digits of the software version.
                    // The prefixes are tested in order and the first match returns.
                    case NodeTypes.NodeDeviceType.BOX:
                        // Checked before the other prefixes. Subtype 10 gets its own name, and any
                        // other subtype shares the 16013/12038 name, icon and image.
                        if (_swversion.StartsWith("16010"))
                        {
                            if (subtype == 10)
                            {
                                return new NodeImageInfo { OfficialName = AppResources.OfficialName_Box_16013_12038_10, Icon = ImageSource.FromFile("nornetix_box_focus.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxFocusImage) };
                            }
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_Box_16013_12038, Icon = ImageSource.FromFile("nornetix_box_focus.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxFocusImage) };
                        }
                        else if (_swversion.StartsWith("16013") || _swversion.StartsWith("12038"))
                        {
                            // Same presentation as the 16010 fallback, for either of two version
                            // prefixes.
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_Box_16013_12038, Icon = ImageSource.FromFile("nornetix_box_focus.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxFocusImage) };
                        }
                        else if (_swversion.StartsWith("14033"))
                        {
                            // The 14033 prefix uses the silent icon and image.
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_Box_14033, Icon = ImageSource.FromFile("nornetix_box_silent.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxSilentImage) };
                        }
                        else if (_swversion.StartsWith("16056"))
                        {
                            // The 16056 prefix pairs the connect icon with the silent image.
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_Box_16056, Icon = ImageSource.FromFile("nornetix_box_connect.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxSilentImage) };
                        }
                        else if (_swversion.StartsWith("13064"))
                        {
                            // The 13064 prefix uses the DIN unit icon and image rather than a box
                            // image.
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_Box_13064, Icon = ImageSource.FromFile("iq_unit_din.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.IqUnitImage) };
                        }
                        else if (_swversion.StartsWith("16023") || _swversion.StartsWith("19156"))
                        {
                            // Default name and image for the 16023 and 19156 prefixes; the subtype
                            // switch below may replace one or both.
                            string officialName = AppResources.OfficialName_Box_16023;
                            ImageSource image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxEnergyImage);
                            // Subtypes 0 and 16..31 replace only the name, and 48 and 50 also
                            // switch to the comfort image. Any other subtype keeps both defaults.
                            // For example, subtype 5 returns the plain 16023 name with the energy
                            // image.
                            switch (subtype)
                            {
                                case 0:
                                    officialName = AppResources.OfficialName_Box_16023_production;
                                    break;
                                case 16:
                                    officialName = AppResources.OfficialName_Box_16023_16;
                                    break;
                                case 17:
                                    officialName = AppResources.OfficialName_Box_16023_17;
                                    break;
                                case 18:
                                    officialName = AppResources.OfficialName_Box_16023_18;
                                    break;
                                case 19:
                                    officialName = AppResources.OfficialName_Box_16023_19;
                                    break;
                                case 20:
                                    officialName = AppResources.OfficialName_Box_16023_20;
                                    break;
                                case 21:
                                    officialName = AppResources.OfficialName_Box_16023_21;
                                    break;
                                case 22:
                                    officialName = AppResources.OfficialName_Box_16023_22;
                                    break;
                                case 23:
                                    officialName = AppResources.OfficialName_Box_16023_23;
                                    break;
                                case 24:
                                    officialName = AppResources.OfficialName_Box_16023_24;
                                    break;
                                case 25:
                                    officialName = AppResources.OfficialName_Box_16023_25;
                                    break;
                                case 26:
                                    officialName = AppResources.OfficialName_Box_16023_26;
                                    break;
                                case 27:
                                    officialName = AppResources.OfficialName_Box_16023_27;
                                    break;
                                case 28:
                                    officialName = AppResources.OfficialName_Box_16023_28;
                                    break;
                                case 29:
                                    officialName = AppResources.OfficialName_Box_16023_29;
                                    break;
                                case 30:
                                    officialName = AppResources.OfficialName_Box_16023_30;
                                    break;
                                case 31:
                                    officialName = AppResources.OfficialName_Box_16023_31;
                                    break;
                                // Subtype 48: the name changes and the image becomes the comfort
                                // variant; the icon and label still stay the energy ones.
                                case 48:
                                    officialName = AppResources.OfficialName_Box_16023_48;
                                    image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxEnergyComfortImage);
                                    break;
                                case 50:
                                    officialName = AppResources.OfficialName_Box_16023_50;
                                    image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxEnergyComfortImage);
                                    break;
                            }
                            // Every 16023 or 19156 box returns the same energy icon and ETA label,
                            // whatever its subtype.
                            return new NodeImageInfo { OfficialName = officialName, Icon = ImageSource.FromFile("nornetix_box_energy.png"), Image = image, Label = ImageSource.FromFile("icoon_ETA.png") };
                        }
                        else if (_swversion.StartsWith("17017"))
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_Box_17017, Icon = ImageSource.FromFile("nornetix_box_eco.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxEcoImage) };
                        }
                        else if (_swversion.StartsWith("18083"))
                        {
                            // Subtypes 11 and 12 get their own names; any other subtype keeps the
                            // base 18083 name. All share the silent icon and image.
                            string officialName = AppResources.OfficialName_Box_18083;
                            switch (subtype)
                            {
                                case 11:
                                    officialName = AppResources.OfficialName_Box_18083_11;
                                    break;
                                case 12:
                                    officialName = AppResources.OfficialName_Box_18083_12;
                                    break;
                            }
                            return new NodeImageInfo { OfficialName = officialName, Icon = ImageSource.FromFile("nornetix_box_silent.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxSilentImage) };
                        }
                        // A BOX whose version prefix matches none of the tests above gets null.
                        break;
                    case NodeTypes.NodeDeviceType.VLV:
                        // Nodes 67 and 68 are tested before the eco check, so they show as zone 1
                        // and zone 2 valves even when the service is in eco mode.
                        if (_node == 67)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLV_TWOZONE1, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.ValveZoneImage), Label = ImageSource.FromFile("valve_zone1.png") };
                        }
                        else if (_node == 68)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLV_TWOZONE2, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.ValveZoneImage), Label = ImageSource.FromFile("valve_zone2.png") };
                        }
                        // In eco mode only nodes 2, 3 and 4 are mapped, and any other VLV node
                        // number falls to null. The subtype test below is used only outside eco
                        // mode.
                        if (NornetixService.Instance.IsEco)
                        {
                            if (_node == 2)
                            {
                                return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLV_ECO_ODA, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxEcoImage), Label = ImageSource.FromFile("valve_zone1.png") };
                            }
                            else if (_node == 3)
                            {
                                // Node 3 takes the zone-1 name when the service reports two zones,
                                // and the single-zone name otherwise. Icon, image and label are
                                // the same either way.
                                if (NornetixService.Instance.IsEcoTwoZone)
                                {
                                    return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLV_ECO_ETA1, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.EtaValveEcoImage), Label = ImageSource.FromFile("valve_zone1.png") };
                                }
                                else
                                {
                                    return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLV_ECO_ETA, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.EtaValveEcoImage), Label = ImageSource.FromFile("valve_zone1.png") };
                                }
                            }
                            else if (_node == 4)
                            {
                                return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLV_ECO_ETA2, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.EtaValveEcoImage), Label = ImageSource.FromFile("valve_zone2.png") };
                            }
                        }
                        else if (_subtype == 0 || _subtype == 7)
                        {
                            // Outside eco mode, only subtypes 0 and 7 are mapped; other subtypes
                            // give null.
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLV_0_OR_7, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.SensorlessValveImage), Label = ImageSource.FromFile("sensorless.png") };
                        }
                        // Any VLV node not matched above ends as null.
                        break;
                    case NodeTypes.NodeDeviceType.VLVCO2:
                        // Same eco node layout as VLV, but with CO2-specific names for nodes 3 and
                        // 4. Node 2 reuses the VLV outdoor-air entry.
                        if (NornetixService.Instance.IsEco)
                        {
                            if (_node == 2)
                            {
                                return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLV_ECO_ODA, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxEcoImage), Label = ImageSource.FromFile("valve_zone1.png") };
                            }
                            else if (_node == 3)
                            {
                                if (NornetixService.Instance.IsEcoTwoZone)
                                {
                                    return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVCO2_ECO_ETA1, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.EtaValveEcoImage), Label = ImageSource.FromFile("valve_zone1.png") };
                                }
                                else
                                {
                                    return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVCO2_ECO_ETA, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.EtaValveEcoImage), Label = ImageSource.FromFile("valve_zone1.png") };
                                }
                            }
                            else if (_node == 4)
                            {
                                return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVCO2_ECO_ETA2, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.EtaValveEcoImage), Label = ImageSource.FromFile("valve_zone2.png") };
                            }
                        }
                        else
                        {
                            // Subtypes 0 and 4 share the office label, and 6 gets the WC image and
                            // label.
                            if (_subtype == 0 || _subtype == 4)
                            {
                                return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVCO2_0_OR_4, Icon = ImageSource.FromFile("valve_co2.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.SensorlessValveImage), Label = ImageSource.FromFile("office.png") };
                            }
                            else if (_subtype == 6)
                            {
                                return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVCO2_6, Icon = ImageSource.FromFile("valve_co2.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.Co2ValveWcImage), Label = ImageSource.FromFile("wc.png") };
                            }
                        }
                        // Runs after both branches, so subtype 14 maps to the bedroom presentation
                        // outside eco mode, and also in eco mode for node numbers other than 2, 3
                        // and 4.
                        if (_subtype == 14)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVCO2_14, Icon = ImageSource.FromFile("valve_co2.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.Co2ValveBedroomImage), Label = ImageSource.FromFile("bedroom.png") };
                        }
                        // Anything else for VLVCO2 gives null.
                        break;
                    case NodeTypes.NodeDeviceType.VLVRH:
                        // Same eco node layout again, with RH-specific names for nodes 3 and 4.
                        if (NornetixService.Instance.IsEco)
                        {
                            if (_node == 2)
                            {
                                return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLV_ECO_ODA, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxEcoImage), Label = ImageSource.FromFile("valve_zone1.png") };
                            }
                            else if (_node == 3)
                            {
                                if (NornetixService.Instance.IsEcoTwoZone)
                                {
                                    return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVRH_ECO_ETA1, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.EtaValveEcoImage), Label = ImageSource.FromFile("valve_zone1.png") };
                                }
                                else
                                {
                                    return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVRH_ECO_ETA, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.EtaValveEcoImage), Label = ImageSource.FromFile("valve_zone1.png") };
                                }
                            }
                            else if (_node == 4)
                            {
                                return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVRH_ECO_ETA2, Icon = ImageSource.FromFile("valve_sensorless.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.EtaValveEcoImage), Label = ImageSource.FromFile("valve_zone2.png") };
                            }
                        }
                        else
                        {
                            // Outside eco mode only subtypes 0 and 5 are mapped, both to the
                            // bathroom presentation.
                            if (_subtype == 0 || _subtype == 5)
                            {
                                return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVRH_0_OR_5, Icon = ImageSource.FromFile("valve_rh.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.HumidityValveBathroomImage), Label = ImageSource.FromFile("bathroom.png") };
                            }
                        }
                        // Eco nodes other than 2, 3 and 4, and other subtypes outside eco mode,
                        // give null.
                        break;
                    case NodeTypes.NodeDeviceType.VLVCO2RH:
                        // Any positive subtype returns the bathroom presentation, and subtype 0
                        // gives null. The eco flags are not consulted for this type.
                        if (_subtype > 0)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_VLVCO2RH, Icon = ImageSource.FromFile("valve_rh.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.HumidityValveBathroomImage), Label = ImageSource.FromFile("bathroom.png") };
                        }
                        break;
                    // Mapped whatever its subtype, node number or network.
                    case NodeTypes.NodeDeviceType.UC:
                        return new NodeImageInfo { OfficialName = AppResources.OfficialName_UC, Icon = ImageSource.FromFile("user_controller.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.UserControlImage) };
                    case NodeTypes.NodeDeviceType.UCCO2:
                        // The VIRT network test matches the one used by temp and co2. A virtual
                        // UCCO2 is shown as a box CO2 sensor, and any other network as a user
                        // controller.
                        if(_netw != NodeTypes.NodeNetwork.VIRT)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_UCCO2, Icon = ImageSource.FromFile("user_controller_co2.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.UserControlImage) };
                        }
                        else
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_BoxSensorCO2, Icon = ImageSource.FromFile("box_sensor_co2.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxSensorCo2Image) };
                        }
                    case NodeTypes.NodeDeviceType.UCRH:
                        // Same split for UCRH: a virtual node is shown as a box RH sensor, and any
                        // other as a user controller.
                        if (_netw != NodeTypes.NodeNetwork.VIRT)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_UCRH, Icon = ImageSource.FromFile("user_controller_rh.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.UserControlImage) };
                        }
                        else
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_BoxSensorRH, Icon = ImageSource.FromFile("box_sensor_rh.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoxSensorRhImage) };
                        }
                    case NodeTypes.NodeDeviceType.UCBAT:
                        return new NodeImageInfo { OfficialName = AppResources.OfficialName_UCBAT, Icon = ImageSource.FromFile("user_controller_battery.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.UserControlImage) };
                    case NodeTypes.NodeDeviceType.SWITCH:
                        return new NodeImageInfo { OfficialName = AppResources.OfficialName_SWITCH, Icon = ImageSource.FromFile("switch_sensor.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.SwitchImage) };
                    // CLIMA and TRONIC share one mapping keyed only by subtype.
                    case NodeTypes.NodeDeviceType.CLIMA:
                    case NodeTypes.NodeDeviceType.TRONIC:
                        // Subtypes 0, 1, 8 and 9 each get their own name, and 10/11 and 12/13
                        // share one name per pair. Only the 12/13 pair uses the clima icon and
                        // image instead of the tronic ones.
                        if (_subtype == 0)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_CLIMA_0, Icon = ImageSource.FromFile("control_unit_tronic.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.ControlUnitTronicImage) };
                        }
                        else if (_subtype == 1)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_CLIMA_1, Icon = ImageSource.FromFile("control_unit_tronic.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.ControlUnitTronicImage) };
                        }
                        else if (_subtype == 8)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_CLIMA_8, Icon = ImageSource.FromFile("control_unit_tronic.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.ControlUnitTronicImage) };
                        }
                        else if (_subtype == 9)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_CLIMA_9, Icon = ImageSource.FromFile("control_unit_tronic.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.ControlUnitTronicImage) };
                        }
                        else if (_subtype == 10 || _subtype == 11)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_CLIMA_10_OR_11, Icon = ImageSource.FromFile("control_unit_tronic.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.ControlUnitTronicImage) };
                        }
                        else if (_subtype == 12 || _subtype == 13)
                        {
                            return new NodeImageInfo { OfficialName = AppResources.OfficialName_CLIMA_12_OR_13, Icon = ImageSource.FromFile("control_unit_clima.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.ControlUnitClimaImage) };
                        }
                        // CLIMA or TRONIC subtypes outside those listed give null.
                        break;
                    case NodeTypes.NodeDeviceType.ACTUAT:
                        return new NodeImageInfo { OfficialName = AppResources.OfficialName_ACTUAT, Icon = ImageSource.FromFile("actuator.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.ActuatorImage) };
                    case NodeTypes.NodeDeviceType.IAV:
                        return new NodeImageInfo { OfficialName = AppResources.OfficialName_IAV, Icon = ImageSource.FromFile("intelli_air_valve_slave.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.IavImage) };
                    case NodeTypes.NodeDeviceType.IAVCO2:
                        return new NodeImageInfo { OfficialName = AppResources.OfficialName_IAV_CO2, Icon = ImageSource.FromFile("intelli_air_valve_slave.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.IavImage) };
                    case NodeTypes.NodeDeviceType.IAVRH:
                        return new NodeImageInfo { OfficialName = AppResources.OfficialName_IAV_RH, Icon = ImageSource.FromFile("intelli_air_valve_slave.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.IavImage) };
                    case NodeTypes.NodeDeviceType.BCB:
                        return new NodeImageInfo { OfficialName = AppResources.OfficialName_BCB, Icon = ImageSource.FromFile("BoilerControl.png"), Image = Forms9Patch.ImageSource.FromMultiResource(Images.BoilerControlImage) };
                }
                // Reached by every case that breaks and by device types with no case of their own.
                return null;
            }
        }
        /// <summary>
        /// Also excluded from JSON. The icon is chosen from the stored operation state alone, and a
        /// new ImageSource is built on each read.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ImageSource NodeStatusIcon {
            get
            {
                // Manual (MAN) and CNT states map to the fan level 1, 2 or 3 icons. AUTO and every
                // AUT state show auto.
                if (_state == NodeTypes.NodeOperationState.MAN1)
                {
                    return ImageSource.FromFile("low.png");
                }
                else if (_state == NodeTypes.NodeOperationState.MAN2)
                {
                    return ImageSource.FromFile("medium.png");
                }
                else if (_state == NodeTypes.NodeOperationState.MAN3)
                {
                    return ImageSource.FromFile("high.png");
                }
                else if (_state == NodeTypes.NodeOperationState.AUTO || _state == NodeTypes.NodeOperationState.AUT1 || _state == NodeTypes.NodeOperationState.AUT2 || _state == NodeTypes.NodeOperationState.AUT3)
                {
                    return ImageSource.FromFile("auto.png");
                }
                else if (_state == NodeTypes.NodeOperationState.CNT1)
                {
                    // The CNT levels reuse the same three icons as the MAN levels.
                    return ImageSource.FromFile("low.png");
                }
                else if (_state == NodeTypes.NodeOperationState.CNT2)
                {
                    return ImageSource.FromFile("medium.png");
                }
                else if (_state == NodeTypes.NodeOperationState.CNT3)
                {
                    return ImageSource.FromFile("high.png");
                }
                else
                {
                    // Every state not tested above, including the Minus value that "-" parses to,
                    // also shows the low icon, so this getter never returns null.
                    return ImageSource.FromFile("low.png");
                }
            }
        }
    }
}
