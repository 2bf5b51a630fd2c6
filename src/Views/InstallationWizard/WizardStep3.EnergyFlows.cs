/*
 * Builds the energy-mode flow step of the installation wizard and starts the pressure calibration
 * sub-steps that follow it. The flow grid shows one header row per zone with its icon, name and
 * total flow, and under it one editable row per vent where the installer types a desired flow.
 * Vent edits go straight into each zone's ExhaustVents objects through two-way bindings. The
 * TextChanged handler re-sums them into ZoneFlow and colours the zone red above ZoneMaxFlow, and
 * UpdateNextButtons disables the next buttons while any zone is over. Adding or removing a vent
 * changes the list and redraws the whole step. The calibration methods check the box connection,
 * take a fan speed from the box's Energy config, in some branches save a calibration sub-state,
 * and on no connection show an alert and go back to the flow step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalleDex.Controls;
using ZalleDex.Controls.Badge;
using ZalleDex.Controls.CustomLabel;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Controls.WizardContentPage;
using ZalleDex.Converters;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.Service;
using ZalleDex.Triggers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace ZalleDex.Views.InstallationWizard
{
    public partial class WizardStep3 : WizardContentPage
    {
        /// <summary>
        /// Rebuilds the whole step from the current ZoneList on every call. The badge taps call it
        /// again after changing a vent list, so all controls and handlers are recreated from the
        /// model rather than patched in place.
        /// </summary>
        void RenderSetFlowZonesEnergy()
        {
            // Clearing first is what lets this method be re-entered from a badge tap without
            // stacking duplicate titles, grids or buttons.
            wizardLayout.ClearContent();
			
			// Only a Dutch two-zone box gets the second next button, and both buttons are wired to
			// btnNext_Tapped. The same test is repeated at the end of the method to decide which
			// buttons are placed.
			if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands){
                btnNext.Text = AppResources.WizardStep3CExhaustButtonNextZone1;
                // A new button instance is created on each render, so its Tapped handler is
                // attached once to the new button rather than added again to an old one.
                btnNextEnergyZone2 = Helpers.Controls.CreateButton(AppResources.WizardStep3CExhaustButtonNextZone2, NornetixColor.White, FontAttributes.Bold, 19, NornetixColor.Green, new Thickness(0, 0, 0, 0));
                btnNextEnergyZone2.VerticalOptions = LayoutOptions.End;
                btnNextEnergyZone2.Tapped += btnNext_Tapped;
            }else {
                btnNext.Text = AppResources.WizardStep3CExhaustButtonNext;
            }
            Label lbTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CTitleEnergy, NornetixColor.Black, FontAttributes.Bold, 19);
            NornetixLabel lbSubtitle = new NornetixLabel()
            {
                TextColor = NornetixColor.TextGray,
                Text = AppResources.WizardStep3CExhaustSubTitleEnergy,
                FontSize = 16
            };
            lbSubtitle.AdjustFontSize();

            wizardLayout.AddElement(lbTitle);
            wizardLayout.AddElement(lbSubtitle);

            Grid gridZones = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            gridZones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridZones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            // The third column sizes to its content (the flow total or the entry plus badge), and
            // the image and name columns share the remaining width 1:6.
            gridZones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Auto) });

            // One counter is used for both zone header rows and vent rows, so each zone's vent
            // rows sit directly beneath its header, followed by the next zone's header.
            int rowNumberZones = 0;

            foreach (ZoneCalibration zone in ZoneList)
            {
                // Holds the grey entry frames of this zone's vents, so any vent's TextChanged
                // handler and the check after the vent loop can recolour them together. A new list
                // per zone keeps one zone's red state from spreading to another.
                List<StackLayout> contextBackgroundColor = new List<StackLayout>();

                Image zoneImage = new Image()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 30,
                    WidthRequest = 30,
                };
                // The binding source is the zone object itself, so the icon is read through its
                // NodeInfo.NodeImageInfo.Icon path.
                zoneImage.SetBinding(Image.SourceProperty, new Binding("NodeInfo.NodeImageInfo.Icon", BindingMode.Default, null, null, null, zone));

                Forms9Patch.Label zoneLabel = new Forms9Patch.Label()
                {
                    FontSize = 19,
                };
                zoneLabel.AdjustFontSize();
                zoneLabel.HorizontalTextAlignment = TextAlignment.Start;
                zoneLabel.TextColor = NornetixColor.Black;
                zoneLabel.VerticalOptions = LayoutOptions.Center;
                zoneLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                zoneLabel.Fit = Forms9Patch.LabelFit.Width;

                zoneLabel.Lines = 1;
                // In single-zone mode the label is only the localized ETA name for zone 1, and the
                // SUP name for every other zone. In two-zone mode it becomes a name followed by a
                // tag in parentheses.
                if(!NornetixService.Instance.IsEnergyTwoZone){

                   if (zone.ZoneID == 1) {
                       zoneLabel.HtmlText += AppResources.WizardStep3CEtaNameEnergy;
                   } else {
                       zoneLabel.HtmlText += AppResources.WizardStep3CSupNameEnergy;
                   }

                }else{
					string zoneTXT = "";
                    // Maps the zone ID to its tag. For example, zone 67 with an empty ZoneName
                    // shows the node's official name followed by " (SUP1)". An ID not listed keeps
                    // the empty tag and shows as "name ()".
                    switch (zone.ZoneID)
                    {
                        case -1: zoneTXT = "SUP"; break;
                        case 67: zoneTXT = "SUP1"; break;
                        case 68: zoneTXT = "SUP2"; break;
                        case 1: zoneTXT = "ETA"; break;
						default: break;
                    }
                    // Name precedence runs in three steps. The official name from the node image
                    // info is the default. A non-empty ZoneName replaces it. Zones 1 and -1 are
                    // then always given the localized ETA and SUP names. The ?. only guards
                    // NodeImageInfo; NodeInfo is read directly.
                    string zoneName = zone.NodeInfo.NodeImageInfo?.OfficialName;
                    if (zone.ZoneName != "")
                    {
                        zoneName = zone.ZoneName;
                    }
                    if (zone.ZoneID == 1)
                    {
                        zoneName = AppResources.WizardStep3CEtaNameEnergy;
                    }
                    else if (zone.ZoneID == -1)
                    {
                        zoneName = AppResources.WizardStep3CSupNameEnergy;
                    }

                    zoneLabel.HtmlText += zoneName + " (" + zoneTXT + ")";
                    // Bold marks a zone that has a custom ZoneName. This also applies to zones 1
                    // and -1, even though their displayed text was replaced.
                    if (zone.ZoneName != ""){ zoneLabel.FontAttributes = FontAttributes.Bold; }
                }

                Label zoneTotalMeasurement = new Label
                {
                    TextColor = NornetixColor.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                // Shows the zone's ZoneFlow through the WizardStepFlowMeasureFormat string format.
                // The TextChanged handler below writes each new sum into ZoneFlow and recolours
                // this label separately.
                zoneTotalMeasurement.SetBinding(Label.TextProperty, new Binding("ZoneFlow", BindingMode.Default, null, null, AppResources.WizardStepFlowMeasureFormat, zone));
                zoneTotalMeasurement.FontSize = 19;
                zoneTotalMeasurement.AdjustFontSize();

                gridZones.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                gridZones.Children.Add(zoneImage, 0, rowNumberZones);
                gridZones.Children.Add(zoneLabel, 1, rowNumberZones);
                gridZones.Children.Add(zoneTotalMeasurement, 2, rowNumberZones);
                rowNumberZones++;
                // A zone with no vents is given one default vent with ID 1 that carries the zone's
                // current flow. That gives every zone at least one row and keeps the Last() call
                // below from throwing. Zone 1 uses the exhaust name prefix and every other zone
                // uses the inlet prefix. This changes the model, so the default vent persists
                // across re-renders.
                if (zone.ExhaustVents == null || !zone.ExhaustVents.Any())
                {
                    if(zone.ZoneID == 1){
                        zone.ExhaustVents = new List<Service.BusinessObjects.NodeExhaustVent> { new ZalleDex.Service.BusinessObjects.NodeExhaustVent { ExhaustVentID = 1, Name = AppResources.WizardStep3CExhaustName + " 1", ValueDesired = zone.ZoneFlow } };
                    }else{
						zone.ExhaustVents = new List<Service.BusinessObjects.NodeExhaustVent> { new ZalleDex.Service.BusinessObjects.NodeExhaustVent { ExhaustVentID = 1, Name = AppResources.WizardStep3CInletName + " 1", ValueDesired = zone.ZoneFlow } };
                    }

                }

                // Captured once per render. Only this vent gets the green "+" badge and every
                // other vent gets a red "-". Since the last vent can never be removed from its own
                // row, a zone cannot drop below one vent through the badges.
                Service.BusinessObjects.NodeExhaustVent lastExhaustVent = zone.ExhaustVents.Last();
                foreach (Service.BusinessObjects.NodeExhaustVent exhaustVent in zone.ExhaustVents)
                {
                    RowDefinition rowExhaustVent = new RowDefinition { Height = GridLength.Star };
                    gridZones.RowDefinitions.Add(rowExhaustVent);

                    EditableLabel zoneName = new EditableLabel
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        IconPosition = IconPosition.EditLeft,
                    };
                    // The chained assignment gives both the edit entry and the display label a
                    // font size of 16.
                    zoneName.txtDescription.FontSize = zoneName.lbDescription.FontSize = 16;
                    zoneName.txtDescription.FontAttributes = FontAttributes.None;
                    // The entry and the label are both bound to the vent's Name, so a rename is
                    // stored on the model object and reappears after a re-render.
                    zoneName.txtDescription.SetBinding(Entry.TextProperty, new Binding("Name", BindingMode.TwoWay, null, null, null, exhaustVent));
                    zoneName.txtDescription.HorizontalOptions = LayoutOptions.StartAndExpand;
                    zoneName.txtDescription.AdjustFontSize();
                    // Removes any behaviors already on the editable label's entry, leaving it as
                    // free text.
                    zoneName.txtDescription.Behaviors.Clear();
                    
                    zoneName.lbDescription.SetBinding(Forms9Patch.Label.HtmlTextProperty, new Binding("Name", BindingMode.TwoWay, null, null, null, exhaustVent));
                    zoneName.lbDescription.FontAttributes = FontAttributes.None;
                    zoneName.lbDescription.VerticalTextAlignment = TextAlignment.Center;
                    zoneName.lbDescription.HorizontalOptions = LayoutOptions.StartAndExpand;
                    zoneName.lbDescription.AdjustFontSize();

                    StackLayout textLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.End
                    };
                    StackLayout entryContextLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Spacing = 0,
                        Padding = 1,
                        Margin = new Thickness(0, 0, 5, 0),
                        BackgroundColor = NornetixColor.BorderGray,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                    };
                    // Registers this vent's frame in the zone-wide list. Handlers only run after
                    // rendering, so by then the list holds the frames of all the zone's vents,
                    // including those created after this one.
                    contextBackgroundColor.Add(entryContextLayout);
                    Entry zoneTotalFlow = new Entry
                    {
                        BackgroundColor = NornetixColor.BorderGray,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        TextColor = NornetixColor.Black,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 14,
                        Keyboard = Keyboard.Numeric,
                        MinimumWidthRequest = 45,
                        WidthRequest = 45
                    };
                    zoneTotalFlow.AdjustFontSize();

                    #region Triggers

                    zoneTotalFlow.Triggers.Add(OnlyNumbersTrigger.GetTextChangedEvenTrigger());
                    // ValueDesired is bound two-way through IntToStringConverter, so typing in the
                    // entry updates the vent model that the sums below read.
                    zoneTotalFlow.SetBinding(Entry.TextProperty, new Binding("ValueDesired", BindingMode.TwoWay, new IntToStringConverter(), null, null, exhaustVent));
                    // Ignores empty or non-integer text, then re-sums every vent of the zone,
                    // writes the sum to ZoneFlow and re-evaluates the buttons.
                    zoneTotalFlow.TextChanged += (s, e) =>
                    {
                        int result;
                        if (string.IsNullOrWhiteSpace(e.NewTextValue) || !int.TryParse(e.NewTextValue, out result))
                            return;

                        // int.Parse cannot fail here because TryParse just succeeded. A single
                        // value above the zone maximum is put back to its previous text. Execution
                        // still continues to the sum below.
                        if (int.Parse(e.NewTextValue) > zone.ZoneMaxFlow)
                            (s as Entry).Text = e.OldTextValue;

                        // The sum covers every vent of the zone, not just this entry. For example,
                        // with ZoneMaxFlow 150 and vents at 60 and 100, the sum is 160.
                        int suma = zone.ExhaustVents.Sum((v) => v.ValueDesired);
                        // Both branches store the sum and refresh the buttons; they differ only in
                        // colour. A sum above the maximum turns the zone's frames and total red,
                        // while a sum equal to the maximum still counts as valid, matching the <=
                        // in UpdateNextButtons.
                        if (suma > zone.ZoneMaxFlow)
                        {
                            zone.ZoneFlow = suma;
                            UpdateNextButtons();
                            foreach(StackLayout item in contextBackgroundColor){
                                item.BackgroundColor = NornetixColor.Red;
                            } 
                            zoneTotalMeasurement.TextColor = NornetixColor.Red;
                        }
                        else
                        {
                            zone.ZoneFlow = suma;
                            UpdateNextButtons();
                            foreach(StackLayout item in contextBackgroundColor){  
                                item.BackgroundColor = NornetixColor.BorderGray;
                            } 
                            zoneTotalMeasurement.TextColor = NornetixColor.Black;
                        }
                    };


                    // On leaving the field, the value is snapped to the nearest multiple of 5. For
                    // example, 42 gives 42/5.0 = 8.4, which rounds to 8 and becomes 40, while 43
                    // gives 8.6, which becomes 45. An integer divided by 5 never lands exactly on
                    // .5, so no tie rule comes into play. Writing Text fires TextChanged again, so
                    // the zone sum is updated.
                    zoneTotalFlow.Unfocused += (s, e) =>
                    {
                        var entry = s as Entry;
                        var newValue = entry.Text;

                        if (string.IsNullOrWhiteSpace(newValue))
                            return;

                        var result = int.Parse(newValue);
                        entry.Text = (5 * (int)Math.Round(result / 5.0)).ToString();
                    };

                    #endregion

                    #region Labels

                    // The unit caption sits under the entry inside the same frame. It shares the
                    // frame's grey background but is not in the recoloured list, so it stays grey
                    // when the frame turns red.
                    Label lbMeasureExhaust = new Label
                    {
                        FontSize = (Device.RuntimePlatform == Device.iOS) ? 8 : 10,
                        Text = AppResources.WizardStepFlowMeasure,
                        TextColor = NornetixColor.Black,
                        BackgroundColor = NornetixColor.BorderGray,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    lbMeasureExhaust.AdjustFontSize();

                    #endregion

                    #region Badge

                    // Fixed when the row is built. The tap handler below uses this captured value
                    // rather than rechecking which vent is last at tap time.
                    bool isLast = lastExhaustVent.Equals(exhaustVent);

                    Badge bExhaust = Helpers.Controls.CreateBadge(30, isLast ? 20 : 24,
                        isLast ? "+" : "-",
                        isLast ? NornetixColor.Green : NornetixColor.Red,
                        LayoutOptions.CenterAndExpand);

                    // "+" appends a vent whose ID and name number are the last vent's ID plus one.
                    // For example, vents 1, 2 and 3 with vent 2 removed give a new vent 4, so IDs
                    // need not stay contiguous. "-" removes this vent and recomputes ZoneFlow from
                    // the remaining ones. The "+" branch leaves ZoneFlow unchanged.
                    bExhaust.Tapped = (s, e) =>
                    {
                        if (isLast)
                        {
                            if(zone.ZoneID == 1){
                                zone.ExhaustVents.Add(new Service.BusinessObjects.NodeExhaustVent() { ExhaustVentID = lastExhaustVent.ExhaustVentID + 1, Name = AppResources.WizardStep3CExhaustName + " " + (lastExhaustVent.ExhaustVentID + 1).ToString() });
                            }else{
								zone.ExhaustVents.Add(new Service.BusinessObjects.NodeExhaustVent() { ExhaustVentID = lastExhaustVent.ExhaustVentID + 1, Name = AppResources.WizardStep3CInletName + " " + (lastExhaustVent.ExhaustVentID + 1).ToString() });
                            }

                        }
                        else
                        {
                            zone.ExhaustVents.Remove(exhaustVent);
                            zone.ZoneFlow = zone.ExhaustVents.Sum((v) => v.ValueDesired);
                        }

                        // Redraws every zone so the badges and row count match the changed list.
                        // The rebuilt entries read their values back from the vent models.
                        RenderSetFlowZonesEnergy();
                    };

                    bExhaust.WidthRequest = 30;
                    bExhaust.MinimumWidthRequest = 30;
                    #endregion

                    #region Icon Expand

                    var exhaustBubbleImage = new Image()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start
                    };
                    exhaustBubbleImage.HeightRequest = 25;
                    exhaustBubbleImage.WidthRequest = 25;
                    exhaustBubbleImage.Source = "Installation_Wizard_Exhaust_Vent.png";
                    exhaustBubbleImage.Margin = new Thickness(10, 0, 0, 0);

                    #endregion

                    entryContextLayout.Children.Add(zoneTotalFlow);
                    entryContextLayout.Children.Add(lbMeasureExhaust);

                    textLayout.Children.Add(entryContextLayout);
                    textLayout.Children.Add(bExhaust);

                    gridZones.Children.Add(exhaustBubbleImage, 0, rowNumberZones);
                    gridZones.Children.Add(zoneName, 1, rowNumberZones);
                    gridZones.Children.Add(textLayout, 2, rowNumberZones);
                    rowNumberZones++;
                }

                // Checked after all vent rows are built so that a zone already over its maximum
                // from earlier edits opens in red. The TextChanged handlers only react to new
                // typing.
                if (zone.ExhaustVents.Sum((v) => v.ValueDesired) > zone.ZoneMaxFlow)
                {
                    foreach (StackLayout item in contextBackgroundColor)
                    {
                        item.BackgroundColor = NornetixColor.Red;
                    }
                    zoneTotalMeasurement.TextColor = NornetixColor.Red;
                }
            }

            wizardLayout.AddElement(gridZones);
            // Sets the button state once for all zones after the grid is built. The per-entry
            // handlers keep it current afterwards.
            UpdateNextButtons();

            // Uses the same test as the top of the method, so the second button is placed only in
            // the case where it was just created.
            if(NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands){
                wizardLayout.AddElement(btnNext);
                wizardLayout.AddElement(btnNextEnergyZone2);
            } else {
                wizardLayout.AddElement(btnNext);
            }
        }

        private void UpdateNextButtons()
        {
            // A zone counts as invalid only when its vents' desired flows add up to more than
            // ZoneMaxFlow. A null vent list counts as valid. For example, with maximums of 150 and
            // sums of 150 and 90 the buttons are enabled; a sum of 151 disables them.
            bool valid = ZoneList.All(z => z.ExhaustVents == null || z.ExhaustVents.Sum((v) => v.ValueDesired) <= z.ZoneMaxFlow);
            btnNext.IsEnabled = valid;
            // The second button exists only after a Dutch two-zone render, so other setups skip
            // it.
            if (btnNextEnergyZone2 != null)
                btnNextEnergyZone2.IsEnabled = valid;
        }

        /// <summary>
        /// Zone 1 supply step C. A Dutch two-zone box uses CalibPinMaxZone1 and saves CalibSubState
        /// 1 before rendering. Every other connected setup uses CalibPinMax. Every connected path
        /// renders the sup1 calibration.
        /// </summary>
        async void StepCEnergy_PressureZone1()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.C;
            wizardLayout.HideBottom = true;
            
            if (await NornetixService.Instance.IsBoxConnected(null))
            {
                if (NornetixService.Instance.IsEnergyTwoZone)
                {
					if (NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands){
                        FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Val;
                        NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibSubState.Val = 1;
                        // Awaiting the save makes the sub-state parameter go out before the
                        // calibration view is drawn.
                        await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibSubState);
                    }else { 
                        FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val; 
                    }
                    await RenderPressureZonesEnergyCalib(EnergyCalibType.sup1);
                }
                else
                {
                    FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val;
                    await RenderPressureZonesEnergyCalib(EnergyCalibType.sup1);
                }
            }
            else
            {
                // Runs on the main thread. Once the alert has been awaited, the wizard returns to
                // the flow-setting step.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowBoxConnectionAlert();
                    StepBEnergy_SetFlow();
                });
            }
        }

        /// <summary>
        /// Zone 2 counterpart of step C. A Dutch two-zone box uses CalibPinMaxZone2 and sub-state
        /// 2, other connected setups use CalibPinMax, and every connected path renders the sup2
        /// calibration.
        /// </summary>
        async void StepCEnergy_PressureZone2()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.C;
            wizardLayout.HideBottom = true;

            if (await NornetixService.Instance.IsBoxConnected(null))
            {
                if (NornetixService.Instance.IsEnergyTwoZone)
                {
					if (NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands){
                        FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone2.Val;
                        NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibSubState.Val = 2;
                        await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibSubState);
                    } else { 
                        FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val; 
                    }
                    await RenderPressureZonesEnergyCalib(EnergyCalibType.sup2);
                }
                else
                {
                    FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val;
                    await RenderPressureZonesEnergyCalib(EnergyCalibType.sup2);
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowBoxConnectionAlert();
                    StepBEnergy_SetFlow();
                });
            }
        }

        /// <summary>
        /// Step D for zone 2 depends on HasValves instead of the two-zone flag. When the box is
        /// connected but has no valves, only the badge and bottom bar change and no calibration
        /// view is rendered.
        /// </summary>
        async void StepDEnergy_PressureZone2()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.D;
            wizardLayout.HideBottom = true;

            if (await NornetixService.Instance.IsBoxConnected(null))
            {
                if (NornetixService.Instance.HasValves)
                {
					if (NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands){
                        FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone2.Val;
                        NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibSubState.Val = 2;
                        await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibSubState);
                    } else { 
                        FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val; 
                    }
                    await RenderPressureZonesEnergyCalib(EnergyCalibType.sup2);
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowBoxConnectionAlert();
                    StepBEnergy_SetFlow();
                });
            }
        }

        /// <summary>
        /// Zone 1 counterpart of step D, setting sub-state 1 and rendering sup1 on a Dutch valve
        /// setup. It uses the three-argument connection check, unlike the zone 2 variant.
        /// </summary>
        async void StepDEnergy_PressureZone1()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.D;
            wizardLayout.HideBottom = true;

            if (await NornetixService.Instance.IsBoxConnected(null, "", false))
            {
                if (NornetixService.Instance.HasValves)
                {
					if (NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands){
                        FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Val;
                        NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibSubState.Val = 1;
                        await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibSubState);
                    } else { 
                        FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val; 
                    }
                    await RenderPressureZonesEnergyCalib(EnergyCalibType.sup1);
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowBoxConnectionAlert();
                    StepBEnergy_SetFlow();
                });
            }
        }


        /// <summary>
        /// The exhaust step has no country or zone split. Both branches pick CalibPoutMax and
        /// render the eha calibration, and no sub-state is saved.
        /// </summary>
        async void StepDEnergy_PressureExhaust()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.D;
            wizardLayout.HideBottom = true;

            if (await NornetixService.Instance.IsBoxConnected(null, "", false))
            {
                if (NornetixService.Instance.HasValves)
                {
                    FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Val;
                    await RenderPressureZonesEnergyCalib(EnergyCalibType.eha);
                }
                else
                {
                    FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Val;
                    await RenderPressureZonesEnergyCalib(EnergyCalibType.eha);
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowBoxConnectionAlert();
                    StepBEnergy_SetFlow();
                });
            }
        }

    }
}
