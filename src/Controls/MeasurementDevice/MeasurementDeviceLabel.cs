/*
 * Shows one power or flow measurement device as a bordered row and lets the user rename it and set
 * its calibration date in place. Both values are written straight into the device entry held in
 * NornetixJSONList.InstallerInformation. That entry is looked up by measDeviceType and the
 * dictionary key measDeviceID on every read and write. BuildElements renders the initial state.
 * Tapping the edit image swaps the labels for a text entry, and when that entry loses focus its
 * text is stored as the name and the labels are redrawn. Tapping the calendar image opens an
 * Acr.UserDialogs date prompt, and a confirmed date is stored and shown under the name.
 */
using System;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using ZalleDex.Service;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.ViewModels;
using Xamarin.Forms;
using ZalleDex.Renderers;
using Forms9Patch;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace ZalleDex.Controls.MeasurementDevice {
	/// <summary>
	/// Does not touch NornetixJSON. Every change goes to the NornetixJSONList entry, which is the
	/// same dictionary MeasurementDeviceCheck reads its device names and dates from.
	/// </summary>
	public class MeasurementDeviceLabel : Forms9Patch.StackLayout {

		/// <summary>
		/// Hidden except while editing; when it loses focus, its Text is written back as the device
		/// name.
		/// </summary>
		public CustomEntry txtDescription { get; set; }
		public Forms9Patch.Label lbDescription { get; set; }
		public Forms9Patch.Label lbSubtitle { get; set; }
		/// <summary>
		/// Hidden together with ChangeDateRightButton while the name is being edited, and shown
		/// again when the entry loses focus.
		/// </summary>
		public Forms9Patch.Image EditTitleRightButton { get; set; }
		public Forms9Patch.Image ChangeDateRightButton { get; set; }
		/// <summary>
		/// The tap handlers and the Unfocused handler read measDeviceType and measDeviceID at each
		/// event. Changing these public fields after construction therefore sends later edits to
		/// another device entry, while the labels still show the entry they were built from.
		/// </summary>
		public MeasurementDeviceType measDeviceType;
        public int measDeviceID;

		/// <summary>
		/// BuildElements runs immediately, so measDeviceID must already be a key in the dictionary
		/// for the chosen type; otherwise the Dictionary indexer throws KeyNotFoundException during
		/// construction.
		/// </summary>
		public MeasurementDeviceLabel(MeasurementDeviceType measDeviceType, int measDeviceID) {
			this.measDeviceType = measDeviceType;
            this.measDeviceID = measDeviceID;
			BuildElements();
		}

		/// <summary>
		/// Appends to Children without clearing them, so each call adds another full set of
		/// controls.
		/// </summary>
		public void BuildElements() {
			Orientation = StackOrientation.Horizontal;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;

			Spacing = 0;

			OutlineColor = NornetixColor.BorderGray;
			OutlineWidth = 1f;
			BackgroundColor = NornetixColor.LightGray;

			Margin = new Thickness (0, 10, 0, 0);

			Forms9Patch.StackLayout deviceContainer = new Forms9Patch.StackLayout () {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			// add label and span
			Forms9Patch.StackLayout lblContainer = new Forms9Patch.StackLayout {
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			// create empty textbox
			txtDescription = new CustomEntry {
				FontSize = 19,   
                IsVisible = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			// The entry starts hidden and empty; the edit tap handler fills it with the stored
			// name before showing it.
			txtDescription.Keyboard = Keyboard.Text;
            txtDescription.TextColor = NornetixColor.Black;
			txtDescription.AdjustFontSize ();

			lbDescription = new Forms9Patch.Label {
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				TextColor = NornetixColor.Black,
                IsVisible = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness (10,10,5,0)
			};
		    lbDescription.AdjustFontSize();

			lbSubtitle = new Forms9Patch.Label {
				FontSize = 16,            
				TextColor = NornetixColor.TextGray,
                IsVisible = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness (10,0,5,10)
			};
			lbSubtitle.AdjustFontSize();

			// The labels take one of three states. An empty name shows the unknown text in regular
			// weight, hides the subtitle and gives the description a bottom margin of 10. A name
			// with a calibration date shows the bold name plus the date subtitle, and the
			// description's bottom margin drops to 0 because the subtitle's own bottom margin of
			// 10 closes the row. A name without a date hides the subtitle and keeps the bottom
			// margin of 10. A type matching neither case leaves both labels hidden and empty.
			switch (measDeviceType) {
				case MeasurementDeviceType.PowerMeasurement: {
						if (NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceName == "") {
							lbDescription.HtmlText = AppResources.InstallerInfo_MeasurementDeviceUnknown;
                            lbSubtitle.HtmlText = "";
                            lbDescription.IsVisible = true;
                            lbSubtitle.IsVisible = false;
                            lbDescription.FontAttributes = FontAttributes.None;
                            lbDescription.Margin = new Thickness(10, 10, 5, 10);
                        } else {                        
							// The name stays bold from the initializer here; only the unknown
							// state switches the description to regular weight.
							lbDescription.HtmlText = AppResources.InstallerInfo_MeasurementDeviceText + ": " + NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceName;
							lbSubtitle.HtmlText = AppResources.InstallerInfo_MeasurementDeviceCalibrationText + ": " + NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate.ToString("dd/MM/yy");
							lbDescription.IsVisible = true;							
							// The subtitle text is set either way but shown only when a date
							// exists; DateTime.MinValue marks a missing calibration date.
							if (NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate != DateTime.MinValue) {
								lbSubtitle.IsVisible = true;
								lbDescription.Margin = new Thickness (10,10,5,0);
							} else {
								lbSubtitle.IsVisible = false;
								lbDescription.Margin = new Thickness (10,10,5,10);
							}
						}
						break;
					}

				case MeasurementDeviceType.FlowMeasurement: {
						// Same three states as the power branch, read from the flow device
						// dictionary.
						if (NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceName == "") {
							lbDescription.HtmlText = AppResources.InstallerInfo_MeasurementDeviceUnknown;
                            lbSubtitle.HtmlText = "";
                            lbDescription.IsVisible = true;
                            lbSubtitle.IsVisible = false;
                            lbDescription.FontAttributes = FontAttributes.None;
                            lbDescription.Margin = new Thickness(10, 10, 5, 10);
                        } else {                        
							lbDescription.HtmlText = AppResources.InstallerInfo_MeasurementDeviceText + ": " + NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceName;
							lbSubtitle.HtmlText = AppResources.InstallerInfo_MeasurementDeviceCalibrationText + ": " + NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate.ToString("dd/MM/yy");
							lbDescription.IsVisible = true;							
							if (NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate != DateTime.MinValue) {
								lbSubtitle.IsVisible = true;
								lbDescription.Margin = new Thickness (10,10,5,0);
							} else {
								lbSubtitle.IsVisible = false;
								lbDescription.Margin = new Thickness (10,10,5,10);
							}
						}
						break;
					}
			}

			// Both images act as buttons through the single-tap recognizers attached below.
			EditTitleRightButton = new Forms9Patch.Image {
				Source = "small_edit_button.png",                
				WidthRequest = 25,
				HeightRequest = 25,
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness() {
					Right = 5,
					Left = 5,
					Bottom = 5,
					Top = 5
				}
			};

			ChangeDateRightButton = new Forms9Patch.Image {
				Source = "small_calendar_button.png",
				WidthRequest = 25,
				HeightRequest = 25,
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness() {
					Right = 10,
					Left = 0,
					Bottom = 5,
					Top = 5
				}
			};

			// add tap gesture to edit button 
			TapGestureRecognizer settingsTapGesture = new TapGestureRecognizer {
				NumberOfTapsRequired = 1
			};
			// Switches the row into edit mode: the entry receives the currently stored name, the
			// labels and both images are hidden, and the entry gets focus.
			settingsTapGesture.Tapped += (object s, EventArgs e) => {
				switch (measDeviceType) {
					case MeasurementDeviceType.PowerMeasurement: {
							txtDescription.Text = NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceName;
							break;
						}
					case MeasurementDeviceType.FlowMeasurement: {
							txtDescription.Text = NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceName;
							break;
						}
				}
                lbSubtitle.IsVisible = false;
                lbDescription.IsEnabled = false;
				lbDescription.IsVisible = false;				
				txtDescription.IsVisible = true;
				EditTitleRightButton.IsVisible = false;
				ChangeDateRightButton.IsVisible = false;
				// Leaving the focused entry raises Unfocused, which is where the edited text is
				// saved and the row returns to display mode.
				txtDescription.Focus ();
				txtDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
			};
			EditTitleRightButton.GestureRecognizers.Add (settingsTapGesture);


			TapGestureRecognizer calendarTapGesture = new TapGestureRecognizer {
				NumberOfTapsRequired = 1
			};
			calendarTapGesture.Tapped += (object s, EventArgs e) => {
				// new DateTime() equals DateTime.MinValue, so a type matching neither case also
				// falls through to today's date below.
				DateTime selDate = new DateTime ();
				switch (measDeviceType) {
					case MeasurementDeviceType.PowerMeasurement: {
							selDate = NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate;
							break;
						}
					case MeasurementDeviceType.FlowMeasurement: {
							selDate = NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate;
							break;
						}
				}

				// A device without a calibration date opens the prompt at today instead of at
				// DateTime.MinValue.
				if (selDate == DateTime.MinValue) {
					selDate = DateTime.Today;
				}

				var cfg = new DatePromptConfig() {
					SelectedDate = selDate,
					Title = AppResources.InstallerInfo_MeasurementDeviceCalibrationText,
					CancelText = AppResources.ApplicationCancel,
					OkText = AppResources.ApplicationOk,
					OnAction = (res) => {
						// Only a confirmed choice is written, and the date goes straight into the
						// shared InstallerInformation entry.
						if (res.Ok) {
							switch (measDeviceType) {
								case MeasurementDeviceType.PowerMeasurement: {
										NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate = res.SelectedDate;
										lbSubtitle.HtmlText = AppResources.InstallerInfo_MeasurementDeviceCalibrationText + ": " + NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate.ToString("dd/MM/yy");
										// The subtitle appears only when the device also has a
										// name. A date picked while the row shows the unknown text
										// is stored but stays hidden until a name is entered and
										// the entry loses focus.
										if (NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate != DateTime.MinValue && NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceName != "") {
											lbSubtitle.IsVisible = true;
											lbDescription.Margin = new Thickness (10,10,5,0);
										} else {
											lbSubtitle.IsVisible = false;
											lbDescription.Margin = new Thickness (10,10,5,10);
										}
										break;
									}
								case MeasurementDeviceType.FlowMeasurement: {
										NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate = res.SelectedDate;
										lbSubtitle.HtmlText = AppResources.InstallerInfo_MeasurementDeviceCalibrationText + ": " + NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate.ToString("dd/MM/yy");
										if (NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate != DateTime.MinValue && NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceName != "") {
											lbSubtitle.IsVisible = true;
											lbDescription.Margin = new Thickness (10,10,5,0);
										} else {
											lbSubtitle.IsVisible = false;
											lbDescription.Margin = new Thickness (10,10,5,10);
										}
										break;
									}
							}

						}
					}
				};

				// DatePrompt only shows the dialog; the date is stored later by OnAction, and
				// cancelling leaves the stored date and the labels unchanged.
				UserDialogs.Instance.DatePrompt (cfg);

			};
			ChangeDateRightButton.GestureRecognizers.Add (calendarTapGesture);

			// hide entry and show label when focus is lost
			txtDescription.Unfocused += txtDescription_Unfocused;    

			// The entry sits above the two labels in the same column, and the handlers show either
			// the entry or the labels.
			lblContainer.Children.Add (txtDescription);
			lblContainer.Children.Add (lbDescription);
			lblContainer.Children.Add (lbSubtitle);

			// fill row container
			deviceContainer.Children.Add (lblContainer);                            

			// Row order is the label column first, then the edit image and the calendar image,
			// both laid out at the end.
			Children.Add (deviceContainer);
			Children.Add (EditTitleRightButton);
			Children.Add (ChangeDateRightButton);
		}

		/// <summary>
		/// Returns the row to display mode: the entry is hidden and both images reappear. The
		/// entry's text is then stored as the device name, and the labels are rebuilt from it.
		/// </summary>
		public void txtDescription_Unfocused(object sender, FocusEventArgs e) {            
			txtDescription.IsVisible = false;
			EditTitleRightButton.IsVisible = true;
			ChangeDateRightButton.IsVisible = true;
			// For a type matching neither case nothing is stored and both labels stay hidden from
			// edit mode.
			switch (measDeviceType) {
				case MeasurementDeviceType.PowerMeasurement: {
						// The name is stored before it is tested, so clearing the text resets the
						// device to the unknown state.
						NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceName = txtDescription.Text;
						if (NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceName == "") {
                            lbDescription.HtmlText = AppResources.InstallerInfo_MeasurementDeviceUnknown;
                            lbSubtitle.HtmlText = "";
                            lbDescription.IsVisible = true;
                            lbSubtitle.IsVisible = false;
                            lbDescription.FontAttributes = FontAttributes.None;
                            lbDescription.Margin = new Thickness(10, 10, 5, 10);
                        } else {                        
							// The subtitle text is rebuilt from the stored date even when the
							// subtitle stays hidden.
							lbDescription.HtmlText = AppResources.InstallerInfo_MeasurementDeviceText + ": " + NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceName;
							lbSubtitle.HtmlText = AppResources.InstallerInfo_MeasurementDeviceCalibrationText + ": " + NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate.ToString("dd/MM/yy");
							lbDescription.IsVisible = true;                            
                            // Bold is set again here because an earlier unknown state may have
                            // switched the description to regular weight.
                            lbDescription.FontAttributes = FontAttributes.Bold;
							if (NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate != DateTime.MinValue) {
								lbSubtitle.IsVisible = true;
								lbDescription.Margin = new Thickness (10,10,5,0);
							} else {
								lbSubtitle.IsVisible = false;
								lbDescription.Margin = new Thickness (10,10,5,10);
							}
						}
						break;
					}
				case MeasurementDeviceType.FlowMeasurement: {
						NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceName = txtDescription.Text;
						if (NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceName == "") {
                            lbDescription.HtmlText = AppResources.InstallerInfo_MeasurementDeviceUnknown;
                            lbSubtitle.HtmlText = "";
                            lbDescription.IsVisible = true;
                            lbSubtitle.IsVisible = false;
                            lbDescription.FontAttributes = FontAttributes.None;
                            lbDescription.Margin = new Thickness(10, 10, 5, 10);
                        } else {                        
							lbDescription.HtmlText = AppResources.InstallerInfo_MeasurementDeviceText + ": " + NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceName;
							lbSubtitle.HtmlText = AppResources.InstallerInfo_MeasurementDeviceCalibrationText + ": " + NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate.ToString("dd/MM/yy");
							lbDescription.IsVisible = true;
                            lbDescription.FontAttributes = FontAttributes.Bold;
                            if (NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices[measDeviceID].MeasurementDeviceCalibrationDate != DateTime.MinValue) {
								lbSubtitle.IsVisible = true;
								lbDescription.Margin = new Thickness (10,10,5,0);
							} else {
								lbSubtitle.IsVisible = false;
								lbDescription.Margin = new Thickness (10,10,5,10);
							}
						}
						break;
					}
			}
		}
	}
}
