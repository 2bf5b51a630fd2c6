/*
 * Builds the eco-mode exhaust flow step of the installation wizard and the two pressure
 * calibration steps that follow it. RenderSetFlowZonesEco rebuilds the whole wizard content from
 * ZoneList: each zone gets a header row with icon, name and total flow, then one row per exhaust
 * vent with an editable name, a numeric flow entry and a plus or minus badge. Vent flow edits are
 * summed into the zone's ZoneFlow and control btnNext, and adding or removing a vent changes
 * zone.ExhaustVents and re-renders the page from scratch. StepCEco_PressureZone1 and
 * StepDEco_PressureZone2 store a sub-state in the connected box's eco fan config, read the
 * matching maximum into FanSpeed and move on to RenderPressureZonesEcoCalib, returning to
 * StepBEco_SetFlow after an alert when the box is not connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using ZalleDex.Controls;
using ZalleDex.Controls.Badge;
using ZalleDex.Controls.CustomLabel;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Controls.WizardContentPage;
using ZalleDex.Converters;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.Triggers;

using Xamarin.Forms;

using ZalleDex.Resources;

namespace ZalleDex.Views.InstallationWizard
{
    public partial class WizardStep3 : WizardContentPage
    {
        #region Eco
        /// <summary>
        /// Badge taps call this method again, so each control, binding and event handler is created
        /// anew on every call and none survive from a previous render.
        /// </summary>
        void RenderSetFlowZonesEco()
        {
            // Clearing first matters because the method re-enters itself after each add or remove;
            // without it the previous grid and button would stay on the page above the new ones.
            wizardLayout.ClearContent();

            btnNext.Text = AppResources.WizardStep3CExhaustButtonNext;

            Label lbTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CTitleEnergy, NornetixColor.Black, FontAttributes.Bold, 19);

            NornetixLabel lbSubTitle2 = new NornetixLabel
            {
                TextColor = NornetixColor.TextGray,
                Text = AppResources.WizardStep3CExhaustSubTitleEnergy,
                FontSize = 16
            };
            lbSubTitle2.AdjustFontSize();

            wizardLayout.AddElement(lbTitle);
            wizardLayout.AddElement(lbSubTitle2);

            // Columns are icon at one star, name at six stars, and a third column that sizes to
            // its content for the zone total or the vent flow box.
            Grid toRender = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            toRender.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            toRender.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(6, GridUnitType.Star)
            });

            toRender.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(4, GridUnitType.Auto)
            });

            // Next free grid row, shared by all zones: each zone takes one header row plus one row
            // per vent, so zones with 2 and 1 vents use rows 0 (header), 1–2 (vents), 3 (header),
            // 4 (vent).
            int gridRowCount = 0;

            foreach (ZoneCalibration zone in ZoneList)
            {
                // Holds the flow boxes of this zone only, so a TextChanged handler on any of its
                // vents can recolor all of the zone's boxes together without touching other zones.
                List<StackLayout> contextBackgroundColor = new List<StackLayout>();

                Image zoneImage = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 30,
                    WidthRequest = 30
                };
                zoneImage.SetBinding(Image.SourceProperty, new Binding("NodeInfo.NodeImageInfo.Icon", source: zone));

                Forms9Patch.Label zoneName = new Forms9Patch.Label
                {
                    FontSize = 19
                };
                zoneName.AdjustFontSize();
                zoneName.HorizontalTextAlignment = TextAlignment.Start;
                zoneName.TextColor = NornetixColor.Black;
                zoneName.VerticalOptions = LayoutOptions.Center;
                zoneName.HorizontalOptions = LayoutOptions.FillAndExpand;
                zoneName.Fit = Forms9Patch.LabelFit.Width;
                zoneName.Lines = 1;

                string valueZone;

                valueZone = zone.NodeInfo.NodeImageInfo?.OfficialName;

                // A non-empty ZoneName is shown in bold; an empty one is replaced by the generic
                // energy name from resources in regular weight.
                if (zone.ZoneName != "")
                {
                    valueZone = zone.ZoneName;
                }
                else
                {
                    valueZone = AppResources.WizardStep3CEtaNameEnergy;
                }
                zoneName.HtmlText += valueZone;

                if (zone.ZoneName != "")
                {
                    zoneName.FontAttributes= FontAttributes.Bold;
                }

                Label zoneTotalMeasurement = new Label();
                zoneTotalMeasurement.TextColor = NornetixColor.Black;
                zoneTotalMeasurement.VerticalOptions = LayoutOptions.Center;
                zoneTotalMeasurement.HorizontalOptions = LayoutOptions.End;
                // Bound to ZoneFlow through the resource format string, so it shows the total that
                // the vent handlers below write back into ZoneFlow.
                zoneTotalMeasurement.SetBinding(Label.TextProperty, new Binding("ZoneFlow", BindingMode.Default, source: zone, stringFormat: AppResources.WizardStepFlowMeasureFormat));
                zoneTotalMeasurement.FontSize = 19;
                zoneTotalMeasurement.AdjustFontSize();

                toRender.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                toRender.Children.Add(zoneImage, 0, gridRowCount);
                toRender.Children.Add(zoneName, 1, gridRowCount);
                // The post-increment places this control in the current row and then moves
                // gridRowCount on to the first vent row.
                toRender.Children.Add(zoneTotalMeasurement, 2, gridRowCount++);

                // A zone without vents gets one default vent with ID 1 carrying the whole
                // ZoneFlow, so the vent sum starts equal to the zone total; this is written into
                // the zone model and so persists across re-renders.
                if (zone.ExhaustVents == null || !zone.ExhaustVents.Any())
                {
                    zone.ExhaustVents = new List<NodeExhaustVent>
                    {
                        new NodeExhaustVent { ExhaustVentID = 1, Name = AppResources.WizardStep3CExhaustName + " 1", ValueDesired = zone.ZoneFlow }
                    };
                }

                // Captured once before the loop: it decides which row gets the plus badge and is
                // the base for the next vent ID.
                NodeExhaustVent last = zone.ExhaustVents.Last();
                foreach (NodeExhaustVent exhaustVent in zone.ExhaustVents)
                {
                    RowDefinition spacer = new RowDefinition { Height = GridLength.Star };
                    toRender.RowDefinitions.Add(spacer);

                    EditableLabel exhaustVentName = new EditableLabel();
                    exhaustVentName.HorizontalOptions = LayoutOptions.FillAndExpand;
                    exhaustVentName.IconPosition = IconPosition.EditLeft;
                    exhaustVentName.txtDescription.FontSize = exhaustVentName.lbDescription.FontSize = 16;
                    exhaustVentName.txtDescription.FontAttributes = FontAttributes.None;
                    exhaustVentName.txtDescription.SetBinding(Entry.TextProperty, new Binding("Name", BindingMode.TwoWay, source: exhaustVent));
                    exhaustVentName.txtDescription.HorizontalOptions = LayoutOptions.StartAndExpand;
                    exhaustVentName.txtDescription.AdjustFontSize();
                    exhaustVentName.txtDescription.Behaviors.Clear();
                    exhaustVentName.lbDescription.SetBinding(Forms9Patch.Label.HtmlTextProperty, new Binding("Name", BindingMode.TwoWay, source: exhaustVent));
                    exhaustVentName.lbDescription.FontAttributes = FontAttributes.None;
                    exhaustVentName.lbDescription.VerticalTextAlignment = TextAlignment.Center;
                    exhaustVentName.lbDescription.HorizontalOptions = LayoutOptions.StartAndExpand;
                    exhaustVentName.lbDescription.AdjustFontSize();

                    StackLayout toDelete = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.End,
                        Spacing = 0
                    };

                    // Gray frame around the flow entry and its unit label; it is the element
                    // recolored red when the zone's total exceeds its maximum.
                    StackLayout box2 = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(1, 1),
                        Margin = new Thickness(0, 0, 5, 0),
                        Spacing = 0,
                        BackgroundColor = NornetixColor.BorderGray,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };

                    contextBackgroundColor.Add(box2);

                    Entry exFlow = new Entry
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = NornetixColor.BorderGray,
                        TextColor = NornetixColor.Black,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 14,
                        Keyboard = Keyboard.Numeric,
                        MinimumWidthRequest = 45,
                        WidthRequest = 45
                    };

                    exFlow.AdjustFontSize();
                    exFlow.Triggers.Add(OnlyNumbersTrigger.GetTextChangedEvenTrigger());
                    // Two-way binding through IntToStringConverter keeps the vent's integer
                    // ValueDesired in step with the entry text, and the handlers below read those
                    // model values.
                    exFlow.SetBinding(Entry.TextProperty, new Binding("ValueDesired", BindingMode.TwoWay, new IntToStringConverter(), source: exhaustVent));
                    // Blank or non-integer text is ignored; a single value above ZoneMaxFlow is
                    // reverted to the previous text, which raises TextChanged again with the old
                    // value.
                    exFlow.TextChanged += (s, e) =>
                    {
                        int test;
                        if (string.IsNullOrWhiteSpace(e.NewTextValue) || !int.TryParse(e.NewTextValue, out test))
                            return;
                        if (int.Parse(e.NewTextValue) > zone.ZoneMaxFlow)
                        {
                            (s as Entry).Text = e.OldTextValue;
                        }

                        // Total is taken from the model values of all vents in the zone; with a
                        // maximum of 100 and vents at 40 and 70 the sum is 110, so the branch
                        // below marks the zone red.
                        int zoneCalFlow = zone.ExhaustVents.Sum(v => v.ValueDesired);

                        // An over-maximum total is still stored in ZoneFlow so the header shows
                        // it, but Next is disabled. A valid edit re-enables Next only when every
                        // zone is within its maximum.
                        if (zoneCalFlow > zone.ZoneMaxFlow)
                        {
                            zone.ZoneFlow = zoneCalFlow;

                            // Next is switched off directly here, while re-enabling is left to
                            // UpdateNextButtons in the other branch.
                            btnNext.IsEnabled = false;
                            foreach (StackLayout item in contextBackgroundColor)
                            {
                                item.BackgroundColor = NornetixColor.Red;
                            }
                            zoneTotalMeasurement.TextColor = NornetixColor.Red;
                        }
                        else
                        {
                            zone.ZoneFlow = zoneCalFlow;
                            UpdateNextButtons();
                            foreach (StackLayout item in contextBackgroundColor)
                            {
                                item.BackgroundColor = NornetixColor.BorderGray;
                            }
                            zoneTotalMeasurement.TextColor = NornetixColor.Black;
                        }
                    };
                    // On leaving the field the value is rounded to the nearest multiple of 5: 62
                    // gives 12.4, rounded to 12, shown as 60; 63 gives 12.6, shown as 65. Setting
                    // Text raises TextChanged, so the rounded value is checked and summed again.
                    exFlow.Unfocused += (s, e) =>
                    {
                        Entry changent = s as Entry;
                        string val = changent.Text;
                        if (!string.IsNullOrWhiteSpace(val))
                        {
                            int valint = int.Parse(val);
                            changent.Text = (5 * Math.Round((valint / 5.0))).ToString();
                        }
                    };

                    Label lbUnit = new Label
                    {
                        FontSize = Device.RuntimePlatform == Device.iOS ? 8 : 10,
                        Text = AppResources.WizardStepFlowMeasure,
                        TextColor = NornetixColor.Black,
                        BackgroundColor = NornetixColor.BorderGray,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    lbUnit.AdjustFontSize();

                    // Only the final vent row gets a green plus badge; every other row gets a red
                    // minus badge, so the last remaining vent of a zone can never be removed from
                    // this page.
                    bool isLast = last.Equals(exhaustVent);
                    Badge add = Helpers.Controls.CreateBadge(30, isLast ? 20 : 24, isLast ? "+" : "-", isLast ? NornetixColor.Green : NornetixColor.Red, LayoutOptions.CenterAndExpand);
                    // Plus appends a vent whose ID is one above the last vent's ID, so with IDs 1
                    // and 3 the new vent gets ID 4 and its name ends in 4. Minus removes this vent
                    // and sets ZoneFlow again from the remaining vents. Either way the Next state
                    // is refreshed and the page is rebuilt.
                    add.Tapped = (s, e) =>
                    {
                        if (isLast)
                            zone.ExhaustVents.Add(new NodeExhaustVent
                            {
                                ExhaustVentID = last.ExhaustVentID + 1,
                                Name = AppResources.WizardStep3CExhaustName + " " + (last.ExhaustVentID + 1).ToString()
                            });
                        else
                        {
                            zone.ExhaustVents.Remove(exhaustVent);
                            zone.ZoneFlow = zone.ExhaustVents.Sum(v => v.ValueDesired);
                        }
                        UpdateNextButtons();
                        RenderSetFlowZonesEco();
                    };
                    add.WidthRequest = 30;
                    add.MinimumWidthRequest = 30;
                    Image imgExhaust = new Image
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start,  
                        HeightRequest = 25,
                        WidthRequest = 25,
                        Source = "Installation_Wizard_Exhaust_Vent.png",
                        Margin = new Thickness(10, 0, 0, 0)
                    };

                    box2.Children.Add(exFlow);
                    box2.Children.Add(lbUnit);

                    toDelete.Children.Add(box2);
                    toDelete.Children.Add(add);

                    toRender.Children.Add(imgExhaust, 0, gridRowCount);
                    toRender.Children.Add(exhaustVentName, 1, gridRowCount);
                    toRender.Children.Add(toDelete, 2, gridRowCount++);
                }
            }

            // The Next button is added after the grid, so it appears below the last zone.
            wizardLayout.AddElement(toRender);
            wizardLayout.AddElement(btnNext);
        }

        /// <summary>
        /// Pressure calibration for zone 1, shown under badge C with the bottom area hidden.
        /// </summary>
        async void StepCEco_PressureZone1()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.C;
            wizardLayout.HideBottom = true;

            // Every config change below needs the box, so connectivity is checked before anything
            // is written.
            if (await NornetixService.Instance.IsBoxConnected())
            {
                // Sub-state 1 is set and only that parameter is saved; PZone1Max is then read from
                // the same in-memory config into FanSpeed before the calibration view is rendered
                // for sup1.
                NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.ConfigMaxSubState.Val = 1;
                await NornetixService.Instance.SaveEcoConfig(ModelTypes.EcoConfig.EcoFan, ModelTypes.EcoConfigParameters.EcoFan_ConfigMaxSubState);
                FanSpeed = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val;

                await RenderPressureZonesEcoCalib(EnergyCalibType.sup1);
            }
            else
            {
                //present connection pop
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowBoxConnectionAlert();
                    StepBEco_SetFlow();
                });
            }

        }

        /// <summary>
        /// Pressure calibration for zone 2, shown under badge D, following the same order as zone 1
        /// with sub-state 2 and PZone2Max.
        /// </summary>
        async void StepDEco_PressureZone2()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.D;
            wizardLayout.HideBottom = true;

            if (await NornetixService.Instance.IsBoxConnected())
            {
                // For a box that is not two-zone nothing more happens here: badge D is selected
                // and the bottom is hidden, but no config is saved and no calibration view is
                // rendered.
                if (NornetixService.Instance.IsEcoTwoZone)
                {
                    NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.ConfigMaxSubState.Val = 2;
                    await NornetixService.Instance.SaveEcoConfig(ModelTypes.EcoConfig.EcoFan, ModelTypes.EcoConfigParameters.EcoFan_ConfigMaxSubState);
                    FanSpeed = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val;

                    await RenderPressureZonesEcoCalib(EnergyCalibType.sup2);
                }
            }
            else
            {
                //present connection pop
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // As in zone 1, the wizard returns to the flow step once the connection alert
                    // has been dismissed.
                    await App.ShowBoxConnectionAlert();
                    StepBEco_SetFlow();
                });
            }

        }
        #endregion
    }
}
