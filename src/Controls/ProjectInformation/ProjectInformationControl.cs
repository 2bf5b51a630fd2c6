/*
 * Builds the editable project-information section of a report form as a tree of Xamarin.Forms
 * layouts, all in one pass started from the constructor. Each row pairs a label, made by
 * Helpers.Controls.CreateHtmlLabel from a resource string, with an entry, picker or switch bound
 * two-way to the shared ProjectInformation object on NornetixService.Instance. The control keeps
 * no state of its own beyond its child views. Before binding, it may fill an empty ventilation
 * type from the box description, and it picks the EPB picker's options from node 1's software
 * version. The ventilation rows shown depend on the service's country and IsEnergy flag, and a
 * switch handler adds or removes the leak rows later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using StackLayout = Forms9Patch.StackLayout;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Service.BusinessObjects;

namespace ZalleDex.Controls.ProjectInformation
{
    /// <summary>
    /// Project-information section of the commissioning report form: three titled boxes (general,
    /// project, ventilation system). Every field binds two-way to
    /// NornetixService.Instance.NornetixJSON.ProjectInformation, so edits go straight into that
    /// object.
    /// </summary>
    class ProjectInformationControl : StackLayout
    {
        /// <summary>
        /// The whole view tree is built here, once. NornetixService.Instance.NornetixJSON and its
        /// ProjectInformation are dereferenced directly during the build, so both must already be
        /// set when the control is constructed.
        /// </summary>
        public ProjectInformationControl()
        {
            Refresh();
        }

        /// <summary>
        /// Builds three boxes, each a vertical StackLayout of horizontal rows, and then appends
        /// them to this control, each under its own heading. Every binding is created with
        /// ProjectInformation as an explicit source, so the control's BindingContext plays no part
        /// in what the fields show.
        /// </summary>
        private void Refresh()
        {
            // Sets the gap between this control's own children, that is, between each heading
            // label and the box that follows it.
            Spacing = 2;

            // Style shared by the first two boxes: grey fill, a one-unit outline and zero spacing,
            // so the rows touch and only their padding separates them.
            StackLayout projectInfoStack = new StackLayout
            {
                Margin = new Thickness(0, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = NornetixColor.LightGray,
                OutlineColor = NornetixColor.BorderGray,
                OutlineWidth = 1,
            };

            // Row template used throughout: a horizontal stack with 10 units of left padding and 5
            // on the other sides, holding a label on the left and an input that fills the rest.
            StackLayout rowStackProjectOwner = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            // The label text comes from the resource string through the same helper used for every
            // label here, so the field captions follow the app's resource lookup.
            NornetixLabel labelProjectNameauthor = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportProjectInfo_ProjectOwner, NornetixColor.TextGray);
            labelProjectNameauthor.VerticalTextAlignment = TextAlignment.Center;
            labelProjectNameauthor.Margin = new Thickness(0, 0);

            Entry entryProjectNameauthor = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text
            };
            // AdjustFontSize is called on every entry before its binding and margin are set, which
            // gives all text inputs in the form the same font adjustment.
            entryProjectNameauthor.AdjustFontSize();
            // The binding source is the ProjectInformation instance that exists at this moment. If
            // NornetixJSON or its ProjectInformation is replaced later, these entries stay bound
            // to the old object. The same applies to every binding below.
            entryProjectNameauthor.SetBinding(Entry.TextProperty, new Binding("ProjectOwner", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            entryProjectNameauthor.Margin = new Thickness(0, 0);

            rowStackProjectOwner.Children.Add(labelProjectNameauthor);
            rowStackProjectOwner.Children.Add(entryProjectNameauthor);

            StackLayout rowStackEPBNummer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            NornetixLabel labelEPBNummer = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportProjectInfo_EPBDossier, NornetixColor.TextGray);
            labelEPBNummer.VerticalTextAlignment = TextAlignment.Center;
            labelEPBNummer.Margin = new Thickness(0, 0);

            Entry entryEPBNummer = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text
            };
            entryEPBNummer.AdjustFontSize();
            // Same pattern as the owner row: the text is stored as-is in EPBFileNumber, with no
            // conversion or check in this control.
            entryEPBNummer.SetBinding(Entry.TextProperty, new Binding("EPBFileNumber", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            entryEPBNummer.Margin = new Thickness(0, 0);

            rowStackEPBNummer.Children.Add(labelEPBNummer);
            rowStackEPBNummer.Children.Add(entryEPBNummer);

            // The general box holds exactly two rows, owner then EPB file number, in the order
            // they are added.
            projectInfoStack.Children.Add(rowStackProjectOwner);
            projectInfoStack.Children.Add(rowStackEPBNummer);

            // Second box, styled like the first, for the project's name, building type and
            // address.
            StackLayout projectInfoStack2 = new StackLayout
            {
                Margin = new Thickness(0, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = NornetixColor.LightGray,
                OutlineColor = NornetixColor.BorderGray,
                OutlineWidth = 1,
            };

            StackLayout rowStackProjectNaam = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            NornetixLabel labelProjectNaam = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportProjectInfo_Project, NornetixColor.TextGray);
            labelProjectNaam.VerticalTextAlignment = TextAlignment.Center;
            labelProjectNaam.Margin = new Thickness(0, 0);

            Entry entryProjectNaam = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text
            };
            entryProjectNaam.AdjustFontSize();
            entryProjectNaam.SetBinding(Entry.TextProperty, new Binding("Project", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            entryProjectNaam.Margin = new Thickness(0, 0);

            rowStackProjectNaam.Children.Add(labelProjectNaam);
            rowStackProjectNaam.Children.Add(entryProjectNaam);

            StackLayout rowStackGebouwType = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            NornetixLabel labelGebouwType = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportProjectInfo_BuildingType, NornetixColor.TextGray);
            labelGebouwType.VerticalTextAlignment = TextAlignment.Center;
            labelGebouwType.Margin = new Thickness(0, 0);

            Entry entryGebouwType = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text
            };
            entryGebouwType.AdjustFontSize();
            entryGebouwType.SetBinding(Entry.TextProperty, new Binding("BuildingType", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            entryGebouwType.Margin = new Thickness(0, 0);

            rowStackGebouwType.Children.Add(labelGebouwType);
            rowStackGebouwType.Children.Add(entryGebouwType);

            StackLayout rowStackProjectAdress = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            NornetixLabel labelProjectAdress = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportProjectInfo_Address, NornetixColor.TextGray);
            labelProjectAdress.VerticalTextAlignment = TextAlignment.Center;
            labelProjectAdress.Margin = new Thickness(0, 0);

            Entry entryProjectAdress = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text
            };
            entryProjectAdress.AdjustFontSize();
            // The address, postal code and city rows bind to the ProjectOwner-prefixed properties,
            // so this box edits those fields and not a separate project address.
            entryProjectAdress.SetBinding(Entry.TextProperty, new Binding("ProjectOwnerAddress", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            entryProjectAdress.Margin = new Thickness(0, 0);

            rowStackProjectAdress.Children.Add(labelProjectAdress);
            rowStackProjectAdress.Children.Add(entryProjectAdress);

            StackLayout rowStackZipcode = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            NornetixLabel labelZipcodeNr = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportProjectInfo_Postalcode, NornetixColor.TextGray);
            labelZipcodeNr.VerticalTextAlignment = TextAlignment.Center;
            labelZipcodeNr.Margin = new Thickness(0, 0);

            // Keyboard.Numeric only changes the on-screen keyboard. The bound property is still
            // the entry's text, and nothing here checks that the postal code is numeric.
            Entry entryZipcodeNr = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric
            };
            entryZipcodeNr.AdjustFontSize();
            entryZipcodeNr.SetBinding(Entry.TextProperty, new Binding("ProjectOwnerPostalcode", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            entryZipcodeNr.Margin = new Thickness(0, 0);
            // The width request of 20 is a requested size; FillAndExpand still lets the entry
            // widen into the space the label leaves.
            entryZipcodeNr.WidthRequest = 20;

            rowStackZipcode.Children.Add(labelZipcodeNr);
            rowStackZipcode.Children.Add(entryZipcodeNr);

            StackLayout rowStackProjectCity = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            NornetixLabel labelProjectCity = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportProjectInfo_City, NornetixColor.TextGray);
            labelProjectCity.VerticalTextAlignment = TextAlignment.Center;
            labelProjectCity.Margin = new Thickness(0, 0);

            Entry entryProjectCity = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text
            };
            entryProjectCity.AdjustFontSize();
            entryProjectCity.SetBinding(Entry.TextProperty, new Binding("ProjectOwnerCity", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            entryProjectCity.Margin = new Thickness(0, 0);

            rowStackProjectCity.Children.Add(labelProjectCity);
            rowStackProjectCity.Children.Add(entryProjectCity);

            // Five rows are added in visual order: project, building type, address, postal code,
            // city.
            projectInfoStack2.Children.Add(rowStackProjectNaam);
            projectInfoStack2.Children.Add(rowStackGebouwType);
            projectInfoStack2.Children.Add(rowStackProjectAdress);
            projectInfoStack2.Children.Add(rowStackZipcode);
            projectInfoStack2.Children.Add(rowStackProjectCity);


            // The ventilation box leaves Spacing at its default, unlike the other two boxes, so
            // its rows are spaced a little further apart.
            StackLayout typeVentilationStack = new StackLayout
            {
                Margin = new Thickness(0, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = NornetixColor.LightGray,
                OutlineColor = NornetixColor.BorderGray,
                OutlineWidth = 1,
            };

            // Uses ordinal equality with the empty string, so only an empty type is filled in; any
            // other value, including one the user typed, is kept.
            if (NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemType == "")
            {
                // The lazy pattern strips each tag on its own. For example, "<b>Box</b> A" becomes
                // "Box A" rather than losing everything from the first "<" to the last ">". This
                // runs before the binding below, so the entry shows the derived text the first
                // time it appears.
                NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemType = System.Text.RegularExpressions.Regex.Replace(NornetixService.Instance.NornetixJSON.BoxDescription, @"<.*?>", string.Empty);
            }

            StackLayout typeVentilationString = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            NornetixLabel typeVentilationLabel = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportTypeVentilationSystemLabel, NornetixColor.TextGray);
            typeVentilationLabel.VerticalTextAlignment = TextAlignment.Center;
            typeVentilationLabel.Margin = new Thickness(0, 0);

            // Despite its name, this entry edits VentilationSystemType, not the building type.
            Entry typeVentilationEntryTypeGebouw = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text
            };
            typeVentilationEntryTypeGebouw.AdjustFontSize();
            typeVentilationEntryTypeGebouw.SetBinding(Entry.TextProperty, new Binding("VentilationSystemType", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            typeVentilationEntryTypeGebouw.Margin = new Thickness(0, 0);
            typeVentilationEntryTypeGebouw.WidthRequest = 20;


            typeVentilationString.Children.Add(typeVentilationLabel);
            typeVentilationString.Children.Add(typeVentilationEntryTypeGebouw);

            StackLayout rowStackVentilationSystemEpbPoints = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            NornetixLabel labelVentilationSystemEpbPoints = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportTypeVentilationEpbPointsLabel, NornetixColor.TextGray);
            labelVentilationSystemEpbPoints.VerticalTextAlignment = TextAlignment.Center;
            labelVentilationSystemEpbPoints.Margin = new Thickness(0, 0);

            // The picker's items are strings, filled from the value list built below.
            Picker pickerVentilationSystemEpbPoints = new Picker
            {
                Title = "",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 40,
            };
            // Each null step falls back to an empty string: no Nodes list, no node numbered 1, or
            // a null swversion. An empty version matches none of the prefixes below, so the picker
            // then gets no items.
            var nodeVersion = NornetixService.Instance.NornetixJSON.Nodes?.Where((NodeInfo w) => w.node == 1)?.FirstOrDefault()?.swversion ?? string.Empty;
            List<double> values = new List<double>();
            // All the prefixes tested are five characters long and differ from one another, so at
            // most one of the three lists can apply to a given version.
            if (nodeVersion.StartsWith("14033") || nodeVersion.StartsWith("16056") || nodeVersion.StartsWith("13064"))
            {
                values.Add(0.38);
                values.Add(0.42);
                values.Add(0.48);
                values.Add(0.53);
                values.Add(0.56);
                values.Add(0.61);
                values.Add(0.65);
                values.Add(0.70);
                values.Add(0.81);
                values.Add(0.85);
                values.Add(0.87);
                values.Add(0.91);
                values.Add(0.93);
                values.Add(0.95);
                values.Add(1.0);
            }

            // Second option list, longer than the first and with its own values; the lists differ
            // in length, so the number of picker items depends on which prefix matched.
            if (nodeVersion.StartsWith("16010") || nodeVersion.StartsWith("16013") || nodeVersion.StartsWith("12038"))
            {
                values.Add(0.35);
                values.Add(0.38);
                values.Add(0.43);
                values.Add(0.47);
                values.Add(0.48);
                values.Add(0.50);
                values.Add(0.51);
                values.Add(0.55);
                values.Add(0.56);
                values.Add(0.60);
                values.Add(0.61);
                values.Add(0.65);
                values.Add(0.66);
                values.Add(0.75);
                values.Add(0.79);
                values.Add(0.81);
                values.Add(0.85);
                values.Add(0.90);
            }

            // A single prefix selects the third list. Any version that matches none of the
            // prefixes leaves values empty.
            if (nodeVersion.StartsWith("16023"))
            {
                values.Add(0.45);
                values.Add(0.48);
                values.Add(0.49);
                values.Add(0.53);
                values.Add(0.56);
                values.Add(0.61);
                values.Add(0.65);
                values.Add(0.70);
                values.Add(0.81);
                values.Add(0.87);
                values.Add(0.95);
                values.Add(1.0);

            }


            foreach (double val in values)
            {
                // The format gives two decimals, so 0.5 would show as "0.50", and 1.0 shows as
                // "1.00". The separator follows the current culture: 0.38 gives "0.38" or "0,38"
                // depending on the device, which also decides which stored strings can match an
                // item.
                pickerVentilationSystemEpbPoints.Items.Add(val.ToString("0.00"));
            }
            // The binding is set once the items are in, as each added item resets the selection
            // and would clear the stored value. SelectedItem binds to the item text, not to a
            // number. A stored value shows as selected only when it equals one of the strings
            // added above, character for character.
            pickerVentilationSystemEpbPoints.SetBinding(Picker.SelectedItemProperty, new Binding("VentilationSystemFreducHeat", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));

            rowStackVentilationSystemEpbPoints.Children.Add(labelVentilationSystemEpbPoints);
            rowStackVentilationSystemEpbPoints.Children.Add(pickerVentilationSystemEpbPoints);

            // The two switch rows wrap their label in an inner horizontal stack set to
            // FillAndExpand. That stack takes the free width, so the switch, set to EndAndExpand,
            // sits at the row's right edge.
            StackLayout rowStackExecutionQuality1ControllableExhaust = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            NornetixLabel labelAdjustingControllableExhaustVents = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportQualityExecution_AdjustingControllableExhaustVents, NornetixColor.TextGray);
            labelAdjustingControllableExhaustVents.VerticalTextAlignment = TextAlignment.Center;
            labelAdjustingControllableExhaustVents.Margin = new Thickness(0, 0);

            Xamarin.Forms.Switch switchAdjustingControllableExhaustVents = new Xamarin.Forms.Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // IsToggled binds to a bool property, so the switch shows the stored state at build
            // time and writes each change back.
            switchAdjustingControllableExhaustVents.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, new Binding("VentilationSystemExecutionQuality1", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            // The vertical margin of 10 gives the switch rows more height than the entry rows.
            switchAdjustingControllableExhaustVents.Margin = new Thickness(0, 10);
            StackLayout rowStackAdjustingControllableExhaustVents = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            rowStackAdjustingControllableExhaustVents.Children.Add(labelAdjustingControllableExhaustVents);

            rowStackExecutionQuality1ControllableExhaust.Children.Add(rowStackAdjustingControllableExhaustVents);
            rowStackExecutionQuality1ControllableExhaust.Children.Add(switchAdjustingControllableExhaustVents);

            StackLayout rowStackExecutionQuality2 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5)
            };

            NornetixLabel labelInsuredDuctAirtightness = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportQualityExecution_InsuredDuctAirtightness, NornetixColor.TextGray);
            labelInsuredDuctAirtightness.VerticalTextAlignment = TextAlignment.Center;
            labelInsuredDuctAirtightness.Margin = new Thickness(0, 0);

            Xamarin.Forms.Switch switchInsuredDuctAirtightness = new Xamarin.Forms.Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // This switch drives the two leak rows below: its stored value decides their initial
            // visibility, and its Toggled handler adds or removes them afterwards.
            switchInsuredDuctAirtightness.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, new Binding("VentilationSystemExecutionQuality2", BindingMode.TwoWay, null, null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            switchInsuredDuctAirtightness.Margin = new Thickness(0, 10);

            StackLayout rowStackInsuredDuctAirtightness = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            rowStackInsuredDuctAirtightness.Children.Add(labelInsuredDuctAirtightness);

            rowStackExecutionQuality2.Children.Add(rowStackInsuredDuctAirtightness);
            rowStackExecutionQuality2.Children.Add(switchInsuredDuctAirtightness);

            StackLayout rowStackExecutionQuality2LeakExhaust = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5),
            };

            NornetixLabel labelExecutionQuality2LeakExhaust = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportQualityExecution_2LeakExhaust, NornetixColor.TextGray);
            labelExecutionQuality2LeakExhaust.VerticalTextAlignment = TextAlignment.Center;
            labelExecutionQuality2LeakExhaust.Margin = new Thickness(0, 0);

            // Both leak fields use a numeric keyboard and a fixed width request of 40.
            Entry entryExecutionQuality2LeakExhaust = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric,
                WidthRequest = 40
            };
            entryExecutionQuality2LeakExhaust.AdjustFontSize();
            // The entry text and the stored value pass through IntToStringConverter in both
            // directions, so whatever the converter does with empty or non-numeric text decides
            // what reaches the model.
            entryExecutionQuality2LeakExhaust.SetBinding(Entry.TextProperty, new Binding("VentilationSystemExecutionQuality2LeakExhaust", BindingMode.TwoWay, new ZalleDex.Converters.IntToStringConverter(), null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            entryExecutionQuality2LeakExhaust.Margin = new Thickness(0, 0);

            rowStackExecutionQuality2LeakExhaust.Children.Add(labelExecutionQuality2LeakExhaust);
            rowStackExecutionQuality2LeakExhaust.Children.Add(entryExecutionQuality2LeakExhaust);

            StackLayout rowStackExecutionQuality2LeakSupply = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 5, 5),
            };

            NornetixLabel labelExecutionQuality2LeakSupply = Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportQualityExecution_2LeakSupply, NornetixColor.TextGray);
            labelExecutionQuality2LeakSupply.VerticalTextAlignment = TextAlignment.Center;
            labelExecutionQuality2LeakSupply.Margin = new Thickness(0, 0);

            Entry entryExecutionQuality2LeakSupply = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric,
                WidthRequest = 40
            };
            entryExecutionQuality2LeakSupply.AdjustFontSize();
            entryExecutionQuality2LeakSupply.SetBinding(Entry.TextProperty, new Binding("VentilationSystemExecutionQuality2LeakSupply", BindingMode.TwoWay, new ZalleDex.Converters.IntToStringConverter(), null, null, NornetixService.Instance.NornetixJSON.ProjectInformation));
            entryExecutionQuality2LeakSupply.Margin = new Thickness(0, 0);

            rowStackExecutionQuality2LeakSupply.Children.Add(labelExecutionQuality2LeakSupply);
            rowStackExecutionQuality2LeakSupply.Children.Add(entryExecutionQuality2LeakSupply);

            // The type row is always shown. All other ventilation rows are added only when the
            // service reports Belgium as the country.
            typeVentilationStack.Children.Add(typeVentilationString);
            if (NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.Belgium)
            {
                // For Belgium, the order is: EPB picker, controllable-exhaust switch,
                // duct-airtightness switch, then any leak rows. This keeps the leak rows last,
                // which the Toggled handler relies on when it re-adds them at the end.
                typeVentilationStack.Children.Add(rowStackVentilationSystemEpbPoints);
                typeVentilationStack.Children.Add(rowStackExecutionQuality1ControllableExhaust);

                typeVentilationStack.Children.Add(rowStackExecutionQuality2);
                // Initial visibility of the leak rows is read from the stored bool at build time.
                // For example, true with IsEnergy false shows only the exhaust row; true with
                // IsEnergy true shows supply then exhaust.
                if (NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality2)
                {
                    // The supply leak row is only ever added when IsEnergy is true.
                    if (NornetixService.Instance.IsEnergy)
                    {
                        typeVentilationStack.Children.Add(rowStackExecutionQuality2LeakSupply);
                    }
                    typeVentilationStack.Children.Add(rowStackExecutionQuality2LeakExhaust);
                }
            }



            // The handler is attached in every country, but it reads the stored
            // VentilationSystemExecutionQuality2 value rather than the event's value. The Contains
            // checks keep it from adding a row twice or removing one that is not present, so
            // repeated toggles in the same direction change nothing.
            switchInsuredDuctAirtightness.Toggled += (object e, ToggledEventArgs y) =>
            {
                if (NornetixService.Instance.NornetixJSON.ProjectInformation.VentilationSystemExecutionQuality2)
                {
                    // Rows are appended at the end of the box, supply before exhaust, which
                    // restores the same order the build step uses.
                    if (NornetixService.Instance.IsEnergy && (!typeVentilationStack.Children.Contains(rowStackExecutionQuality2LeakSupply)))
                    {
                        typeVentilationStack.Children.Add(rowStackExecutionQuality2LeakSupply);
                    }
                    if (!typeVentilationStack.Children.Contains(rowStackExecutionQuality2LeakExhaust))
                    {
                        typeVentilationStack.Children.Add(rowStackExecutionQuality2LeakExhaust);
                    }
                }
                else
                {
                    // The IsEnergy test mirrors the add side: when IsEnergy is false, the supply
                    // row was never added, so only the exhaust row is removed.
                    if (NornetixService.Instance.IsEnergy && typeVentilationStack.Children.Contains(rowStackExecutionQuality2LeakSupply))
                    {
                        typeVentilationStack.Children.Remove(rowStackExecutionQuality2LeakSupply);
                    }
                    if (typeVentilationStack.Children.Contains(rowStackExecutionQuality2LeakExhaust))
                    {
                        typeVentilationStack.Children.Remove(rowStackExecutionQuality2LeakExhaust);
                    }
                }
            };

            // Headings and boxes are added in pairs, so the final order is: general heading and
            // box, project heading and box, ventilation heading and box. The headings use the same
            // label helper, in black, with the extra style and size arguments.
            Children.Add(Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportProjectInfo_GeneralTitle, NornetixColor.Black, FontAttributes.None, 19));
            Children.Add(projectInfoStack);
            Children.Add(Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportProjectInfo_ProjectInformationTitle, NornetixColor.Black, FontAttributes.None, 19));
            Children.Add(projectInfoStack2);
            Children.Add(Helpers.Controls.CreateHtmlLabel(ZalleDex.Resources.AppResources.PDFReportProjectInfo_VentilationSystemTitle, NornetixColor.Black, FontAttributes.None, 19));
            Children.Add(typeVentilationStack);
        }

    }
}
