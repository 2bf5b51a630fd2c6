/*
 * Keeps an in-memory list of per-unit profiles, loaded once through the platform Read service when
 * the singleton is first built, and writes the whole list back through the platform Save service
 * after each change. Most members read the profile chosen by Constants.Network.BoxUniqueID through
 * the NornetixJSON property, so that ID must be set and present in Profiles first. Control and
 * settings methods send a command through NodeService or BoxService, then update the cached
 * profile and save only when the device call succeeds. Refresh methods check the connection, pull
 * device data and save. Read-only helpers build zone lists, pairing trees, air-quality grades,
 * wizard calibration lists and notifications from the cached nodes and configs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ZalleDex.Controls.NornetixNotification;
using ZalleDex.Models;
using ZalleDex.Helpers;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessLogicLayer;
using Newtonsoft.Json;
using static ZalleDex.Helpers.Constants;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms;
using ZalleDex.Service.BusinessObjects;
using static ZalleDex.Helpers.Constants.BoxTypes;
using static ZalleDex.Helpers.Constants.NodeTypes;
using System.IO;
using System.Text;
using PCLStorage;
using SkiaSharp;
using ZalleDex.Interfaces;


namespace ZalleDex
{
    /// <summary>
    /// Singleton that keeps the saved multi-unit file in NornetixJSONList, with one profile per
    /// unit keyed by its unique ID. Nearly every member works on the profile picked by
    /// Constants.Network.BoxUniqueID.
    /// </summary>
    public sealed class NornetixService
    {
        #region -----Singelton-----
        /// <summary>
        /// Holds the single instance. It is created on the first read of Instance, and every later
        /// read returns that same object.
        /// </summary>
        private static NornetixService instance = null;
        public static NornetixService Instance
        {
            get
            {
                // The first access runs the constructor, which waits for Init to finish, so that
                // first caller also waits for the file read.
                if (instance == null)
                {
                    instance = new NornetixService();

                }
                return instance;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// In-memory copy of the whole saved file. It holds list-wide data such as PINCode,
        /// installer information, app version and platform, plus Profiles keyed by unit ID. It
        /// stays null when no readable file existed at startup, until CreateFile builds one.
        /// </summary>
        public NornetixJSONList NornetixJSONList;

        /// <summary>
        /// Used for node-level device calls: indicator, link mode, operation state, node info and
        /// node configs. Init always creates it, even when no file was read.
        /// </summary>
        public NodeService NodeService;

        /// <summary>
        /// Used for unit-level device calls: configs, info, calibration, install mode and program
        /// table. Init creates it together with NodeService.
        /// </summary>
        public BoxService BoxService;

        /// <summary>
        /// Indexes Profiles with the current BoxUniqueID on every get and set. Reading throws when
        /// the list is null, the ID is null or the ID has no profile. Setting adds or replaces the
        /// profile under that ID.
        /// </summary>
        public NornetixJSON NornetixJSON { get { return NornetixJSONList.Profiles[Constants.Network.BoxUniqueID]; } set { NornetixJSONList.Profiles[Constants.Network.BoxUniqueID] = value; } }

        /// <summary>
        /// Reads straight from the list, so it throws when no file has been loaded or created.
        /// </summary>
        public int PINCode { get { return NornetixJSONList.PINCode; } }

        /// <summary>
        /// Becomes true once ReadFile has parsed a file at startup or CreateFile has built a new
        /// list. It says nothing about whether a unit is selected.
        /// </summary>
        public bool NornetixJSONExists { get { return NornetixJSONList != null; } }

        /// <summary>
        /// True when any cached node's devtype counts as a valve. Any exception, including no
        /// selected profile or a null Nodes list, gives false.
        /// </summary>
        public bool HasValves { get { try { return NornetixJSON.Nodes.Any(n => ((NodeDeviceType)n.devtype).IsValve()); } catch (Exception ex) { return false; } } }

        /// <summary>
        /// Finds the box node and tests the start of its swversion against three prefixes. A
        /// missing box node or a null swversion throws inside and gives false. The prefixes tested
        /// by IsSilent, IsEnergy and IsEco all differ, so at most one of the three is true for a
        /// given version.
        /// </summary>
        public bool IsSilent { get { try { var box = NornetixJSON.Nodes?.FirstOrDefault(w => w.node == (long)Constants.MainNode.Box).swversion; return box.StartsWith("14033") || box.StartsWith("16056") || box.StartsWith("18083"); } catch (Exception ex) { return false; } } }

        /// <summary>
        /// Same lookup as IsSilent with two other prefixes. This flag picks the Energy branch in
        /// GetZones, GetPairComponentsList and GetZoneListItemInfo, and it decides whether
        /// RefreshFile fetches the program table.
        /// </summary>
        public bool IsEnergy { get { try { var box = NornetixJSON.Nodes?.FirstOrDefault(w => w.node == (long)Constants.MainNode.Box).swversion; return box.StartsWith("16023") || box.StartsWith("19156"); } catch (Exception ex) { return false; } } }

        /// <summary>
        /// Same lookup with a single prefix. It selects the Eco branch in GetZones and makes
        /// GetPairComponentsList skip node 2.
        /// </summary>
        public bool IsEco { get { try { var box = NornetixJSON.Nodes?.FirstOrDefault(w => w.node == (long)Constants.MainNode.Box).swversion; return box.StartsWith("17017"); } catch (Exception ex) { return false; } } }

        /// <summary>
        /// Counts the valve nodes and is true only when there are exactly three; two or four valves
        /// give false. GetZones uses it inside the Eco branch to choose between valve zones and the
        /// box alone.
        /// </summary>
        public bool IsEcoTwoZone { get { try { return NornetixJSON.Nodes.Where(n => ((NodeDeviceType)n.devtype).IsValve()).Count() == 3; } catch (Exception) { return false; } } }

        /// <summary>
        /// Reads the box node's subtype and is true only for the odd values 17 through 31. For
        /// example 21 gives true and 20 or 33 give false. With no Nodes list the value is null and
        /// falls to the default case.
        /// </summary>
        public bool IsEnergyTwoZone { get { try { var box = NornetixJSON.Nodes?.FirstOrDefault(w => w.node == (long)Constants.MainNode.Box).subtype; switch (box) { case 17: case 19: case 21: case 23: case 25: case 27: case 29: case 31: return true; default: return false; } } catch (Exception) { return false; } } }

        /// <summary>
        /// Uses the Country setting from the box config when it exists. Otherwise the UI culture
        /// decides: nl-BE and fr-BE give Belgium, nl-NL and nl give TheNetherlands, fr gives
        /// France, and any other name gives Other. Any exception, for example with no profile
        /// selected, gives Unknown.
        /// </summary>
        public BoxSettingsCountry GetCountry { get { try { if (Instance.NornetixJSON?.BoxConfig?.Settings?.Country != null) { var country = Instance.NornetixJSON?.BoxConfig?.Settings?.Country?.Val; return (BoxSettingsCountry)country.Value; } else { switch (AppResources.Culture.Name) { case "nl-BE": case "fr-BE": return BoxSettingsCountry.Belgium; case "nl-NL": case "nl": return BoxSettingsCountry.TheNetherlands; case "fr": return BoxSettingsCountry.France; default: return BoxSettingsCountry.Other; } } } catch (Exception ex) { return BoxSettingsCountry.Unknown; } } }

        /// <summary>
        /// True when any cached node's devtype counts as a sensor. Exceptions give false, as in
        /// HasValves.
        /// </summary>
        public bool HasSensor { get { try { return NornetixJSON.Nodes.Any(n => ((NodeDeviceType)n.devtype).IsSensor()); } catch (Exception ex) { return false; } } }

        /// <summary>
        /// Last result of IsBoxConnected, so it is only as fresh as the most recent connectivity
        /// check.
        /// </summary>
        public bool isOnline { get; internal set; }
        #endregion

        #region Methods

        /// <summary>
        /// Runs Init on a thread-pool task and blocks until it completes, so the services and the
        /// loaded list are ready once the constructor returns.
        /// </summary>
        public NornetixService()
        {
            Task.Run(async () => { await Init(); }).Wait();
        }

        private async Task Init()
        {
            // ReadFile yields null for a missing or unparsable file. The list then stays null and
            // NornetixJSONExists reads false, while the services below are still created.
            NornetixJSONList = await ReadFile();
            if (NornetixJSONList != null)
            {
                // Older files may lack installer data. Filling it in here lets later code use
                // InstallerInformation without null checks.
                if (NornetixJSONList.InstallerInformation == null)
                {
                    NornetixJSONList.InstallerInformation = new InstallerInformation();
                }
                // Both dictionaries are reset together whenever either one is null, so after Init
                // both are non-null.
                if (NornetixJSONList.InstallerInformation.PowerMeasurementDevices == null || NornetixJSONList.InstallerInformation.FlowMeasurementDevices == null)
                {
                    NornetixJSONList.InstallerInformation.FlowMeasurementDevices = new Dictionary<int, MeasurementDevice>();
                    NornetixJSONList.InstallerInformation.PowerMeasurementDevices = new Dictionary<int, MeasurementDevice>();
                }
                // Stamps the running app's version and platform on every load, so the next save
                // records the current values instead of those in the file.
                NornetixJSONList.CurrentAppVersion = DependencyService.Get<IMethodsPlatforms>()?.GetVersion();
                NornetixJSONList.Platform = Device.RuntimePlatform;
            }
            // Created whether or not a file was read, because CreateFile needs both services to
            // build the first profile.
            NodeService = new NodeService();
            BoxService = new BoxService();

        }

        /// <summary>
        /// Static and independent of Instance. It asks a fresh NodeService for node 1's info and
        /// returns its serialnb, or null when GetInfo returns null.
        /// </summary>
        public static async Task<string> GetBoxUniqueID(bool isInitOnlineCheck = true)
        {
            return (await new NodeService().GetInfo(1, isInitOnlineCheck))?.serialnb;
        }

        /// <summary>
        /// Delegates to NodeService and stores the outcome in isOnline before returning it. The
        /// default arguments are passed through unchanged.
        /// </summary>
        public async Task<bool> IsBoxConnected(string ipAddress = null,string uniqueId = "", bool isInitOnlineCheck = false)
        {
            isOnline = await Instance?.NodeService?.IsBoxConnected(ipAddress,uniqueId,isInitOnlineCheck);
            return isOnline;
        }

        /// <summary>
        /// Builds the zone list that depends on unit type. Energy gives the valve zones followed by
        /// the box. Eco with three valves gives the valve zones except node 2, and Eco otherwise
        /// gives only the box. Other units give the valves, or the box when there are no valves;
        /// with includeBoxIntoZones they give the box first and then the valves. Each branch
        /// inner-joins nodes to configs on node number, so a node without a config is dropped.
        /// </summary>
        public List<ZoneListItem> GetZones(bool includeBoxIntoZones = false)
        {
            try
            {
                // With no file loaded there is no profile to read, so an empty list is returned
                // instead of letting the NornetixJSON getter throw.
                if (!NornetixJSONExists)
                {
                    return new List<ZoneListItem>();
                }
                else if (IsEnergy)
                {
                    // Energy units list the valve zones first. The box is then appended, so it is
                    // always the last item.
                    var zones = NornetixJSON.Nodes?.Where(w => w != null && w.IsZone() && ((NodeDeviceType)w.devtype).IsValve());
                    var configs = NornetixJSON.NodeConfigs?.Where(nc => nc != null);
                    var zoneList = zones?.Join(configs, nodeInfo => nodeInfo.node, nodeConfig => nodeConfig.node,
                                                        (nodeInfo, nodeConfig) => GetZoneListItemInfo(nodeInfo, nodeConfig)).ToList();

                    var systems = NornetixJSON.Nodes?.Where(w => w != null && w.node == (long)MainNode.Box);
                    var configsBox = NornetixJSON.NodeConfigs?.Where(nc => nc != null);
                    zoneList.AddRange(systems?.Join(configsBox, nodeInfo => nodeInfo.node, nodeConfig => nodeConfig.node,
                                                        (nodeInfo, nodeConfig) => GetZoneListItemInfo(nodeInfo, nodeConfig)).ToList());
                    return zoneList;
                }
                else if (IsEco)
                {
                    if (IsEcoTwoZone)
                    {
                        // Eco units with three valves drop node 2 and keep the other valve zones.
                        var zones = NornetixJSON.Nodes?.Where(w => w != null && w.node != 2 && w.IsZone() && ((NodeDeviceType)w.devtype).IsValve());
                        var configs = NornetixJSON.NodeConfigs?.Where(nc => nc != null);
                        var zoneList = zones?.Join(configs, nodeInfo => nodeInfo.node, nodeConfig => nodeConfig.node,
                                                        (nodeInfo, nodeConfig) => GetZoneListItemInfo(nodeInfo, nodeConfig)).ToList();
                        return zoneList;
                    }
                    else
                    {
                        // An Eco unit without three valves has the box as its only zone.
                        var systems = NornetixJSON.Nodes?.Where(w => w != null && w.node == (long)MainNode.Box);
                        var configsBox = NornetixJSON.NodeConfigs?.Where(nc => nc != null);
                        var zoneList = systems?.Join(configsBox, nodeInfo => nodeInfo.node, nodeConfig => nodeConfig.node,
                                                        (nodeInfo, nodeConfig) => GetZoneListItemInfo(nodeInfo, nodeConfig)).ToList();
                        return zoneList;
                    }
                }
                else
                {
                    // By default the box appears only when the unit has no valves, so valve units
                    // show just their zones.
                    if (!includeBoxIntoZones)
                    {
                        if (HasValves)
                        {
                            var zones = NornetixJSON.Nodes?.Where(w => w != null && w.IsZone() && ((NodeDeviceType)w.devtype).IsValve());
                            var configs = NornetixJSON.NodeConfigs?.Where(nc => nc != null);
                            var zoneList = zones?.Join(configs, nodeInfo => nodeInfo.node, nodeConfig => nodeConfig.node,
                                                        (nodeInfo, nodeConfig) => GetZoneListItemInfo(nodeInfo, nodeConfig)).ToList();
                            return zoneList;
                        }
                        else
                        {
                            var systems = NornetixJSON.Nodes?.Where(w => w != null && w.node == (long)MainNode.Box);
                            var configsBox = NornetixJSON.NodeConfigs?.Where(nc => nc != null);
                            var zoneList = systems?.Join(configsBox, nodeInfo => nodeInfo.node, nodeConfig => nodeConfig.node,
                                                        (nodeInfo, nodeConfig) => GetZoneListItemInfo(nodeInfo, nodeConfig)).ToList();
                            return zoneList;
                        }
                    }

                    // With includeBoxIntoZones the box entry comes first and the valve zones
                    // follow, whatever HasValves says.
                    var systems2 = NornetixJSON.Nodes?.Where(w => w != null && w.node == (long)MainNode.Box);
                    var configsBox2 = NornetixJSON.NodeConfigs?.Where(nc => nc != null);
                    var zones2 = NornetixJSON.Nodes?.Where(w => w != null && w.IsZone() && ((NodeDeviceType)w.devtype).IsValve());
                    var configs2 = NornetixJSON.NodeConfigs?.Where(nc => nc != null);
                    var zoneList2 = systems2?.Join(configsBox2, nodeInfo => nodeInfo.node, nodeConfig => nodeConfig.node,
                                                        (nodeInfo, nodeConfig) => GetZoneListItemInfo(nodeInfo, nodeConfig)).ToList();
                    zoneList2.AddRange(zones2?.Join(configs2, nodeInfo => nodeInfo.node, nodeConfig => nodeConfig.node,
                                                        (nodeInfo, nodeConfig) => GetZoneListItemInfo(nodeInfo, nodeConfig)).ToList());
                    return zoneList2;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null Nodes or NodeConfigs list reaching Join, gives an
                // empty list instead of an exception.
                return new List<ZoneListItem>();
            }
        }

        /// <summary>
        /// Collects the CO2 and RH grades for the given node and for its direct children (nodes
        /// whose prnt is that node). It returns the grade with the highest underlying enum value.
        /// With no node, the two grades cover every CO2 and RH node in the profile.
        /// </summary>
        public ZoneQualityStatus GetAirQuality(NodeInfo node = null)
        {
            List<ZoneQualityStatus> list = new List<ZoneQualityStatus>();
            list.Add(GetCO2AirQuality(node));
            list.Add(GetRHAirQuality(node));
            if (node != null)
            {
                foreach (var child in NornetixJSON.Nodes.Where(w => node.node == w.prnt).ToList())
                {
                    list.Add(GetCO2AirQuality(child));
                    list.Add(GetRHAirQuality(child));
                }

            }
            return list.Max();
        }

        /// <summary>
        /// Grades the highest CO2 reading among the chosen CO2 nodes. For example readings 800 and
        /// 2500 give a maximum of 2500, which is Mediocre; 2000 gives Excellent and 5001 gives Bad.
        /// With no CO2 node the result is None.
        /// </summary>
        public ZoneQualityStatus GetCO2AirQuality(NodeInfo node = null)
        {
            var filteredValues = node == null ? NornetixJSON.Nodes.Where(w => w.IsCO2Node()).ToList() : NornetixJSON.Nodes.Where(w => w.IsCO2Node() && w.node == node.node).ToList();
            if (filteredValues == null || filteredValues.Count <= 0)
                return ZoneQualityStatus.None;

            var currentCO2 = filteredValues.Max(m => m.co2);
            if (currentCO2 <= 2000)
                return ZoneQualityStatus.Excellent;
            else if (currentCO2 > 5000)
                return ZoneQualityStatus.Bad;
            return ZoneQualityStatus.Mediocre;
        }

        /// <summary>
        /// Same node selection as GetCO2AirQuality, but returns the raw highest reading, or null
        /// when no CO2 node matches.
        /// </summary>
        public decimal? GetCO2AirQualityMaxValue(NodeInfo node = null)
        {
            var filteredValues = node == null ? NornetixJSON.Nodes.Where(w => w.IsCO2Node()).ToList() : NornetixJSON.Nodes.Where(w => w.IsCO2Node() && w.node == node.node).ToList();
            if (filteredValues == null || filteredValues.Count <= 0)
                return null;
            return filteredValues.Max(m => m.co2);
        }


        /// <summary>
        /// Returns the lowest CO2 reading among the selected nodes, or null when none match.
        /// </summary>
        public decimal? GetCO2AirQualityMinValue(NodeInfo node = null)
        {
            var filteredValues = node == null ? NornetixJSON.Nodes.Where(w => w.IsCO2Node()).ToList() : NornetixJSON.Nodes.Where(w => w.IsCO2Node() && w.node == node.node).ToList();
            if (filteredValues == null || filteredValues.Count <= 0)
                return null;
            return filteredValues.Min(m => m.co2);
        }

        /// <summary>
        /// Grades the highest RH reading. 90 or less is Excellent, 99 or more is Bad, and a value
        /// such as 95 is Mediocre. With no RH node the result is None.
        /// </summary>
        public ZoneQualityStatus GetRHAirQuality(NodeInfo node = null)
        {
            var filteredValues = node == null ? NornetixJSON.Nodes.Where(w => w.IsRHNode()).ToList() : NornetixJSON.Nodes.Where(w => w.IsRHNode() && w.node == node.node).ToList();
            if (filteredValues == null || filteredValues.Count <= 0)
                return ZoneQualityStatus.None;

            var currentRH = filteredValues.Max(m => m.rh);
            if (currentRH <= 90)
                return ZoneQualityStatus.Excellent;
            else if (currentRH >= 99)
                return ZoneQualityStatus.Bad;
            return ZoneQualityStatus.Mediocre;
        }

        /// <summary>
        /// Returns the highest RH reading, or null when no RH node matches.
        /// </summary>
        public decimal? GetRHAirQualityMaxValue(NodeInfo node = null)
        {
            var filteredValues = node == null ? NornetixJSON.Nodes.Where(w => w.IsRHNode()).ToList() : NornetixJSON.Nodes.Where(w => w.IsRHNode() && w.node == node.node).ToList();
            if (filteredValues == null || filteredValues.Count <= 0)
                return null;
            return filteredValues.Max(m => m.rh);
        }

        /// <summary>
        /// Returns the lowest RH reading, or null when no RH node matches.
        /// </summary>
        public decimal? GetRHAirQualityMinValue(NodeInfo node = null)
        {
            var filteredValues = node == null ? NornetixJSON.Nodes.Where(w => w.IsRHNode()).ToList() : NornetixJSON.Nodes.Where(w => w.IsRHNode() && w.node == node.node).ToList();
            if (filteredValues == null || filteredValues.Count <= 0)
                return null;
            return filteredValues.Min(m => m.rh);
        }

        /// <summary>
        /// Formats the profile's ModifiedOn time in the app culture. SaveFile, CreateFile and
        /// RefreshFile set that value.
        /// </summary>
        public string GetLastInfoUpdate()
        {
            return NornetixJSON.ModifiedOn.ToString("HH:mm", AppResources.Culture);
        }

        /// <summary>
        /// Same timestamp as GetLastInfoUpdate, formatted as the date only.
        /// </summary>
        public string GetLastInfoUpdateDate()
        {
            return NornetixJSON.ModifiedOn.ToString("dd/MM/yyyy", AppResources.Culture);
        }

        /// <summary>
        /// Builds the pairing tree. Nodes become top-level entries (Level1) or children (Level2 or
        /// Level3) linked to their parent entry. Top-level entries are then copied in order, and
        /// each Level2 entry is inserted right after its parent. The result is null when it would
        /// be empty or when anything throws.
        /// </summary>
        public List<PairComponents> GetPairComponentsList(bool includeMaster)
        {
            try
            {
                var pairComponent = new List<PairComponents>();
                var orderedPairComponents = new List<PairComponents>();

                // Keeps every node off the VIRT network, and the VIRT nodes other than valves and
                // the UCCO2 and UCRH types. The box is added only when includeMaster is set on an
                // Energy unit.
                var nodePairingList = NornetixJSON.Nodes?.Where(w => 
                (!w.IsVIRT() ||!(w.IsVIRT() && ((NodeDeviceType)w.devtype).IsValve()) && ((NodeDeviceType)w.devtype != NodeDeviceType.UCCO2) && ((NodeDeviceType)w.devtype != NodeDeviceType.UCRH) ||
                (includeMaster && IsEnergy && w.node == (long)MainNode.Box))).ToList();

                if (nodePairingList != null)
                {
                    // Sorts by asso, then re-sorts by prnt. OrderBy is stable, so the final order
                    // is by prnt with asso breaking ties, and nodes with prnt 0 come first.
                    nodePairingList = nodePairingList.OrderBy(x => x.asso).ToList();
                    nodePairingList = nodePairingList.OrderBy(x => x.prnt).ToList();
                    foreach (var node in nodePairingList)
                    {
                        // On an Energy unit with includeMaster, the box and the valves become
                        // top-level entries, and any other node with a parent becomes a child.
                        if (includeMaster && IsEnergy)
                        {
                            if (node.node == (long)MainNode.Box)
                            {
                                pairComponent.Add(new PairComponents()
                                {
                                    NodeID = node.node,
                                    Title = IsEnergyTwoZone ? AppResources.OfficialName_ENERGY_ZONEETA : "",
                                    SubTitle = node.NodeImageInfo?.OfficialName + (IsEnergyTwoZone ? " (ETA)" : "") + " (" + node.node.ToString() + ")",
                                    NodeInfo = node,
                                    NetworkType = (NodeNetwork)node.netw,
                                    Icon = node.NodeImageInfo?.Icon,
                                    Level1 = true,
                                    Level2 = false,
                                    Level3 = false,
                                    Parent = null,
                                    IsIndicatorActive = node.show,
                                    IsLinkingActive = node.link
                                });
                            }
                            else if (((NodeDeviceType)node.devtype).IsValve())
                            {
                                // Marks a valve as a supply. On a two-zone Energy unit the two
                                // supply nodes are told apart as SUP1 and SUP2, and any other
                                // valve keeps SUP.
                                var suptext = "SUP";
                                if (IsEnergyTwoZone)
                                {
                                    if (node.node == (long)MainNode.EnergyPlus2Supply1)
                                        suptext = "SUP1";
                                    else if (node.node == (long)MainNode.EnergyPlus2Supply2)
                                        suptext = "SUP2";
                                }

                                pairComponent.Add(new PairComponents()
                                {
                                    NodeID = node.node,
                                    Title = node.location,
                                    SubTitle = node.NodeImageInfo?.OfficialName + " (" + suptext + ") (" + node.node.ToString() + ")",
                                    NodeInfo = node,
                                    NetworkType = (NodeNetwork)node.netw,
                                    Icon = node.NodeImageInfo?.Icon,
                                    Level1 = true,
                                    Level2 = false,
                                    Level3 = false,
                                    Parent = null,
                                    IsIndicatorActive = node.show,
                                    IsLinkingActive = node.link
                                });
                            }
                            else if (node.prnt != 0)
                            {
                                var child = new PairComponents()
                                {
                                    NodeID = node.node,
                                    Title = node.location,
                                    SubTitle = node.NodeImageInfo?.OfficialName + " (" + node.node.ToString() + ")",
                                    NodeInfo = node,
                                    NetworkType = (NodeNetwork)node.netw,
                                    Icon = node.NodeImageInfo?.Icon,
                                    IsIndicatorActive = node.show,
                                    IsLinkingActive = node.link
                                };
                                // The parent entry must already be in pairComponent. Otherwise
                                // Find returns null, reading parent.Parent throws, and the whole
                                // method returns null. A parent that is itself a child makes this
                                // entry Level3.
                                var parent = pairComponent.Find(f => f.NodeID == node.prnt);
                                if (parent.Parent == null)
                                {
                                    child.Level1 = false;
                                    child.Level2 = true;
                                    child.Level3 = false;
                                    child.Parent = parent;
                                }
                                else
                                {
                                    child.Level1 = false;
                                    child.Level2 = false;
                                    child.Level3 = true;
                                    child.Parent = parent;
                                }
                                pairComponent.Add(child);
                            }
                        }
                        else
                        {
                            // On Eco units node 2 gets no entry at all.
                            if (IsEco && node.node == 2)
                            {
                            }
                            else
                            {
                                // Nodes attached directly to the box become top-level entries;
                                // nodes with prnt 0 are left out on this path.
                                if (node.prnt == (long)MainNode.Box)
                                {
                                    pairComponent.Add(new PairComponents()
                                    {
                                        NodeID = node.node,
                                        Title = node.location,
                                        SubTitle = node.NodeImageInfo?.OfficialName + " (" + node.node.ToString() + ")",
                                        NodeInfo = node,
                                        NetworkType = (NodeNetwork)node.netw,
                                        Icon = node.NodeImageInfo?.Icon,
                                        Level1 = true,
                                        Level2 = false,
                                        Level3 = false,
                                        Parent = null,
                                        IsIndicatorActive = node.show,
                                        IsLinkingActive = node.link
                                    });
                                }
                                else if (node.prnt != 0)
                                {
                                    var child = new PairComponents()
                                    {
                                        NodeID = node.node,
                                        Title = node.location,
                                        SubTitle = node.NodeImageInfo?.OfficialName + " (" + node.node.ToString() + ")",
                                        NodeInfo = node,
                                        NetworkType = (NodeNetwork)node.netw,
                                        Icon = node.NodeImageInfo?.Icon,
                                        IsIndicatorActive = node.show,
                                        IsLinkingActive = node.link
                                    };
                                    var parent = pairComponent.Find(f => f.NodeID == node.prnt);
                                    if (parent.Parent == null)
                                    {
                                        child.Level1 = false;
                                        child.Level2 = true;
                                        child.Level3 = false;
                                        child.Parent = parent;
                                    }
                                    else
                                    {
                                        child.Level1 = false;
                                        child.Level2 = false;
                                        child.Level3 = true;
                                        child.Parent = parent;
                                    }
                                    pairComponent.Add(child);
                                }
                            }
                        }
                    }


                    // Starts the ordered output with the top-level entries, in their sorted order.
                    foreach (var pairComponents in pairComponent)
                    {
                        if (pairComponents.Level1)
                        {
                            orderedPairComponents.Add(pairComponents);
                        }
                    }

                    // Each Level2 entry goes directly after its parent. Every insert lands at
                    // parent index + 1, so children of one parent end up in reverse order: parent
                    // P with children A then B gives P, B, A.
                    foreach (var item in pairComponent)
                    {
                        if (item.Level2)
                        {
                            var parent = orderedPairComponents.Find(f => f.NodeID == item.Parent.NodeID);
                            orderedPairComponents.Insert(orderedPairComponents.IndexOf(parent) + 1, item);
                        }
                    }
                }
                // Callers get null instead of an empty list when nothing was built.
                return orderedPairComponents.Count > 0 ? orderedPairComponents : null;
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// Returns the node with this ID, its direct children, and node 1 whatever the ID. Each
        /// node appears at most once because this is a single filter.
        /// </summary>
        public List<NodeInfo> GetComponents(int ID)
        {
            return NornetixJSON.Nodes.Where(x => x.prnt == ID || x.node == ID || x.node == 1).ToList();
        }

        /// <summary>
        /// Builds one entry per saved profile, with IP, unique ID, box location as title and
        /// description. When onlineCheck is set, each unit is checked in turn and isOnline ends up
        /// holding the last result. OrderBy on the bool puts offline units before online ones.
        /// </summary>
        public async Task<List<SystemItem>> GetSystemItems(bool onlineCheck = false, bool isInitOnlineCheck = false)
        {
            List<SystemItem> _list = new List<SystemItem>();

            if (Instance.NornetixJSONList?.Profiles != null)
            {
                foreach (KeyValuePair<string, NornetixJSON> item in Instance.NornetixJSONList.Profiles)
                {
                    var systemBox = new SystemItem();
                    systemBox.SystemIP = item.Value.IPAddress;
                    systemBox.SystemUniqueID = item.Value.UniqueID;
                    if (onlineCheck)
                    {
                        systemBox.SystemIsOnline = await Instance.IsBoxConnected(systemBox.SystemIP,item.Value.UniqueID,isInitOnlineCheck);
                    }
                    else
                    {
                        systemBox.SystemIsOnline = false;
                    }
                    // A null Nodes list yields a null title. A list without a box node makes
                    // FirstOrDefault return null, and reading location then throws out of this
                    // method.
                    systemBox.SystemTitle = item.Value.Nodes?.Where(w => w.node == (long)MainNode.Box).FirstOrDefault().location;
                    systemBox.SystemDescription = item.Value.BoxDescription;

                    _list.Add(systemBox);
                }
            }

            return _list.OrderBy(o => o.SystemIsOnline).ToList();
        }

        /// <summary>
        /// Counts the RF and wired nodes of the current profile, or 0 for each when there is no
        /// Nodes list.
        /// </summary>
        public Dictionary<NodeNetwork, int> GetNetworkStatistics()
        {
            Dictionary<NodeNetwork, int> netList = new Dictionary<NodeNetwork, int>();
            netList.Add(NodeNetwork.RF, Instance.NornetixJSON.Nodes != null ? Instance.NornetixJSON.Nodes.Where(w => w.IsRF()).ToList().Count : 0);
            netList.Add(NodeNetwork.WI, Instance.NornetixJSON.Nodes != null ? Instance.NornetixJSON.Nodes.Where(w => w.IsWI()).ToList().Count : 0);
            return netList;
        }

        /// <summary>
        /// Returns the node lists themselves, keyed by network, instead of their counts.
        /// </summary>
        public Dictionary<NodeNetwork, List<NodeInfo>> GetNetworkStatisticsList()
        {
            Dictionary<NodeNetwork, List<NodeInfo>> netList = new Dictionary<NodeNetwork, List<NodeInfo>>();
            netList.Add(NodeNetwork.RF, Instance.NornetixJSON.Nodes?.Where(w => w.IsRF())?.ToList());
            netList.Add(NodeNetwork.WI, Instance.NornetixJSON.Nodes?.Where(w => w.IsWI())?.ToList());
            // ALL is the union of RF and wired nodes; a node that is both appears once. Each
            // list is null when the profile has no nodes.
            netList.Add(NodeNetwork.ALL, Instance.NornetixJSON.Nodes?.Where(w => w.IsWI() || w.IsRF())?.ToList());
            return netList;
        }

        /// <summary>
        /// Maps node IDs 2 through 9 to the matching PressureValve field of the box performance
        /// data; any other ID gives 0. For example nodeID 5 reads PressureValve5.
        /// </summary>
        public static int GetPressureValve(int nodeID)
        {
            var pressureState = 0;
            if (nodeID == 0x02)
                pressureState = Instance.NornetixJSON.Box.Performance.PressureValve2;
            else if (nodeID == 0x03)
                pressureState = Instance.NornetixJSON.Box.Performance.PressureValve3;
            else if (nodeID == 0x04)
                pressureState = Instance.NornetixJSON.Box.Performance.PressureValve4;
            else if (nodeID == 0x05)
                pressureState = Instance.NornetixJSON.Box.Performance.PressureValve5;
            else if (nodeID == 0x06)
                pressureState = Instance.NornetixJSON.Box.Performance.PressureValve6;
            else if (nodeID == 0x07)
                pressureState = Instance.NornetixJSON.Box.Performance.PressureValve7;
            else if (nodeID == 0x08)
                pressureState = Instance.NornetixJSON.Box.Performance.PressureValve8;
            else if (nodeID == 0x09)
                pressureState = Instance.NornetixJSON.Box.Performance.PressureValve9;
            return pressureState;
        }

        #region Wizard
        /// <summary>
        /// A deferred query, so the profile is read when the result is enumerated, not when this is
        /// called. Each valve node with a config becomes a calibration entry with the config's
        /// capacity. Its exhaust vents are looked up by node number, or null when none are stored.
        /// </summary>
        public IEnumerable<ZoneCalibration> WizardBuildZonesList()
        {
            return from nodeInfo in Instance.NornetixJSON.Nodes?.Where(ni => ni != null)
                   join nodeConfig in Instance.NornetixJSON.NodeConfigs?.Where(nc => nc != null) on nodeInfo.node equals nodeConfig.node
                   where ((NodeDeviceType)nodeInfo?.devtype).IsValve()
                   select new ZoneCalibration
                   {
                       ZoneFlow = nodeConfig.Capacity.Val,
                       ZoneMaxFlow = nodeConfig.Capacity.Max,
                       ZoneName = nodeConfig.Location,
                       NodeInfo = nodeInfo,
                       ZoneID = nodeConfig.node,
                       ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node] : null)
                   };
        }

        /// <summary>
        /// Gives only the box entry. When vents are stored for the box, the flow is the sum of
        /// their ValueDesired: vents of 30 and 45 give 75. Otherwise the config capacity value is
        /// used.
        /// </summary>
        public IEnumerable<ZoneCalibration> WizardBuildMasterList()
        {
            return from nodeInfo in Instance.NornetixJSON.Nodes?.Where(ni => ni != null)
                   join nodeConfig in Instance.NornetixJSON.NodeConfigs?.Where(nc => nc != null) on nodeInfo.node equals nodeConfig.node
                   where nodeInfo?.node == (long)MainNode.Box
                   select new ZoneCalibration
                   {
                       ZoneFlow = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node].Sum(x => x.ValueDesired) : nodeConfig.Capacity.Val),
                       ZoneMaxFlow = nodeConfig.Capacity.Max,
                       ZoneName = nodeConfig.Location,
                       NodeInfo = nodeInfo,
                       ZoneID = nodeConfig.node,
                       ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node] : null)
                   };
        }

        /// <summary>
        /// Builds the Energy calibration list: supply 1 from CalibQinZone1, supply 2 from
        /// CalibQinZone2, then the box. A node is skipped unless both its info and its config
        /// exist. SingleOrDefault throws when two entries share a node number.
        /// </summary>
        public IEnumerable<ZoneCalibration> WizardBuildZoneEnergyList()
        {
            var items = new List<ZoneCalibration>();
            NodeInfo nodeInfo;
            NodeConfig nodeConfig;
            if ((nodeInfo = Instance.NornetixJSON.Nodes.SingleOrDefault(x => x.node == (long)MainNode.EnergyPlus2Supply1)) != null)
            {
                if ((nodeConfig = Instance.NornetixJSON.NodeConfigs.SingleOrDefault(x => x.node == (long)MainNode.EnergyPlus2Supply1)) != null)
                {
                    items.Add(new ZoneCalibration()
                    {
                        ZoneFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQinZone1.Val,
                        ZoneMaxFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQinZone1.Max,
                        ZoneName = nodeConfig.Location,
                        NodeInfo = nodeInfo,
                        ZoneID = nodeConfig.node,
                        ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node] : null)
                    });
                }
            }
            if ((nodeInfo = Instance.NornetixJSON.Nodes.SingleOrDefault(x => x.node == (long)MainNode.EnergyPlus2Supply2)) != null)
            {
                if ((nodeConfig = Instance.NornetixJSON.NodeConfigs.SingleOrDefault(x => x.node == (long)MainNode.EnergyPlus2Supply2)) != null)
                {
                    items.Add(new ZoneCalibration()
                    {
                        ZoneFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQinZone2.Val,
                        ZoneMaxFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQinZone2.Max,
                        ZoneName = nodeConfig.Location,
                        NodeInfo = nodeInfo,
                        ZoneID = nodeConfig.node,
                        ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node] : null)
                    });
                }
            }

            if ((nodeInfo = Instance.NornetixJSON.Nodes.SingleOrDefault(x => x.node == (long)MainNode.Box)) != null)
            {
                if ((nodeConfig = Instance.NornetixJSON.NodeConfigs.SingleOrDefault(x => x.node == (long)MainNode.Box)) != null)
                {
                    // For TheNetherlands the box entry uses CalibQout. Elsewhere its flow is the
                    // sum of the two zone values with a fixed maximum of 360: zones of 120 and 150
                    // give 270 out of 360.
                    if (instance.GetCountry == BoxSettingsCountry.TheNetherlands)
                    {
                        items.Add(new ZoneCalibration()
                        {
                            ZoneFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQout.Val,
                            ZoneMaxFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQout.Max,
                            ZoneName = nodeConfig.Location,
                            NodeInfo = nodeInfo,
                            ZoneID = nodeConfig.node,
                            ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node] : null)
                        });
                    }
                    else
                    {
                        items.Add(new ZoneCalibration()
                        {
                            ZoneFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQinZone1.Val + Instance.NornetixJSON.BoxConfig.Energy.CalibQinZone2.Val,
                            ZoneMaxFlow = (int)Math.Round(360d),
                            ZoneName = nodeConfig.Location,
                            NodeInfo = nodeInfo,
                            ZoneID = nodeConfig.node,
                            ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node] : null)
                        });
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Adds the box twice with the same CalibQout values. The first entry has the ZoneID
        /// BoxSimulation and looks up its vents under that key; the second uses the box's own node
        /// number.
        /// </summary>
        public IEnumerable<ZoneCalibration> WizardBuildMasterEnergyList()
        {
            var items = new List<ZoneCalibration>();
            NodeInfo nodeInfo;
            if ((nodeInfo = Instance.NornetixJSON.Nodes.SingleOrDefault(x => x.node == (long)MainNode.Box)) != null)
            {
                NodeConfig nodeConfig;
                if ((nodeConfig = Instance.NornetixJSON.NodeConfigs.SingleOrDefault(x => x.node == (long)MainNode.Box)) != null)
                {
                    items.Add(new ZoneCalibration()
                    {
                        ZoneFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQout.Val,
                        ZoneMaxFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQout.Max,
                        ZoneName = nodeConfig.Location,
                        NodeInfo = nodeInfo,
                        ZoneID = (int)MainNode.BoxSimulation,
                        ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey((int)MainNode.BoxSimulation) ? Instance.NornetixJSON.InletExhaustVents[(int)MainNode.BoxSimulation] : null)
                    });
                    items.Add(new ZoneCalibration()
                    {
                        ZoneFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQout.Val,
                        ZoneMaxFlow = Instance.NornetixJSON.BoxConfig.Energy.CalibQout.Max,
                        ZoneName = nodeConfig.Location,
                        NodeInfo = nodeInfo,
                        ZoneID = nodeConfig.node,
                        ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node] : null)
                    });

                }
            }

            return items;
        }

        /// <summary>
        /// Eco zone entries: EcoZone1 takes QZone1Max and EcoZone2 takes QZone2Max from the Eco fan
        /// config. A zone is added only when both its info and its config exist.
        /// </summary>
        public IEnumerable<ZoneCalibration> WizardBuildZonesEcoList()
        {
            var items = new List<ZoneCalibration>();
            NodeInfo nodeInfo;
            NodeConfig nodeConfig;
            if ((nodeInfo = Instance.NornetixJSON.Nodes.SingleOrDefault(x => x.node == (long)MainNode.EcoZone1)) != null)
            {
                if ((nodeConfig = Instance.NornetixJSON.NodeConfigs.SingleOrDefault(x => x.node == (long)MainNode.EcoZone1)) != null)
                {
                    items.Add(new ZoneCalibration()
                    {
                        ZoneFlow = Instance.NornetixJSON.EcoConfig.EcoFan.QZone1Max.Val,
                        ZoneMaxFlow = Instance.NornetixJSON.EcoConfig.EcoFan.QZone1Max.Max,
                        ZoneName = nodeConfig.Location,
                        NodeInfo = nodeInfo,
                        ZoneID = nodeConfig.node,
                        ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node] : null)
                    });
                }
            }
            if ((nodeInfo = Instance.NornetixJSON.Nodes.SingleOrDefault(x => x.node == (long)MainNode.EcoZone2)) != null)
            {
                if ((nodeConfig = Instance.NornetixJSON.NodeConfigs.SingleOrDefault(x => x.node == (long)MainNode.EcoZone2)) != null)
                {
                    items.Add(new ZoneCalibration()
                    {
                        ZoneFlow = Instance.NornetixJSON.EcoConfig.EcoFan.QZone2Max.Val,
                        ZoneMaxFlow = Instance.NornetixJSON.EcoConfig.EcoFan.QZone2Max.Max,
                        ZoneName = nodeConfig.Location,
                        NodeInfo = nodeInfo,
                        ZoneID = nodeConfig.node,
                        ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node] : null)
                    });
                }
            }
            return items;
        }

        /// <summary>
        /// The Eco master entry is the box, using the zone 1 fan maximum as its flow and limit.
        /// </summary>
        public IEnumerable<ZoneCalibration> WizardBuildMasterEcoList()
        {

            var items = new List<ZoneCalibration>();
            NodeInfo nodeInfo;
            if ((nodeInfo = Instance.NornetixJSON.Nodes.SingleOrDefault(x => x.node == (long)MainNode.Box)) != null)
            {
                NodeConfig nodeConfig;
                if ((nodeConfig = Instance.NornetixJSON.NodeConfigs.SingleOrDefault(x => x.node == (long)MainNode.Box)) != null)
                {
                    items.Add(new ZoneCalibration()
                    {
                        ZoneFlow = Instance.NornetixJSON.EcoConfig.EcoFan.QZone1Max.Val,
                        ZoneMaxFlow = Instance.NornetixJSON.EcoConfig.EcoFan.QZone1Max.Max,
                        ZoneName = nodeConfig.Location,
                        NodeInfo = nodeInfo,
                        ZoneID = nodeConfig.node,
                        ExhaustVents = (Instance.NornetixJSON.InletExhaustVents != null && Instance.NornetixJSON.InletExhaustVents.ContainsKey(nodeConfig.node) ? Instance.NornetixJSON.InletExhaustVents[nodeConfig.node] : null)
                    });
                }
            }

            return items;
        }



        #endregion

        #region Control

        /// <summary>
        /// Sends the indicator command. On success the cached show flag takes the new value and the
        /// file is saved. On failure the flag is set to the opposite of the request without saving.
        /// First throws when no cached node has this number.
        /// </summary>
        public async Task<bool> ShowNodeIndicator(long nodeNumber, bool activate)
        {
            var result = await NodeService.ShowNodeIndicator(nodeNumber, activate);
            if (NornetixJSON.Nodes != null)
            {
                if (result == true)
                {
                    NornetixJSON.Nodes.Where(w => w.node == nodeNumber).First().show = activate;
                    await SaveFile();
                }
                else
                {
                    NornetixJSON.Nodes.Where(w => w.node == nodeNumber).First().show = !activate;
                }
            }

            return result;
        }

        /// <summary>
        /// On success only the given node keeps link set to activate, and every other node's link
        /// is cleared. Deactivating therefore leaves no node linked. The file is saved only on
        /// success.
        /// </summary>
        public async Task<bool> SetLinkMode(long nodeNumber, bool activate)
        {
            var result = await NodeService.SetLinkMode(nodeNumber, activate);
            if (NornetixJSON.Nodes != null)
            {
                if (result == true)
                {
                    foreach (var node in NornetixJSON.Nodes)
                    {
                        if (node.node == nodeNumber)
                        {
                            node.link = activate;
                        }
                        else
                        {
                            node.link = false;
                        }
                    }
                    await SaveFile();
                }
            }

            return result;
        }

        /// <summary>
        /// On success the cached state becomes the requested value and is saved. On failure the
        /// cached state is set to AUTO without saving.
        /// </summary>
        public async Task<bool> SetOperationState(long nodeNumber, NodeOperationState stateValue)
        {
            var result = await NodeService.SetOperationState(nodeNumber, stateValue);
            if (NornetixJSON.Nodes != null)
            {
                if (result == true)
                {
                    NornetixJSON.Nodes.Where(w => w.node == nodeNumber).First().state = (long)stateValue;
                    await SaveFile();
                }
                else
                {
                    NornetixJSON.Nodes.Where(w => w.node == nodeNumber).First().state = (long)NodeOperationState.AUTO;
                }
            }

            return result;
        }

        /// <summary>
        /// Turns a level and status pair into a node state through GetNodeOperationState, then
        /// sends it as in the other overload.
        /// </summary>
        public async Task<bool> SetOperationState(long nodeId, ControlLevel level, ControlStatus status)
        {
            NodeOperationState state = GetNodeOperationState(level, status);
            return await SetOperationState(nodeId, state);
        }
        #endregion
        #region Notifications

        /// <summary>
        /// Builds the notification list from the cached profile in a fixed order: calibration in
        /// progress, calibration failed, calibration values out of range, empty house, then
        /// per-node mode, connection and sensor notices. Any exception, such as an unparsable
        /// calibration state or a node without NodeImageInfo, gives an empty list.
        /// </summary>
        public List<NornetixNotification> GetNotifications()
        {
            try
            {
                var notifications = new List<NornetixNotification>();
                var AutocalibrationInProgress = false;
                // Spaces in the state text become underscores before Enum.Parse, so multi-word
                // state texts can match enum member names. Each of the three calibration sources
                // that is not IDLE adds its own in-progress notice.
                if (Instance.NornetixJSON.Box?.Calibration != null && ((BoxCalibrationState)Enum.Parse(typeof(BoxCalibrationState), Instance.NornetixJSON.Box.Calibration.CalibState.Replace(" ", "_"))) != BoxCalibrationState.IDLE)
                {
                    AutocalibrationInProgress = true;
                    notifications.Add(new NornetixNotification() { NotificationsType = NotificationsType.AutocalibrationInProgress, Text = NotificationsType.AutocalibrationInProgress.ToValue(), Icon = NotificationsType.AutocalibrationInProgress.ToImage() });
                }
                if (Instance.NornetixJSON.Box?.EnergyCalib != null && ((BoxCalibrationState)Enum.Parse(typeof(BoxCalibrationState), Instance.NornetixJSON.Box.EnergyCalib.CalibState.Replace(" ", "_"))) != BoxCalibrationState.IDLE)
                {
                    AutocalibrationInProgress = true;
                    notifications.Add(new NornetixNotification() { NotificationsType = NotificationsType.AutocalibrationInProgress, Text = NotificationsType.AutocalibrationInProgress.ToValue(), Icon = NotificationsType.AutocalibrationInProgress.ToImage() });
                }
                if (Instance.NornetixJSON.EcoInfo?.EcoFanCalibInfo != null && ((BoxCalibrationState)Enum.Parse(typeof(BoxCalibrationState), Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo.CalibState.Replace(" ", "_"))) != BoxCalibrationState.IDLE)
                {
                    AutocalibrationInProgress = true;
                    notifications.Add(new NornetixNotification() { NotificationsType = NotificationsType.AutocalibrationInProgress, Text = NotificationsType.AutocalibrationInProgress.ToValue(), Icon = NotificationsType.AutocalibrationInProgress.ToImage() });
                }

                var calibtationFailed = false;
                // Failed calibration is reported only when nothing is calibrating, and only when
                // CalibIsValid is explicitly false, not null.
                if (!AutocalibrationInProgress && Instance.NornetixJSON.Box?.Calibration?.CalibIsValid != null && Instance.NornetixJSON.Box.Calibration.CalibIsValid == false)
                {
                    calibtationFailed = true;
                    notifications.Add(new NornetixNotification() { NotificationsType = NotificationsType.CalibrationFailed, Text = NotificationsType.CalibrationFailed.ToValue(), Icon = NotificationsType.CalibrationFailed.ToImage() });
                }
                if (!AutocalibrationInProgress && Instance.NornetixJSON.EcoInfo?.EcoFanCalibInfo?.CalibIsValid != null && Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo.CalibIsValid == false)
                {
                    calibtationFailed = true;
                    notifications.Add(new NornetixNotification() { NotificationsType = NotificationsType.CalibrationFailed, Text = NotificationsType.CalibrationFailed.ToValue(), Icon = NotificationsType.CalibrationFailed.ToImage() });
                }

                // The range check runs only when the box has calibration data, nothing is in
                // progress and no failure was reported.
                if (Instance.NornetixJSON?.Box?.Calibration != null && !calibtationFailed && !AutocalibrationInProgress)
                {
                    var zoneCount = GetZones().Count;
                    // Because && binds tighter than ||, each zone-count clause is a separate test.
                    // With 3 zones the check covers KvalueOut (5000 to 100000) and valves 2, 3 and
                    // 4 (10000 to 2000000). A null value makes its comparisons false and so
                    // passes.
                    if (Instance.NornetixJSON?.Box?.Calibration?.KvalueOut != null && (Instance.NornetixJSON?.Box?.Calibration?.KvalueOut < 5000 || Instance.NornetixJSON?.Box?.Calibration?.KvalueOut > 100000) ||
                        zoneCount >= 2 && (Instance.NornetixJSON?.Box?.Calibration?.KvalueValve2 < 10000 || Instance.NornetixJSON?.Box?.Calibration?.KvalueValve2 > 2000000) ||
                        zoneCount >= 2 && (Instance.NornetixJSON?.Box?.Calibration?.KvalueValve3 < 10000 || Instance.NornetixJSON?.Box?.Calibration?.KvalueValve3 > 2000000) ||
                        zoneCount >= 3 && (Instance.NornetixJSON?.Box?.Calibration?.KvalueValve4 < 10000 || Instance.NornetixJSON?.Box?.Calibration?.KvalueValve4 > 2000000) ||
                        zoneCount >= 5 && (Instance.NornetixJSON?.Box?.Calibration?.KvalueValve5 < 10000 || Instance.NornetixJSON?.Box?.Calibration?.KvalueValve5 > 2000000) ||
                        zoneCount >= 6 && (Instance.NornetixJSON?.Box?.Calibration?.KvalueValve6 < 10000 || Instance.NornetixJSON?.Box?.Calibration?.KvalueValve6 > 2000000) ||
                        zoneCount >= 7 && (Instance.NornetixJSON?.Box?.Calibration?.KvalueValve7 < 10000 || Instance.NornetixJSON?.Box?.Calibration?.KvalueValve7 > 2000000) ||
                        zoneCount >= 8 && (Instance.NornetixJSON?.Box?.Calibration?.KvalueValve8 < 10000 || Instance.NornetixJSON?.Box?.Calibration?.KvalueValve8 > 2000000) ||
                        zoneCount >= 9 && (Instance.NornetixJSON?.Box?.Calibration?.KvalueValve9 < 10000 || Instance.NornetixJSON?.Box?.Calibration?.KvalueValve9 > 2000000))
                    {
                        notifications.Add(new NornetixNotification() { NotificationsType = NotificationsType.CalibrationValuesExceedingRanges, Text = NotificationsType.CalibrationValuesExceedingRanges.ToValue(), Icon = NotificationsType.CalibrationValuesExceedingRanges.ToImage() });
                    }
                }

                // A single empty-house notice is added however many nodes are in that state.
                if (NornetixJSON.Nodes.Any(a => ((NodeOperationState)a.state) == NodeOperationState.EMPT))
                {
                    notifications.Add(new NornetixNotification() { NotificationsType = NotificationsType.EmptyHouseActivated, Text = NotificationsType.EmptyHouseActivated.ToValue(), Icon = NotificationsType.EmptyHouseActivated.ToImage() });
                }

                // One notice per node in OVRL mode. The text starts with the node's official name
                // and number in bold markup.
                foreach (var node in NornetixJSON.Nodes.Where(a => ((NodeOperationMode)a.mode) == NodeOperationMode.OVRL).ToList())
                {
                    notifications.Add(new NornetixNotification(node) { NotificationsType = NotificationsType.AlarmModeActivated, Text = "<b>" + node.NodeImageInfo.OfficialName + " (" + node.node + "):</b> " + NotificationsType.AlarmModeActivated.ToValue(), Icon = NotificationsType.AlarmModeActivated.ToImage() });
                }

                // One notice per node in DSBL mode, with the same bold name and number prefix.
                foreach (var node in NornetixJSON.Nodes.Where(a => ((NodeOperationMode)a.mode) == NodeOperationMode.DSBL).ToList())
                {
                    notifications.Add(new NornetixNotification(node) { NotificationsType = NotificationsType.ComponentOverruled, Text = "<b>" + node.NodeImageInfo.OfficialName + " (" + node.node + "):</b> " + NotificationsType.ComponentOverruled.ToValue(), Icon = NotificationsType.ComponentOverruled.ToImage() });
                }

                // Any node in CNT1, CNT2 or CNT3 gets a permanent-manual notice.
                foreach (var node in NornetixJSON.Nodes.Where(a => ((NodeOperationState)a.state) == NodeOperationState.CNT1 || ((NodeOperationState)a.state) == NodeOperationState.CNT2 || ((NodeOperationState)a.state) == NodeOperationState.CNT3).ToList())
                {
                    notifications.Add(new NornetixNotification(node) { NotificationsType = NotificationsType.PermanentManualModeActivated, Text = "<b>" + node.NodeImageInfo.OfficialName + " (" + node.node + "):</b> " + NotificationsType.PermanentManualModeActivated.ToValue(), Icon = NotificationsType.PermanentManualModeActivated.ToImage() });
                }

                // Nodes with cerr 10 get a connection-lost notice. They are also kept in
                // errorList, so the sensor checks below skip them.
                var errorList = NornetixJSON.Nodes.Where(a => a.cerr == 10).ToList();
                foreach (var node in errorList)
                {
                    notifications.Add(new NornetixNotification(node) { NotificationsType = NotificationsType.ConnectionLost, Text = "<b>" + node.NodeImageInfo.OfficialName + " (" + node.node + "):</b> " + NotificationsType.ConnectionLost.ToValue(), Icon = NotificationsType.ConnectionLost.ToImage() });
                }
                // A cerr between 1 and 9 is reported as failed messages. These nodes are not in
                // errorList, so their sensor notices still appear.
                foreach (var node in NornetixJSON.Nodes.Where(a => a.cerr > 0 && a.cerr < 10).ToList())
                {
                    notifications.Add(new NornetixNotification(node) { NotificationsType = NotificationsType.ConnectionFailedMessages, Text = "<b>" + node.NodeImageInfo.OfficialName + " (" + node.node + "):</b> " + NotificationsType.ConnectionFailedMessages.ToValue(), Icon = NotificationsType.ConnectionFailedMessages.ToImage() });
                }

                // A CO2 reading of exactly 0 or above 5000 is reported per node, except for nodes
                // whose connection is lost.
                foreach (var node in NornetixJSON.Nodes.Where(w => w.IsCO2Node() && w.co2 == 0).ToList())
                {
                    if (!errorList.Contains(node))
                    {
                        notifications.Add(new NornetixNotification(node) { NotificationsType = NotificationsType.CO2SensorZero, Text = "<b>" + node.NodeImageInfo.OfficialName + " (" + node.node + "):</b> " + NotificationsType.CO2SensorZero.ToValue(), Icon = NotificationsType.CO2SensorZero.ToImage() });
                    }
                }

                foreach (var node in NornetixJSON.Nodes.Where(w => w.IsCO2Node() && w.co2 > 5000).ToList())
                {
                    if (!errorList.Contains(node))
                    { 
                        notifications.Add(new NornetixNotification(node) { NotificationsType = NotificationsType.CO2ValueVeryHigh, Text = "<b>" + node.NodeImageInfo.OfficialName + " (" + node.node + "):</b> " + NotificationsType.CO2ValueVeryHigh.ToValue(), Icon = NotificationsType.CO2ValueVeryHigh.ToImage() });
                    }
                }

                // An RH reading of exactly 0 or above 100 is reported per node, except for nodes
                // whose connection is lost.
                foreach (var node in NornetixJSON.Nodes.Where(w => w.IsRHNode() && w.rh == 0).ToList())
                {
                    if (!errorList.Contains(node))
                    {
                        notifications.Add(new NornetixNotification(node) { NotificationsType = NotificationsType.RHSensorZero, Text = "<b>" + node.NodeImageInfo.OfficialName + " (" + node.node + "):</b> " + NotificationsType.RHSensorZero.ToValue(), Icon = NotificationsType.RHSensorZero.ToImage() });
                    }
                }

                foreach (var node in NornetixJSON.Nodes.Where(w => w.IsRHNode() && w.rh > 100).ToList())
                {
                    if (!errorList.Contains(node))
                    {
                        notifications.Add(new NornetixNotification(node) { NotificationsType = NotificationsType.RHValueVeryHigh, Text = "<b>" + node.NodeImageInfo.OfficialName + " (" + node.node + "):</b> " + NotificationsType.RHValueVeryHigh.ToValue(), Icon = NotificationsType.RHValueVeryHigh.ToImage() });
                    }
                }
                return notifications;
            }
            catch (Exception ex)
            {
                return new List<NornetixNotification>();
            }
        }

        #endregion Notifications
        #region Settings

        /// <summary>
        /// Sends one config change and gets back a config. The parameter's enum name is split on
        /// '_' and the second part names the property inside the boxModule section: a value named
        /// A_B reads property B. The cache is replaced and saved only when the Val read from the
        /// cached config equals the Val in the returned config. When neither value is a
        /// BoxDeviceConfig, both stay -1 and the save goes ahead.
        /// </summary>
        public async Task<bool> SaveBoxConfig(ModelTypes.BoxConfig boxModule, ModelTypes.BoxConfigParameters boxConfigParameters)
        {
            var dbox = await BoxService.SetConfig(NornetixJSON.BoxConfig, boxModule, boxConfigParameters);
            if (dbox != null)
            {
                string var = boxConfigParameters.ToString().Split('_')[1];
                int valBefore = -1;
                var parentObject = NornetixJSON.BoxConfig.GetType().GetRuntimeProperty(boxModule.ToString()).GetValue(NornetixJSON.BoxConfig);
                var valObject = parentObject.GetType().GetRuntimeProperty(var).GetValue(parentObject);
                if (valObject is BoxDeviceConfig)
                {
                    valBefore = ((BoxDeviceConfig)valObject).Val;
                }

                int valAfter = -1;
                var parentObjectAfter = dbox.GetType().GetRuntimeProperty(boxModule.ToString()).GetValue(dbox);
                var valObjectAfter = parentObjectAfter.GetType().GetRuntimeProperty(var).GetValue(parentObjectAfter);
                if (valObjectAfter is BoxDeviceConfig)
                {
                    valAfter = ((BoxDeviceConfig)valObjectAfter).Val;
                }
                if (valBefore == valAfter)
                {
                    NornetixJSON.BoxConfig = dbox;
                    return await SaveFile();
                }
            }
            return false;
        }

        /// <summary>
        /// Same reflection and comparison as SaveBoxConfig, applied to the Eco config section.
        /// </summary>
        public async Task<bool> SaveEcoConfig(ModelTypes.EcoConfig boxModule, ModelTypes.EcoConfigParameters boxConfigParameters)
        {
            var eco = await BoxService.SetEcoConfig(NornetixJSON.EcoConfig, boxModule, boxConfigParameters);
            if (eco != null)
            {
                string var = boxConfigParameters.ToString().Split('_')[1];
                int valBefore = -1;
                var parentObject = NornetixJSON.EcoConfig.GetType().GetRuntimeProperty(boxModule.ToString()).GetValue(NornetixJSON.EcoConfig);
                var valObject = parentObject.GetType().GetRuntimeProperty(var).GetValue(parentObject);
                if (valObject is BoxDeviceConfig)
                {
                    valBefore = ((BoxDeviceConfig)valObject).Val;
                }

                int valAfter = -1;
                var parentObjectAfter = eco.GetType().GetRuntimeProperty(boxModule.ToString()).GetValue(eco);
                var valObjectAfter = parentObjectAfter.GetType().GetRuntimeProperty(var).GetValue(parentObjectAfter);
                if (valObjectAfter is BoxDeviceConfig)
                {
                    valAfter = ((BoxDeviceConfig)valObjectAfter).Val;
                }
                if (valBefore == valAfter)
                {
                    NornetixJSON.EcoConfig = eco;
                    return await SaveFile();
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the cached config of the same node with the returned one and saves. When no
        /// cached config has that node, IndexOf gives -1 and the indexer assignment throws out of
        /// this method.
        /// </summary>
        public async Task<bool> SaveNodeConfig(NodeConfig nodeConfig, ModelTypes.NodeConfig nodeParameter)
        {
            var config = await NodeService.SetConfig(nodeConfig, nodeParameter);
            if (config != null)
            {
                int index = NornetixJSON.NodeConfigs.IndexOf(NornetixJSON.NodeConfigs.Find(f => f.node == nodeConfig.node));
                NornetixJSON.NodeConfigs[index] = config;
                return await SaveFile();
            }
            return false;
        }

        /// <summary>
        /// After the command is accepted, box info is read again to pick up the new calibration
        /// state; the old info is kept if the read returns null. The result is then whether the
        /// save succeeded.
        /// </summary>
        public async Task<bool> SetCalibrationMode(BoxCalibrationCommands calibrationCommand)
        {
            bool retVal = await BoxService.SetCalibrationMode(calibrationCommand);
            if (retVal)
            {

                NornetixJSON.Box = await BoxService.GetInfo() ?? NornetixJSON.Box;

                retVal = await SaveFile();
            }
            return retVal;
        }

        /// <summary>
        /// Same pattern as SetCalibrationMode: command, re-read box info, then save.
        /// </summary>
        public async Task<bool> SetInstallMode(bool activate)
        {
            bool retVal = await BoxService.SetInstallMode(activate);
            if (retVal)
            {
                NornetixJSON.Box = await BoxService.GetInfo() ?? NornetixJSON.Box;
                retVal = await SaveFile();
            }
            return retVal;
        }

        #endregion

        /// <summary>
        /// Opens or creates the NornetixBoxData folder in PCLStorage local storage and deletes the
        /// named file, or the default file name when none is given. Every failure, including a
        /// missing file, is ignored.
        /// </summary>
        public async Task DeleteFile(string filename = "")
        {
            try
            {
                await (await (await FileSystem.Current.LocalStorage.CreateFolderAsync("NornetixBoxData", PCLStorage.CreationCollisionOption.OpenIfExists)).GetFileAsync(filename != "" ? filename : Constants.Confs.Filename)).DeleteAsync();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Exports only the current profile: a new list shares the version, installer information
        /// and platform, plus that one profile, and no PINCode is set on it. It returns true once
        /// the platform Save completes, and false on any exception, including a current ID without
        /// a profile.
        /// </summary>
        public async Task<bool> PrepareToSendFile(string filename)
        {
            try
            {
                var nornetix2 = new NornetixJSONList() { CurrentAppVersion = NornetixJSONList.CurrentAppVersion, InstallerInformation = NornetixJSONList.InstallerInformation, Platform = NornetixJSONList.Platform, Profiles = new Dictionary<string, NornetixJSON>() };
                nornetix2.Profiles.Add(Constants.Network.BoxUniqueID, NornetixJSONList.Profiles[Constants.Network.BoxUniqueID]);
                string json = JsonConvert.SerializeObject(nornetix2);
                MemoryStream stream = new MemoryStream();
                byte[] nornetixData = new UTF8Encoding().GetBytes(json);
                stream.Write(nornetixData, 0, nornetixData.Length);
                await DependencyService.Get<IMethodsPlatforms>().Save(filename, stream);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task DeleteProfile(string systemUniqueID)
        {
            try
            {
                // Removing an unknown ID is a no-op. BoxUniqueID is cleared afterwards even when
                // another unit's profile was removed, so NornetixJSON no longer resolves until a
                // unit is selected again.
                NornetixJSONList.Profiles.Remove(systemUniqueID);
                // Writes through the platform Save directly, without the permission check or
                // ModifiedOn stamp that SaveFile performs.
                string json = JsonConvert.SerializeObject(NornetixJSONList);
                MemoryStream stream = new MemoryStream();
                byte[] nornetixData = new UTF8Encoding().GetBytes(json);
                stream.Write(nornetixData, 0, nornetixData.Length);
                await DependencyService.Get<IMethodsPlatforms>().Save(Constants.Confs.Filename, stream);
                Constants.Network.BoxUniqueID = null;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reads the saved text through the platform service and parses it. Any read or parse
        /// exception gives null, which Init treats as no file.
        /// </summary>
        public async Task<NornetixJSONList> ReadFile()
        {
            try
            {
                var js = DependencyService.Get<IMethodsPlatforms>().Read(Constants.Confs.Filename);
                return JsonConvert.DeserializeObject<NornetixJSONList>(js);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false when storage permission is refused or the platform Save throws. True
        /// means the list was serialized and handed to the platform Save. False also comes
        /// from stamping or serialization failing, for example when no profile exists for the
        /// current BoxUniqueID.
        /// </summary>
        public async Task<bool> SaveFile()
        {
            try
            {
                // ModifiedOn is stamped only while a unit is selected. With no unit, the
                // NornetixJSON getter would index Profiles with a null key.
                if (!string.IsNullOrEmpty(Constants.Network.BoxUniqueID))
                {
                    NornetixJSON.ModifiedOn = DateTime.Now;
                }
                // Serializes the whole list, every profile included, so each save rewrites all
                // units.
                string json = JsonConvert.SerializeObject(NornetixJSONList);
                MemoryStream stream = new MemoryStream();
                byte[] nornetixData = new UTF8Encoding().GetBytes(json);
                stream.Write(nornetixData, 0, nornetixData.Length);
                try
                {
                    // Storage permission is requested only when it is not already granted. The
                    // request result decides whether the file is written.
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                    if (status != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                        status = results[Permission.Storage];
                    }

                    if (status == PermissionStatus.Granted)
                    {
                        await DependencyService.Get<IMethodsPlatforms>().Save(Constants.Confs.Filename, stream);
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// With no unit selected, it replaces the in-memory list with a new empty one and saves.
        /// With a unit selected, it fetches the unit's data, adds or replaces its profile, and
        /// saves only when the key parts all arrived.
        /// </summary>
        public async Task<bool> CreateFile()
        {
            try
            {
                if (string.IsNullOrEmpty(Constants.Network.BoxUniqueID))
                {
                    // Any profiles already in memory are dropped from the list; the save that
                    // follows persists the empty list.
                    NornetixJSONList = new NornetixJSONList();
                    NornetixJSONList.PINCode = Constants.Confs.InstallerUserPINCode;
                    NornetixJSONList.CurrentAppVersion = DependencyService.Get<IMethodsPlatforms>()?.GetVersion();
                    NornetixJSONList.Platform = Device.RuntimePlatform;
                    if (NornetixJSONList.InstallerInformation == null)
                    {
                        NornetixJSONList.InstallerInformation = new InstallerInformation();
                    }
                }
                else
                {
                    //Prepare json
                    var json = new NornetixJSON();
                    json.CreatedOn = DateTime.Now;
                    json.ModifiedOn = json.CreatedOn;
                    json.UniqueID = Constants.Network.BoxUniqueID;
                    json.IPAddress = Constants.Network.BoxNetworkIPAddress;
                    json.AppVersion = DependencyService.Get<IMethodsPlatforms>()?.GetVersion();
                    // Each part is fetched from the device in turn. A part that fails comes back
                    // null, which the check after the profile is stored catches.
                    json.BoardInfo = await BoxService.GetBoardInfo();
                    json.BoxConfig = await BoxService.GetConfig();
                    json.Box = await BoxService.GetInfo();
                    json.EcoConfig = await BoxService.GetEcoConfig();
                    json.EcoInfo = await BoxService.GetEcoInfo();
                    json.Nodes = await NodeService.GetNodeInfoList();
                    json.ProjectInformation = new ProjectInformation();
                    try
                    {
                        // The program table is fetched only for a box swversion starting with one
                        // of the prefixes IsEnergy tests. Any failure here is ignored and leaves
                        // the table null.
                        if (json.Nodes?.FirstOrDefault(w => w.node == (long)MainNode.Box).swversion.StartsWith("16023") == true)
                        {
                            json.BoxProgramTable = await BoxService.GetProgramTable();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    json.NodeConfigs = await NodeService.GetNodeConfigList();
                    json.InletExhaustVents = new Dictionary<int, List<NodeExhaustVent>>();
                    json.FlowMeasurementDevices = new List<MeasurementDevice>();
                    json.PowerMeasurementDevices = new List<MeasurementDevice>();

                    if (Instance.NornetixJSONExists)
                    {
                        if (NornetixJSONList.Profiles != null)
                        {
                            // AddOrUpdate replaces an existing profile with the same ID, so a
                            // second create for the same unit overwrites its earlier data.
                            NornetixJSONList.Profiles.AddOrUpdate(Constants.Network.BoxUniqueID, json);
                        }
                        else
                        {
                            NornetixJSONList.Profiles = new Dictionary<string, NornetixJSON>();
                            NornetixJSONList.Profiles.Add(Constants.Network.BoxUniqueID, json);
                        }
                    }
                    else
                    {
                        // First profile ever: the list gets the installer PIN, app version and
                        // platform together with the new profile.
                        NornetixJSONList = new NornetixJSONList();
                        NornetixJSONList.PINCode = Constants.Confs.InstallerUserPINCode;
                        NornetixJSONList.CurrentAppVersion = DependencyService.Get<IMethodsPlatforms>()?.GetVersion();
                        NornetixJSONList.Platform = Device.RuntimePlatform;
                        NornetixJSONList.Profiles = new Dictionary<string, NornetixJSON>();
                        NornetixJSONList.Profiles.Add(Constants.Network.BoxUniqueID, json);

                        if (NornetixJSONList.InstallerInformation == null)
                        {
                            NornetixJSONList.InstallerInformation = new InstallerInformation();
                        }
                    }

                    // The profile is already in memory at this point, but without box config, box
                    // info, nodes or node configs it is not saved and false is returned.
                    if (json.BoxConfig == null || json.Box == null || json.Nodes == null || json.NodeConfigs == null)
                    {
                        return false;
                    }
                }
                return await SaveFile();
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Re-reads every part of the selected profile from the device, keeping the cached value
        /// wherever a fetch returns null. BoardInfo is the exception and is always overwritten. It
        /// returns false when the unit is offline, when a key part is missing, or on any exception.
        /// </summary>
        public async Task<bool> RefreshFile()
        {
            try
            {
                if (await IsBoxConnected())
                {
                    NornetixJSON.ModifiedOn = DateTime.Now;
                    NornetixJSON.AppVersion = DependencyService.Get<IMethodsPlatforms>()?.GetVersion();
                    NornetixJSON.BoardInfo = await BoxService.GetBoardInfo();
                    NornetixJSON.BoxConfig = await BoxService.GetConfig() ?? NornetixJSON.BoxConfig;
                    NornetixJSON.Box = await BoxService.GetInfo() ?? NornetixJSON.Box;
                    NornetixJSON.EcoConfig = await BoxService.GetEcoConfig() ?? NornetixJSON.EcoConfig;
                    NornetixJSON.EcoInfo = await BoxService.GetEcoInfo() ?? NornetixJSON.EcoInfo;
                    NornetixJSON.Nodes = await NodeService.GetNodeInfoList() ?? NornetixJSON.Nodes;
                    // The program table is fetched only for Energy units, and it is overwritten
                    // even when the fetch returns null.
                    if (NornetixJSON.Nodes.Count() != 0 && Instance.IsEnergy)
                    {
                        NornetixJSON.BoxProgramTable = await BoxService.GetProgramTable();
                    }
                    NornetixJSON.NodeConfigs = await NodeService.GetNodeConfigList() ?? NornetixJSON.NodeConfigs;
                    // Fills in collections missing from older profiles, so later code can use them
                    // without null checks.
                    if (NornetixJSON.InletExhaustVents == null)
                    {
                        NornetixJSON.InletExhaustVents = new Dictionary<int, List<NodeExhaustVent>>();
                    }
                    if (NornetixJSON.FlowMeasurementDevices == null)
                    {
                        NornetixJSON.FlowMeasurementDevices = new List<MeasurementDevice>();
                    }
                    if (NornetixJSON.PowerMeasurementDevices == null)
                    {
                        NornetixJSON.PowerMeasurementDevices = new List<MeasurementDevice>();
                    }
                    if (NornetixJSON.ProjectInformation == null)
                    {
                        NornetixJSON.ProjectInformation = new ProjectInformation();
                    }

                    // A null entry inside the node or config lists also blocks the save. The
                    // in-memory updates stay, but the file is not written.
                    if (NornetixJSON.BoxConfig == null || NornetixJSON.Box == null || NornetixJSON.Nodes.Any(f => f == null) || NornetixJSON.NodeConfigs.Any(f => f == null))
                    {
                        return false;
                    }

                    return await SaveFile();
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes only the node list, keeping the old list when the fetch returns null, then
        /// saves. It returns false when offline or on any exception.
        /// </summary>
        public async Task<bool> RefreshNodes()
        {
            try
            {
                if (await IsBoxConnected())
                {
                    NornetixJSON.Nodes = await NodeService.GetNodeInfoList() ?? NornetixJSON.Nodes;
                    return await SaveFile();
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes only the box info, keeping the old value on null, then saves.
        /// </summary>
        public async Task<bool> RefreshBoxInfo()
        {
            try
            {
                if (await IsBoxConnected())
                {
                    NornetixJSON.Box = await BoxService.GetInfo() ?? NornetixJSON.Box;
                    return await SaveFile();
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes only the box config, keeping the old value on null, then saves.
        /// </summary>
        public async Task<bool> RefreshBoxConfig()
        {
            try
            {
                if (await IsBoxConnected())
                {
                    NornetixJSON.BoxConfig = await BoxService.GetConfig() ?? NornetixJSON.BoxConfig;
                    return await SaveFile();
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes only the Eco info, keeping the old value on null, then saves.
        /// </summary>
        public async Task<bool> RefreshEcoInfo()
        {
            try
            {
                if (await IsBoxConnected())
                {
                    NornetixJSON.EcoInfo = await BoxService.GetEcoInfo() ?? NornetixJSON.EcoInfo;
                    return await SaveFile();
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes only the Eco config, keeping the old value on null, then saves.
        /// </summary>
        public async Task<bool> RefreshEcoConfig()
        {
            try
            {
                if (await IsBoxConnected())
                {
                    NornetixJSON.EcoConfig = await BoxService.GetEcoConfig() ?? NornetixJSON.EcoConfig;
                    return await SaveFile();
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes only the program table, keeping the old table on null, then saves.
        /// </summary>
        public async Task<bool> RefreshBoxProgram()
        {
            try
            {
                if (await IsBoxConnected())
                {
                    NornetixJSON.BoxProgramTable = await BoxService.GetProgramTable() ?? NornetixJSON.BoxProgramTable;
                    return await SaveFile();
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Maps a node state to a level: CNTn and MANn give level n (1 Low, 2 Medium, 3 High), EMPT
        /// also gives Low, any AUT state gives Auto, and anything else gives None.
        /// </summary>
        ControlLevel GetControlMode(NodeOperationState status)
        {
            if (status == NodeOperationState.CNT1 || status == NodeOperationState.MAN1 || status == NodeOperationState.EMPT)
            {
                return ControlLevel.Low;
            }
            else if (status == NodeOperationState.CNT2 || status == NodeOperationState.MAN2)
            {
                return ControlLevel.Medium;
            }
            else if (status == NodeOperationState.CNT3 || status == NodeOperationState.MAN3)
            {
                return ControlLevel.High;
            }
            else if (status == NodeOperationState.AUTO || status == NodeOperationState.AUT1 || status == NodeOperationState.AUT2 || status == NodeOperationState.AUT3)
            {
                return ControlLevel.Auto;
            }
            else
            {
                return ControlLevel.None;
            }
        }

        /// <summary>
        /// Maps a node state to a status: MAN states give Temporary, CNT states Permanent, AUT
        /// states None, EMPT EmptyHouse, and anything else Inactive.
        /// </summary>
        ControlStatus GetControlStatus(NodeOperationState status)
        {
            if (status == NodeOperationState.MAN1 || status == NodeOperationState.MAN2 || status == NodeOperationState.MAN3)
            {
                return ControlStatus.Temporary;
            }
            else if (status == NodeOperationState.CNT1 || status == NodeOperationState.CNT2 || status == NodeOperationState.CNT3)
            {
                return ControlStatus.Permanent;
            }
            else if (status == NodeOperationState.AUTO || status == NodeOperationState.AUT1 || status == NodeOperationState.AUT2 || status == NodeOperationState.AUT3)
            {
                return ControlStatus.None;
            }
            else if (status == NodeOperationState.EMPT)
            {
                return ControlStatus.EmptyHouse;
            }
            else
            {
                return ControlStatus.Inactive;
            }
        }


        /// <summary>
        /// Reverses the two mappings above. Auto wins whatever the status is. For example CNT2 maps
        /// to Medium and Permanent, which map back to CNT2. EMPT maps to Low and EmptyHouse, which
        /// reach the EmptyHouse case and give EMPT. Pairs not listed, such as None with Temporary,
        /// give AUTO.
        /// </summary>
        NodeOperationState GetNodeOperationState(ControlLevel level, ControlStatus status)
        {
            if (level == ControlLevel.Auto)
            {
                return NodeOperationState.AUTO;
            }
            else if (level == ControlLevel.Low && status == ControlStatus.Temporary)
            {
                return NodeOperationState.MAN1;
            }
            else if (level == ControlLevel.Medium && status == ControlStatus.Temporary)
            {
                return NodeOperationState.MAN2;
            }
            else if (level == ControlLevel.High && status == ControlStatus.Temporary)
            {
                return NodeOperationState.MAN3;
            }
            else if (level == ControlLevel.Low && status == ControlStatus.Permanent)
            {
                return NodeOperationState.CNT1;
            }
            else if (level == ControlLevel.Medium && status == ControlStatus.Permanent)
            {
                return NodeOperationState.CNT2;
            }
            else if (level == ControlLevel.High && status == ControlStatus.Permanent)
            {
                return NodeOperationState.CNT3;
            }
            else if (status == ControlStatus.EmptyHouse)
            {
                return NodeOperationState.EMPT;
            }
            else
            {
                return NodeOperationState.AUTO;
            }
        }



        /// <summary>
        /// Builds one zone row. Air quality covers the node and its children, and status and mode
        /// come from the node state. Node 1 on a two-zone Energy unit is titled with the ETA
        /// resource and gets no subtitle. Node 1, or any node without a location, shows its
        /// official name and number as the title. Other nodes show their location, with the
        /// official name as subtitle.
        /// </summary>
        private ZoneListItem GetZoneListItemInfo(NodeInfo nodeInfo, NodeConfig nodeConfig)
        {
            // GetAirQuality scans the node list for this node's children, so each zone row costs
            // one pass over all nodes.
            var quality = GetAirQuality(nodeInfo);
            var status = GetControlStatus((NodeOperationState)nodeInfo.state);
            return new ZoneListItem
            {
                NodeID = nodeInfo.node,
                Title = (nodeInfo.node == 1 && IsEnergy && IsEnergyTwoZone) ? ZalleDex.Resources.AppResources.OfficialName_ENERGY_ZONEETA : (nodeInfo.node == 1 || string.IsNullOrEmpty(nodeInfo.location)) ? nodeInfo.NodeImageInfo?.OfficialName + " (" + nodeInfo.node.ToString() + ")" : nodeInfo.location,
                SubTitle = (nodeInfo.node == 1 && IsEnergy && IsEnergyTwoZone) ? "" : (nodeInfo.node == 1 || string.IsNullOrEmpty(nodeInfo.location)) ? "" : nodeInfo.NodeImageInfo?.OfficialName + " (" + nodeInfo.node.ToString() + ")",
                AirQuality = quality.ToValue(),
                AirQualityColor = quality.ToColor(),
                ZoneImage = nodeInfo.NodeImageInfo?.Label != null && !(IsEnergy && IsEnergyTwoZone == false) ? nodeInfo.NodeImageInfo.Label : nodeInfo.NodeImageInfo.Image,
                ZoneStatus = status,
                ZoneMode = GetControlMode((NodeOperationState)nodeInfo.state),
                IsCo2Node = nodeInfo.IsCO2Node(),
                Co2Value = nodeInfo.co2,
                IsRHNode = nodeInfo.IsRHNode(),
                RHValue = nodeInfo.rh,
                Temperature = nodeInfo.temp,
                CurrentExhaust = nodeInfo.trgt,
                FlowRate = IsEco ? (nodeInfo.node == (long)MainNode.EcoZone2 ? Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val : Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val) : nodeConfig.Capacity == null ? 0 : nodeConfig.Capacity.Val,
                AirQualityStatusImage = (int)quality >= 2 ? ImageSource.FromFile("exclamation.png") : null,
                ZoneModeText = status.ToValue(),
                IsZoneActive = nodeInfo.show
            };
        }
        #endregion
    }
}
