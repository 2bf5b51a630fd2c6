/*
 * Builds the detail page for one ventilation component by copying readings, identity, network data
 * and settings lists out of the data NornetixService already holds. ExecuteLoadCommand does all of
 * the work on a thread-pool thread, so every property setter and change notification runs off the
 * main thread. Only the read-error alert is sent back with BeginInvokeOnMainThread. The settings
 * lists come from two reflection helpers that turn config objects into name/value pairs. Node 1 is
 * treated as the master: it alone gets board versions, addresses, a box clock entry and the
 * FAN/ENERGY lists.
 */
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.Service;
using ZalleDex.Service.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalleDex.ViewModels.StatusAndControl
{
    /// <summary>
    /// View model for one ventilation component's detail page; every value is filled by
    /// ExecuteLoadCommand from the data already held by NornetixService, not fetched here.
    /// </summary>
    public class ComponentViewModel : BaseViewModel
    {
        /// <summary>
        /// Always green, whatever the component's state or readings.
        /// </summary>
        public Color ComponentsColor
        {
            get
            {
                return NornetixColor.Green;
            }
        }

        private int _componentID;
        public int ComponentID
        {
            get
            {
                return this._componentID;
            }
            set
            {
                this._componentID = value;
                OnPropertyChanged("ComponentID");
            }
        }

        private string _componentName;
        public string ComponentName
        {
            get
            {
                return this._componentName;
            }
            set
            {
                this._componentName = value;
                OnPropertyChanged("ComponentName");
            }
        }

        private ImageSource _componentIcon;
        public ImageSource ComponentIcon
        {
            get
            {
                return this._componentIcon;
            }
            set
            {
                this._componentIcon = value;
                OnPropertyChanged("ComponentIcon");
            }
        }

        private string _componentLocation;
        public string ComponentLocation
        {
            get
            {
                return this._componentLocation;
            }
            set
            {
                this._componentLocation = value;
                OnPropertyChanged("ComponentLocation");
            }
        }

        private ImageSource _componentImage;
        public ImageSource ComponentImage
        {
            get
            {
                return this._componentImage;
            }
            set
            {
                this._componentImage = value;
                OnPropertyChanged("ComponentImage");
                // This also announces ComponentImageInBody, but that property returns its own
                // field. ExecuteLoadCommand sets that field to the same image on its own, so this
                // early notice can show the older in-body image until then.
                OnPropertyChanged("ComponentImageInBody");
            }
        }

        private decimal _measuredCO2;
        public decimal MeasuredCO2
        {
            get
            {
                return this._measuredCO2;
            }
            set
            {
                this._measuredCO2 = value;
                OnPropertyChanged("MeasuredCO2");
            }
        }

        private decimal _measuredRH;
        public decimal MeasuredRH
        {
            get
            {
                return this._measuredRH;
            }
            set
            {
                this._measuredRH = value;
                OnPropertyChanged("MeasuredRH");
            }
        }

        private decimal _measuredTemperature;
        public decimal MeasuredTemperature
        {
            get
            {
                return this._measuredTemperature;
            }
            set
            {
                this._measuredTemperature = value;
                OnPropertyChanged("MeasuredTemperature");
            }
        }

        private decimal _sensorRequest;
        public decimal SensorRequest
        {
            get
            {
                return this._sensorRequest;
            }
            set
            {
                this._sensorRequest = value;
                OnPropertyChanged("SensorRequest");
            }
        }

        private decimal _currentValue;
        public decimal CurrentValue
        {
            get
            {
                return this._currentValue;
            }
            set
            {
                this._currentValue = value;
                OnPropertyChanged("CurrentValue");
            }
        }

        private decimal _actualValue;
        public decimal ActualValue
        {
            get
            {
                return this._actualValue;
            }
            set
            {
                this._actualValue = value;
                OnPropertyChanged("ActualValue");
            }
        }

        private decimal _overruleValue;
        public decimal OverruleValue
        {
            get
            {
                return this._overruleValue;
            }
            set
            {
                this._overruleValue = value;
                OnPropertyChanged("OverruleValue");
            }
        }

        private string _serialNumberValue;
        public string SerialNumberValue
        {
            get
            {
                return this._serialNumberValue;
            }
            set
            {
                this._serialNumberValue = value;
                OnPropertyChanged("SerialNumberValue");
            }
        }

        private string _softwareVersionValue;
        public string SoftwareVersion
        {
            get
            {
                return this._softwareVersionValue;
            }
            set
            {
                this._softwareVersionValue = value;
                OnPropertyChanged("SoftwareVersion");
            }
        }

        private string _softwareBmbIoVersionValue;
        public string BmbIoSoftwareVersion
        {
            get
            {
                return this._softwareBmbIoVersionValue;
            }
            set
            {
                this._softwareBmbIoVersionValue = value;
                OnPropertyChanged("BmbIoSoftwareVersion");
            }
        }

        private string _ipAddressValue;
        public string IpAddress
        {
            get
            {
                return this._ipAddressValue;
            }
            set
            {
                this._ipAddressValue = value;
                OnPropertyChanged("IpAddress");
            }
        }

        private string _macAddressValue;
        public string MacAddress
        {
            get
            {
                return this._macAddressValue;
            }
            set
            {
                this._macAddressValue = value;
                OnPropertyChanged("MacAddress");
            }
        }

        /// <summary>
        /// Only the enum value is stored. The string form is produced by ToValue on each read, and
        /// any string given to the setter is parsed back by enum name.
        /// </summary>
        private NodeTypes.NodeNetwork _communication;
        public string Communication
        {
            get
            {
                return _communication.ToValue();
            }
            set
            {
                // When parsing fails, TryParse resets the field to the enum's default (zero) value
                // and the notification still fires.
                Enum.TryParse(value, out _communication);
                OnPropertyChanged("Communication");
            }
        }

        private string _networkStatus;
        public string NetworkStatus
        {
            get
            {
                return this._networkStatus;
            }
            set
            {
                this._networkStatus = value;
                OnPropertyChanged("NetworkStatus");
            }
        }

        private ImageSource _componentImageInBody;
        public ImageSource ComponentImageInBody
        {
            get
            {
                return this._componentImageInBody;
            }
            set
            {
                this._componentImageInBody = value;
                OnPropertyChanged("ComponentImageInBody");
            }
        }

        private ZoneQualityStatus _airQualityStatus;
        public ZoneQualityStatus AirQualityStatus
        {
            get
            {
                return this._airQualityStatus;
            }
            set
            {
                this._airQualityStatus = value;
                OnPropertyChanged("AirQualityStatus");
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
                OnPropertyChanged("Description");
            }
        }

        private string _lastInfoUpdate;
        public string LastInfoUpdate
        {
            get
            {
                return this._lastInfoUpdate;
            }
            set
            {
                this._lastInfoUpdate = value;
                OnPropertyChanged("LastInfoUpdate");
            }
        }

        private bool _isNotMaster;
        public bool IsNotMaster
        {
            get
            {
                return this._isNotMaster;
            }
            set
            {
                this._isNotMaster = value;
                OnPropertyChanged("IsNotMaster");
            }
        }

        private bool _isMaster;
        public bool IsMaster
        {
            get
            {
                return this._isMaster;
            }
            set
            {
                this._isMaster = value;
                OnPropertyChanged("IsMaster");
            }
        }

        private bool _isEnergyMaster;
        public bool IsEnergyMaster
        {
            get
            {
                return this._isEnergyMaster;
            }
            set
            {
                this._isEnergyMaster = value;
                OnPropertyChanged("IsEnergyMaster");
            }
        }

        private bool _isNotEnergyMaster;
        public bool IsNotEnergyMaster
        {
            get
            {
                return this._isNotEnergyMaster;
            }
            set
            {
                this._isNotEnergyMaster = value;
                OnPropertyChanged("IsNotEnergyMaster");
            }
        }

        private bool _isNotEcoMaster;
        public bool IsNotEcoMaster
        {
            get
            {
                return this._isNotEcoMaster;
            }
            set
            {
                this._isNotEcoMaster = value;
                OnPropertyChanged("IsNotEcoMaster");
            }
        }


        private bool _isNotEnergyEcoMaster;
        public bool IsNotEnergyEcoMaster
        {
            get
            {
                return this._isNotEnergyEcoMaster;
            }
            set
            {
                this._isNotEnergyEcoMaster = value;
                OnPropertyChanged("IsNotEnergyEcoMaster");
            }
        }

        private bool _isOnline;
        public bool IsOnline
        {
            get
            {
                return this._isOnline;
            }
            set
            {
                this._isOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }

        private bool _isNotVirtual;
        public bool IsNotVirtual
        {
            get
            {
                return this._isNotVirtual;
            }
            set
            {
                this._isNotVirtual = value;
                OnPropertyChanged("IsNotVirtual");
            }
        }

        private bool _hasCommunication;
        public bool HasCommunication
        {
            get
            {
                return this._hasCommunication;
            }
            set
            {
                this._hasCommunication = value;
                OnPropertyChanged("HasCommunication");
            }
        }

        /// <summary>
        /// Each key is the name of a NodeConfig property, and each value is that property's config
        /// object.
        /// </summary>
        private ObservableCollection<KeyValuePair<String, NodeDeviceConfig>> _SettingsList;
        public ObservableCollection<KeyValuePair<String, NodeDeviceConfig>> SettingsList
        {
            get
            {
                return this._SettingsList;
            }
            set
            {
                this._SettingsList = value;
                OnPropertyChanged("SettingsList");
            }
        }

        private ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> _BoxVENTCTRLSettingsList;
        public ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> BoxVENTCTRLSettingsList
        {
            get
            {
                return this._BoxVENTCTRLSettingsList;
            }
            set
            {
                this._BoxVENTCTRLSettingsList = value;
                OnPropertyChanged("BoxVENTCTRLSettingsList");
            }
        }

        public ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> _BoxVENTCOOLSettingsList;
        public ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> BoxVENTCOOLSettingsList
        {
            get
            {
                return this._BoxVENTCOOLSettingsList;
            }
            set
            {
                this._BoxVENTCOOLSettingsList = value;
                OnPropertyChanged("BoxVENTCOOLSettingsList");
            }
        }

        private ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> _BoxNIGHTBOOSTSettingsList;
        public ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> BoxNIGHTBOOSTSettingsList
        {
            get
            {
                return this._BoxNIGHTBOOSTSettingsList;
            }
            set
            {
                this._BoxNIGHTBOOSTSettingsList = value;
                OnPropertyChanged("BoxNIGHTBOOSTSettingsList");
            }
        }

        /// <summary>
        /// This list is only rebuilt for a master that is neither energy nor eco. Otherwise it
        /// keeps its previous value, which is null on a first load.
        /// </summary>
        private ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> _BoxFANSettingsList;
        public ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> BoxFANSettingsList
        {
            get
            {
                return this._BoxFANSettingsList;
            }
            set
            {
                this._BoxFANSettingsList = value;
                OnPropertyChanged("BoxFANSettingsList");
            }
        }

        private ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> _BoxMODBUSSettingsList;
        public ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> BoxMODBUSSettingsList
        {
            get
            {
                return this._BoxMODBUSSettingsList;
            }
            set
            {
                this._BoxMODBUSSettingsList = value;
                OnPropertyChanged("BoxMODBUSSettingsList");
            }
        }   

        /// <summary>
        /// This list is only rebuilt when IsEnergyMaster is true, so on other pages it keeps its
        /// previous value, which is null at first.
        /// </summary>
        private ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> _BoxENERGYSettingsList;
        public ObservableCollection<KeyValuePair<String, BoxDeviceConfig>> BoxENERGYSettingsList
        {
            get
            {
                return this._BoxENERGYSettingsList;
            }
            set
            {
                this._BoxENERGYSettingsList = value;
                OnPropertyChanged("BoxENERGYSettingsList");
            }
        }
        
        /// <summary>
        /// A second call made while IsBusy is set returns at once without loading. IsBusy is
        /// cleared only after the background work ends, and because every exception is caught
        /// inside, the flag is always reset. The caller can await the returned task and know all
        /// properties are set.
        /// </summary>
        public async Task ExecuteLoadCommand(int componentID)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    // When Nodes is null or holds no node with this ID, nothing below runs and
                    // every property keeps its earlier value.
                    var node = NornetixService.Instance.NornetixJSON.Nodes?.FirstOrDefault(w => w.node == componentID);
                    if (node != null)
                    {
                        ComponentID = componentID;
                        // A node without NodeImageInfo gets null for its name, icon, images and
                        // Description.
                        ComponentName = node.NodeImageInfo?.OfficialName;
                        ComponentIcon = node.NodeImageInfo?.Icon;
                        ComponentImage = node.NodeImageInfo?.Image;
                        ComponentLocation = node.location;
                        MeasuredCO2 = node.co2;
                        MeasuredRH = node.rh;
                        MeasuredTemperature = node.temp;
                        SensorRequest = node.snsr;
                        CurrentValue = node.trgt;
                        ActualValue = node.actl;
                        OverruleValue = node.ovrl;
                        // A null serial number or software version makes ToUpper throw. The catch
                        // then shows the read-error alert, and the properties after this line keep
                        // their old values.
                        SerialNumberValue = node.serialnb.ToUpper();
                        SoftwareVersion = node.swversion.ToUpper();
                        // Board version, MAC and IP only belong to node 1. Every other node, or
                        // node 1 with no BoardInfo, gets an empty string.
                        BmbIoSoftwareVersion = node.node == 1 && NornetixService.Instance.NornetixJSON.BoardInfo != null ? NornetixService.Instance.NornetixJSON.BoardInfo.swversion.ToUpper() : "";
                        MacAddress = node.node == 1 && NornetixService.Instance.NornetixJSON.BoardInfo != null ? NornetixService.Instance.NornetixJSON.BoardInfo.mac.ToUpper() : "";
                        IpAddress = node.node == 1 && NornetixService.Instance.NornetixJSON.BoardInfo != null ? NornetixService.Instance.NornetixJSON.BoardInfo.ip.ToUpper() : "";
                        // This writes the backing field straight, bypassing the setter, and parses
                        // netw by its enum name. On success it announces the change itself; on
                        // failure the field falls back to the default value and no notice is sent.
                        if (Enum.TryParse(node.netw.ToString(), out _communication))
                        {
                            OnPropertyChanged("Communication");
                        }
                        // A cerr of zero means Ok, and any other number means Not Ok.
                        NetworkStatus = node.cerr == 0 ? AppResources.ComponentViewModelOk : AppResources.ComponentViewModelNotOk;
                        ComponentImageInBody = node.NodeImageInfo?.Image;
                        AirQualityStatus = NornetixService.Instance.GetAirQuality(node);
                        Description = node.NodeImageInfo?.OfficialName;
                        LastInfoUpdate = string.Format(AppResources.LastUpdateInfo, NornetixService.Instance.GetLastInfoUpdate());
                        // Example: ID 1 with IsEnergy true and IsEco false gives IsMaster true,
                        // IsEnergyMaster true, IsNotEnergyMaster false, IsNotEcoMaster true and
                        // IsNotEnergyEcoMaster false. For any other ID, every master flag except
                        // IsNotMaster is false. The energy and eco flags read IsMaster, so it must
                        // be set first.
                        IsNotMaster = componentID != 1;
                        IsMaster = componentID == 1;
                        IsOnline = NornetixService.Instance.isOnline;
                        IsEnergyMaster = NornetixService.Instance.IsEnergy && IsMaster;
                        IsNotEnergyMaster = !NornetixService.Instance.IsEnergy && IsMaster;
                        IsNotEcoMaster = !NornetixService.Instance.IsEco && IsMaster;
                        IsNotEnergyEcoMaster = IsNotEnergyMaster && IsNotEcoMaster;
                        IsNotVirtual = !node.IsVIRT();
                        // Communication is only offered for non-virtual nodes, so the two flags
                        // always match.
                        HasCommunication = IsNotVirtual;
                        // SingleOrDefault throws when two configs share this ID. With no match,
                        // nodeConfigs is null and the helper throws while the collection below
                        // enumerates it. Both cases end in the catch.
                        var nodeConfigs = NornetixService.Instance.NornetixJSON.NodeConfigs.SingleOrDefault(n => n.node == componentID);
                        SettingsList = new ObservableCollection<KeyValuePair<string, NodeDeviceConfig>>(PropertiesToNodeConfigList(nodeConfigs));
                        OnPropertyChanged("SettingsList");

                        // The box lists come from the shared BoxConfig whatever componentID is, so
                        // every component loaded gets the same contents in them.
                        var ventCtrlConfigs = NornetixService.Instance.NornetixJSON.BoxConfig.VentCtrl;
                        BoxVENTCTRLSettingsList = new ObservableCollection<KeyValuePair<string, BoxDeviceConfig>>(PropertiesToBoxConfigList(ventCtrlConfigs));
                        OnPropertyChanged("BoxVENTCTRLSettingsList");

                        var ventCoolConfigs = NornetixService.Instance.NornetixJSON.BoxConfig.VentCool;
                        BoxVENTCOOLSettingsList = new ObservableCollection<KeyValuePair<string, BoxDeviceConfig>>(PropertiesToBoxConfigList(ventCoolConfigs));
                        OnPropertyChanged("BoxVENTCOOLSettingsList");

                        var nightBoostConfigs = NornetixService.Instance.NornetixJSON.BoxConfig.NightBoost;
                        BoxNIGHTBOOSTSettingsList = new ObservableCollection<KeyValuePair<string, BoxDeviceConfig>>(PropertiesToBoxConfigList(nightBoostConfigs));
                        OnPropertyChanged("BoxNIGHTBOOSTSettingsList");

                        // only show FAN if not energy or eco master
                        if (IsNotEnergyMaster && IsNotEcoMaster)
                        {
                            var fanConfigs = NornetixService.Instance.NornetixJSON.BoxConfig.Fan;
                            BoxFANSettingsList = new ObservableCollection<KeyValuePair<string, BoxDeviceConfig>>(PropertiesToBoxConfigList(fanConfigs));
                            OnPropertyChanged("BoxFANSettingsList");
                        }

                        var modbusConfigs = NornetixService.Instance.NornetixJSON.BoxConfig.Modbus;
                        BoxMODBUSSettingsList = new ObservableCollection<KeyValuePair<string, BoxDeviceConfig>>(PropertiesToBoxConfigList(modbusConfigs));
                        OnPropertyChanged("BoxMODBUSSettingsList");

                        // With ID 1 and IsEnergy set, the energy list is built. No other case
                        // rebuilds it.
                        if (IsEnergyMaster)
                        {
                            var energyConfigs = NornetixService.Instance.NornetixJSON.BoxConfig.Energy;
                            BoxENERGYSettingsList = new ObservableCollection<KeyValuePair<string, BoxDeviceConfig>>(PropertiesToBoxConfigList(energyConfigs));
                            OnPropertyChanged("BoxENERGYSettingsList");
                        }


                    }
                }
                catch (Exception)
                {
                    // The alert runs on the main thread. This task does not wait for it, so IsBusy
                    // is cleared while the alert may still be open.
                    Device.BeginInvokeOnMainThread(async () => { await App.ShowFileReadErrorAlert(); });
                }
                return;
            });

            // This runs after the background work ends, whether it succeeded or not.
            IsBusy = false;
        }

        /// <summary>
        /// Lazy iterator, run only when the ObservableCollection constructor enumerates it. Any
        /// exception, for example from a null node, therefore shows up inside ExecuteLoadCommand's
        /// try. It yields every property whose declared type is exactly NodeDeviceConfig, keyed by
        /// the property name, then may add a BoxDateTime entry.
        /// </summary>
        private IEnumerable<KeyValuePair<string, NodeDeviceConfig>> PropertiesToNodeConfigList(NodeConfig node)
        {
            var properties = node.GetType().GetRuntimeProperties().Where(p => p.PropertyType == typeof(NodeDeviceConfig));
            foreach (var p in properties)
            {
                NodeDeviceConfig value = p.GetValue(node) as NodeDeviceConfig;

                // The master node never lists Capacity.
                if (node.node == 1 && p.Name == "Capacity")
                    continue;
                // Properties holding null are left out of the list.
                if (value != null)
                    yield return new KeyValuePair<string, NodeDeviceConfig>(p.Name, value);
            }

            long unixDateTime;
            // For node 1, the box clock text is added as a "BoxDateTime" entry after the real
            // properties. Example: "100" fits an int, so Val becomes 100. "3000000000" is above
            // Int32.MaxValue (2147483647), so Val becomes Int32.MaxValue. A missing General, or
            // text that is not a number, adds nothing.
            if (node.node == 1 && NornetixService.Instance.NornetixJSON.Box.General != null && long.TryParse(NornetixService.Instance.NornetixJSON.Box.General.Time, out unixDateTime))
            {
                // if over 32 bit, cannot convert to int correctly. So set to maxValue, which will then be interpreted as 'unknown'.
                if (unixDateTime > Int32.MaxValue)
                    yield return new KeyValuePair<string, NodeDeviceConfig>("BoxDateTime", new NodeDeviceConfig { Val = Int32.MaxValue });
                else
                {
                    int word;
                    // A value below Int32.MinValue, such as "-3000000000", passes the long parse
                    // but fails here, so no entry is added.
                    if (int.TryParse(NornetixService.Instance.NornetixJSON.Box.General.Time, out word))
                        yield return new KeyValuePair<string, NodeDeviceConfig>("BoxDateTime", new NodeDeviceConfig { Val = word });
                }
            }
        }

        /// <summary>
        /// Takes any config section as object and yields each non-null property whose declared type
        /// is exactly BoxDeviceConfig, keyed by the property name. The same helper therefore serves
        /// VentCtrl, VentCool, NightBoost, Fan, Modbus and Energy. Like the node helper, it runs
        /// lazily while the collection is being built.
        /// </summary>
        private IEnumerable<KeyValuePair<string, BoxDeviceConfig>> PropertiesToBoxConfigList(object node)
        {
            var properties = node.GetType().GetRuntimeProperties().Where(p => p.PropertyType == typeof(BoxDeviceConfig));
            foreach (var p in properties)
            {
                BoxDeviceConfig value = p.GetValue(node) as BoxDeviceConfig;
                if (value != null)
                {
                    // Properties with these names never reach a list. The continue moves on to the
                    // next property, not out of the switch.
                    switch (p.Name)
                    {
                        case "PwmInverted":
                        case "FilterReset":
                        case "ProgramModeZone1":
                        case "ProgramModeZone2":
                        case "CalibPinMax":
                        case "CalibPinMaxZone1":
                        case "CalibPinMaxZone2":
                        case "CalibPoutMax":
                        case "CalibQinZone1":
                        case "CalibQinZone2":
                        case "CalibQout":
                        case "CalibSubState":
                            continue;
                    }
                    yield return new KeyValuePair<string, BoxDeviceConfig>(p.Name, value);
                }
            }
        }
    }
}
