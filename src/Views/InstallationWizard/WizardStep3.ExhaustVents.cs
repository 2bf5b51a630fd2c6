/*
 * Builds the exhaust vent calibration step of the installation wizard: one header row per zone
 * showing its icon, name and total flow, followed by one editable row per exhaust vent with a
 * name, a numeric flow entry and an add or remove badge. Each flow entry is bound two-way to its
 * vent's ValueDesired, and every edit recomputes the zone's ZoneFlow as the sum of its vents,
 * turning that zone's fields red and disabling Next when the sum exceeds ZoneMaxFlow. Adding or
 * removing a vent edits the zone's list and calls the render method again, which rebuilds the
 * whole step from ZoneList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalleDex.Controls;
using ZalleDex.Controls.Badge;
using ZalleDex.Controls.CustomLabel;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Converters;
using ZalleDex.Extensions;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.Triggers;
using ZalleDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalleDex.Views.InstallationWizard
{

    public partial class WizardStep3 : Controls.WizardContentPage.WizardContentPage
    {
        void RenderCalibrateSystemExaustVent()
        {
            // The method is called again after every add or remove, so the old content must be
            // cleared first or the rows would be stacked twice.
            wizardLayout.ClearContent();

          

            btnNext.Text = AppResources.WizardStep3CExhaustButtonNext;

            // The subtitle text depends on HasValves being exactly true; false or null both select
            // the silent subtitle.
            var title = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CTitle, NornetixColor.Black, FontAttributes.Bold, 19);
            var subTitle = new NornetixLabel
            {
                TextColor = NornetixColor.TextGray,
                Text = NornetixService.Instance.HasValves == true ? AppResources.WizardStep3CExhaustSubTitle : AppResources.WizardStep3CExhaustSilentSubTitle,
                FontSize = 16,
            };
            subTitle.AdjustFontSize();
            wizardLayout.AddElement(title);
            wizardLayout.AddElement(subTitle);

            var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            // The two star columns share the width left after the content-sized third column in a
            // 1:6 ratio, so 700 units left gives the icon column 100 and the name column 600.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Auto) });

            // One row counter runs across all zones, so each header and vent row gets the next
            // free grid row.
            var rowNumber = 0;
            foreach (var zone in ZoneList)
            {
                // Collects the flow frames of this zone's vents only. The TextChanged handlers
                // capture this list, and by the time the user types it holds every frame of the
                // zone, so one over-limit edit recolors them all.
                var contextBackgroundColor = new List<Xamarin.Forms.StackLayout>();

                #region Zone Header

                var imgZone = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 30,
                    WidthRequest = 30
                };

                imgZone.SetBinding(Image.SourceProperty, new Binding("NodeInfo.NodeImageInfo.Icon", source: zone));

                Forms9Patch.Label lbZoneName = new Forms9Patch.Label
                {
                    FontSize = 19,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = NornetixColor.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Fit = Forms9Patch.LabelFit.Width,
                    Lines = 1
                };

                // An empty zone name falls back to the node's official name, which comes out empty
                // if NodeImageInfo is null. The zone ID is appended in both cases.
                if (zone.ZoneName != "")
                {
                    lbZoneName.FontAttributes = FontAttributes.Bold;
                    lbZoneName.HtmlText += zone.ZoneName + " (" + zone.ZoneID + ")";
                }
                else
                {
                    lbZoneName.HtmlText += zone.NodeInfo.NodeImageInfo?.OfficialName + " (" + zone.ZoneID + ")";
                }


                lbZoneName.AdjustFontSize();

                var zoneTotalMeasurement = new Label
                {
                    TextColor = NornetixColor.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = 19
                };
             

                // Bound to ZoneFlow, so the total follows each recalculation made by the entry
                // handlers below.
                zoneTotalMeasurement.SetBinding(Label.TextProperty, new Binding("ZoneFlow", stringFormat: AppResources.WizardStepFlowMeasureFormat, source: zone));
                zoneTotalMeasurement.AdjustFontSize();

                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                grid.Children.Add(imgZone, 0, rowNumber);
             
                grid.Children.Add(lbZoneName, 1, rowNumber);   
                // The post-increment places the total in the current row and advances the counter
                // for the first vent row.
                grid.Children.Add(zoneTotalMeasurement, 2, rowNumber++);

                #endregion

                // A zone with no vents gets one default vent carrying the whole ZoneFlow. For
                // example, ZoneFlow 120 gives a single vent of 120, so the vent sum still matches
                // the zone total.
                if (zone.ExhaustVents == null || !zone.ExhaustVents.Any())
                {
                    zone.ExhaustVents = new List<NodeExhaustVent>
                            {
                                new NodeExhaustVent
                                {
                                    ExhaustVentID = 1,
                                    Name = AppResources.WizardStep3CExhaustName + " 1",
                                    ValueDesired = zone.ZoneFlow
                                }
                            };
                }

                // Captured once per render. It decides which row shows the plus badge and which ID
                // a newly added vent gets.
                var last = zone.ExhaustVents.Last();

                foreach (var exhaustVent in zone.ExhaustVents)
                {

                    var row = new RowDefinition
                    {
                        Height = GridLength.Star
                    };

                    grid.RowDefinitions.Add(row);


                    var editableLabel = new EditableLabel();
                    editableLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                    editableLabel.IconPosition = IconPosition.EditLeft;
                    editableLabel.txtDescription.FontSize = editableLabel.lbDescription.FontSize = 16;
                    editableLabel.txtDescription.FontAttributes = FontAttributes.None;

                    // The name is bound two-way to both the entry and the display label, so an
                    // edit in one shows in the other.
                    editableLabel.txtDescription.SetBinding(Entry.TextProperty, new Binding("Name", BindingMode.TwoWay, source: exhaustVent));
                    editableLabel.txtDescription.HorizontalOptions = LayoutOptions.StartAndExpand;
                    editableLabel.txtDescription.AdjustFontSize();
                    editableLabel.txtDescription.Behaviors.Clear();
                    editableLabel.lbDescription.SetBinding(Forms9Patch.Label.HtmlTextProperty, new Binding("Name", BindingMode.TwoWay, source: exhaustVent));
                    editableLabel.lbDescription.FontAttributes = FontAttributes.None;
                    editableLabel.lbDescription.VerticalTextAlignment = TextAlignment.Center;
                    editableLabel.lbDescription.HorizontalOptions = LayoutOptions.StartAndExpand;
                    editableLabel.lbDescription.AdjustFontSize();

                    var measurements = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 0, HorizontalOptions = LayoutOptions.End };
                    // The gray background shows through the 1-unit padding as a border. This is
                    // the color switched to red when the zone is over its limit.
                    var frameForegroundColor = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0, Padding = 1, Margin = new Thickness(0, 0, 5, 0), BackgroundColor = NornetixColor.BorderGray, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.CenterAndExpand };
                    contextBackgroundColor.Add(frameForegroundColor);
                    var txtAmount = new Entry
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = NornetixColor.BorderGray,
                        TextColor = NornetixColor.Black,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.RuntimePlatform == "iOS" ? 12 : 14,
                        Keyboard = Keyboard.Numeric,
                        MinimumWidthRequest = 45,
                        WidthRequest = 45,
                    };
                    txtAmount.AdjustFontSize();
                    txtAmount.Triggers.Add(OnlyNumbersTrigger.GetTextChangedEvenTrigger());
                    // IntToStringConverter moves the value between the entry text and
                    // ValueDesired. Vent sums read ValueDesired, not the text.
                    txtAmount.SetBinding(Entry.TextProperty, new Binding("ValueDesired", BindingMode.TwoWay, new IntToStringConverter(), source: exhaustVent));
                    txtAmount.TextChanged += (s, e) =>
                    {
                        // Only text that parses as an integer is checked. Empty or non-numeric
                        // text leaves ZoneFlow and the colors unchanged.
                        if (!string.IsNullOrWhiteSpace(e.NewTextValue) && int.TryParse(e.NewTextValue, out int x))
                        {
                            // A single value above the zone maximum is put back to the previous
                            // text. The sum is still computed below.
                            if (int.Parse(e.NewTextValue) > zone.ZoneMaxFlow)
                            {
                                (s as Entry).Text = e.OldTextValue;
                            }

                            // With ZoneMaxFlow 200 and vents at 120 and 90, the sum is 210. That
                            // takes the red branch: ZoneFlow becomes 210 and Next is disabled
                            // until the sum drops to 200 or less.
                            var zoneFlowValue = zone.ExhaustVents.Sum(v => v.ValueDesired);

                            if (zoneFlowValue > zone.ZoneMaxFlow)
                            {
                                zone.ZoneFlow = zoneFlowValue;

                                btnNext.IsEnabled = false;
                                foreach (var contextBackground in contextBackgroundColor)
                                {
                                    contextBackground.BackgroundColor = NornetixColor.Red;
                                }
                                zoneTotalMeasurement.TextColor = NornetixColor.Red;
                            }
                            else
                            {
                                // Within the limit, UpdateNextButtons decides Next's state instead
                                // of simply enabling it.
                                zone.ZoneFlow = zoneFlowValue;
                                UpdateNextButtons();
                                foreach (var contextBackground in contextBackgroundColor)
                                {
                                    contextBackground.BackgroundColor = NornetixColor.BorderGray;
                                }
                                zoneTotalMeasurement.TextColor = NornetixColor.Black;
                            }
                        }
                    };
                    // When the entry loses focus, its value is rounded to the nearest multiple of
                    // 5: 23 becomes 25 and 22 becomes 20. An integer can never fall halfway
                    // between two multiples of 5, so no tie-breaking is involved. Setting Text
                    // raises TextChanged again, so the limit check runs on the rounded value.
                    txtAmount.Unfocused += (object s, FocusEventArgs e) =>
                    {
                        var entry = (s as Entry);
                        var valueStr = entry.Text;
                        if (!string.IsNullOrWhiteSpace(valueStr))
                        {
                            int value = int.Parse(valueStr);

                            int normalized = (int)(5 * Math.Round(value / 5.0));
                            entry.Text = normalized.ToString();
                        }
                    };

                    var lblMeasurment = new Label
                    {
                        FontSize = Device.RuntimePlatform == "iOS" ? 8 : 10,
                        Text = AppResources.WizardStepFlowMeasure,
                        TextColor = NornetixColor.Black,
                        BackgroundColor = NornetixColor.BorderGray,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    lblMeasurment.AdjustFontSize();

                    // Only the last vent of the zone gets the add badge. Every other vent gets a
                    // remove badge.
                    var AddorRemoveIsLast = last.Equals(exhaustVent);

                    // The plus sign uses a smaller font size, 20, than the minus sign, 24, and the
                    // badges are green and red respectively.
                    var removeBadge = Helpers.Controls.CreateBadge(30, AddorRemoveIsLast ? 20 : 24, AddorRemoveIsLast ? "+" : "-", AddorRemoveIsLast ? NornetixColor.Green : NornetixColor.Red, LayoutOptions.CenterAndExpand);
                    removeBadge.Tapped = (object s, EventArgs e) =>
                    {

                        if (AddorRemoveIsLast)
                        {
                            // The new ID is one more than the last vent's ID, and its name uses
                            // the same number: if the last ID is 3, the new vent is ID 4, named
                            // with " 4". ValueDesired is left unset.
                            zone.ExhaustVents.Add(new NodeExhaustVent
                            {
                                ExhaustVentID = last.ExhaustVentID + 1,
                                Name = AppResources.WizardStep3CExhaustName + " " + (last.ExhaustVentID + 1),
                            });
                        }
                        else
                        {
                            zone.ExhaustVents.Remove(exhaustVent);
                        }
                        // The zone total is recomputed from the vents that remain before the Next
                        // button state is updated.
                        zone.ZoneFlow = zone.ExhaustVents.Sum(v => v.ValueDesired);
                        UpdateNextButtons();

                        // Rebuilds the whole step so that row positions, the captured last vent
                        // and the badges all reflect the changed list.
                        RenderCalibrateSystemExaustVent();


                    };


                    removeBadge.WidthRequest = 30;
                    removeBadge.MinimumWidthRequest = 30;

                    var imgExaust = new Image
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start,
                        HeightRequest = 25,
                        WidthRequest = 25
                    };
                    imgExaust.Source = "Installation_Wizard_Exhaust_Vent.png";
                    imgExaust.Margin = new Thickness(10, 0, 0, 0);

                    frameForegroundColor.Children.Add(txtAmount);
                    frameForegroundColor.Children.Add(lblMeasurment);                   
                    measurements.Children.Add(frameForegroundColor);
                    measurements.Children.Add(removeBadge);

                    // The vent row shares the three columns of the header: icon, editable name,
                    // then the flow frame and badge.
                    grid.Children.Add(imgExaust, 0, rowNumber);
                    grid.Children.Add(editableLabel, 1, rowNumber);
                    grid.Children.Add(measurements, 2, rowNumber++);
                }

            }

            // The grid scrolls inside the wizard layout. btnNext is added after it because
            // ClearContent removed it along with everything else.
            var content = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand };
            content.Content = grid;
            wizardLayout.AddElement(content);
            wizardLayout.AddElement(btnNext);
        }
    }
}
