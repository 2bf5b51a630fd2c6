/*
 * Decides how one device setting is edited in a popup and fills the matching bound value.
 * ExecuteLoadCommand takes a key/value pair holding either a node config or a box config, turns
 * the config's Val into a string and passes it with the key to checkSettingMode. That method picks
 * an editor by the setting's key name. On/off keys get a switch, the box clock gets date and time,
 * mode, month and bus keys get an enum picker, start and stop times get a time picker, and every
 * other key gets a text box. Each visibility flag and value property raises its own change
 * notification for the view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using PCLStorage;
using Xamarin.Forms;
using ZalleDex.Helpers;
using ZalleDex.Service.BusinessObjects;

namespace ZalleDex.ViewModels.StatusAndControl
{
    public class SettingsPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Visibility flags for the five editor kinds. checkSettingMode only ever sets one or two
        /// of them to true and never clears any.
        /// </summary>
        private bool _SettingTextBox;
        private bool _SettingSwitch;
        private bool _SettingEnum;
        private bool _SettingTime;
        private bool _SettingDate;
        private bool _SettingSwitchToggle;
        private string _SettingSwitchToggleText = "";
        private string _SettingTextBoxText;
        private TimeSpan _SettingTimeValue;
        private DateTime _SettingDateValue;
        private string _SettingEnumText;
        /// <summary>
        /// Holds the key name together with the typed enum value for the enum editor.
        /// </summary>
        private KeyValuePair<string, Object> _ListEnums;

        public bool IsSettingTextBoxVisible
        {
            get { return _SettingTextBox; }
            set
            {
                _SettingTextBox = value;
                OnPropertyChanged("IsSettingTextBoxVisible");
            }
        }

        public bool IsSettingSwitchVisible
        {
            get { return _SettingSwitch; }
            set
            {
                _SettingSwitch = value;
                OnPropertyChanged("IsSettingSwitchVisible");
            }
        }

        public bool IsSettingEnumVisible
        {
            get { return _SettingEnum; }
            set
            {
                _SettingEnum = value;
                OnPropertyChanged("IsSettingEnumVisible");
            }
        }

        public bool IsSettingTimeVisible
        {
            get { return _SettingTime; }
            set
            {
                _SettingTime = value;
                OnPropertyChanged("IsSettingTimeVisible");
            }
        }

        public bool IsSettingDateVisible
        {
            get { return _SettingDate; }
            set
            {
                _SettingDate = value;
                OnPropertyChanged("IsSettingDateVisible");
            }
        }

        /// <summary>
        /// Setting this also writes the ApplicationTrue or ApplicationFalse text straight into the
        /// backing field, so only the SettingSwitchToggle change is raised here, not
        /// SettingSwitchToggleText.
        /// </summary>
        public bool SettingSwitchToggle
        {
            set
            {
                _SettingSwitchToggle = value;
                _SettingSwitchToggleText = value ? AppResources.ApplicationTrue : AppResources.ApplicationFalse;
                OnPropertyChanged("SettingSwitchToggle");
            }
            get { return _SettingSwitchToggle; }
        }

        public string SettingSwitchToggleText
        {
            get { return _SettingSwitchToggleText; }
            set
            {
                _SettingSwitchToggleText = value;
                OnPropertyChanged("SettingSwitchToggleText");
            }
        }

        public string SettingTextBoxText
        {
            get { return _SettingTextBoxText; }
            set
            {
                _SettingTextBoxText = value;
                OnPropertyChanged("SettingTextBoxText");
            }
        }

        public TimeSpan SettingTimeValue
        {
            get { return _SettingTimeValue; }
            set
            {
                _SettingTimeValue = value;
                OnPropertyChanged("SettingTimeValue");
            }
        }

        public DateTime SettingDateValue
        {
            get { return _SettingDateValue; }
            set
            {
                _SettingDateValue = value;
                OnPropertyChanged("SettingDateValue");
            }
        }

        public string SettingEnumText
        {
            get { return _SettingEnumText; }
            set
            {
                _SettingEnumText = value;
                OnPropertyChanged("SettingEnumText");
            }
        }

        public KeyValuePair<string, Object> ListEnums
        {
            get { return _ListEnums; }
            set
            {
                _ListEnums = value;
                OnPropertyChanged("ListEnums");
            }
        }

        /// <summary>
        /// Any other argument type is ignored. A null Value gives a null value string, which
        /// reaches checkSettingMode as null.
        /// </summary>
        public void ExecuteLoadCommand(Object _config)
        {
            if (_config is KeyValuePair<string, NodeDeviceConfig>)
            {
                var config = (KeyValuePair<string, NodeDeviceConfig>)_config;
                checkSettingMode(config.Key, config.Value?.Val.ToString());
            }
            else if (_config is KeyValuePair<string, BoxDeviceConfig>)
            {
                var config = (KeyValuePair<string, BoxDeviceConfig>)_config;
                checkSettingMode(config.Key, config.Value?.Val.ToString());
            }
        }

        /// <summary>
        /// Key names are compared case-sensitively, and keyName must not be null. Every branch
        /// except the switch and the text box parses valueName with Int32.Parse, so a null or
        /// non-numeric value throws there. Flags set by earlier calls on the same instance are not
        /// reset.
        /// </summary>
        public void checkSettingMode(string keyName, string valueName)
        {
            if (keyName.Equals("TempDependent") ||
                keyName.Equals("ActiveMonday") ||
                keyName.Equals("ActiveTuesday") ||
                keyName.Equals("ActiveWednesday") ||
                keyName.Equals("ActiveThursday") ||
                keyName.Equals("ActiveFriday") ||
                keyName.Equals("ActiveSaturday") ||
                keyName.Equals("ActiveSunday") ||
                keyName.Equals("Active") ||
                keyName.Equals("CalibOnMan2") ||
                keyName.Equals("GroundBound") ||
                keyName.Equals("RhDelta") ||
                keyName.Equals("BypassAdaptive") ||
                keyName.Equals("FrostProtHeaterAllowed"))
            {
                IsSettingSwitchVisible = true;
                // Null or empty counts as off. Otherwise the string is parsed as an integer and
                // any non-zero number is on: "0" is off, while "1" and "2" are on.
                SettingSwitchToggle = (!String.IsNullOrEmpty(valueName) && Convert.ToBoolean(Int32.Parse(valueName)));
            }
            else if (keyName.Equals("BoxDateTime"))
            {
                IsSettingDateVisible = true;
                IsSettingTimeVisible = true;
                // The value counts seconds from the UTC epoch start built here. For example, 90000
                // is one day plus 3600 seconds, so the time editor shows 01:00 and the date editor
                // shows the following day.
                var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                dateTime = dateTime.AddSeconds(Int32.Parse(valueName));
                
                SettingTimeValue = dateTime.TimeOfDay;
                SettingDateValue = dateTime;
            }
            else if (keyName.Equals("StartMonth") ||
                     keyName.Equals("StopMonth"))
            {
                IsSettingEnumVisible = true;
                // The enum editor becomes visible even when the number is not a defined Month;
                // ListEnums and SettingEnumText then keep their earlier values.
                if (Enum.IsDefined(typeof(Constants.Month), Int32.Parse(valueName)))
                {
                    ListEnums = new KeyValuePair<string, Object>(keyName, (Constants.Month) Int32.Parse(valueName));
                    SettingEnumText = ((Constants.Month)Int32.Parse(valueName)).ToValue();
                }
            }
            else if (
                keyName.Equals("StartTime") ||
                keyName.Equals("StopTime"))
            {
                IsSettingTimeVisible = true;

                // The value counts minutes from midnight: 450 gives 450 / 60 = 7 hours and 450 %
                // 60 = 30 minutes, so 07:30.
                SettingTimeValue = new TimeSpan(Int32.Parse(valueName) / 60, Int32.Parse(valueName) % 60, 0);
            }
            else if (keyName.Equals("Mode"))
            {
                IsSettingEnumVisible = true;
                // Mode and the enum keys after it work like the month keys, each with its own enum
                // type, and ToValue supplies the display text.
                if (Enum.IsDefined(typeof(Constants.BoxTypes.BoxVentCoolMode), Int32.Parse(valueName)))
                {
                    ListEnums = new KeyValuePair<string, Object>(keyName, (Constants.BoxTypes.BoxVentCoolMode) Int32.Parse(valueName));
                    SettingEnumText = ((Constants.BoxTypes.BoxVentCoolMode) Int32.Parse(valueName)).ToValue();
                }
            }
            else if (keyName.Equals("BypassMode"))
            {
                IsSettingEnumVisible = true;
                if (Enum.IsDefined(typeof(Constants.BoxTypes.BoxBypassMode), Int32.Parse(valueName)))
                {
                    ListEnums = new KeyValuePair<string, Object>(keyName, (Constants.BoxTypes.BoxBypassMode) Int32.Parse(valueName));
                    SettingEnumText = ((Constants.BoxTypes.BoxBypassMode) Int32.Parse(valueName)).ToValue();
                }
            }
            else if (keyName.Equals("Parity"))
            {
                IsSettingEnumVisible = true;
                if (Enum.IsDefined(typeof(Constants.BoxTypes.BoxModbusParityMode), Int32.Parse(valueName)))
                {
                    ListEnums = new KeyValuePair<string, Object>(keyName, (Constants.BoxTypes.BoxModbusParityMode) Int32.Parse(valueName));
                    SettingEnumText = ((Constants.BoxTypes.BoxModbusParityMode) Int32.Parse(valueName)).ToValue();
                }
            }
            else if (keyName.Equals("Speed"))
            {
                IsSettingEnumVisible = true;
                if (Enum.IsDefined(typeof(Constants.BoxTypes.BoxModbusSpeedMode), Int32.Parse(valueName)))
                {
                    ListEnums = new KeyValuePair<string, Object>(keyName, (Constants.BoxTypes.BoxModbusSpeedMode) Int32.Parse(valueName));
                    SettingEnumText = ((Constants.BoxTypes.BoxModbusSpeedMode) Int32.Parse(valueName)).ToValue();
                }
            }
            else if (keyName.Equals("SwitchMode"))
            {
                IsSettingEnumVisible = true;
                if (Enum.IsDefined(typeof(Constants.NodeTypes.NodeSwitchMode), Int32.Parse(valueName)))
                {
                    ListEnums = new KeyValuePair<string, Object>(keyName, (Constants.NodeTypes.NodeSwitchMode) Int32.Parse(valueName));
                    SettingEnumText = ((Constants.NodeTypes.NodeSwitchMode) Int32.Parse(valueName)).ToValue();
                }
            }
            else if (keyName.Equals("ActuatorType"))
            {
                IsSettingEnumVisible = true;
                if (Enum.IsDefined(typeof(Constants.NodeTypes.NodeActuatorType), Int32.Parse(valueName)))
                {
                    ListEnums = new KeyValuePair<string, Object>(keyName, (Constants.NodeTypes.NodeActuatorType) Int32.Parse(valueName));
                    SettingEnumText = ((Constants.NodeTypes.NodeActuatorType) Int32.Parse(valueName)).ToValue();
                }
            }
            else if (keyName.Equals("ProgramModeZone1") ||
                     keyName.Equals("ProgramModeZone2"))
            {
                IsSettingEnumVisible = true;
                if (Enum.IsDefined(typeof(Constants.BoxTypes.BoxProgramMode), Int32.Parse(valueName)))
                {
                    ListEnums = new KeyValuePair<string, Object>(keyName, (Constants.BoxTypes.BoxProgramMode) Int32.Parse(valueName));
                    SettingEnumText = ((Constants.BoxTypes.BoxProgramMode) Int32.Parse(valueName)).ToValue();
                }
            }
            else
            {
                // Any other key shows its raw value string in the text box, including a null one.
                IsSettingTextBoxVisible = true;
                SettingTextBoxText = valueName;
            }
        }
    }
}
