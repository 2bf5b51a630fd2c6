/*
 * Gathers the app's shared constants. These cover how to reach the box over the network, embedded
 * image resource names, configuration file names and installer PINs, colours, font sizes, and many
 * enums that name box and node states, configuration groups and parameters. Nested static and
 * abstract classes act only as namespaces, so callers write paths such as Constants.Network or
 * Constants.NodeTypes.NodeDeviceType. Many enum members carry Description, Value, Type,
 * ImageSource or DisplayColor attributes holding key names, display text, file names or hex
 * colours for other code to read. The Network, Images, Confs and colour fields are public static
 * and not readonly, so any assignment at run time is seen by every reader.
 */
using ZalleDex.Models;
using System;
using Xamarin.Forms;

namespace ZalleDex.Helpers
{
    /// <summary>
    /// Static and holding only nested types, so it is never instantiated; every member is reached
    /// through the nested class or enum name.
    /// </summary>
    public static class Constants
    {

        /// <summary>
        /// Every field here is public static and writable, so the box address and id act as
        /// process-wide state. A value assigned by one page is what every later reader sees.
        /// </summary>
        public static class Network
        {
            /// <summary>
            /// The three strings share one declaration. BoxUniqueID has no initialiser, so like
            /// BoxNetworkIPAddress it is null until assigned. BoxNetworkPort keeps its leading
            /// colon so it can be appended straight after a host: host + BoxNetworkPort gives
            /// "host:8181".
            /// </summary>
            public static String BoxUniqueID,
                BoxNetworkIPAddress = null,                           // Box ip address
                BoxNetworkPort = ":8181";                           // Box default port

            /// <summary>
            /// Held as int, so only whole seconds can be expressed here.
            /// </summary>
            public static int FileRefreshRate = 60; // Seconds
            /// <summary>
            /// Three seconds between fan speed reads while the wizard runs, against sixty for the
            /// file refresh above.
            /// </summary>
            public static int WizardFanSpeedRefreshRate = 3; // Seconds
            /// <summary>
            /// Held apart from WizardFanSpeedRefreshRate, with 7 against 3, so the two cases can be
            /// tuned separately. No unit is written beside it.
            /// </summary>
            public static int WizardFanSpeedRefreshRateEnergyEco = 7; 
            /// <summary>
            /// Unlike the refresh rates this is a double, so a fractional timeout such as 2.5
            /// seconds can be stored.
            /// </summary>
            public static double HttpClientTimeOut = 6; // seconds
        }

        /// <summary>
        /// The image fields are public static but not readonly, so any code can reassign them. Only
        /// the two private prefixes are readonly. Images under the Nodes folder take the longer
        /// prefix: SwitchImage becomes "ZalleDex.Images.Nodes.switch_photo.png", while Edit becomes
        /// "ZalleDex.Images.edit.png".
        /// </summary>
        public static class Images
        {
            /// <summary>
            /// Static field initialisers run in textual order, so _path must stay above _nodesPath
            /// and the public image fields. If it moved below them, they would be built from a null
            /// prefix. _nodesPath resolves to "ZalleDex.Images.Nodes.".
            /// </summary>
            private static readonly String _path = "ZalleDex.Images.",
                                           _nodesPath = _path + "Nodes.";
            /// <summary>
            /// Each entry is a dotted embedded-resource name built from the prefix. For example,
            /// Connection is "ZalleDex.Images.connection.png". Renaming or moving an image file
            /// means changing the matching string here.
            /// </summary>
            public static String Connection = _path + "connection.png", // page connection logo
                                 Gauge = _path + "gauge.png",          // page main logo
                                 Edit = _path + "edit.png",
                                NetworkSignal = _path + "network_signal.png",
                                ArrowList = _path + "arrow_list.png",

                                UserControlImage = _nodesPath + "user_controller_photo.png",
                                SwitchImage = _nodesPath + "switch_photo.png",
                SensorlessValveImage = _nodesPath + "sensorless_valve_photo.png",
                IqUnitImage = _nodesPath + "iq_unit_photo.png",
                HumidityValveBathroomImage = _nodesPath + "humidity_valve_bathroom_photo.png",
                ControlUnitTronicImage = _nodesPath + "control_unit_tronic_photo.png",
                ControlUnitClimaImage = _nodesPath + "control_unit_clima_photo.png",
                Co2ValveWcImage = _nodesPath + "co2_valve_wc_photo.png",
                Co2ValveBedroomImage = _nodesPath + "co2_valve_bedroom_photo.png",
                BoxSilentImage = _nodesPath + "box_silent_photo.png",
                BoxFocusImage = _nodesPath + "box_focus_photo.png",
                BoxEnergyImage = _nodesPath + "box_energy_photo.png",
                BoxEnergyComfortImage = _nodesPath + "box_energy_comfort_photo.png",
                BoxEcoImage = _nodesPath + "box_eco_photo.png",
                ActuatorImage = _nodesPath + "actuator_photo.png",
                ValveZoneImage = _nodesPath + "valve_zone_photo.png",
                EtaValveEcoImage = _nodesPath + "eta_valve_eco_photo.png",
                IavImage = _nodesPath + "iav_photo.png",
                BoilerControlImage = _nodesPath + "boiler_control_photo.png",
                BoxSensorCo2Image = _nodesPath + "boxsensor_co2_photo.png",
                BoxSensorRhImage = _nodesPath + "boxsensor_rh_photo.png";
        }

        /// <summary>
        /// File names and installer PINs kept as writable statics, apart from the redirect address,
        /// which is a const.
        /// </summary>
        public static class Confs
        {
            /// <summary>
            /// A const string is copied into each calling assembly at compile time, so changing it
            /// needs every assembly that uses it to be rebuilt.
            /// </summary>
            public const String NornetixRedirectUrl = "http://www.ventilation-vendor.example/";
            /// <summary>
            /// The PIN is an int, so leading zeros are lost: a code typed as 0123 would be stored
            /// and compared as 123.
            /// </summary>
            public static int InstallerUserPINCode = 8630;
            /// <summary>
            /// A second installer PIN with the same int type and the same writable static form as
            /// the first.
            /// </summary>
            public static int InstallerUserPINCode2 = 9876;
            /// <summary>
            /// File name only, with no folder; whatever path it is combined with is decided by the
            /// code that opens the file.
            /// </summary>
            public static String Filename = "ducobox.config";
            /// <summary>
            /// Same name as Filename with a "wizard." prefix, so the two files sit side by side
            /// under one folder without clashing.
            /// </summary>
            public static String WizardFilename = "wizard.ducobox.config";
        }

        /// <summary>
        /// Colours are kept twice. The const hex strings can be used where C# demands compile-time
        /// constants, such as attribute arguments. The Color fields can only be used at run time.
        /// </summary>
        public static class NornetixColor
        {
            /// <summary>
            /// The six hex strings repeat the hex passed to Green, GreenLight, Orange, Red, Blue
            /// and TextGray below. Changing one colour means editing the const, the Color field,
            /// and the literal DisplayColor strings in NotificationsType and ZoneQualityStatus.
            /// </summary>
            public const string GreenInHex = "#3FAE2A";
            public const string GreenLightInHex = "#c2eebb";
            public const string OrangeInHex = "#f39200";
            public const string RedInHex = "#ff0000";
            public const string BlueInHex = "#0000ff";
            public const string TextGrayInHex = "#6f6f6f";

            /// <summary>
            /// Color.FromHex parses each string once, when the class is first used. The fields stay
            /// writable, so a reassignment changes the colour for every later reader.
            /// </summary>
            public static Color Green = Color.FromHex("#3FAE2A");
            public static Color GreenLight = Color.FromHex("#c2eebb");
            public static Color Orange = Color.FromHex("#f39200");
            public static Color Red = Color.FromHex("#ff0000");
            public static Color Blue = Color.FromHex("#0000ff");
            /// <summary>
            /// Black, White and ButtonGray take Xamarin.Forms named colours instead of hex, so they
            /// have no matching const string.
            /// </summary>
            public static Color Black = Color.Black;
            public static Color White = Color.White;
            public static Color TextGray = Color.FromHex("#6f6f6f");
            /// <summary>
            /// BorderGray, LightGray, ShowNodeColor and TappedStack exist only as Color values,
            /// with no hex const counterpart.
            /// </summary>
            public static Color BorderGray = Color.FromHex("#d2d2d2");
            public static Color ButtonGray = Color.Gray;
            public static Color LightGray = Color.FromHex("#F2F2F2");
            public static Color ShowNodeColor = Color.FromHex("#00BFFF");
            public static Color TappedStack = Color.FromHex("#E1E0DF");
        }

        /// <summary>
        /// Node numbers with a fixed role. The box is node 1; BoxSimulation is no real node, only
        /// the key under which the box's own inlet and exhaust vents are kept.
        /// </summary>
        public enum MainNode
        {
            /// <summary>
            /// Negative, so it stays apart from the positive node numbers below.
            /// </summary>
            BoxSimulation = -1,
            /// <summary>
            /// Values are explicit and not contiguous. Casting another node number, such as 2,
            /// gives an enum value with no name, which Enum.IsDefined reports as false.
            /// </summary>
            Box = 1,
            /// <summary>
            /// The two eco zone entries are 3 and 4, right after the box at 1.
            /// </summary>
            EcoZone1 = 3,
            EcoZone2 = 4,
            /// <summary>
            /// The two supply entries are consecutive, 67 and 68, far above the other named nodes.
            /// </summary>
            EnergyPlus2Supply1 = 67,
            EnergyPlus2Supply2 = 68,
        }

        /// <summary>
        /// Bounds of the fan speed (percent) that the wizard lets the installer set.
        /// </summary>
        public static class BoxConstants
        {
            /// <summary>
            /// Both bounds are const ints declared together. A fan speed setting is meant to lie
            /// between 0 and 100.
            /// </summary>
            public const int WizardFanSpeedMin = 0, WizardFanSpeedMax = 100;
        }

        /// <summary>
        /// Abstract and holding only nested enums, so it can never be instantiated and serves only
        /// to group box enums under one name.
        /// </summary>
        public abstract class BoxTypes
        {
            public enum BoxBypassMode : int
            {
                [Description("AUTOMATIC")]
                [Value("BoxConfigValue_BypassModeAuto")]
                OFF = 0,

                [Description("CLOSED")]
                [Value("BoxConfigValue_BypassModeClosed")]
                MANUAL = 1,

                [Description("OPEN")]
                [Value("BoxConfigValue_BypassModeOpen")]
                AUTO = 2,
            }

            /// <summary>
            /// Each member carries two keys: Description names the sub-state and Value names its
            /// configuration value. Numbers run 0 to 3.
            /// </summary>
            public enum BoxCalibSubState : int
            {
                [Description("BoxCalibSubState_Idle")]
                [Value("BoxConfigValue_BoxCalibSubStateIdle")]
                Idle = 0,

                [Description("BoxCalibSubState_SupplyZone1")]
                [Value("BoxConfigValue_BoxCalibSubStateSupplyZone1")]
                SupplyZone1 = 1,

                [Description("BoxCalibSubState_SupplyZone2")]
                [Value("BoxConfigValue_BoxCalibSubStateSupplyZone2")]
                SupplyZone2 = 2,

                [Description("BoxCalibSubState_Extract")]
                [Value("BoxConfigValue_BoxCalibSubStateExtract")]
                Extract = 3,
            }

            /// <summary>
            /// Here Value holds upper-case text with spaces, such as "CONFIG MAX", rather than a
            /// BoxConfigValue_ key. Description holds a plain sentence.
            /// </summary>
            public enum BoxCalibrationState : int
            {
                [Value("IDLE")]
                [Description("operational mode (= non-installer mode)")]
                IDLE = 0,

                [Value("CALIBRATING")]
                [Description("calibration active")]
                CALIBRATING = 1,

                [Value("CONFIG MAX")]
                [Description("config max level (no valves only)")]
                CONFIG_MAX = 2,

                [Value("VERIFY LOW")]
                [Description("verify low level (with valves only)")]
                VERIFY_LOW = 3,

                [Value("VERIFY HIGH")]
                [Description("verify high level (with valves only)")]
                VERIFY_HIGH = 4,
            }

            /// <summary>
            /// Uses the same Value and Description keys as the first three members of
            /// BoxCalibSubState, with the same numbers 0 to 2, but has no Extract member.
            /// </summary>
            public enum BoxConfigMaxSubState : int
            {
                [Value("BoxConfigValue_BoxCalibSubStateIdle")]
                [Description("BoxCalibSubState_Idle")]
                Idle = 0,

                [Value("BoxConfigValue_BoxCalibSubStateSupplyZone1")]
                [Description("BoxCalibSubState_SupplyZone1")]
                SupplyZone1 = 1,

                [Value("BoxConfigValue_BoxCalibSubStateSupplyZone2")]
                [Description("BoxCalibSubState_SupplyZone2")]
                SupplyZone2 = 2,
            }

            /// <summary>
            /// Four states, 0 to 3. Init is 0, so an unset field of this type reads as Init.
            /// </summary>
            public enum BoxControlState : int
            {
                [Value("BoxConfigValue_BoxControlStateInit")]
                [Description("BoxControlState_Init")]
                Init = 0,

                [Description("BoxControlState_Disabled")]
                [Value("BoxConfigValue_BoxControlStateDisabled")]
                Disabled = 1,

                [Value("BoxConfigValue_BoxControlStateActive")]
                [Description("BoxControlState_Active")]
                Active = 2,

                [Value("BoxConfigValue_BoxControlStateError")]
                [Description("BoxControlState_Error")]
                Error = 3,
            }

            /// <summary>
            /// Numbers run without gaps from 0 to 25, then jump to 255. A raw value such as 26
            /// still casts without error, but it has no name and no attributes to look up.
            /// </summary>
            public enum BoxHPMonitorState : int
            {
                [Value("BoxConfigValue_BoxHPMonitorStateInit")]
                [Description("BoxHPMonitorState_Init")]
                Init = 0,

                [Value("BoxConfigValue_BoxHPMonitorStateNoError")]
                [Description("BoxHPMonitorState_NoError")]
                NoError = 1,

                [Description("BoxHPMonitorState_NotOkUndefinedError")]
                [Value("BoxConfigValue_BoxHPMonitorStateNotOkUndefinedError")]
                NotOk_UndefinedError = 2,

                [Value("BoxConfigValue_BoxHPMonitorStateNoCommunication")]
                [Description("BoxHPMonitorState_NoCommunication")]
                NoCommunication = 3,

                [Value("BoxConfigValue_BoxHPMonitorStateOpenCircuit")]
                [Description("BoxHPMonitorState_OpenCircuit")]
                OpenCircuit = 4,

                [Description("BoxHPMonitorState_ShortCircuit")]
                [Value("BoxConfigValue_BoxHPMonitorStateShortCircuit")]
                ShortCircuit = 5,

                [Value("BoxConfigValue_BoxHPMonitorStateSensorValueTooLow")]
                [Description("BoxHPMonitorState_SensorValueTooLow")]
                SensorValueTooLow = 6,

                [Value("BoxConfigValue_BoxHPMonitorStateSensorValueTooHigh")]
                [Description("BoxHPMonitorState_SensorValueTooHigh")]
                SensorValueTooHigh = 7,

                [Value("BoxConfigValue_BoxHPMonitorStateNoFlowInformation")]
                [Description("BoxHPMonitorState_NoFlowInformation")]
                NoFlowInformation = 8,

                [Value("BoxConfigValue_BoxHPMonitorStateInsufficientFlow")]
                [Description("BoxHPMonitorState_InsufficientFlow")]
                InsufficientFlow = 9,

                [Value("BoxConfigValue_BoxHPMonitorStateDriveOverTemperature")]
                [Description("BoxHPMonitorState_DriveOverTemperature")]
                DriveOverTemperature = 10,

                [Description("BoxHPMonitorState_DriveStartError")]
                [Value("BoxConfigValue_BoxHPMonitorStateDriveStartError")]
                DriveStartError = 11,

                /// <summary>
                /// The four over-current members, 100p to 200p, take consecutive values 12 to 15 in
                /// rising order of their suffix.
                /// </summary>
                [Value("BoxConfigValue_BoxHPMonitorStateDriverOverCurrent100p")]
                [Description("BoxHPMonitorState_DriverOverCurrent100p")]
                DriverOverCurrent100p = 12,

                [Value("BoxConfigValue_BoxHPMonitorStateDriverOverCurrent125p")]
                [Description("BoxHPMonitorState_DriverOverCurrent125p")]
                DriverOverCurrent125p = 13,

                [Description("BoxHPMonitorState_DriverOverCurrent150p")]
                [Value("BoxConfigValue_BoxHPMonitorStateDriverOverCurrent150p")]
                DriverOverCurrent150p = 14,

                [Description("BoxHPMonitorState_DriverOverCurrent200p")]
                [Value("BoxConfigValue_BoxHPMonitorStateDriverOverCurrent200p")]
                DriverOverCurrent200p = 15,

                [Value("BoxConfigValue_BoxHPMonitorStateDriveMotorGateKill")]
                [Description("BoxHPMonitorState_DriveMotorGateKill")]
                DriveMotorGateKill = 16,

                [Value("BoxConfigValue_BoxHPMonitorStateDriveMotorPhaseLoss")]
                [Description("BoxHPMonitorState_DriveMotorPhaseLoss")]
                DriveMotorPhaseLoss = 17,

                [Value("BoxConfigValue_BoxHPMonitorStateDriveZeroSpeedError")]
                [Description("BoxHPMonitorState_DriveZeroSpeedError")]
                DriveZeroSpeedError = 18,

                [Value("BoxConfigValue_BoxHPMonitorStateDriveMceError")]
                [Description("BoxHPMonitorState_DriveMceError")]
                DriveMceError = 19,

                [Value("BoxConfigValue_BoxHPMonitorStateDriveThermalError")]
                [Description("BoxHPMonitorState_DriveThermalError")]
                DriveThermalError = 20,

                [Value("BoxConfigValue_BoxHPMonitorStateDriveModbusHeartbeatError")]
                [Description("BoxHPMonitorState_DriveModbusHeartbeatError")]
                DriveModbusHeartbeatError = 21,

                [Value("BoxConfigValue_BoxHPMonitorStateCircPumpRunningAbnormal")]
                [Description("BoxHPMonitorState_CircPumpRunningAbnormal")]
                CircPumpRunningAbnormal = 22,

                [Value("BoxConfigValue_BoxHPMonitorStateCircPumpStopped")]
                [Description("BoxHPMonitorState_CircPumpStopped")]
                CircPumpStopped = 23,

                [Value("BoxConfigValue_BoxHPMonitorStateCircPumpSetupError")]
                [Description("BoxHPMonitorState_CircPumpSetupError")]
                CircPumpSetupError = 24,

                [Value("BoxConfigValue_BoxHPMonitorStateCircPumpPermanentFailure")]
                [Description("BoxHPMonitorState_CircPumpPermanentFailure")]
                CircPumpPermanentFailure = 25,

                /// <summary>
                /// 255 is the largest value a byte can hold, kept apart from the 0 to 25 run of
                /// real states.
                /// </summary>
                [Value("BoxConfigValue_BoxHPMonitorStateCheckNotAvailable")]
                [Description("BoxHPMonitorState_CheckNotAvailable")]
                CheckNotAvailable = 255,
            }

            /// <summary>
            /// Five sub-states numbered 0 to 4 in the order their names list them, from Idle
            /// through Cooldown.
            /// </summary>
            public enum BoxHeatPumpSubstate : int
            {
                [Value("BoxConfigValue_BoxHeatPumpSubstateIdle")]
                [Description("BoxHeatPumpSubstate_Idle")]
                Idle = 0,

                [Value("BoxConfigValue_BoxHeatPumpSubstateWaitForFlows")]
                [Description("BoxHeatPumpSubstate_WaitForFlows")]
                WaitForFlows = 1,

                [Description("BoxHeatPumpSubstate_WaitForCompressor")]
                [Value("BoxConfigValue_BoxHeatPumpSubstateWaitForCompressor")]
                WaitForCompressor = 2,

                [Description("BoxHeatPumpSubstate_Active")]
                [Value("BoxConfigValue_BoxHeatPumpSubstateActive")]
                Active = 3,

                [Value("BoxConfigValue_BoxHeatPumpSubstateCooldown")]
                [Description("BoxHeatPumpSubstate_Cooldown")]
                Cooldown = 4,
            }

            /// <summary>
            /// These members carry only Description attributes. A lookup of a Value attribute finds
            /// none for any of them.
            /// </summary>
            public enum BoxInstallerState : int
            {
                [Description("operational mode (= non-installer mode)")]
                OPERATIONAL = 0,

                [Description("transitional state when entering installer mode")]
                ENTERING = 1,

                [Description("installer mode")]
                INSTALLER = 2,

                [Description("transitional state when leaving installer mode")]
                LEAVING = 3,
            }

            /// <summary>
            /// OFF is 0, so a DHCP mode that was never set reads as OFF.
            /// </summary>
            public enum BoxIpAddressDhcpMode : int
            {
                [Description("DHCP OFF")]
                [Value("BoxConfigValue_BoxIpAddressDhcpModeOff")]
                OFF = 0,

                [Description("DHCP ON")]
                [Value("BoxConfigValue_BoxIpAddressDhcpModeOn")]
                ON = 1,
            }

            /// <summary>
            /// NONE is 0 and is the default. EVEN and ODD follow as 1 and 2.
            /// </summary>
            public enum BoxModbusParityMode : int
            {
                [Description("PARITY NONE")]
                [Value("BoxConfigValue_ModBusParityModeNone")]
                NONE = 0,

                [Description("PARITY EVEN")]
                [Value("BoxConfigValue_ModBusParityModeEven")]
                EVEN = 1,

                [Description("PARITY ODD")]
                [Value("BoxConfigValue_ModBusParityModeOdd")]
                ODD = 2,
            }

            /// <summary>
            /// Member names only give the index; the speed lives in the attributes. One, which is
            /// 1, carries Description "9600BPS" and Value "9600 bps", and each step up roughly
            /// doubles the rate, ending at Six with 230400.
            /// </summary>
            public enum BoxModbusSpeedMode : int
            {
                [Description("4800BPS")]
                [Value("4800 bps")]
                Zero = 0,

                [Description("9600BPS")]
                [Value("9600 bps")]
                One = 1,

                [Description("19200BPS")]
                [Value("19200 bps")]
                Two = 2,

                [Description("38400BPS")]
                [Value("38400 bps")]
                Three = 3,

                [Description("57600BPS")]
                [Value("57600 bps")]
                Four = 4,

                [Description("115200BPS")]
                [Value("115200 bps")]
                Five = 5,

                [Description("230400BPS")]
                [Value("230400 bps")]
                Six = 6,
            }

            /// <summary>
            /// INACTIVE is 0, so an unset program mode means no program.
            /// </summary>
            public enum BoxProgramMode : int
            {
                [Description("BoxProgramMode_Inactive")]
                [Value("BoxConfigValue_BoxProgramModeInactive")]
                INACTIVE = 0,

                [Value("BoxConfigValue_BoxProgramModeWorkweekWeekend")]
                [Description("BoxProgramMode_WorkweekWeekend")]
                WORKWEEKWEEKEND = 1,

                [Value("BoxConfigValue_BoxProgramModeEveryday")]
                [Description("BoxProgramMode_Everyday")]
                EVERYDAY = 2,
            }

            /// <summary>
            /// Countries take 0 to 4 and Unknown takes 255, so values 5 to 254 cast to unnamed
            /// members.
            /// </summary>
            public enum BoxSettingsCountry : int
            {
                [Description("BoxSettingsCountry_Belgium")]
                [Value("BoxConfigValue_BoxSettingsCountryBelgium")]
                Belgium = 0,

                [Description("BoxSettingsCountry_TheNetherlands")]
                [Value("BoxConfigValue_BoxSettingsCountryTheNetherlands")]
                TheNetherlands = 1,

                [Description("BoxSettingsCountry_UnitedKingdom")]
                [Value("BoxConfigValue_BoxSettingsCountryUnitedKingdom")]
                UnitedKingdom = 2,

                [Value("BoxConfigValue_BoxSettingsCountryFrance")]
                [Description("BoxSettingsCountry_France")]
                France = 3,

                [Value("BoxConfigValue_BoxSettingsCountryOther")]
                [Description("BoxSettingsCountry_Other")]
                Other = 4,

                [Value("BoxConfigValue_BoxSettingsCountryUnknown")]
                [Description("BoxSettingsCountry_Unknown")]
                Unknown = 255,
            }

            /// <summary>
            /// Languages take 0 to 3 and Unknown takes 255. As with the country enum, the values in
            /// between have no name.
            /// </summary>
            public enum BoxSettingsLanguage : int
            {
                [Description("BoxSettingsLanguage_Dutch")]
                [Value("BoxConfigValue_BoxSettingsLanguageDutch")]
                Dutch = 0,

                [Value("BoxConfigValue_BoxSettingsLanguageEnglish")]
                [Description("BoxSettingsLanguage_English")]
                English = 1,

                [Description("BoxSettingsLanguage_French")]
                [Value("BoxConfigValue_BoxSettingsLanguageFrench")]
                French = 2,

                [Description("BoxSettingsLanguage_German")]
                [Value("BoxConfigValue_BoxSettingsLanguageGerman")]
                German = 3,

                [Value("BoxConfigValue_BoxSettingsLanguageUnknown")]
                [Description("BoxSettingsLanguage_Unknown")]
                Unknown = 255,
            }

            /// <summary>
            /// OFF is 0 and so is the default; MANUAL and AUTO follow as 1 and 2.
            /// </summary>
            public enum BoxVentCoolMode : int
            {
                [Description("OFF")]
                [Value("BoxConfigValue_VentCoolModeOff")]
                OFF = 0,

                [Value("BoxConfigValue_VentCoolModeManual")]
                [Description("MANUAL")]
                MANUAL = 1,

                [Description("AUTO")]
                [Value("BoxConfigValue_VentCoolModeAuto")]
                AUTO = 2,
            }
        }

        /// <summary>
        /// Like BoxTypes, an abstract holder for node enums that is never instantiated.
        /// </summary>
        public abstract class NodeTypes
        {
            /// <summary>
            /// Three kinds numbered 0 to 2. INPUT is 0 and so is the default.
            /// </summary>
            public enum NodeActuatorType : int
            {
                [Description("INPUT")]
                [Value("BoxConfigValue_ActuatorTypeInput")]
                INPUT = 0,

                [Description("TRANSIT")]
                [Value("BoxConfigValue_ActuatorTypeTransit")]
                TRANSIT = 1,

                [Description("OUPUT")]
                [Value("BoxConfigValue_ActuatorTypeOutput")]
                OUPUT = 2,
            }

            /// <summary>
            /// Values run from 0 to 28 with no gaps and carry only Description attributes. UNKN is
            /// 0, so a device type never assigned reads as UNKN.
            /// </summary>
            public enum NodeDeviceType : int
            {
                [Description("unkown device (nodes with this device type will be omitted")]
                UNKN = 0,

                [Description("IQ unit")]
                IQ = 1,

                [Description("generation 1 user control with CO2 sensor")]
                CO2 = 2,

                [Description("generation 1 user control with RH sensor")]
                RH = 3,

                [Description("kleptronic grating unit")]
                KLEP = 4,

                [Description("toptronic grating unit")]
                TOP = 5,

                [Description("generation 1 user control with RH and CO2 sensor")]
                COMB = 6,

                [Description("climatronic grating unit")]
                CLIMA = 7,

                [Description("battery powered user control")]
                UCBAT = 8,

                /// <summary>
                /// The user control family follows a sensor pattern also used for box-valves and
                /// IntelliAir valves: no sensor, then RH, then VOC, then CO2, at offsets 0 to 3. UC
                /// is 9 and UCCO2 is 12; VLV is 13 and VLVCO2 is 16.
                /// </summary>
                [Description("user control without sensor")]
                UC = 9,

                [Description("user control with RH sensor")]
                UCRH = 10,

                [Description("user control with VOC sensor (not used)")]
                UCVOC = 11,

                [Description("user control with CO2 sensor")]
                UCCO2 = 12,

                [Description("(local) box-valve without sensor")]
                VLV = 13,

                [Description("(local) box-valve with RH sensor")]
                VLVRH = 14,

                [Description("(local) box-valve with VOC sensor (not used)")]
                VLVVOC = 15,

                [Description("(local) box-valve with CO2 sensor")]
                VLVCO2 = 16,

                [Description("box")]
                BOX = 17,

                [Description("switch input")]
                SWITCH = 18,

                [Description("actuator")]
                ACTUAT = 19,

                [Description("battery powered user control with RH sensor (not used)")]
                UCBATRH = 20,

                [Description("PWM input")]
                PWMIN = 21,

                /// <summary>
                /// The IAV family repeats the same offsets from 22: IAV 22, IAVRH 23, IAVVOC 24,
                /// IAVCO2 25.
                /// </summary>
                [Description("IntelliAir Valve without sensor")]
                IAV = 22,

                [Description("IntelliAir Valve with RH sensor")]
                IAVRH = 23,

                [Description("IntelliAir Valve with VOC sensor (not used)")]
                IAVVOC = 24,

                [Description("IntelliAir Valve with CO2 sensor")]
                IAVCO2 = 25,

                [Description("Boiler Control")]
                BCB = 26,

                [Description("(local) box-valve with CO2/RH sensor")]
                VLVCO2RH = 27,

                [Description("tronic grating unit")]
                TRONIC = 28,
            }

            /// <summary>
            /// WI is 0, so a network field that was never set reads as the wired network, not as
            /// UNKN, which is 4. Value holds a readable label rather than a key.
            /// </summary>
            public enum NodeNetwork : int
            {
                [Description("Nornetix wired network")]
                [Value("Nornetix Wired")]
                WI = 0,

                [Description("Nornetix RF network")]
                [Value("Nornetix RF")]
                RF = 1,

                [Description("Virtual network containing nodes created by the box")]
                [Value("Onboard")]
                VIRT = 2,

                /// <summary>
                /// ALL sits at 3, between the real networks and UNKN, so a test for a single
                /// network has to exclude both 3 and 4.
                /// </summary>
                [Description("All networks")]
                [Value("All networks")]
                ALL = 3,

                [Description("Unknown")]
                [Value("Unknown")]
                UNKN = 4,
            }

            /// <summary>
            /// AUTO is 0 and is the default. Minus is 7, the last value.
            /// </summary>
            public enum NodeOperationMode : int
            {
                [Description("automatic mode")]
                AUTO = 0,

                [Description("manual mode selected: AUTx, MANx, CNTx, EMPT.")]
                MANU = 1,

                [Description("overruled by an active alarm switch")]
                OVRL = 2,

                [Description("overruled by the node overrule value")]
                EXTN = 3,

                [Description("overruled by the ventcool module")]
                COOL = 4,

                [Description("node is not available due to internal error")]
                NotAvailable = 5,

                [Description("node is locally disabled")]
                DSBL = 6,

                [Description("on nodes that are not the top-association")]
                Minus = 7,
            }

            /// <summary>
            /// Manual levels follow fixed offsets: MAN levels 1 to 3 are 4 to 6, and CNT levels 1
            /// to 3 are 8 to 10. Level 2 gives MAN2 = 5 and CNT2 = 9. EMPT sits between the two
            /// runs at 7.
            /// </summary>
            public enum NodeOperationState : int
            {
                [Description("automatic control")]
                AUTO = 0,

                [Description("boost mode (triggered by auto button on user control) for 10’")]
                AUT1 = 1,

                [Description("boost mode (triggered by auto button on user control) for 20’")]
                AUT2 = 2,

                [Description("boost mode (triggered by auto button on user control) for 30’")]
                AUT3 = 3,

                [Description("manual mode on level 1 for given time")]
                MAN1 = 4,

                [Description("manual mode on level 2 for given time")]
                MAN2 = 5,

                [Description("manual mode on level 3 for given time")]
                MAN3 = 6,

                [Description("empty house (all levels low)")]
                EMPT = 7,

                [Description("manual mode on level 1 continuously")]
                CNT1 = 8,

                [Description("manual mode on level 2 continuously")]
                CNT2 = 9,

                [Description("manual mode on level 3 continuously")]
                CNT3 = 10,

                [Description("on nodes that are not the top-association")]
                Minus = 11,
            }

            /// <summary>
            /// SUCCESS is 0, so a response field that was never set reads as SUCCESS.
            /// </summary>
            public enum NodeResponse : int
            {
                [Description("SUCCESS")]
                SUCCESS = 0,

                [Description("FAILED")]
                FAILED = 1,
            }

            /// <summary>
            /// ALARM is 0 and is the default; the three modes run 0 to 2.
            /// </summary>
            public enum NodeSwitchMode : int
            {
                [Description("ALARM")]
                [Value("BoxConfigValue_NodeSwitchModeAlarm")]
                ALARM = 0,

                [Description("HEATPUMP")]
                [Value("BoxConfigValue_NodeSwitchModeHeatpump")]
                HEATPUMP = 1,

                [Description("PRESENCE DETECTION")]
                [Value("BoxConfigValue_NodeSwitchModePresenceDetection")]
                PRESENCE = 2,
            }
        }

        /// <summary>
        /// Holds the enums that index box, eco and node configuration groups, their parameters, and
        /// program point lists.
        /// </summary>
        public abstract class ModelTypes
        {
            /// <summary>
            /// Ten configuration groups, 0 to 9, in the same order as the parameter prefixes in
            /// BoxConfigParameters.
            /// </summary>
            public enum BoxConfig : int
            {
                VentCtrl = 0,
                Modbus = 1,
                Fan = 2,
                VentCool = 3,
                NightBoost = 4,
                Energy = 5,
                Settings = 6,
                IPAddress = 7,
                Netmask = 8,
                Gateway = 9,
            }

            /// <summary>
            /// Parameters are grouped by prefix in the order of BoxConfig: VentCtrl 0-3, Modbus
            /// 4-8, Fan 9-12, VentCool 13-22, NightBoost 23-28, Energy 29-43, Settings 44-46,
            /// IPAddress 47-51, Netmask 52-55, Gateway 56-59. Every value is written out, so
            /// inserting a member means renumbering every member after it by hand. C# accepts
            /// duplicate enum values without complaint.
            /// </summary>
            public enum BoxConfigParameters : int
            {
                VentCtrl_BalanceThresh = 0,
                VentCtrl_TempDependent = 1,
                VentCtrl_TempCtrlLow = 2,
                VentCtrl_TempCtrlHigh = 3,
                Modbus_Address = 4,
                Modbus_Offset = 5,
                Modbus_Speed = 6,
                Modbus_Parity = 7,
                Modbus_Stopbit = 8,
                Fan_MaxHighLevel = 9,
                Fan_CalibOnMan2 = 10,
                Fan_GroundBound = 11,
                Fan_HeadCount = 12,
                /// <summary>
                /// Days run Monday to Sunday as 13 to 19, so a day's entry is 13 plus its days
                /// after Monday. This differs from System.DayOfWeek, where Sunday is 0.
                /// </summary>
                VentCool_ActiveMonday = 13,
                VentCool_ActiveTuesday = 14,
                VentCool_ActiveWednesday = 15,
                VentCool_ActiveThursday = 16,
                VentCool_ActiveFriday = 17,
                VentCool_ActiveSaturday = 18,
                VentCool_ActiveSunday = 19,
                VentCool_StartTime = 20,
                VentCool_StopTime = 21,
                VentCool_Mode = 22,
                NightBoost_Active = 23,
                NightBoost_StartTemp = 24,
                NightBoost_StartMonth = 25,
                NightBoost_StopMonth = 26,
                NightBoost_StartTime = 27,
                NightBoost_StopTime = 28,
                /// <summary>
                /// The Energy group is the largest, with fifteen entries from 29 to 43.
                /// </summary>
                Energy_BypassMode = 29,
                Energy_BypassAdaptive = 30,
                Energy_ComfortTemperature = 31,
                Energy_FrostProtHeaterAllowed = 32,
                Energy_FilterReset = 33,
                Energy_CalibPinMax = 34,
                Energy_CalibPinMaxZone1 = 35,
                Energy_CalibPinMaxZone2 = 36,
                Energy_CalibPoutMax = 37,
                Energy_CalibQinZone1 = 38,
                Energy_CalibQinZone2 = 39,
                Energy_CalibQout = 40,
                Energy_CalibSubState = 41,
                Energy_ProgramModeZone1 = 42,
                Energy_ProgramModeZone2 = 43,
                Settings_InitComplete = 44,
                Settings_Language = 45,
                Settings_Country = 46,
                /// <summary>
                /// IPAddress has a DHCP flag at 47 and four parts A to D at 48 to 51. Netmask and
                /// Gateway have only the four parts, with no flag.
                /// </summary>
                IPAddress_DHCP = 47,
                IPAddress_A = 48,
                IPAddress_B = 49,
                IPAddress_C = 50,
                IPAddress_D = 51,
                Netmask_A = 52,
                Netmask_B = 53,
                Netmask_C = 54,
                Netmask_D = 55,
                Gateway_A = 56,
                Gateway_B = 57,
                Gateway_C = 58,
                Gateway_D = 59,
            }

            /// <summary>
            /// Two eco groups. Only EcoFan has parameters in EcoConfigParameters; no member there
            /// carries the EcoHeatPump prefix.
            /// </summary>
            public enum EcoConfig : int
            {
                EcoFan = 0,
                EcoHeatPump = 1,
            }

            /// <summary>
            /// Five EcoFan parameters numbered 0 to 4, all under the EcoFan prefix.
            /// </summary>
            public enum EcoConfigParameters : int
            {
                EcoFan_QZone1Max = 0,
                EcoFan_QZone2Max = 1,
                EcoFan_PZone1Max = 2,
                EcoFan_PZone2Max = 3,
                EcoFan_ConfigMaxSubState = 4,
            }

            /// <summary>
            /// Seventeen node settings numbered 0 to 16, with no group prefix, unlike the box and
            /// eco parameter enums.
            /// </summary>
            public enum NodeConfig : int
            {
                AutoMin = 0,
                AutoMax = 1,
                Capacity = 2,
                CO2Setpoint = 3,
                RHSetpoint = 4,
                RHDelta = 5,
                Manual1 = 6,
                Manual2 = 7,
                Manual3 = 8,
                ManualTimeout = 9,
                SwitchMode = 10,
                SwitchValue = 11,
                Range = 12,
                HybridValue = 13,
                TempDependent = 14,
                ActuatorType = 15,
                Location = 16,
            }

            /// <summary>
            /// Three list names, 0 to 2.
            /// </summary>
            public enum ProgramPointListName : int
            {
                Workweek = 0,
                Weekend = 1,
                Everyday = 2,
            }
        }

        /// <summary>
        /// No values are written, so Horizontal is 0 and Vertical is 1. Horizontal is the default.
        /// </summary>
        public enum BindableRadioGroupOrientation
        {
            // Default
            Horizontal,

            // All the selections placed in individual rows
            Vertical
        }

        /// <summary>
        /// No values are written, so the commands take 0 to 4 in declaration order. Reordering them
        /// changes their numbers.
        /// </summary>
        public enum BoxCalibrationCommands
        {
            [Description("stop the calibration")]
            StartCalib,

            [Description("start the calibration")]
            StopCalib,

            [Description("start configuration of max level (no valves only)")]
            ConfigMax,

            [Description("start verification of low level (with valves only)")]
            VerifyLow,

            [Description("start verification of high level (with valves only)")]
            VerifyHigh
        }

        /// <summary>
        /// Implicit values run 0 to 9 in declaration order. NONE is 0, so an unset error reads as
        /// no error.
        /// </summary>
        public enum BoxCalibrationErrors
        {
            [Description ("No error")]
            NONE,

            [Description("Speed is too high")]
            SPEED_TOO_HIGH,

            [Description("Speed is lower then all open speed")]
            SPEED_LOWER_THAN_ALL_OPEN_SPEED,

            [Description("Speed too low")]
            SPEED_TOO_LOW,

            [Description("Needed valve pressure too high")]
            NEEDED_VALVE_PRESSURE_TOO_HIGH,

            [Description("Internal error")]
            INTERNAL_ERROR,

            [Description("user abort (H or L button)")]
            USER_ABORT_BUTTON, 

            [Description("User abort (installer button)")]
            USER_ABORT_INSTALLER, 

            [Description("User abort (Communication print)")]
            USER_ABORT_BMB_IO, 

            [Description("User abort (Commander)")]
            USER_ABORT_COMMAND 
        }

        /// <summary>
        /// Two members with implicit values: UserControl 0 and NornetixBox 1.
        /// </summary>
        public enum ComponentType
        {
            UserControl,
            NornetixBox
        }

        /// <summary>
        /// Good is 0, so a strength that was never set reads as Good, not None, which is 3.
        /// </summary>
        public enum ConnectionStrength
        {
            Good,
            Weak,
            Bad,
            None
        }

        /// <summary>
        /// None is 0 and is the default; Auto is last at 4, after the three levels.
        /// </summary>
        public enum ControlLevel
        {
            None,
            Low,
            Medium,
            High,
            Auto
        }

        /// <summary>
        /// None is the only member without a Value attribute, so a lookup of its Value finds
        /// nothing. The other four carry ZonesControlStatus keys.
        /// </summary>
        public enum ControlStatus
        {
            None,

            [Value("ZonesControlStatusInactive")]
            Inactive,

            [Value("ZonesControlStatusTemporary")]
            Temporary,

            [Value("ZonesControlStatusPermanent")]
            Permanent,

            [Value("ZonesControlStatusEmptyHouse")]
            EmptyHouse
        }

        /// <summary>
        /// These are const ints, so their values are copied into callers at compile time. Changing
        /// a size needs a rebuild of any assembly that uses it.
        /// </summary>
        public static class NornetixFontSize
        {
            public const int smallText = 13;
            public const int text = 16;
            public const int title = 22;
            public const int largerText = 19;
            public const int largestText = 36;
            public const int mainMenu = 12;
            public const int wizardMenu = 10;
        }

        /// <summary>
        /// Implicit values run 0 to 8 in declaration order, with NONE at 0.
        /// </summary>
        public enum EcoCalibrationErrors
        {
            [Description("No error")]
            NONE,

            [Description("Illegal configuration")]
            CALIB_ERROR_ILLEGAL_CONFIGURATION,

            [Description("Speed too low")]
            CALIB_ERROR_SPEED_TOO_LOW,

            [Description("No pressure measured")]
            CALIB_ERROR_NO_PRESSURE_MEASURED,

            [Description("user abort (H or L button)")]
            CALIB_ERROR_USER_ABORT_BUTTON,

            [Description("User abort (installer button)")]
            CALIB_ERROR_USER_ABORT_INSTALLER,

            [Description("User abort (Communication print)")]
            CALIB_ERROR_USER_ABORT_BMB_IO,

            [Description("User abort (Commander)")]
            CALIB_ERROR_USER_ABORT_CMD,

            [Description("Non convergent measurements")]
            CALIB_ERROR_NON_CONVERGENT_MEASUREMENTS
        }

        /// <summary>
        /// NotSet takes 0, so January to December take 1 to 12, the same numbering as
        /// DateTime.Month. For example, (Month)3 is March.
        /// </summary>
        public enum Month
        {
            [Value("ApplicationMonth_NotSet")]
            NotSet,

            [Value("ApplicationMonth_January")]
            January,

            [Value("ApplicationMonth_February")]
            February,

            [Value("ApplicationMonth_March")]
            March,

            [Value("ApplicationMonth_April")]
            April,

            [Value("ApplicationMonth_May")]
            May,

            [Value("ApplicationMonth_June")]
            June,

            [Value("ApplicationMonth_July")]
            July,

            [Value("ApplicationMonth_August")]
            August,

            [Value("ApplicationMonth_September")]
            September,

            [Value("ApplicationMonth_October")]
            October,

            [Value("ApplicationMonth_November")]
            November,

            [Value("ApplicationMonth_December")]
            December
        }

        /// <summary>
        /// Each notification carries its severity type, title key, icon file, description key and
        /// colour in attributes. The DisplayColor values match NornetixColor: red for errors, blue
        /// for info and orange for warnings.
        /// </summary>
        public enum NotificationsType
        {
            /// <summary>
            /// Members get implicit values grouped by severity: five errors 0 to 4, five infos 5 to
            /// 9 and four warnings 10 to 13. Attribute order differs from member to member, which
            /// makes no difference to how an attribute is found by its type.
            /// </summary>
            [Type("NotificationTypeError")]
            [Value("Notification_CalibrationFailed")]
            [ImageSource("notification_error.png", FromImageSource.FromFile)]
            [Description("Notification_Description_CalibrationFailed")]
            [DisplayColor("#ff0000")]
            CalibrationFailed,

            /// <summary>
            /// The same error image and red DisplayColor are repeated on each error member.
            /// Changing the error look means editing all five.
            /// </summary>
            [Type("NotificationTypeError")]
            [ImageSource("notification_error.png", FromImageSource.FromFile)]
            [Value("Notification_CO2SensorZero")]
            [Description("Notification_Description_CO2SensorZero")]
            [DisplayColor("#ff0000")]
            CO2SensorZero,

            [Type("NotificationTypeError")]
            [DisplayColor("#ff0000")]
            [Value("Notification_ConnectionLost")]
            [ImageSource("notification_error.png", FromImageSource.FromFile)]
            [Description("Notification_Description_ConnectionLost")]
            ConnectionLost,

            [Type("NotificationTypeError")]
            [DisplayColor("#ff0000")]
            [Value("Notification_RHSensorZero")]
            [ImageSource("notification_error.png", FromImageSource.FromFile)]
            [Description("Notification_Description_RHSensorZero")]
            RHSensorZero,

            [Type("NotificationTypeError")]
            [Value("Notification_TemperatureSensorZero")]
            [ImageSource("notification_error.png", FromImageSource.FromFile)]
            [DisplayColor("#ff0000")]
            [Description("Notification_Description_TemperatureSensorZero")]
            TemperatureSensorZero,


            /// <summary>
            /// First info member. Each info member uses notification_info.png and blue "#0000ff",
            /// the hex of NornetixColor.Blue.
            /// </summary>
            [Type("NotificationTypeInfo")]
            [DisplayColor("#0000ff")]
            [Value("Notification_AlarmModeActivated")]
            [ImageSource("notification_info.png", FromImageSource.FromFile)]
            [Description("Notification_Description_AlarmModeActivated")]
            AlarmModeActivated,

            [Type("NotificationTypeInfo")]
            [Value("Notification_AutocalibrationInProgress")]
            [ImageSource("notification_info.png", FromImageSource.FromFile)]
            [DisplayColor("#0000ff")]
            [Description("Notification_Description_AutocalibrationInProgress")]
            AutocalibrationInProgress,

            [Type("NotificationTypeInfo")]
            [Value("Notification_EmptyHouseActivated")]
            [ImageSource("notification_info.png", FromImageSource.FromFile)]
            [DisplayColor("#0000ff")]
            [Description("Notification_Description_EmptyHouseActivated")]
            EmptyHouseActivated,

            [Type("NotificationTypeInfo")]
            [Value("Notification_ComponentOverruled")]
            [ImageSource("notification_info.png", FromImageSource.FromFile)]
            [DisplayColor("#0000ff")]
            [Description("Notification_Description_ComponentOverruled")]
            ComponentOverruled,

            [Type("NotificationTypeInfo")]
            [Value("Notification_PermanentManualModeActivated")]
            [ImageSource("notification_info.png", FromImageSource.FromFile)]
            [DisplayColor("#0000ff")]
            [Description("Notification_Description_PermanentManualModeActivated")]
            PermanentManualModeActivated,

            /// <summary>
            /// First warning member. Each warning member uses notification_warning.png and orange
            /// "#f39200", the hex of NornetixColor.Orange.
            /// </summary>
            [Type("NotificationTypeWarning")]
            [Value("Notification_CalibrationValuesExceedingRanges")]
            [ImageSource("notification_warning.png", FromImageSource.FromFile)]
            [DisplayColor("#f39200")]
            [Description("Notification_Description_CalibrationValuesExceedingRanges")]
            CalibrationValuesExceedingRanges,

            [Type("NotificationTypeWarning")]
            [Value("Notification_CO2ValueVeryHigh")]
            [ImageSource("notification_warning.png", FromImageSource.FromFile)]
            [DisplayColor("#f39200")]
            [Description("Notification_Description_CO2ValueVeryHigh")]
            CO2ValueVeryHigh,

            [Type("NotificationTypeWarning")]
            [Value("Notification_ConnectionFailedMessages")]
            [ImageSource("notification_warning.png", FromImageSource.FromFile)]
            [DisplayColor("#f39200")]
            [Description("Notification_Description_ConnectionFailedMessages")]
            ConnectionFailedMessages,

            [Type("NotificationTypeWarning")]
            [Value("Notification_RHValueVeryHigh")]
            [ImageSource("notification_warning.png", FromImageSource.FromFile)]
            [DisplayColor("#f39200")]
            [Description("Notification_Description_RHValueVeryHigh")]
            RHValueVeryHigh
        }

        /// <summary>
        /// Two user types: InstallerUser 0 and EndUser 1.
        /// </summary>
        public enum PageSegmentUserType
        {
            InstallerUser,
            EndUser,
        }

        /// <summary>
        /// Five badge letters, A to E, numbered 0 to 4.
        /// </summary>
        public enum WizardStepBadgeType
        {
            A,
            B,
            C,
            D,
            E
        }

        /// <summary>
        /// Five steps carry a Description key from WizardStep1TypeMenu to WizardStep5TypeMenu.
        /// FinalStep is a sixth member with no Description.
        /// </summary>
        public enum WizardStepType
        {
            [Description("WizardStep1TypeMenu")]
            PairComponents,

            [Description("WizardStep2TypeMenu")]
            ImportSettings,

            [Description("WizardStep3TypeMenu")]
            AirCalibration,

            [Description("WizardStep4TypeMenu")]
            CalibrationControl,

            [Description("WizardStep5TypeMenu")]
            HomeSettings,

            FinalStep
        }

        /// <summary>
        /// DisplayColor hexes match NornetixColor: TextGray for None, Green for Excellent, Orange
        /// for Mediocre and Red for Bad. None has no ImageSource. Here the image names have no .png
        /// extension, unlike the notification images.
        /// </summary>
        public enum ZoneQualityStatus
        {
            [Value("AirQualityNone")]
            [DisplayColor("#6f6f6f")]
            None,

            [Value("AirQualityExcelent")]
            [DisplayColor("#3FAE2A")]
            [ImageSource("air_quality_good", FromImageSource.FromFile)]
            Excellent,

            [Value("AirQualityMediocre")]
            [DisplayColor("#f39200")]
            [ImageSource("air_quality_mediocre", FromImageSource.FromFile)]
            Mediocre,

            [Value("AirQualityBad")]
            [DisplayColor("#ff0000")]
            [ImageSource("air_quality_bad", FromImageSource.FromFile)]
            Bad
        }
    }
}
