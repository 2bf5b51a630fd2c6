/*
 * Shows one device setting in a popup, lets the user change it, and saves it as either a node
 * setting or a box setting. The full constructor stores the setting entry, the box parameter name
 * and the node number, then has SettingsPopupViewModel load the entry. It binds each input panel's
 * visibility and value to the view model, which decides whether the text, switch, enum, time or
 * date panel applies. Step buttons and focus loss clamp the typed number into the entry's Min and
 * Max, and the enum buttons pass a stepped value back to the view model. Each save handler writes
 * the new Val into the shared NornetixService data and sends it through SaveNodeConfig,
 * SaveBoxConfig or the box time call. On both outcomes it closes all popups, and it posts an alert
 * when the call reports failure.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using ZalleDex.Extensions;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.ViewModels.StatusAndControl;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalleDex.Views.StatusAndControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : PopupPage
    {
        /// <summary>
        /// Node number used to pick the matching entry from NodeConfigs, compared with each entry's
        /// node field, when a node setting is saved; the box paths never read it.
        /// </summary>
        private int _nodeID;
        /// <summary>
        /// Holds a boxed KeyValuePair whose value is either a NodeDeviceConfig or a
        /// BoxDeviceConfig. Every value and save handler tests which of the two it is and does
        /// nothing for anything else, including the null left by the parameterless constructor.
        /// </summary>
        protected object _config;
        /// <summary>
        /// Name of the box parameter group. It is the key into NornetixJSON.BoxConfig, it is parsed
        /// as a ModelTypes.BoxConfig member, and it is joined with the setting key to name a
        /// BoxConfigParameters member.
        /// </summary>
        private string _boxParameter;
        /// <summary>
        /// Copy of the view model's current enum entry, a key with a boxed int value. The handlers
        /// that use it reread ViewModel.ListEnums first, so they work from the view model's current
        /// entry rather than an older copy.
        /// </summary>
        private KeyValuePair<string, object> listEnums;
        /// <summary>
        /// Typed view of BindingContext; it yields null if BindingContext is ever replaced by
        /// something other than a SettingsPopupViewModel.
        /// </summary>
        private SettingsPopupViewModel ViewModel => BindingContext as SettingsPopupViewModel;

        /// <summary>
        /// Builds only the styled popup: no config, node or box parameter is stored and no bindings
        /// are made. With _config null, the value and save handlers find no matching type and
        /// change no settings.
        /// </summary>
        public SettingsPopup()
        {
            InitializeComponent();
            BindingContext = new SettingsPopupViewModel();

            // Value controls get a base size of 16 and buttons get 19. Each size is set before
            // AdjustFontSize is called on that control, and all text is black.
            txtValue.FontSize = 16; txtValue.AdjustFontSize(); txtValue.TextColor = Helpers.Constants.NornetixColor.Black;
            switchSettingText.FontSize = 16; switchSettingText.AdjustFontSize(); switchSettingText.TextColor = Helpers.Constants.NornetixColor.Black;
            lblEnum.FontSize = 16; lblEnum.AdjustFontSize(); lblEnum.TextColor = Helpers.Constants.NornetixColor.Black;

            // Each action button styled here has the same green background and black text.
            btnSave.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnSave.FontSize = 19; btnSave.AdjustFontSize(); btnSave.TextColor = Helpers.Constants.NornetixColor.Black;
            btnSaveSwitch.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnSaveSwitch.FontSize = 19; btnSaveSwitch.AdjustFontSize(); btnSaveSwitch.TextColor = Helpers.Constants.NornetixColor.Black;
            btnSaveEnum.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnSaveEnum.FontSize = 19; btnSaveEnum.AdjustFontSize(); btnSaveEnum.TextColor = Helpers.Constants.NornetixColor.Black;
            btnSaveSwitch.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnSaveSwitch.FontSize = 19; btnSaveSwitch.AdjustFontSize(); btnSaveSwitch.TextColor = Helpers.Constants.NornetixColor.Black;
            btnEnumInc.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnEnumInc.FontSize = 19; btnEnumInc.AdjustFontSize(); btnEnumInc.TextColor = Helpers.Constants.NornetixColor.Black;
            btnEnumDec.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnEnumDec.FontSize = 19; btnEnumDec.AdjustFontSize(); btnEnumDec.TextColor = Helpers.Constants.NornetixColor.Black;
            btnAdd.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnAdd.FontSize = 19; btnAdd.AdjustFontSize(); btnAdd.TextColor = Helpers.Constants.NornetixColor.Black;
            btnRemove.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnRemove.FontSize = 19; btnRemove.AdjustFontSize(); btnRemove.TextColor = Helpers.Constants.NornetixColor.Black;
            btnSaveTime.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnSaveTime.FontSize = 19; btnSaveTime.AdjustFontSize(); btnSaveTime.TextColor = Helpers.Constants.NornetixColor.Black;
        }

        
        /// <summary>
        /// Main constructor. config is the setting entry, a boxed KeyValuePair from key to
        /// NodeDeviceConfig or BoxDeviceConfig; boxParameter names the box parameter group; nodeID
        /// picks the node config. The view model has to exist before ExecuteLoadCommand and the
        /// bindings, which all go through ViewModel.
        /// </summary>
        public SettingsPopup(object config, string boxParameter, int nodeID)
        {
            InitializeComponent();
            // ViewModel reads BindingContext, so this assignment has to come before any use of
            // ViewModel below.
            BindingContext = new SettingsPopupViewModel();

            //set text size
            txtValue.FontSize = 16;txtValue.AdjustFontSize(); txtValue.TextColor = Helpers.Constants.NornetixColor.Black;
            switchSettingText.FontSize = 16;switchSettingText.AdjustFontSize(); switchSettingText.TextColor = Helpers.Constants.NornetixColor.Black;
            lblEnum.FontSize = 16;lblEnum.AdjustFontSize(); lblEnum.TextColor = Helpers.Constants.NornetixColor.Black;

            btnSave.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnSave.FontSize = 19; btnSave.AdjustFontSize(); btnSave.TextColor = Helpers.Constants.NornetixColor.Black;
            btnSaveSwitch.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnSaveSwitch.FontSize = 19; btnSaveSwitch.AdjustFontSize(); btnSaveSwitch.TextColor = Helpers.Constants.NornetixColor.Black;
            btnSaveEnum.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnSaveEnum.FontSize = 19; btnSaveEnum.AdjustFontSize(); btnSaveEnum.TextColor = Helpers.Constants.NornetixColor.Black;
            btnSaveSwitch.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnSaveSwitch.FontSize = 19; btnSaveSwitch.AdjustFontSize(); btnSaveSwitch.TextColor = Helpers.Constants.NornetixColor.Black;
            btnEnumInc.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnEnumInc.FontSize = 19; btnEnumInc.AdjustFontSize(); btnEnumInc.TextColor = Helpers.Constants.NornetixColor.Black;
            btnEnumDec.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnEnumDec.FontSize = 19; btnEnumDec.AdjustFontSize(); btnEnumDec.TextColor = Helpers.Constants.NornetixColor.Black;
            btnAdd.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnAdd.FontSize = 19; btnAdd.AdjustFontSize(); btnAdd.TextColor = Helpers.Constants.NornetixColor.Black;
            btnRemove.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnRemove.FontSize = 19; btnRemove.AdjustFontSize(); btnRemove.TextColor = Helpers.Constants.NornetixColor.Black;
            btnSaveTime.BackgroundColor = Helpers.Constants.NornetixColor.Green; btnSaveTime.FontSize = 19; btnSaveTime.AdjustFontSize(); btnSaveTime.TextColor = Helpers.Constants.NornetixColor.Black;

            //datepicker
            settingDatePicker.WidthRequest = 110;
            settingDatePicker.HorizontalOptions = LayoutOptions.Center;
            settingTimePicker.WidthRequest = 60;
            settingTimePicker.HorizontalOptions = LayoutOptions.Center;

            // Every handler reads these three fields, and nothing else in the class assigns them,
            // so they stay fixed for the life of the popup.
            _nodeID = nodeID;
            _config = config;
            _boxParameter = boxParameter;

            // The view model gets the same entry; the enum entry and the panel flags read below
            // come from it after this call.
            ViewModel.ExecuteLoadCommand(_config);

            // Initial copy only; the enum handlers and btnSaveEnum_Clicked refresh it before use.
            listEnums = ViewModel.ListEnums;

            // Each panel's visibility follows a view model flag, so the view model alone decides
            // which editor shows. The save handlers test the same flags (IsSettingTextBoxVisible,
            // IsSettingSwitchVisible, IsSettingDateVisible) to decide which value to take.
            stckSettingTextBox.SetBinding(IsVisibleProperty, new Binding("IsSettingTextBoxVisible", BindingMode.Default, null, null, null, ViewModel));
            stckSettingSwitch.SetBinding(IsVisibleProperty, new Binding("IsSettingSwitchVisible", BindingMode.Default, null, null, null, ViewModel));
            stckSettingEnums.SetBinding(IsVisibleProperty, new Binding("IsSettingEnumVisible", BindingMode.Default, null, null, null, ViewModel));
            stckSettingTime.SetBinding(IsVisibleProperty, new Binding("IsSettingTimeVisible", BindingMode.Default, null, null, null, ViewModel));
            stckSettingDatePicker.SetBinding(IsVisibleProperty, new Binding("IsSettingDateVisible", BindingMode.Default, null, null, null, ViewModel));

            //txtValue
            txtValue.SetBinding(Entry.TextProperty, new Binding("SettingTextBoxText", BindingMode.Default, null, null, null, ViewModel));
            //switchSetting
            switchSetting.SetBinding(Switch.IsToggledProperty, new Binding("SettingSwitchToggle", BindingMode.Default, null, null, null, ViewModel));
            // Label.Text binds one way by default, so this label shows SettingSwitchToggleText
            // from the view model; switchSetting_Toggled also sets the same text directly.
            switchSettingText.SetBinding(Label.TextProperty, new Binding("SettingSwitchToggleText", BindingMode.Default, null, null, null, ViewModel));
            //enumSetting
            lblEnum.SetBinding(Label.TextProperty, new Binding("SettingEnumText", BindingMode.Default, null, null, null, ViewModel));
            //datettimeSetting
            settingTimePicker.SetBinding(TimePicker.TimeProperty, new Binding("SettingTimeValue", BindingMode.Default, null, null, null, ViewModel));
            // Entry.Text, Switch.IsToggled, TimePicker.Time and DatePicker.Date bind two way by
            // default in Xamarin.Forms. The view model's values therefore fill the editors and
            // user edits flow back to it, yet the save handlers read the controls directly.
            settingDatePicker.SetBinding(DatePicker.DateProperty, new Binding("SettingDateValue", BindingMode.Default, null, null, null, ViewModel));
        }
        
        /// <summary>
        /// When the text box loses focus, its text is replaced with the typed number clamped into
        /// [Min, Max], and text that does not parse counts as 0. With Min 10 and Max 30, "45"
        /// becomes "30", "abc" becomes "10" and "27" stays "27". Inc is not applied here, so a
        /// clamped value that is off the step still leaves Save disabled.
        /// </summary>
        private void txtValue_Unfocused(object sender, FocusEventArgs e)
        {
            if (this._config is KeyValuePair<string, NodeDeviceConfig>)
            {
                var config = (KeyValuePair<string, NodeDeviceConfig>) _config;
                // The NodeDeviceConfig only supplies Min and Max here; its Val is not touched.
                var configValue = config.Value;

                var tempValue = 0;
                // TryParse leaves tempValue at 0 on failure, so empty or non-numeric text is
                // clamped starting from 0.
                int.TryParse(txtValue.Text, out tempValue);
                // Below Min gives Min, above Max gives Max, and anything else is kept; Min is
                // tested first.
                tempValue = tempValue < configValue.Min ? configValue.Min : tempValue > configValue.Max ? configValue.Max : tempValue;
                // Assigning Text raises TextChanged when the text differs, which re-evaluates
                // whether Save is enabled.
                txtValue.Text = tempValue.ToString();
            }
            else if (this._config is KeyValuePair<string, BoxDeviceConfig>)
            {
                // Same clamping for a box setting, using the BoxDeviceConfig limits.
                var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                var configValue = config.Value;

                var tempValue = 0;
                int.TryParse(txtValue.Text, out tempValue);
                tempValue = tempValue < configValue.Min ? configValue.Min : tempValue > configValue.Max ? configValue.Max : tempValue;
                txtValue.Text = tempValue.ToString();
            }
        }

        /// <summary>
        /// Enables Save only when the text parses, is a whole multiple of Inc and lies within [Min,
        /// Max]. With Min 10, Max 30 and Inc 5, "25" enables it, "27" fails the step test and "35"
        /// fails the Max test. The step is measured from zero, not from Min, so with Min 3 and Inc
        /// 5 the value 3 stays disabled.
        /// </summary>
        private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text that does not parse, such as an empty box, keeps Save disabled.
            if (this._config is KeyValuePair<string, NodeDeviceConfig>)
            {
                var config = (KeyValuePair<string, NodeDeviceConfig>) _config;
                var configValue = config.Value;

                var tempValue = 0;
                var parsed = int.TryParse(txtValue.Text, out tempValue);
                // !(tempValue > Max) means tempValue <= Max. The && chain short-circuits, so a
                // failed parse skips the other tests.
                btnSave.IsEnabled = parsed && (tempValue % configValue.Inc == 0) && (tempValue >= configValue.Min) && !(tempValue > configValue.Max);
            }
            else if (this._config is KeyValuePair<string, BoxDeviceConfig>)
            {
                // Same rule for a box setting, with the BoxDeviceConfig's Inc, Min and Max.
                var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                var configValue = config.Value;

                var tempValue = 0;
                var parsed = int.TryParse(txtValue.Text, out tempValue);
                btnSave.IsEnabled = parsed && (tempValue % configValue.Inc == 0) && (tempValue >= configValue.Min) && !(tempValue > configValue.Max);
            }
        }

        /// <summary>
        /// Steps the typed number up by Inc and clamps it into [Min, Max]; unparsable text starts
        /// from 0. With Min 10, Max 30 and Inc 5, "27" gives 32 and then 30, and "" gives 5 and
        /// then 10. Writing Text triggers TextChanged, which decides whether Save is enabled.
        /// </summary>
        private void btnAdd_Clicked(object sender, EventArgs e)
        {
            if (this._config is KeyValuePair<string, NodeDeviceConfig>)
            {
                var config = (KeyValuePair<string, NodeDeviceConfig>) _config;
                // Only Inc, Min and Max are read; the entry's Val changes only when a save handler
                // runs.
                var configValue = config.Value;

                var tempValue = 0;
                int.TryParse(txtValue.Text, out tempValue);
                // The step comes before the clamp, so stepping past Max lands exactly on Max
                // instead of being refused.
                tempValue += configValue.Inc;
                tempValue = tempValue < configValue.Min ? configValue.Min : tempValue > configValue.Max ? configValue.Max : tempValue;
                txtValue.Text = tempValue.ToString();
            }
            else if (this._config is KeyValuePair<string, BoxDeviceConfig>)
            {
                // Box branch: the same step and clamp, with the limits of the BoxDeviceConfig
                // entry.
                var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                var configValue = config.Value;

                var tempValue = 0;
                int.TryParse(txtValue.Text, out tempValue);
                tempValue += configValue.Inc;
                tempValue = tempValue < configValue.Min ? configValue.Min : tempValue > configValue.Max ? configValue.Max : tempValue;
                txtValue.Text = tempValue.ToString();
            }
        }

        /// <summary>
        /// Mirror of btnAdd_Clicked that subtracts Inc and then clamps. With Min 10, Max 30 and Inc
        /// 5, "12" gives 7 and then 10, and "30" gives 25.
        /// </summary>
        private void btnRemove_Clicked(object sender, EventArgs e)
        {
            if (this._config is KeyValuePair<string, NodeDeviceConfig>)
            {
                var config = (KeyValuePair<string, NodeDeviceConfig>) _config;
                var configValue = config.Value;

                var tempValue = 0;
                int.TryParse(txtValue.Text, out tempValue);
                tempValue -= configValue.Inc;
                // Clamping after the subtraction keeps the result at or above Min, even when the
                // text was already below Min.
                tempValue = tempValue < configValue.Min ? configValue.Min : tempValue > configValue.Max ? configValue.Max : tempValue;
                txtValue.Text = tempValue.ToString();
            }
            else if (this._config is KeyValuePair<string, BoxDeviceConfig>)
            {
                // Box settings use the same subtraction and clamp with BoxDeviceConfig limits.
                var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                var configValue = config.Value;

                var tempValue = 0;
                int.TryParse(txtValue.Text, out tempValue);
                tempValue -= configValue.Inc;
                tempValue = tempValue < configValue.Min ? configValue.Min : tempValue > configValue.Max ? configValue.Max : tempValue;
                txtValue.Text = tempValue.ToString();
            }
        }

        /// <summary>
        /// Steps the view model's current enum value up by Inc, clamps it into [Min, Max], and
        /// passes the key and the new value as text to ViewModel.checkSettingMode. This handler
        /// does not set lblEnum itself; that label's text comes through its binding. With value 2,
        /// Inc 1 and Max 2, the step gives 3, which is clamped back to 2.
        /// </summary>
        private void btnEnumInc_Clicked(object sender, EventArgs e)
        {
            // Refreshed first so the step starts from the view model's current entry rather than
            // an earlier copy.
            listEnums = ViewModel.ListEnums;
            if (this._config is KeyValuePair<string, NodeDeviceConfig>)
            {
                var config = (KeyValuePair<string, NodeDeviceConfig>) _config;
                var configValue = config.Value;

                // The (int) unboxing needs the entry's value to be a boxed int; any other boxed
                // type throws InvalidCastException.
                var tempValue = (int)listEnums.Value;
                tempValue += configValue.Inc;
                tempValue = tempValue < configValue.Min ? configValue.Min : tempValue > configValue.Max ? configValue.Max : tempValue;
                ViewModel.checkSettingMode(listEnums.Key, tempValue.ToString());
            }
            else if (this._config is KeyValuePair<string, BoxDeviceConfig>)
            {
                // Box branch: identical stepping and clamping, using the BoxDeviceConfig entry's
                // Inc, Min and Max.
                var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                var configValue = config.Value;

                var tempValue = (int)listEnums.Value;
                tempValue += configValue.Inc;
                tempValue = tempValue < configValue.Min ? configValue.Min : tempValue > configValue.Max ? configValue.Max : tempValue;
                ViewModel.checkSettingMode(listEnums.Key, tempValue.ToString());
            }
        }

        /// <summary>
        /// Mirror of btnEnumInc_Clicked that subtracts Inc. With value 0, Inc 1 and Min 0, the step
        /// gives -1, which is clamped back to 0, so pressing at the lower end leaves the value
        /// unchanged.
        /// </summary>
        private void btnEnumDec_Clicked(object sender, EventArgs e)
        {
            listEnums = ViewModel.ListEnums;
            if (this._config is KeyValuePair<string, NodeDeviceConfig>)
            {
                var config = (KeyValuePair<string, NodeDeviceConfig>) _config;
                var configValue = config.Value;

                var tempValue = (int)listEnums.Value;
                tempValue -= configValue.Inc;
                tempValue = tempValue < configValue.Min ? configValue.Min : tempValue > configValue.Max ? configValue.Max : tempValue;
                ViewModel.checkSettingMode(listEnums.Key, tempValue.ToString());
            }
            else if (this._config is KeyValuePair<string, BoxDeviceConfig>)
            {
                var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                var configValue = config.Value;

                var tempValue = (int)listEnums.Value;
                tempValue -= configValue.Inc;
                tempValue = tempValue < configValue.Min ? configValue.Min : tempValue > configValue.Max ? configValue.Max : tempValue;
                ViewModel.checkSettingMode(listEnums.Key, tempValue.ToString());
            }
        }

        /// <summary>
        /// Saves the number from the text box, or the switch state for a box setting shown as a
        /// switch, and closes all popups whether or not the save succeeds. The loading indicator
        /// from UserDialogs stays up until the using block ends, after the awaited save, because
        /// the handler resumes inside the block after each await.
        /// </summary>
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            // Disposing the handle returned by Loading hides the indicator, including when a
            // branch throws or no branch matches.
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                if (this._config is KeyValuePair<string, NodeDeviceConfig>)
                {
                    // The pair is unboxed afresh here; _config is never reassigned, so each save
                    // starts from the entry passed to the constructor.
                    var config = (KeyValuePair<string, NodeDeviceConfig>) _config;
                    var configValue = config.Value;

                    // Reads the text that txtValue_TextChanged checks before enabling Save; that
                    // check keeps Save disabled while the text fails to parse or breaks the Min,
                    // Max or Inc rules.
                    configValue.Val = int.Parse(txtValue.Text.Trim());
                    // Picks the node's entry by comparing each entry's node field with _nodeID.
                    // The ?. yields null when NodeConfigs is null, so a matching entry has to
                    // exist for the indexer assignment below.
                    var nodeConfig = NornetixService.Instance.NornetixJSON.NodeConfigs?.Find(w => (w.node == _nodeID));
                    // Writes the edited entry back under the same key into the node config that is
                    // then passed to SaveNodeConfig.
                    nodeConfig[config.Key] = configValue;

                    // The setting key has to be the exact name of a ModelTypes.NodeConfig member;
                    // Enum.Parse throws ArgumentException otherwise.
                    var modelKey = (ModelTypes.NodeConfig)Enum.Parse(typeof(ModelTypes.NodeConfig), config.Key);

                    // Both outcomes close all popups, and only the failure path also posts an
                    // alert. CloseAllPopup is not awaited, so the alert is queued while the popups
                    // are still being removed.
                    if (await NornetixService.Instance.SaveNodeConfig(nodeConfig, modelKey))
                    {
                        CloseAllPopup();
                    }
                    else
                    {
                        CloseAllPopup();
                        // BeginInvokeOnMainThread queues the alert for the UI thread without
                        // waiting, so the loading indicator is disposed before the alert appears.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.ShowActionNotPerformedAlert();
                        });
                    }
                }
                else if (this._config is KeyValuePair<string, BoxDeviceConfig>)
                {
                    // For a box setting the value source follows the panel the view model showed:
                    // the text box number or 1/0 from the switch. If neither flag is set, Val
                    // keeps what it held. The FanParameter branch below overwrites Val from the
                    // text box in every case.
                    if (ViewModel.IsSettingTextBoxVisible)
                    {
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        // BoxDeviceConfig must be a class, since a member of the unboxed pair's
                        // Value is assigned, so this changes the object the stored pair refers to
                        // rather than a copy.
                        config.Value.Val = int.Parse(txtValue.Text.Trim());
                    }
                    else if (ViewModel.IsSettingSwitchVisible)
                    {
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        // 1 for on and 0 for off, the same encoding btnSaveSwitch_Clicked uses.
                        config.Value.Val = switchSetting.IsToggled ? 1 : 0;
                    }

                    // Looks up the parameter group object for this box parameter; the type tests
                    // below pick which typed indexer stores the value. If the object matches none
                    // of the six types, nothing is saved and the popup stays open.
                    var boxConfig = NornetixService.Instance.NornetixJSON.BoxConfig[_boxParameter];

					if (boxConfig is VentCtrlParameter)
					{
                        // The same BoxDeviceConfig object is stored under its key in the group
                        // before saving, because SaveBoxConfig is given only the two enum keys and
                        // not the value.
                        var boxController = (VentCtrlParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        boxController[config.Key] = config.Value;

                        var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						// Both enums are parsed from names: _boxParameter must name a
						// ModelTypes.BoxConfig member, and _boxParameter + "_" + key must name a
						// BoxConfigParameters member. For group P and key K the second name is
						// P_K. Enum.Parse throws ArgumentException when either name is missing.
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is ModbusParameter)
					{
                        // Same store-then-save sequence as the VentCtrlParameter branch, through
                        // ModbusParameter's string-keyed indexer.
                        var modBusParam = (ModbusParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        modBusParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is FanParameter)
					{
                        ((KeyValuePair<string, BoxDeviceConfig>) _config).Value.Val = int.Parse(txtValue.Text.Trim());
                        // The fan branch takes Val from the text box whichever panel was visible.
                        // For the key HeadCount it replaces 3 with 2 before storing, and other
                        // values, including those above 3, pass through unchanged.
                        if (((KeyValuePair<string, BoxDeviceConfig>) _config).Key == "HeadCount")
                        {
							if (((KeyValuePair<string, BoxDeviceConfig>) _config).Value.Val == 3)
							{
								((KeyValuePair<string, BoxDeviceConfig>) _config).Value.Val = 2;
							}
                        }
                        
                        var fanParam = (FanParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        fanParam[config.Key] = config.Value;

                        var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						// The HeadCount adjustment happens before this call, so the value stored
						// in the group and saved is the adjusted one.
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is VentCoolParameter)
					{
                        // The VentCoolParameter, NightBoostParameter and EnergyParameter branches
                        // repeat the same sequence with their own indexers. A change to the save
                        // rule has to be made in each branch and in the three other save handlers.
                        var coolParam = (VentCoolParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        coolParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is NightBoostParameter)
					{
                        var nightParam = (NightBoostParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        nightParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is EnergyParameter)
					{
                        var energyParam = (EnergyParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        energyParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
                }
            }
        }


        /// <summary>
        /// Saves the switch state through the same node and box paths as btnSave_Clicked. Unlike
        /// that handler, the FanParameter branch here stores the switch value and has no HeadCount
        /// rule.
        /// </summary>
        private async void btnSaveSwitch_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                // Convert.ToInt32 on a bool gives 1 for true and 0 for false.
                var tempSettingValue = Convert.ToInt32(switchSetting.IsToggled);
                if (this._config is KeyValuePair<string, NodeDeviceConfig>)
                {
                    var config = (KeyValuePair<string, NodeDeviceConfig>) _config;
                    var configValue = config.Value;

                    // Node entries take the switch value directly; no Min, Max or Inc check
                    // applies on this path.
                    configValue.Val = tempSettingValue ;
                    var nodeConfig = NornetixService.Instance.NornetixJSON.NodeConfigs?.Find(w => (w.node == _nodeID));
                    nodeConfig[config.Key] = configValue;

                    var modelKey = (ModelTypes.NodeConfig)Enum.Parse(typeof(ModelTypes.NodeConfig), config.Key);

                    // SaveNodeConfig gets the whole node entry plus the enum naming which setting
                    // changed.
                    if (await NornetixService.Instance.SaveNodeConfig(nodeConfig, modelKey))
                    {
                        CloseAllPopup();
                    }
                    else
                    {
                        CloseAllPopup();
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.ShowActionNotPerformedAlert();
                        });
                    }
                }
                else if (this._config is KeyValuePair<string, BoxDeviceConfig>)
                {
                    ((KeyValuePair<string, BoxDeviceConfig>) _config).Value.Val = tempSettingValue;

                    // Val has already been written through the shared BoxDeviceConfig object; the
                    // group lookup only decides which indexer stores it.
                    var boxConfig = NornetixService.Instance.NornetixJSON.BoxConfig[_boxParameter];
					if (boxConfig is VentCtrlParameter)
					{
                        var boxController = (VentCtrlParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        boxController[config.Key] = config.Value;

						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						// Same enum naming rule as in btnSave_Clicked: the BoxConfigParameters
						// member is named group + "_" + key.
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is ModbusParameter)
					{
                        var modBusParam = (ModbusParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        modBusParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is FanParameter)
					{
                        // Here the fan group simply stores the switch value; the HeadCount
                        // substitution exists only in btnSave_Clicked.
                        var fanParam = (FanParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        fanParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is VentCoolParameter)
					{
                        var coolParam = (VentCoolParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        coolParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is NightBoostParameter)
					{
                        var nightParam = (NightBoostParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        nightParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is EnergyParameter)
					{
                        var energyParam = (EnergyParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        energyParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
                }
            }
        }

        /// <summary>
        /// Saves the view model's current enum value, as stepped by btnEnumInc_Clicked and
        /// btnEnumDec_Clicked, through the same node and box save paths.
        /// </summary>
        private async void btnSaveEnum_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                // Reread so the save uses the view model's latest entry.
                listEnums = ViewModel.ListEnums;

                if (this._config is KeyValuePair<string, NodeDeviceConfig>)
                {
                    var config = (KeyValuePair<string, NodeDeviceConfig>) _config;
                    var configValue = config.Value;

                    // The boxed value has to be an int for this unboxing cast to succeed.
                    configValue.Val = (int)listEnums.Value;

                    var nodeConfig = NornetixService.Instance.NornetixJSON.NodeConfigs?.Find(w => (w.node == _nodeID));
                    // Stores the entry back into the node's config under its key, so
                    // SaveNodeConfig sends the new value.
                    nodeConfig[config.Key] = configValue;

					var modelKey = (ModelTypes.NodeConfig)Enum.Parse(typeof(ModelTypes.NodeConfig), config.Key);

					if (await NornetixService.Instance.SaveNodeConfig(nodeConfig, modelKey))
                    {
                        CloseAllPopup();
                    }
                    else
                    {
                        CloseAllPopup();
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.ShowActionNotPerformedAlert();
                        });
                    }
                }
                else if (this._config is KeyValuePair<string, BoxDeviceConfig>)
                {
                    ((KeyValuePair<string, BoxDeviceConfig>) _config).Value.Val = (int) listEnums.Value;

                    // The box branch then stores and saves through the matching parameter group,
                    // as in the other save handlers.
                    var boxConfig = NornetixService.Instance.NornetixJSON.BoxConfig[_boxParameter];
					if (boxConfig is VentCtrlParameter)
					{
                        var boxController = (VentCtrlParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        boxController[config.Key] = config.Value;

						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is ModbusParameter)
					{
                        var modBusParam = (ModbusParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        modBusParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is FanParameter)
					{
                        var fanParam = (FanParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        fanParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is VentCoolParameter)
					{
                        var coolParam = (VentCoolParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        coolParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is NightBoostParameter)
					{
                        var nightParam = (NightBoostParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        nightParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is EnergyParameter)
					{
                        var energyParam = (EnergyParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        energyParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
                }
            }
        }

        /// <summary>
        /// Saves a time or date setting. When the date panel is shown, the picked date and time
        /// form a UTC DateTime that only the node key BoxDateTime uses. Otherwise the time becomes
        /// minutes since midnight and is stored as Val. Any exception while reading the pickers
        /// ends the handler without saving or closing.
        /// </summary>
        private async void btnSaveTime_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                var tempSettingValue = 0;
                // The default DateTime (year 1) stays in place when the date panel is hidden.
                DateTime valueDateTime = new DateTime();

                try
                {
                    if (ViewModel.IsSettingDateVisible)
                    {
                        // Seconds are 0 and the kind is Utc, so the picked wall-clock values are
                        // taken as UTC and not shifted by the device time zone.
                        valueDateTime = new DateTime(settingDatePicker.Date.Year, settingDatePicker.Date.Month, settingDatePicker.Date.Day, settingTimePicker.Time.Hours, settingTimePicker.Time.Minutes, 0, DateTimeKind.Utc);
                    }
                    else
                    {
                        // Minutes since midnight: 07:30 gives 7 * 60 + 30 = 450. Hours and Minutes
                        // of the TimeSpan leave out any days part.
                        tempSettingValue = settingTimePicker.Time.Hours * 60 + settingTimePicker.Time.Minutes;
                    }
                }
                catch (Exception)
                {
                    // Returning inside the using block still hides the loading indicator, and the
                    // popup stays open.
                    return ;
                }
                
                if (this._config is KeyValuePair<string, NodeDeviceConfig>)
                {
                    // Node branch: the key decides between the clock path and a plain config save.
                    var config = (KeyValuePair<string, NodeDeviceConfig>) _config;
                    // The key BoxDateTime sets the box clock through BoxService.SetTime instead of
                    // saving a node config; every other node key stores tempSettingValue.
                    if (config.Key == "BoxDateTime")
                    {
                        //sync time
                        if (await NornetixService.Instance.BoxService.SetTime(valueDateTime))
                        {
                            // On success, mirrors the new time into the shared box data as whole
                            // seconds since the Unix epoch, in text. ToUniversalTime leaves a Utc
                            // value unchanged, so a time one day past the epoch stores "86400".
                            // The double from TotalSeconds is cast to int.
                            NornetixService.Instance.NornetixJSON.Box.General.Time = ((int)(valueDateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
                            CloseAllPopup();
                        }
                        else
                        {
                            // On failure the popups close and the alert is queued, and the shared
                            // time text keeps its old value.
                            CloseAllPopup();
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await App.ShowActionNotPerformedAlert();
                            });
                        }
                    }
                    else
                    {
                        var configValue = config.Value;
                        // Val is the minutes-since-midnight value computed above.
                        configValue.Val = tempSettingValue ;
                        var nodeConfig = NornetixService.Instance.NornetixJSON.NodeConfigs?.Find(w => (w.node == _nodeID));
                        nodeConfig[config.Key] = configValue;

                        // As elsewhere, the key has to be a ModelTypes.NodeConfig member name.
                        var modelKey = (ModelTypes.NodeConfig)Enum.Parse(typeof(ModelTypes.NodeConfig), config.Key);

                        if (await NornetixService.Instance.SaveNodeConfig(nodeConfig, modelKey))
                        {
                            CloseAllPopup();
                        }
                        else
                        {
                            CloseAllPopup();
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await App.ShowActionNotPerformedAlert();
                            });
                        }
                    }
                    
                }
                else if (this._config is KeyValuePair<string, BoxDeviceConfig>)
                {
                    ((KeyValuePair<string, BoxDeviceConfig>) _config).Value.Val = tempSettingValue;

                    // For a box setting Val already holds tempSettingValue, and the date panel's
                    // value is not used on this path.
                    var boxConfig = NornetixService.Instance.NornetixJSON.BoxConfig[_boxParameter];
					if (boxConfig is VentCtrlParameter)
					{
                        var boxController = (VentCtrlParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        boxController[config.Key] = config.Value;

						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						// The minutes value is saved under the enum built from the group and key
						// names.
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is ModbusParameter)
					{
                        var modBusParam = (ModbusParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        modBusParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is FanParameter)
					{
                        var fanParam = (FanParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        fanParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is VentCoolParameter)
					{
                        var coolParam = (VentCoolParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        coolParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is NightBoostParameter)
					{
                        var nightParam = (NightBoostParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        nightParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
					else if (boxConfig is EnergyParameter)
					{
                        // Last of the six group types; an object of any other type reaches the end
                        // of the handler with nothing saved and the popup still open.
                        var energyParam = (EnergyParameter) boxConfig;
                        var config = (KeyValuePair<string, BoxDeviceConfig>) _config;
                        energyParam[config.Key] = config.Value;
                        
						var config2 = (KeyValuePair<string, BoxDeviceConfig>) _config;
						if (await NornetixService.Instance.SaveBoxConfig((ModelTypes.BoxConfig)Enum.Parse(typeof(ModelTypes.BoxConfig), _boxParameter), (ModelTypes.BoxConfigParameters)Enum.Parse(typeof(ModelTypes.BoxConfigParameters), (_boxParameter + "_" + config2.Key))))
						{
							CloseAllPopup();
						}
                        else
                        {
                            CloseAllPopup();
							Device.BeginInvokeOnMainThread(async () =>
							{
								await App.ShowActionNotPerformedAlert();
							});
                        }
					}
                }
            }
        }

        /// <summary>
        /// Keeps the label beside the switch in step with it, using the localized true and false
        /// strings.
        /// </summary>
        private void switchSetting_Toggled(object sender, EventArgs e)
        {
            switchSettingText.Text = switchSetting.IsToggled ? AppResources.ApplicationTrue : AppResources.ApplicationFalse;
        }
        /// <summary>
        /// Returning true marks the back press as handled, so the platform's default back action
        /// does not run and all popups are closed instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CloseAllPopup();
            return true;
        }
        /// <summary>
        /// async void, so callers cannot await it; code after a call runs before the popups are
        /// gone.
        /// </summary>
        private async void CloseAllPopup()
        {
            // PopAllPopupAsync from the Rg.Plugins.Popup navigation extensions removes every popup
            // on the stack, not only this one.
            await Navigation.PopAllPopupAsync();
        }
    }
}
