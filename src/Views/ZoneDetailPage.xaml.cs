/*
 * Shows one zone's readings from a ZoneListItem and lets the user rename the zone and choose its
 * control level (low, medium, high or auto) with a permanent or temporary switch. The constructor
 * styles the labels and fills in the readings, then calls SetUserControlOption to mark the current
 * level. A level tap or a switch toggle goes through SetUserControl to SetNodeOperationState and
 * the service, and only a successful call moves the selection held in _choseUserControlFrame.
 * Renaming swaps the title label for an entry, and losing focus saves the new name or rolls it
 * back. Going back refreshes any ZonesPage still on the navigation stack.
 */
using System;
using System.Threading.Tasks;

using Acr.UserDialogs;

using ZalleDex.Controls.NornetixFrame;
using ZalleDex.Controls.Navigation;
using ZalleDex.Controls.UserControlButton;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.Views.StatusAndControl;

using SkiaSharp;

using Xamarin.Forms;

namespace ZalleDex.Views
{
	public partial class ZoneDetailPage : ContentPage
	{
		/// <summary>
		/// The zone passed to the constructor; the handlers read its NodeID to find node records
		/// and to address service calls.
		/// </summary>
		private ZoneListItem _zoneListItem;

		/// <summary>
		/// The button that shows the active level, or null when the level maps to no button.
		/// SetUserControl compares taps against it, and PermanentSwitch_Toggled does nothing while
		/// it is null.
		/// </summary>
		private UserControlButton _choseUserControlFrame;

		public ZoneDetailPage(ZoneListItem zone)
		{
			InitializeComponent();

			ZoneTitle.FontSize = 19;
			ZoneTitle.TextColor = Helpers.Constants.NornetixColor.Black;
			ZoneTitle.AdjustFontSize();

			ZoneTitleEntry.FontSize = 19;
			ZoneTitleEntry.TextColor = Helpers.Constants.NornetixColor.Black;
			ZoneTitleEntry.AdjustFontSize();

			LabelZoneLastInfoUpdate.FontSize = 16;
			LabelZoneLastInfoUpdate.TextColor = Helpers.Constants.NornetixColor.TextGray;
			LabelZoneLastInfoUpdate.AdjustFontSize();

			CO2Label.FontSize = 16;
			CO2Label.TextColor = Helpers.Constants.NornetixColor.TextGray;
			CO2Label.AdjustFontSize();

			CO2ValueLabel.FontSize = 16;
			CO2ValueLabel.TextColor = Helpers.Constants.NornetixColor.Black;
			CO2ValueLabel.AdjustFontSize();

			RHLabel.FontSize = 16;
			RHLabel.TextColor = Helpers.Constants.NornetixColor.TextGray;
			RHLabel.AdjustFontSize();

			RHValueLabel.FontSize = 16;
			RHValueLabel.TextColor = Helpers.Constants.NornetixColor.Black;
			RHValueLabel.AdjustFontSize();

			TemperatureLabel.FontSize = 16;
			TemperatureLabel.TextColor = Helpers.Constants.NornetixColor.TextGray;
			TemperatureLabel.AdjustFontSize();

			TemperatureValueLabel.FontSize = 16;
			TemperatureValueLabel.TextColor = Helpers.Constants.NornetixColor.Black;
			TemperatureValueLabel.AdjustFontSize();

			ExhaustLabel.FontSize = 16;
			ExhaustLabel.TextColor = Helpers.Constants.NornetixColor.TextGray;
			ExhaustLabel.AdjustFontSize();

			ExhaustValueLabel.FontSize = 16;
			ExhaustValueLabel.TextColor = Helpers.Constants.NornetixColor.Black;
			ExhaustValueLabel.AdjustFontSize();

			FlowRateLabel.FontSize = 16;
			FlowRateLabel.TextColor = Helpers.Constants.NornetixColor.TextGray;
			FlowRateLabel.AdjustFontSize();

			FlowRateValueLabel.FontSize = 16;
			FlowRateValueLabel.TextColor = Helpers.Constants.NornetixColor.Black;
			FlowRateValueLabel.AdjustFontSize();

			UserControlLabel.FontSize = 22;
			UserControlLabel.TextColor = Helpers.Constants.NornetixColor.Green;
			UserControlLabel.AdjustFontSize();

			SwitchPermanentLabel.FontSize = 16;
			SwitchPermanentLabel.TextColor = Helpers.Constants.NornetixColor.TextGray;
			SwitchPermanentLabel.AdjustFontSize();

			// The configuration button is shown only to installer users; its tap handler opens the
			// component page for this node.
			ZoneConfigurationButton.IsVisible = App.IsInstallerUser;
			ZoneConfigurationButtonLabel.FontSize = 19;
			ZoneConfigurationButtonLabel.TextColor = Helpers.Constants.NornetixColor.White;
			ZoneConfigurationButtonLabel.AdjustFontSize();

			_zoneListItem = zone;

			ZoneTitle.Text = _zoneListItem.Title;
			// The last-update time comes from the service, not from the zone item.
			LabelZoneLastInfoUpdate.Text = String.Format(AppResources.LastUpdateInfo, NornetixService.Instance.GetLastInfoUpdate());
			// A reading of zero hides both its caption and its value. For example, Co2Value 0
			// hides CO2Label and CO2ValueLabel and leaves the value text empty. Any non-zero value
			// is formatted with its resource format string.
			CO2Label.IsVisible = zone.Co2Value != 0;
			CO2ValueLabel.Text = zone.Co2Value != 0 ? string.Format(AppResources.ZoneDetailPageCO2Format, _zoneListItem.Co2Value) : string.Empty;
			CO2ValueLabel.IsVisible = zone.Co2Value != 0;
			RHLabel.IsVisible = zone.RHValue != 0;
			RHValueLabel.Text = zone.RHValue != 0 ? string.Format(AppResources.ZoneDetailPageRHFormat, _zoneListItem.RHValue) : string.Empty;
			RHValueLabel.IsVisible = zone.RHValue != 0;
			TemperatureLabel.IsVisible = zone.Temperature != 0;
			TemperatureValueLabel.IsVisible = zone.Temperature != 0;
			TemperatureValueLabel.Text = zone.Temperature != 0 ? string.Format(AppResources.ZoneDetailPageTemperatureFormat, _zoneListItem.Temperature) : string.Empty;
			ExhaustLabel.IsVisible = zone.CurrentExhaust != 0;
			ExhaustValueLabel.IsVisible = zone.CurrentExhaust != 0;
			ExhaustValueLabel.Text = zone.CurrentExhaust != 0 ? string.Format(AppResources.ZoneDetailPageExhaustFormat, _zoneListItem.CurrentExhaust) : string.Empty;
			FlowRateLabel.IsVisible = _zoneListItem.FlowRate != 0;
			FlowRateValueLabel.IsVisible = _zoneListItem.FlowRate != 0;
			FlowRateValueLabel.Text = _zoneListItem.FlowRate != 0 ? string.Format(AppResources.ZoneDetailPageFlowRateFormat, _zoneListItem.FlowRate) : string.Empty;
			ZoneLabel.Source = zone.ZoneImage;
			// The air quality text is HTML, with the zone's air quality colour inserted as a hex
			// string beside the quality text.
			lblStatus.HtmlText = string.Format(AppResources.ZoneDetailPageAirQuality, _zoneListItem.AirQualityColor.ToHexString(), _zoneListItem.AirQuality);
			lblStatus.FontSize = 19;
			FlowRateLabel.TextColor = Helpers.Constants.NornetixColor.TextGray;
			FlowRateLabel.AdjustFontSize();

			// The control section needs the service to be online. Renaming also needs that, and it
			// is never offered for node 1.
			UserControlStack.IsVisible = NornetixService.Instance.isOnline;
			EditTitleButton.IsVisible = _zoneListItem.NodeID != 1 && NornetixService.Instance.isOnline;

			// Marks the current level from the zone's status and mode. This also sets the switch,
			// and the guard in SetUserControlOption keeps that from sending a command.
			SetUserControlOption(_zoneListItem.ZoneStatus, _zoneListItem.ZoneMode);

			// Losing focus is what commits a rename; there is no separate save button.
			ZoneTitleEntry.Unfocused += ZoneTitleEntry_Unfocused;

			// The title bar is built in code and added to stackNav, and its back button is wired
			// to refresh the zones list.
			var navController = new NavigationController();
			stackNav.Children.Add(navController.CreateNav(this, Controls.Navigation.TitleBar.BarBtnEnum.bbBack, AppResources.ZoneDetailPageTitle, Helpers.Constants.NornetixColor.Green));
			navController.TitleBar.BtnBack.Click += btnBack_Click;

			BackgroundColor = Color.White;
		}

		private async void ZoneConfigurationButton_Tapped(object sender, EventArgs e)
		{
			// The pushed page hides the platform navigation bar, as this page does in favour of
			// its own title bar.
			ComponentPage page = new ComponentPage(_zoneListItem.NodeID);
			NavigationPage.SetHasNavigationBar(page, false);
			await Navigation.PushAsync(page);
		}

		private void EditTitleButton_Tapped(object sender, EventArgs e)
		{
			var nodeInfo = NornetixService.Instance.NornetixJSON.Nodes?.Find(w => w.node == _zoneListItem.NodeID);

			// When the title still equals the default name "OfficialName (node)", the entry starts
			// empty so the user types a new name. For example, "Kitchen (3)" for node 3 named
			// Kitchen gives an empty entry; any other title is offered for editing.
			ZoneTitleEntry.Text = ZoneTitle.Text.Equals(nodeInfo.NodeImageInfo.OfficialName + " (" + nodeInfo.node.ToString() + ")") ? "" : ZoneTitle.Text;

			// Switches to edit mode by hiding the label, update line and edit button, then
			// focusing the entry so the keyboard opens.
			LabelZoneLastInfoUpdate.IsVisible = false;
			ZoneTitle.IsEnabled = false;
			ZoneTitle.IsVisible = false;
			ZoneTitleEntry.IsVisible = true;
			EditTitleButton.IsVisible = false;
			ZoneTitleEntry.Focus();
		}

		private async void ZoneTitleEntry_Unfocused(object sender, FocusEventArgs e)
		{
			using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading, null, null, true))
			{
				var nodeInfo = NornetixService.Instance.NornetixJSON.Nodes?.Find(w => w.node == _zoneListItem.NodeID);
				var nodeconfig = NornetixService.Instance.NornetixJSON.NodeConfigs?.Find(w => w.node == _zoneListItem.NodeID);
				// Keeps the current location so that all three copies can be restored if the save
				// fails.
				var oldValue = nodeInfo.location;

				// The save runs only when both the node record and its config are found. Both are
				// changed in memory before the call.
				if (nodeInfo != null && nodeconfig != null)
				{
					nodeInfo.location = ZoneTitleEntry.Text;
					nodeconfig.Location = ZoneTitleEntry.Text;

					// On failure the node record, the config and the entry all go back to the old
					// name, and the alert is shown on the main thread.
					if (!await NornetixService.Instance.SaveNodeConfig(nodeconfig, ModelTypes.NodeConfig.Location))
					{
						nodeInfo.location = oldValue;
						nodeconfig.Location = oldValue;
						ZoneTitleEntry.Text = oldValue;
						Device.BeginInvokeOnMainThread(async () => await App.ShowActionNotPerformedAlert());
					}
				}

				// An empty name shows the default "OfficialName (node)" form, which is the same
				// form EditTitleButton_Tapped tests for, so the next edit starts empty again.
				ZoneTitle.Text = string.IsNullOrEmpty(ZoneTitleEntry.Text) ? nodeInfo.NodeImageInfo.OfficialName + " (" + nodeInfo.node.ToString() + ")" : ZoneTitleEntry.Text;

				ZoneTitle.IsVisible = true;
				ZoneTitleEntry.IsVisible = false;
				LabelZoneLastInfoUpdate.IsVisible = true;
				EditTitleButton.IsVisible = true;
			}
		}

		/// <summary>
		/// All four level handlers pass the tapped button itself, which carries its own level, to
		/// SetUserControl.
		/// </summary>
		private async void UserControlMedium_Tapped(object sender, EventArgs e)
		{
			await SetUserControl(sender);
		}

		private async void UserControlHigh_Tapped(object sender, EventArgs e)
		{
			await SetUserControl(sender);
		}

		private async void UserControlLow_Tapped(object sender, EventArgs e)
		{
			await SetUserControl(sender);
		}

		private async void UserControlAuto_Tapped(object sender, EventArgs e)
		{
			await SetUserControl(sender);
		}

		private async void PermanentSwitch_Toggled(object sender, ToggledEventArgs e)
		{
			if (_choseUserControlFrame == null)
			{
				return;
			}

			// A new button carries the chosen level and the status that matches the new switch
			// position. Because that status differs from the current one, SetUserControl sends the
			// command again instead of treating it as a repeat tap.
			var usercontrol = new UserControlButton()
			{
				Status = e.Value ? ControlStatus.Permanent : ControlStatus.Temporary,
				UserControlLevel = _choseUserControlFrame.UserControlLevel
			};

			await SetUserControl(usercontrol);
		}

		/// <summary>
		/// Refreshes every ZonesPage on the stack so the list shows any changes made here. It
		/// performs no navigation itself.
		/// </summary>
		private void btnBack_Click(object sender, EventArgs e)
		{
			foreach (var page in Navigation.NavigationStack)
			{
				if (page is ZonesPage zonesPage)
				{
					zonesPage.RefreshZones();
				}
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// The zones pages below are refreshed as by the title bar's back, and returning false
			// lets the default back navigation pop this page.
			btnBack_Click(this, EventArgs.Empty);
			return false;
		}

		private async Task SetUserControl(object sender)
		{
			using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading, null, null, true))
			{
				// Nothing is sent while the box is unreachable; the user sees a connection alert
				// instead.
				if (await NornetixService.Instance.IsBoxConnected())
				{
					if (!(sender is UserControlButton))
					{
						return;
					}

					UserControlButton control = (UserControlButton)sender;

					// Nothing is sent when the tapped level and status already match the current
					// selection, so tapping the active button again is a no-op. Without a selection
					// (a level with no button), every tap is sent.
					if (_choseUserControlFrame == null || control.Status != _choseUserControlFrame.Status || control.UserControlLevel != _choseUserControlFrame.UserControlLevel)
					{
						// The status always follows the switch rather than the button's own
						// status, and Auto then forces None. For example, tapping Auto with the
						// switch on gives Permanent and then None.
						control.Status = SwitchPermanent.IsToggled ? ControlStatus.Permanent : ControlStatus.Temporary;

						var control_status = control.Status;

						if (control.UserControlLevel == ControlLevel.Auto)
						{
							control_status = ControlStatus.None;
						}

						control.Status = control_status;

						// A false result leaves the buttons unchanged and shows no alert here.
						// SetNodeOperationState shows an alert only when the call throws.
						var result = await SetNodeOperationState(control.Status, control.UserControlLevel);

						if (result)
						{
							SetUserControlOption(control.Status, control.UserControlLevel);
						}
					}
				}
				else
				{
					Device.BeginInvokeOnMainThread(async () => await App.ShowBoxConnectionAlert());
				}
			}
		}

		private void SetUserControlOption(ControlStatus status, ControlLevel level)
		{
			UserControlButton setLevelUserControlButton = GetUserControlButton(level);

			// All four buttons are reset first, so at most one shows the active status afterwards:
			// none when the level has no button.
			UserControlMedium.Status = ControlStatus.Inactive;
			UserControlHigh.Status = ControlStatus.Inactive;
			UserControlLow.Status = ControlStatus.Inactive;
			UserControlAuto.Status = ControlStatus.Inactive;

			// The permanent switch is hidden for Auto and for the EmptyHouse status.
			PermanentStack.IsVisible = (level != ControlLevel.Auto && status != ControlStatus.EmptyHouse) ? true : false;

			if (setLevelUserControlButton != null)
			{
				setLevelUserControlButton.Status = status;
			}
			// Setting IsToggled here raises PermanentSwitch_Toggled. That handler returns at once
			// because _choseUserControlFrame is cleared here and assigned only on the next line.
			_choseUserControlFrame = null;
			SwitchPermanent.IsToggled = status == ControlStatus.Permanent;
			_choseUserControlFrame = setLevelUserControlButton;
		}

		/// <summary>
		/// Any exception from the service call becomes false and shows an alert, while a plain
		/// false from the service is returned without one.
		/// </summary>
		private async Task<bool> SetNodeOperationState(ControlStatus status, ControlLevel level)
		{
			try
			{
				using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading, null, null, true))
				{
					return await NornetixService.Instance.SetOperationState(_zoneListItem.NodeID, level, status);
				}
			}
			catch
			{
				Device.BeginInvokeOnMainThread(async () => await App.ShowActionNotPerformedAlert());
				return false;
			}
		}

		/// <summary>
		/// Maps a level to its button. None and any unlisted level give null, so no button is
		/// marked active.
		/// </summary>
		private UserControlButton GetUserControlButton(Helpers.Constants.ControlLevel level)
		{
			switch (level)
			{
				case ControlLevel.None:
					return null;
				case ControlLevel.Low:
					return UserControlLow;
				case ControlLevel.Medium:
					return UserControlMedium;
				case ControlLevel.High:
					return UserControlHigh;
				case ControlLevel.Auto:
					return UserControlAuto;
				default:
					return null;
			}
		}
	}
}
