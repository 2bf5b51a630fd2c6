/*
 * Builds, in code, a scrollable form for editing installer details: company, company number,
 * installer name, a Belgium-only ventilation reporter switch, and an address. Each field is
 * two-way bound to the InstallerInformation object held by
 * NornetixService.Instance.NornetixJSONList. Below the form, the page lists the flow and power
 * measurement devices stored in that object, each with add and remove buttons. The constructor
 * defers Init to the main thread, and Init builds the whole control tree from scratch and replaces
 * Content. Every add or remove first edits the device collection and then calls Init again, so the
 * page is redrawn from the current data rather than patched.
 */
using ZalleDex.Controls;
using ZalleDex.Controls.MeasurementDevice;
using ZalleDex.Controls.Navigation;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;
using Forms9Patch;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalleDex.Views.StatusAndControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstallerInfoPage : ContentPage
    {
        #region UI elements
        /// <summary>
        /// Root layout of the page. Init reassigns it on every call, so it refers only to the tree
        /// most recently set as Content.
        /// </summary>
        Forms9Patch.StackLayout stackMain;
        #endregion
        public InstallerInfoPage()
        {
            InitializeComponent();
            this.BackgroundColor = Color.White;
            // Init is queued on the main thread rather than called directly, so the page's
            // controls are built after the constructor returns. Until then, the page shows only
            // what InitializeComponent produced, on a white background.
            Device.BeginInvokeOnMainThread(() => Init());
        }

        /// <summary>
        /// Rebuilds the full page from the current InstallerInformation state. Each call creates
        /// new layouts, bindings and gesture handlers, and the previous tree is dropped when
        /// Content is replaced at the end. The add and remove handlers below rely on this to
        /// refresh the device lists. Anything held only by the old controls, such as focus or
        /// scroll position, does not carry over, because a new ScrollView is created each time.
        /// </summary>
        void Init()
        {
            stackMain = new Forms9Patch.StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var stackMainGrid = new Xamarin.Forms.StackLayout();

            NavigationController navController = new NavigationController();
            // The navigation bar gets this page, a back button, the localized page title and
            // green. It sits outside the scroll view, so it stays in place while the form scrolls.
            stackMainGrid.Children.Add(navController.CreateNav(this, TitleBar.BarBtnEnum.bbBack, AppResources.InstallerInfoPage_Title, NornetixColor.Green));

            #region main content
            var scroll = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            var content = new Forms9Patch.StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 10, 10, 0)
            };

            // First card, holding the company fields. Spacing 0, a LightGray background and a
            // 1-unit BorderGray outline make the rows read as one bordered block; group2 below
            // repeats the same style for the address.
            var group = new Forms9Patch.StackLayout()
            {
                Margin = new Thickness(0, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = NornetixColor.LightGray,
                OutlineColor = NornetixColor.BorderGray,
                OutlineWidth = 1,
            };

            #region company name
            var companyRow = new Forms9Patch.StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            // Every row is a horizontal stack of a TextGray size-16 label and an input that fills
            // the remaining width. The label text is vertically centered so it lines up with the
            // taller entry.
            var companyNameLabel = Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfoPage_Company, NornetixColor.TextGray, FontAttributes.None, 16);
            companyNameLabel.VerticalTextAlignment = TextAlignment.Center;
            companyNameLabel.Margin = new Thickness(0, 0);

            var entryInstallerCompanyNumber = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text,
            };
            entryInstallerCompanyNumber.AdjustFontSize();
            // The Binding arguments are path, mode, converter, converter parameter, string format
            // and source. The source is the InstallerInformation instance read at this moment, so
            // edits write straight into that object. If the service later holds a different
            // instance, these controls keep the old one until Init runs again.
            entryInstallerCompanyNumber.SetBinding(Entry.TextProperty, new Binding("InstallerCompany", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSONList.InstallerInformation));
            entryInstallerCompanyNumber.Margin = new Thickness(0, 0);

            companyRow.Children.Add(companyNameLabel);
            companyRow.Children.Add(entryInstallerCompanyNumber);
            #endregion
            #region compnay number

            var companyNumberRow = new Forms9Patch.StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            var companyNumberLabel = Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfoPage_CompanyNumber, NornetixColor.TextGray, FontAttributes.None, 16);
            companyNumberLabel.VerticalTextAlignment = TextAlignment.Center;
            companyNumberLabel.Margin = new Thickness(0, 0);

            // Only Belgium gets a format hint; any other country value leaves this empty string as
            // the placeholder.
            string companyNumberPlaceholder = "";
            switch (NornetixService.Instance.GetCountry)
            {
                case BoxTypes.BoxSettingsCountry.Belgium:
                    companyNumberPlaceholder = "BE xxxx.xxx.xxx - xx.xx.xx";
                    break;

            }
            // This entry's text is bound to InstallerCompanyNumber, as the binding below shows,
            // and the focus chain further down refers to it by this variable name.
            var entryInstallerName = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text,
                Placeholder = companyNumberPlaceholder
            };
            entryInstallerName.AdjustFontSize();
            entryInstallerName.SetBinding(Entry.TextProperty, new Binding("InstallerCompanyNumber", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSONList.InstallerInformation));
            entryInstallerName.Margin = new Thickness(0, 0);

            companyNumberRow.Children.Add(companyNumberLabel);
            companyNumberRow.Children.Add(entryInstallerName);
            #endregion
            #region company installer name

            var installerNameRow = new Forms9Patch.StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            var installerNameLabel = Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfoPage_InstallerName, NornetixColor.TextGray, FontAttributes.None, 16);
            installerNameLabel.VerticalTextAlignment = TextAlignment.Center;
            installerNameLabel.Margin = new Thickness(0, 0);

            var entryInstallerInstallerName = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text
            };
            entryInstallerInstallerName.AdjustFontSize();
            entryInstallerInstallerName.SetBinding(Entry.TextProperty, new Binding("InstallerName", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSONList.InstallerInformation));
            entryInstallerInstallerName.Margin = new Thickness(0, 0);

            installerNameRow.Children.Add(installerNameLabel);
            installerNameRow.Children.Add(entryInstallerInstallerName);
            #endregion
            #region ventilatiuon reporter

            var ventilationReporterRow = new Forms9Patch.StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            var ventilationReporterLabel = Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfoPage_VentilationReporter, NornetixColor.TextGray, FontAttributes.None, 16);
            ventilationReporterLabel.VerticalTextAlignment = TextAlignment.Center;
            ventilationReporterLabel.Margin = new Thickness(0, 0);

            var switchVentilationReporter = new Switch()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The switch is bound like the entries, but its row is added to the card only for
            // Belgium. For other countries, the VentilationReporter value is neither shown nor
            // changeable from this page.
            switchVentilationReporter.SetBinding(Switch.IsToggledProperty, new Binding("VentilationReporter", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSONList.InstallerInformation));
            switchVentilationReporter.Margin = new Thickness(0, 10);

            ventilationReporterRow.Children.Add(ventilationReporterLabel);
            ventilationReporterRow.Children.Add(switchVentilationReporter);
            #endregion

            group.Children.Add(companyRow);
            group.Children.Add(companyNumberRow);
            group.Children.Add(installerNameRow);
            // Same country test as the placeholder switch above. The row is still built for every
            // country but attached only here.
            if (NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.Belgium)
                group.Children.Add(ventilationReporterRow);

            var group2 = new Forms9Patch.StackLayout()
            {
                Margin = new Thickness(0, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = NornetixColor.LightGray,
                OutlineColor = NornetixColor.BorderGray,
                OutlineWidth = 1,
            };

            #region address
            // The address card uses the same row pattern. Its labels come from the
            // PDFReportProjectInfo resource strings, and the entries bind to the
            // InstallerStreetNr, InstallerPostalcode and InstallerCity properties.
            var addressRow = new Forms9Patch.StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            var addressLabel = Helpers.Controls.CreateHtmlLabel(AppResources.PDFReportProjectInfo_Address, NornetixColor.TextGray, FontAttributes.None, 16);
            addressLabel.VerticalTextAlignment = TextAlignment.Center;
            addressLabel.Margin = new Thickness(0, 0);

            var entryInstallerStreetNr = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text,
            };
            entryInstallerStreetNr.AdjustFontSize();
            entryInstallerStreetNr.SetBinding(Entry.TextProperty, new Binding("InstallerStreetNr", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSONList.InstallerInformation));
            entryInstallerStreetNr.Margin = new Thickness(0, 0);

            addressRow.Children.Add(addressLabel);
            addressRow.Children.Add(entryInstallerStreetNr);
            #endregion
            #region postalcode

            var postalCodeRow = new Forms9Patch.StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            var postalCodeLabel = Helpers.Controls.CreateHtmlLabel(AppResources.PDFReportProjectInfo_Postalcode, NornetixColor.TextGray, FontAttributes.None, 16);
            postalCodeLabel.VerticalTextAlignment = TextAlignment.Center;
            postalCodeLabel.Margin = new Thickness(0, 0);

            // Only this field requests the numeric keyboard; its text is still bound through
            // Entry.TextProperty like the others.
            var entryInstallerPostalCode = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric,
            };
            entryInstallerPostalCode.AdjustFontSize();
            entryInstallerPostalCode.SetBinding(Entry.TextProperty, new Binding("InstallerPostalcode", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSONList.InstallerInformation));
            entryInstallerPostalCode.Margin = new Thickness(0, 0);
            entryInstallerPostalCode.WidthRequest = 20;

            postalCodeRow.Children.Add(postalCodeLabel);
            postalCodeRow.Children.Add(entryInstallerPostalCode);
            #endregion
            #region city

            var cityRow = new Forms9Patch.StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            var cityLabel = Helpers.Controls.CreateHtmlLabel(AppResources.PDFReportProjectInfo_City, NornetixColor.TextGray, FontAttributes.None, 16);
            cityLabel.VerticalTextAlignment = TextAlignment.Center;
            cityLabel.Margin = new Thickness(0, 0);

            var entryInstallerCity = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text,
            };
            entryInstallerCity.AdjustFontSize();
            entryInstallerCity.SetBinding(Entry.TextProperty, new Binding("InstallerCity", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSONList.InstallerInformation));
            entryInstallerCity.Margin = new Thickness(0, 0);

            cityRow.Children.Add(cityLabel);
            cityRow.Children.Add(entryInstallerCity);
            #endregion

            group2.Children.Add(addressRow);
            group2.Children.Add(postalCodeRow);
            group2.Children.Add(cityRow);

            // Pressing return moves focus down the form in this order: company, company number,
            // installer name, street, postal code, city. The city entry has no Completed handler,
            // so the chain ends there.
            entryInstallerCompanyNumber.Completed += (s, e) =>
            {
                entryInstallerName.Focus();
            };

            entryInstallerName.Completed += (s, e) =>
            {
                entryInstallerInstallerName.Focus();
            };

            entryInstallerInstallerName.Completed += (s, e) =>
            {
                entryInstallerStreetNr.Focus();
            };

            entryInstallerStreetNr.Completed += (s, e) =>
            {
                entryInstallerPostalCode.Focus();
            };

            entryInstallerPostalCode.Completed += (s, e) =>
            {
                entryInstallerCity.Focus();
            };

            var flowHeader = new Forms9Patch.StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The add icon is pushed to the right edge by EndAndExpand, after the bold section
            // heading.
            var flowHeaderTap = new Forms9Patch.Image()
            {
                Source = "small_add_button.png",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 25,
                HeightRequest = 25
            };
            TapGestureRecognizer tapGestureFlow = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };
            // Adds an empty flow device under a new key, which is 0 when the collection is empty
            // and otherwise one more than the largest key. With keys {0, 3}, the new key is 4.
            // Gaps below the largest key are never filled, but removing the highest key lets it be
            // reused: removing 4 from {0, 3, 4} makes the next add use 4 again. Init then rebuilds
            // the page so the new row appears.
            tapGestureFlow.Tapped += async (s, e) =>
            {
                int measurementDeviceId = 0;
                if (NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices.Count != 0)
                    measurementDeviceId = NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices.Keys.Max() + 1;
                // The key is above every existing one, so Add does not collide with an entry
                // already present; the new device starts with an empty name.
                NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices.Add(measurementDeviceId, new MeasurementDevice() { MeasurementDeviceName = "" });

                Init();
            };
            flowHeaderTap.GestureRecognizers.Add(tapGestureFlow);

            flowHeader.Children.Add(Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfoPage_FlowMeasurementDevices, NornetixColor.Green, FontAttributes.Bold, 22));
            flowHeader.Children.Add(flowHeaderTap);

            // Holds one row per device, or a placeholder label when there are none. A bottom
            // margin of 10 separates it from the next heading.
            var flowDevices = new Forms9Patch.StackLayout()
            {
                Margin = new Thickness(0, 0, 0, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
            };

            // One row per stored device, in the collection's enumeration order. Each row pairs a
            // MeasurementDeviceLabel built from the device type and its key with a remove button.
            if (NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices.Count > 0)
            {
                foreach (var dev in NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices)
                {
                    var measurement = new Forms9Patch.StackLayout() { Orientation = StackOrientation.Horizontal };
                    measurement.Children.Add(new MeasurementDeviceLabel(MeasurementDeviceType.FlowMeasurement, dev.Key));

                    var removeMeasurement = new Forms9Patch.Image()
                    {
                        Source = "small_remove_button.png",
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 25,
                        HeightRequest = 25
                    };

                    TapGestureRecognizer tapGesture = new TapGestureRecognizer()
                    {
                        NumberOfTapsRequired = 1
                    };
                    // Each foreach iteration has its own dev variable, so every button removes its
                    // own key. Removal happens on a later tap, after this loop has finished, so
                    // the collection is not modified while being enumerated here. Init then
                    // redraws the page without the row.
                    tapGesture.Tapped += (s, e) =>
                    {
                        NornetixService.Instance.NornetixJSONList.InstallerInformation.FlowMeasurementDevices.Remove(dev.Key);
                        Init();
                    };
                    removeMeasurement.GestureRecognizers.Add(tapGesture);

                    measurement.Children.Add(removeMeasurement);
                    flowDevices.Children.Add(measurement);
                }
            }
            else
            {
                // With no devices, a placeholder label is shown and the margin is widened to
                // indent it. The same resource string serves both the flow and power lists.
                flowDevices.Margin = new Thickness(20, 10);
                flowDevices.Children.Add(Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfoPage_NoMeasurementDevices, NornetixColor.TextGray, FontAttributes.None, 16));
            }

            var powerHeader = new Forms9Patch.StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var powerHeaderTap = new Forms9Patch.Image()
            {
                Source = "small_add_button.png",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 25,
                HeightRequest = 25
            };
            TapGestureRecognizer tapGesturePower = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };
            // Same key scheme as the flow button, applied to PowerMeasurementDevices. The two
            // collections keep separate keys, so a flow device and a power device can both use key
            // 0.
            tapGesturePower.Tapped += async (s, e) =>
            {
                int measurementDeviceId = 0;
                if (NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices.Count != 0)
                    measurementDeviceId = NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices.Keys.Max() + 1;
                NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices.Add(measurementDeviceId, new MeasurementDevice() { MeasurementDeviceName = "" });

                Init();
            };
            powerHeaderTap.GestureRecognizers.Add(tapGesturePower);

            powerHeader.Children.Add(Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfoPage_PowerMeasurementDevices, NornetixColor.Green, FontAttributes.Bold, 22));
            powerHeader.Children.Add(powerHeaderTap);

            var powerDevices = new Forms9Patch.StackLayout()
            {
                Margin = new Thickness(0, 0, 0, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
            };

            // Mirrors the flow list for power devices, passing PowerMeasurement and the key to
            // each MeasurementDeviceLabel. The remove icon here uses CenterAndExpand vertically
            // instead of Center.
            if (NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices.Count > 0)
            {
                foreach (var dev in NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices)
                {
                    var measurement = new Forms9Patch.StackLayout() { Orientation = StackOrientation.Horizontal };
                    measurement.Children.Add(new MeasurementDeviceLabel(MeasurementDeviceType.PowerMeasurement, dev.Key));

                    var removeMeasurement = new Forms9Patch.Image()
                    {
                        Source = "small_remove_button.png",
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        WidthRequest = 25,
                        HeightRequest = 25
                    };

                    TapGestureRecognizer tapGesture = new TapGestureRecognizer()
                    {
                        NumberOfTapsRequired = 1
                    };
                    tapGesture.Tapped += (s, e) =>
                    {
                        // Removes this row's power device by its captured key before redrawing, so
                        // the rebuilt list no longer contains it.
                        NornetixService.Instance.NornetixJSONList.InstallerInformation.PowerMeasurementDevices.Remove(dev.Key);
                        Init();
                    };
                    removeMeasurement.GestureRecognizers.Add(tapGesture);

                    measurement.Children.Add(removeMeasurement);
                    powerDevices.Children.Add(measurement);
                }
            }
            else
            {
                powerDevices.Margin = new Thickness(20, 10);
                powerDevices.Children.Add(Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfoPage_NoMeasurementDevices, NornetixColor.TextGray, FontAttributes.None, 16));
            }
            #endregion
            #region header data

            // Fixed display order: subtitle, company card, address heading, address card, flow
            // header and list, then power header and list.
            content.Children.Add(Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfoPage_Subtitle, NornetixColor.Green, FontAttributes.Bold, 22));
            content.Children.Add(group);
            content.Children.Add(Helpers.Controls.CreateHtmlLabel(AppResources.InstallerInfoPage_Address, NornetixColor.Green, FontAttributes.Bold, 22));
            content.Children.Add(group2);
            content.Children.Add(flowHeader);
            content.Children.Add(flowDevices);
            content.Children.Add(powerHeader);
            content.Children.Add(powerDevices);

            scroll.Content = content;

            #endregion

            // The navigation bar goes first, then the scroll view. Only the scroll view expands
            // vertically, so the form takes the remaining height.
            stackMain.Children.Add(stackMainGrid);
            stackMain.Children.Add(scroll);

            // Assigning Content swaps in the newly built tree. On a redraw, this is what takes the
            // previous controls off the page.
            Content = stackMain;
        }
    }
}
