/*
 * Builds a bordered vertical panel that lists the installer's power or flow measurement devices,
 * each with an on/off switch, and records the switched-on devices in
 * NornetixService.Instance.NornetixJSON. The constructor checks the matching dictionary in
 * NornetixJSONList.InstallerInformation and calls BuildElements only when that dictionary has
 * entries. BuildElements replaces the matching selection list in NornetixJSON with an empty one,
 * then adds a title and one row for each device that has a name. Each switch's Toggled handler
 * adds or removes its own device in that selection list, so the list follows the switches that are
 * on.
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
using System.Collections.Generic;
using Forms9Patch;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace ZalleDex.Controls.MeasurementDevice {
	class MeasurementDeviceCheck : Forms9Patch.StackLayout {

		/// <summary>
		/// Set once in the constructor. BuildElements and every Toggled handler branch on it to
		/// pick both the source dictionary and the selection list.
		/// </summary>
		MeasurementDeviceType measDeviceType;

		/// <summary>
		/// When the dictionary for the chosen type is null or empty, the constructor returns early.
		/// The panel then gets no styling, title or rows, and the selection list in NornetixJSON is
		/// not reset. A type matching neither case goes straight to BuildElements.
		/// </summary>
		public MeasurementDeviceCheck(MeasurementDeviceType measDeviceType) {
			this.measDeviceType = measDeviceType;

            switch (measDeviceType) {
                case MeasurementDeviceType.PowerMeasurement: {
                    if (NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices == null || NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices.Count == 0) {
                        return;
                    }
                    break;
                }
                case MeasurementDeviceType.FlowMeasurement: {
                        if (NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices == null || NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices.Count == 0) {
                            return;
                        }
                        break;
                    }
            }
            BuildElements();
        }

		/// <summary>
		/// Each call appends another title and another set of rows to Children without clearing
		/// them, and replaces the selection list with a new empty one.
		/// </summary>
		public void BuildElements() {
			Orientation = StackOrientation.Vertical;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;

			Spacing = 0;

			OutlineColor = NornetixColor.BorderGray;
			OutlineWidth = 1f;
			BackgroundColor = NornetixColor.LightGray;

			Margin = new Thickness (0, 10, 0, 0);
			Padding = new Thickness (10, 5, 0, 5);

            // Starts as an empty dictionary, so a type matching neither case below yields only the
            // title.
            Dictionary<int, ZalleDex.Service.BusinessObjects.MeasurementDevice> measurementDeviceList = new Dictionary<int, ZalleDex.Service.BusinessObjects.MeasurementDevice>();

            switch (measDeviceType) {
                case MeasurementDeviceType.PowerMeasurement: {
                    measurementDeviceList = NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices;          
                    // Every switch is created off, so an empty selection list matches the
                    // switches' starting state; the Toggled handlers then fill it.
                    NornetixService.Instance.NornetixJSON.PowerMeasurementDevices = new  List<ZalleDex.Service.BusinessObjects.MeasurementDevice>();             
                    break;
                }
                case MeasurementDeviceType.FlowMeasurement: {
                    measurementDeviceList = NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices;
                    NornetixService.Instance.NornetixJSON.FlowMeasurementDevices = new  List<ZalleDex.Service.BusinessObjects.MeasurementDevice>();
                    break;
                }
            }

            Children.Add(Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfo_MeasurementDeviceCheckTitle, NornetixColor.Black, FontAttributes.Bold, 19));        

            // Rows follow the dictionary's enumeration order; the integer key is not used here.
            foreach(KeyValuePair<int, ZalleDex.Service.BusinessObjects.MeasurementDevice> dev in measurementDeviceList) {

                // create row container
                Forms9Patch.StackLayout deviceContainer = new Forms9Patch.StackLayout() {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                // create label container
                Forms9Patch.StackLayout lblContainer = new Forms9Patch.StackLayout {
                    Spacing = 0,
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                // create device name label              
                Forms9Patch.Label lbDescription = new Forms9Patch.Label {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,   
                    TextColor = NornetixColor.Black,     
                    IsVisible = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness (5,10,5,0),
                };
                lbDescription.AdjustFontSize();

                // create device date label
                Forms9Patch.Label lbSubtitle = new Forms9Patch.Label {
                    FontSize = 16,            
                    TextColor = NornetixColor.TextGray,
                    IsVisible = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness (5,0,5,10),
                };
                lbSubtitle.AdjustFontSize();

                // fill textes
                if (dev.Value.MeasurementDeviceName != "") {
                    lbDescription.HtmlText = AppResources.InstallerInfo_MeasurementDeviceText + ": " + dev.Value.MeasurementDeviceName;
                    // The date is formatted as two-digit day, month and year; in .NET format
                    // strings each '/' becomes the current culture's date separator.
                    lbSubtitle.HtmlText = AppResources.InstallerInfo_MeasurementDeviceCalibrationText + ": " + dev.Value.MeasurementDeviceCalibrationDate.ToString("dd/MM/yy");
                    lbDescription.IsVisible = true;
                    // The subtitle text is always built, but it is shown only when a calibration
                    // date is set; DateTime.MinValue marks a device without one.
                    lbSubtitle.IsVisible = dev.Value.MeasurementDeviceCalibrationDate != DateTime.MinValue;
                    lbDescription.Margin = new Thickness (5,10,5,0);
                } else {
                    // Devices with an empty name get no row and no switch, so they can never be
                    // added to the selection list.
                    continue;
                }

                // create the device switch
                Xamarin.Forms.Switch measurementDeviceCheck = new Xamarin.Forms.Switch {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness() {
                        Right = 5,
                        Left = 5,
                        Bottom = 5,
                        Top = 5
                    }
                };
                // Each foreach iteration gets a fresh dev variable, so every handler adds or
                // removes its own device. IsToggled already holds the new state when Toggled
                // fires: switching on adds the device and switching off removes it again.
                measurementDeviceCheck.Toggled += (s, e) => {
                    switch (measDeviceType) {
                        case MeasurementDeviceType.PowerMeasurement: {
                            if (measurementDeviceCheck.IsToggled) {
                                NornetixService.Instance.NornetixJSON.PowerMeasurementDevices.Add(dev.Value);
                            } else {
                                NornetixService.Instance.NornetixJSON.PowerMeasurementDevices.Remove(dev.Value);
                            }
                            break;
                        }
                        case MeasurementDeviceType.FlowMeasurement: {
                            if (measurementDeviceCheck.IsToggled) {
                                NornetixService.Instance.NornetixJSON.FlowMeasurementDevices.Add(dev.Value);
                            } else {
                                NornetixService.Instance.NornetixJSON.FlowMeasurementDevices.Remove(dev.Value);
                            }
                            break;
                        }
                    }       
                };

                // populate label
                lblContainer.Children.Add(lbDescription);
                lblContainer.Children.Add(lbSubtitle);

                // construct row
                Forms9Patch.StackLayout getItemContainer = new Forms9Patch.StackLayout {                  
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        lblContainer
                    }
                };

                // The label column expands to fill the row, which pushes the switch, laid out with
                // End, to the right edge.
                deviceContainer.Children.Add(getItemContainer);
                deviceContainer.Children.Add(measurementDeviceCheck);

                // add row to main dialog
                Children.Add(deviceContainer);
            }                         
        }
    }
}
