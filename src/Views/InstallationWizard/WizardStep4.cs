/*
 * Runs the fourth installation wizard step, a calibration check split into three sub-steps A, B
 * and C. The sub-steps share one LayoutWizard whose SelectedBadge records the current sub-step,
 * and btnNext_Tapped branches on that badge to move forward. Going from A to B clears stored vent
 * measurements and calls StepB, which sends a calibration command to the box and builds one
 * measurement row per vent of every zone in ZoneList. Going from B to C writes the entered vents
 * back into NornetixService.Instance.NornetixJSON, saves, and builds the power and voltage form.
 * Going on from C saves again, sends StopCalib and opens WizardStep5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZalleDex.Converters;
using ZalleDex.Controls;
using ZalleDex.Controls.CustomLabel;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Controls.MeasurementDevice;
using ZalleDex.Controls.WizardContentPage;
using ZalleDex.Extensions;
using ZalleDex.Helpers;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.Service;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.Triggers;
using ZalleDex.Views.StatusAndControl;
using Forms9Patch;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

using StackLayout = Xamarin.Forms.StackLayout;
using Label = Xamarin.Forms.Label;
using Image = Xamarin.Forms.Image;

namespace ZalleDex.Views.InstallationWizard
{
	/// <summary>
	/// Wizard page whose content is rebuilt in place as SelectedBadge moves from A to B to C, with
	/// all project data read from and written to the NornetixService.Instance singleton.
	/// </summary>
	public class WizardStep4 : WizardContentPage
	{
		#region Properties

		/// <summary>
		/// Null until StepB fills it from one of the service's zone builders. Sub-step B of
		/// btnNext_Tapped reads it back and stores each zone's ExhaustVents in InletExhaustVents
		/// under its ZoneID.
		/// </summary>
		public List<ZoneCalibration> ZoneList { get; set; }

		#endregion

		#region Fields

		/// <summary>
		/// Shared Next button. StepA and StepCPowerMeasurement each create a new instance and
		/// attach btnNext_Tapped to it. StepB reuses the one from StepA and only changes its text
		/// and placement.
		/// </summary>
		private MaterialButton btnNext;
		/// <summary>
		/// Holds the page content, and its SelectedBadge is the only record of which sub-step is
		/// showing, so every handler checks it before acting.
		/// </summary>
		private LayoutWizard wizardLayout;

		#endregion

		#region Constructors

		public WizardStep4()
		{
			// The two branches differ only in the numeric second argument passed to LayoutWizard.
			if (NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.Belgium)
			{
				Content = wizardLayout = new LayoutWizard(Constants.WizardStepType.CalibrationControl, 3, this);
			}
			else
			{
				Content = wizardLayout = new LayoutWizard(Constants.WizardStepType.CalibrationControl, 2, this);
			}

			// The left title bar button quits the wizard, and the right one opens HelpPage without
			// a navigation bar.
			wizardLayout.Nav.TitleBar.BtnLeft.Click += btnTitleBarLeft_Click;
			wizardLayout.Nav.TitleBar.BtnRight.Click += async (s, e) => await Navigation.ToPageWithoutNavigationBar<HelpPage>();

			var lblLeftArrow = new Forms9Patch.Label
			{
				Text = AppResources.WizardStep4ArrowLeft,
				TextColor = Constants.NornetixColor.TextGray,
				FontAttributes = FontAttributes.None,
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.End,
				Margin = new Thickness(10, 0, 0, 10),
				FontSize = 12,
				Fit = LabelFit.Width,
				Lines = 2
			};
			lblLeftArrow.AdjustFontSize();

			var lblLeftArrowTap = new TapGestureRecognizer();
			// The arrow labels only act while sub-step A is showing. Once StepB sets the badge to
			// B or C, taps on them do nothing, and StepB also sets HideBottom on the layout.
			lblLeftArrowTap.Tapped += (s, e) =>
			{
				if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
				{
					// This push is not awaited because the tap handler is a synchronous lambda.
					Navigation.PushAsync(new WizardStep3());
				}
			};
			lblLeftArrow.GestureRecognizers.Add(lblLeftArrowTap);

			var lblRightArrow = new Forms9Patch.Label
			{
				Text = AppResources.WizardStep4ArrowRight,
				TextColor = Constants.NornetixColor.TextGray,
				FontAttributes = FontAttributes.None,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.End,
				Margin = new Thickness(0, 0, 10, 10),
				VerticalTextAlignment = TextAlignment.End,
				FontSize = 12,
				Fit = LabelFit.Width,
				Lines = 2
			};
			lblRightArrow.AdjustFontSize();

			var lblRightArrowTap = new TapGestureRecognizer();
			lblRightArrowTap.Tapped += (s, e) =>
			{
				// Skips sub-steps B and C and goes straight to WizardStep5, but only from sub-step
				// A.
				if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
				{
					Navigation.PushAsync(new WizardStep5());
				}
			};
			lblRightArrow.GestureRecognizers.Add(lblRightArrowTap);

			wizardLayout.BottomStack.Children.Add(lblLeftArrow);
			wizardLayout.BottomStack.Children.Add(lblRightArrow);

			// Builds the first sub-step. Later sub-steps are added by btnNext_Tapped.
			StepA();
		}

		#endregion 

		#region Events

		private void btnTitleBarLeft_Click(object sender, EventArgs e)
		{
			btnWizardQuit(this);
		}

		/// <summary>
		/// An async void handler that branches on SelectedBadge. The loading dialog closes when the
		/// using block ends, which also happens on the early return in sub-step B.
		/// </summary>
		private async void btnNext_Tapped(object sender, EventArgs e)
		{
			using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
			{
				if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
				{
					// Reset any previously measured InletExhaustVents values
					foreach (var exhaustNodesList in NornetixService.Instance.NornetixJSON.InletExhaustVents)
					{
						// The nested loop visits every vent in every list stored in the
						// InletExhaustVents dictionary.
						foreach (var exhaustVent in exhaustNodesList.Value)
						{
							exhaustVent.ValueMeasured = null;
						}
					}

					// StepB sends the box command and builds the vent rows. The badge only changes
					// to B inside it.
					await StepB();
				}
				else if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.B)
				{
					// Check for all exhaust vents to have been measured
					foreach (var zone in ZoneList)
					{
						// The check runs zone by zone, and each zone is written with AddOrUpdate
						// right after its own check. If a later zone fails, earlier zones are
						// already written but SaveFile is not reached.
						if (NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.Belgium)
						{
							foreach (var exhaustVent in zone.ExhaustVents)
							{
								if (exhaustVent.ValueMeasured == null)
								{
									// The alert is posted to the main thread and the handler
									// returns with the badge still B, so the user can fill in the
									// missing values and tap Next again.
									Device.BeginInvokeOnMainThread(async () => await App.ShowNotAllExhaustVentsAreMeasuredAlert());
									return;
								}
							}
						}

						// Other countries skip the check, so vents with a null ValueMeasured are
						// stored as they are.
						NornetixService.Instance.NornetixJSON.InletExhaustVents.AddOrUpdate(zone.ZoneID, zone.ExhaustVents);
					}

					// The date is set before SaveFile so that the saved project includes it.
					NornetixService.Instance.NornetixJSON.ProjectInformation.CalibrationDate = DateTime.Now;

					await NornetixService.Instance.SaveFile();

					// Both values are cleared before StepCPowerMeasurement binds its two entries
					// to these properties, so the form starts from the cleared state rather than
					// earlier readings.
					NornetixService.Instance.NornetixJSON.BoxPowerMeasured = null;
					NornetixService.Instance.NornetixJSON.BoxVoltageMeasured = null;

					StepCPowerMeasurement();
				}
				else if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.C)
				{
					// Saving first keeps the power and voltage values typed into the two-way bound
					// entries. Then calibration is stopped on the box before moving on to step 5.
					await NornetixService.Instance.SaveFile();
					await NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.StopCalib);

					await Step5();
				}
			}
		}

		#endregion

		#region Methods

		private void StepA()
		{
			// Setting badge A enables the arrow labels and makes the next tap on btnNext run the
			// sub-step A branch.
			wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.A;

			var lblTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep4ATitle, Constants.NornetixColor.Black, FontAttributes.Bold, 19);

			var lblSubTitle = new NornetixLabel
			{
				TextColor = Constants.NornetixColor.TextGray,
				Text = AppResources.WizardStep4ASubTitle,
				FontSize = 16
			};
			lblSubTitle.AdjustFontSize();

			// A fresh button is created on every call, including when btc calls StepA again.
			btnNext = Helpers.Controls.CreateButton(AppResources.ApplicationButtonNext, Color.White, FontAttributes.Bold, 19, Constants.NornetixColor.Green, new Thickness(0, 10, 0, 0), 40);
			btnNext.Tapped += btnNext_Tapped;

			btnNext.VerticalOptions = LayoutOptions.End;

			wizardLayout.AddElement(lblTitle);
			wizardLayout.AddElement(lblSubTitle);
			wizardLayout.AddElement(btnNext);
		}

		private async Task StepB()
		{
			// The command depends on the box type. Energy or Eco boxes get VerifyHigh. Boxes with
			// valves get VerifyHigh when CalibOnMan2.Val is 0 and VerifyLow otherwise. All other
			// boxes get ConfigMax.
			if (await NornetixService.Instance.IsBoxConnected())
			{
				if (NornetixService.Instance.IsEnergy || NornetixService.Instance.IsEco)
				{
					await NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.VerifyHigh);
				}
				else if (NornetixService.Instance.HasValves)
				{
					// If BoxConfig or Fan is null, the null-conditional result is not equal to 0,
					// so VerifyLow is sent.
					if (NornetixService.Instance.NornetixJSON.BoxConfig?.Fan?.CalibOnMan2.Val == 0)
					{
						await NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.VerifyHigh);
					}
					else
					{
						await NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.VerifyLow);
					}
				}
				else
				{
					await NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.ConfigMax);
				}
			}
			else
			{
				// When the box is not connected, btc is only queued. This method does not wait for
				// it and still builds sub-step B below, after which btc shows its alert and calls
				// StepA.
				Device.BeginInvokeOnMainThread(btc);
			}

			wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.B;
			wizardLayout.HideBottom = true;

			btnNext.Text = AppResources.ApplicationButtonNextStep;
			btnNext.VerticalOptions = LayoutOptions.EndAndExpand;

			// The zone source depends on the box type and zone mode. For other boxes the master
			// list is used only when the zones list comes back empty.
			if (NornetixService.Instance.IsEnergy)
			{
				if (NornetixService.Instance.IsEnergyTwoZone)
				{
					ZoneList = NornetixService.Instance.WizardBuildZoneEnergyList().ToList();
				}
				else
				{
					ZoneList = NornetixService.Instance.WizardBuildMasterEnergyList().ToList();
				}
			}
			else if (NornetixService.Instance.IsEco)
			{
				if (NornetixService.Instance.IsEcoTwoZone)
				{
					ZoneList = NornetixService.Instance.WizardBuildZonesEcoList().ToList();
				}
				else
				{
					ZoneList = NornetixService.Instance.WizardBuildMasterEcoList().ToList();
				}
			}
			else
			{
				ZoneList = NornetixService.Instance.WizardBuildZonesList().ToList();

				if (ZoneList.Count == 0)
				{
					ZoneList = NornetixService.Instance.WizardBuildMasterList().ToList();
				}
			}

			var lblTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep4BTitle, Constants.NornetixColor.Black, FontAttributes.Bold, 19);

			var lblSubTitle = new NornetixLabel
			{
				TextColor = Constants.NornetixColor.TextGray,
				Text = AppResources.WizardStep4BSubTitle,
				FontSize = 16
			};
			lblSubTitle.AdjustFontSize();

			// These three box types get a subtitle without the flow-change wording, which matches
			// the fact that no flow edit control is added for them further down.
			if (NornetixService.Instance.IsEnergy || NornetixService.Instance.IsEco || NornetixService.Instance.IsSilent)
			{
				lblSubTitle.Text = AppResources.WizardStep4BSubTitleNoFlowChange;
			}

			wizardLayout.AddElement(lblTitle);
			wizardLayout.AddElement(lblSubTitle);

			var zoneListStack = new Forms9Patch.StackLayout();

			foreach (var zone in ZoneList)
			{
				var zoneImage = new Image()
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start,
					HeightRequest = 30,
					WidthRequest = 30
				};
				// The icon is bound through the zone object, so it follows
				// NodeInfo.NodeImageInfo.Icon instead of being read once.
				zoneImage.SetBinding(Image.SourceProperty, new Binding("NodeInfo.NodeImageInfo.Icon", BindingMode.Default, source: zone));

				var lblZoneDescription = new Forms9Patch.Label
				{
					FontSize = 19
				};
				lblZoneDescription.AdjustFontSize();
				lblZoneDescription.HorizontalTextAlignment = TextAlignment.Start;
				lblZoneDescription.TextColor = Constants.NornetixColor.Black;
				lblZoneDescription.VerticalOptions = LayoutOptions.Center;
				lblZoneDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
				lblZoneDescription.Fit = LabelFit.Width;
				lblZoneDescription.Lines = 1;

				// Single-zone Energy boxes use a fixed name only: the ETA name for ZoneID 1 and
				// the SUP name for any other ID.
				if (NornetixService.Instance.IsEnergy)
				{
					if (NornetixService.Instance.IsEnergyTwoZone == false)
					{
						if (zone.ZoneID == 1)
						{
							lblZoneDescription.HtmlText += AppResources.WizardStep3CEtaNameEnergy;
						}
						else
						{
							lblZoneDescription.HtmlText += AppResources.WizardStep3CSupNameEnergy;
						}
					}
					else
					{
						var zoneType = "";

						// Only the IDs -1, 1, 67 and 68 get a type tag. Any other ID leaves
						// zoneType empty, which shows as "name ()".
						switch (zone.ZoneID)
						{
							case -1:
								zoneType = "SUP";
								break;
							case 1:
								zoneType = "ETA";
								break;
							case 67:
								zoneType = "SUP1";
								break;
							case 68:
								zoneType = "SUP2";
								break;
						}

						// For the name, the official name is used first, then replaced by ZoneName
						// when that is not "", and then by the fixed ETA or SUP resource for IDs 1
						// and -1. For example, ZoneID 67 with a ZoneName shows that ZoneName
						// followed by "(SUP1)", in bold.
						var name = zone.NodeInfo.NodeImageInfo?.OfficialName;

						if (zone.ZoneName != "")
						{
							name = zone.ZoneName;
						}

						if (zone.ZoneID == 1)
						{
							name = AppResources.WizardStep3CEtaNameEnergy;
						}
						else if (zone.ZoneID == -1)
						{
							name = AppResources.WizardStep3CSupNameEnergy;
						}

						lblZoneDescription.HtmlText += $"{name} ({zoneType})";

						if (zone.ZoneName != "")
						{
							lblZoneDescription.FontAttributes = FontAttributes.Bold;
						}
					}

				}
				else if (zone.ZoneName != "")
				{
					lblZoneDescription.FontAttributes = FontAttributes.Bold;
					lblZoneDescription.HtmlText += $"{zone.ZoneName} ({zone.ZoneID})";
				}
				else
				{
					lblZoneDescription.HtmlText += $"{zone.NodeInfo.NodeImageInfo?.OfficialName} ({zone.ZoneID})";
				}

				var stackFlow = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};

				var lblZoneFlow = new Label();
				lblZoneFlow.TextColor = Constants.NornetixColor.Black;
				lblZoneFlow.VerticalOptions = LayoutOptions.Center;
				lblZoneFlow.HorizontalOptions = LayoutOptions.End;
				// ChangeFlow writes ZoneFlow on this same zone object, and this bound label
				// displays it through the resource format string.
				lblZoneFlow.SetBinding(Label.TextProperty, new Binding("ZoneFlow", BindingMode.Default, stringFormat: AppResources.WizardStepFlowMeasureFormat, source: zone));
				lblZoneFlow.FontSize = 19;
				lblZoneFlow.AdjustFontSize();

				// Silent boxes do not show a flow value at all.
				if (NornetixService.Instance.IsSilent == false)
				{
					stackFlow.Children.Add(lblZoneFlow);
				}

				// Only boxes that are not Energy, Eco or Silent can edit the flow. One recognizer
				// is shared by the flow label and the pencil image, so tapping either opens the
				// same popup.
				if (NornetixService.Instance.IsEnergy == false && NornetixService.Instance.IsEco == false && NornetixService.Instance.IsSilent == false)
				{
					var tapFlow = new TapGestureRecognizer();

					// Since C# 5, each foreach iteration has its own zone variable, so each lambda
					// opens the popup for the zone of its own row.
					tapFlow.Tapped += (s, e) => ChangeFlow(s, e, zone);

					lblZoneFlow.GestureRecognizers.Add(tapFlow);

					var imgTap = new Image
					{
						Source = "edit_pencil.png",
						Aspect = Aspect.AspectFit,
						HorizontalOptions = LayoutOptions.Start
					};
					imgTap.GestureRecognizers.Add(tapFlow);

					stackFlow.Children.Add(imgTap);
				}

				var stack = new Forms9Patch.StackLayout();
				stack.Orientation = StackOrientation.Horizontal;
				stack.HorizontalOptions = LayoutOptions.FillAndExpand;

				stack.Children.Add(zoneImage);
				stack.Children.Add(lblZoneDescription);
				stack.Children.Add(stackFlow);

				zoneListStack.Children.Add(stack);

				// A zone with no vents gets one default vent with ID 1 and its desired value set
				// to the zone flow. It is named as an exhaust for ZoneID 1 and as an inlet
				// otherwise. Because this changes the zone itself, sub-step B later stores the
				// default vent in InletExhaustVents.
				if (zone.ExhaustVents == null || zone.ExhaustVents.Any() == false)
				{
					if (zone.ZoneID == 1)
					{
						zone.ExhaustVents = new List<NodeExhaustVent>()
						{
							new NodeExhaustVent
							{
								ExhaustVentID = 1,
								Name = AppResources.WizardStep3CExhaustName + " 1",
								ValueDesired = zone.ZoneFlow
							}
						};
					}
					else
					{
						zone.ExhaustVents = new List<NodeExhaustVent>()
						{
							new NodeExhaustVent
							{
								ExhaustVentID = 1,
								Name = AppResources.WizardStep3CInletName + " 1",
								ValueDesired = zone.ZoneFlow
							}
						};
					}
				}
				// After the defaulting above, this condition holds for every zone.
				if (zone.ExhaustVents != null && zone.ExhaustVents.Any())
				{
					foreach (var exhaust in zone.ExhaustVents)
					{
						var exhaustLbl = new EditableLabel
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							IconPosition = IconPosition.EditLeft
						};

						exhaustLbl.txtDescription.FontSize = exhaustLbl.lbDescription.FontSize = 16;
						exhaustLbl.txtDescription.FontAttributes = FontAttributes.None;
						exhaustLbl.txtDescription.SetBinding(Entry.TextProperty, new Binding("Name", source: exhaust));
						exhaustLbl.txtDescription.HorizontalOptions = LayoutOptions.StartAndExpand;
						exhaustLbl.txtDescription.AdjustFontSize();

						// Clearing removes any behaviors already attached to the entry inside
						// EditableLabel, while the Name binding stays in place.
						exhaustLbl.txtDescription.Behaviors.Clear();

						exhaustLbl.lbDescription.SetBinding(Forms9Patch.Label.HtmlTextProperty, new Binding("Name", source: exhaust));
						exhaustLbl.lbDescription.FontAttributes = FontAttributes.None;
						exhaustLbl.lbDescription.VerticalTextAlignment = TextAlignment.Center;
						exhaustLbl.lbDescription.HorizontalOptions = LayoutOptions.StartAndExpand;
						exhaustLbl.lbDescription.AdjustFontSize();

						// The subtitle with the desired value appears only when ValueDesired is
						// not 0.
						if (exhaust.ValueDesired != 0)
						{
							exhaustLbl.WithSubtitle = true;
							exhaustLbl.lbSubtitle.SetBinding(Forms9Patch.Label.HtmlTextProperty, new Binding("ValueDesired", BindingMode.Default, new IntToSubtitleConverter(), source: exhaust));
							exhaustLbl.lbSubtitle.FontSize = 12;
							exhaustLbl.lbSubtitle.HorizontalOptions = LayoutOptions.StartAndExpand;
						}
						else
						{
							exhaustLbl.WithSubtitle = false;
						}


						var exhaustStack = new StackLayout
						{
							Orientation = StackOrientation.Vertical,
							Spacing = 0,
							Padding = 1,
							Margin = new Thickness(0, 0, 0, 0),
							BackgroundColor = Constants.NornetixColor.BorderGray,
							HorizontalOptions = LayoutOptions.End,
							VerticalOptions = LayoutOptions.CenterAndExpand,
						};

						var txtFlow = new Entry
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							BackgroundColor = Constants.NornetixColor.BorderGray,
							TextColor = Constants.NornetixColor.Black,
							HorizontalTextAlignment = TextAlignment.Center,
							FontAttributes = FontAttributes.Bold,
							FontSize = Device.RuntimePlatform == "iOS" ? 12 : 14,
							Keyboard = Keyboard.Numeric,
							MinimumWidthRequest = 45,
							WidthRequest = 45
						};
						txtFlow.Triggers.Add(OnlyNumbersTrigger.GetTextChangedEvenTrigger());
						// With this two-way binding, typing a number sets the vent's
						// ValueMeasured. That is the value sub-step B checks against null before
						// saving.
						txtFlow.SetBinding(Entry.TextProperty, new Binding("ValueMeasured", BindingMode.TwoWay, new IntToStringConverter(), source: exhaust));

						var lblFlow = new Label
						{
							FontSize = Device.RuntimePlatform == "iOS" ? 8 : 10,
							Text = AppResources.WizardStepFlowMeasure,
							TextColor = Constants.NornetixColor.Black,
							BackgroundColor = Constants.NornetixColor.BorderGray,
							VerticalTextAlignment = TextAlignment.Center,
							HorizontalOptions = LayoutOptions.CenterAndExpand,
						};

						exhaustStack.Children.Add(txtFlow);
						exhaustStack.Children.Add(lblFlow);

						var stack2 = new Forms9Patch.StackLayout();
						stack2.Orientation = StackOrientation.Horizontal;
						stack2.HorizontalOptions = LayoutOptions.FillAndExpand;

						stack2.Children.Add(exhaustLbl);
						stack2.Children.Add(exhaustStack);

						zoneListStack.Children.Add(stack2);
					}
				}
			}

			wizardLayout.AddElement(zoneListStack);

			// Shows the flow measurement device check below the vent rows, followed by the reused
			// Next button.
			wizardLayout.AddElement(new MeasurementDeviceCheck(MeasurementDeviceType.FlowMeasurement));

			wizardLayout.AddElement(btnNext);
		}

		/// <summary>
		/// Does nothing when the service is offline. SingleOrDefault finds the config whose node
		/// equals ZoneID and throws if more than one matches. The popup edits that config's
		/// Capacity entry.
		/// </summary>
		private async void ChangeFlow(object sender, EventArgs e, ZoneCalibration zone)
		{
			if (NornetixService.Instance.isOnline)
			{
				var settings = NornetixService.Instance.NornetixJSON.NodeConfigs.SingleOrDefault(n => n.node == zone.ZoneID);

				var popup = new SettingsPopup(new System.Collections.Generic.KeyValuePair<string, NodeDeviceConfig>("Capacity", settings.Capacity), null, zone.ZoneID);

				popup.Disappearing += (s, en) =>
				{
					// The config is looked up again when the popup closes, so this reads whichever
					// entry is in NodeConfigs at that time. Its Capacity value then updates the
					// zone flow shown on the row.
					settings = NornetixService.Instance.NornetixJSON.NodeConfigs.SingleOrDefault(n => n.node == zone.ZoneID);

					zone.ZoneFlow = settings.Capacity.Val;
				};

				await PopupNavigation.PushAsync(popup);
			}
		}

		private void StepCPowerMeasurement()
		{
			// Badge C makes the next tap on btnNext save, stop calibration and move on to step 5.
			wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.C;

			var lblTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep4CalibrationCheckPowerMeasurementTitle, Constants.NornetixColor.Black, FontAttributes.Bold, 19);
			var lblSubTitle = new NornetixLabel
			{
				TextColor = Constants.NornetixColor.TextGray,
				Text = AppResources.WizardStep4CalibrationCheckPowerMeasurementSubTitle,
				FontSize = 16
			};
			lblSubTitle.AdjustFontSize();

			// A new button is created here, so the one built by StepA and reused in StepB is no
			// longer the one stored in btnNext.
			btnNext = Helpers.Controls.CreateButton(AppResources.ApplicationButtonNext, Color.White, FontAttributes.Bold, 19, Constants.NornetixColor.Green, new Thickness(0, 10, 0, 0), 40);
			btnNext.Tapped += btnNext_Tapped;
			btnNext.VerticalOptions = LayoutOptions.End;

			#region Power

			var stackPower = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var lblPowerCalculatedTitle = new Label
			{
				Text = AppResources.WizardStep4CalibrationCheckPowerCalculatedLabel,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 19
			};

			// If PowerMax is null, the concatenation gives just "W". That text is not shown in
			// that case, because the row is only added further down when PowerMax is neither null
			// nor 0.
			var lblPowerCalculatedValue = new Label
			{
				Text = NornetixService.Instance.NornetixJSON.Box?.Performance?.PowerMax + "W",
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 19,
				TextColor = Constants.NornetixColor.Black,
				HorizontalTextAlignment = TextAlignment.End
			};

			stackPower.Children.Add(lblPowerCalculatedTitle);
			stackPower.Children.Add(lblPowerCalculatedValue);

			var stackPowerMeasured = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var lblPowerTitle = new Label
			{
				Text = AppResources.WizardStep4CalibrationCheckPowerMeasuredLabel,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 19
			};

			var stackBoxPower = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				Padding = 1,
				Margin = new Thickness(0, 0, 0, 0),
				BackgroundColor = Constants.NornetixColor.BorderGray,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			var txtBoxPower = new Entry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Constants.NornetixColor.BorderGray,
				TextColor = Constants.NornetixColor.Black,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.RuntimePlatform == "iOS" ? 12 : 14,
				Keyboard = Keyboard.Numeric,
				MinimumWidthRequest = 45,
				WidthRequest = 45
			};
			txtBoxPower.Triggers.Add(OnlyNumbersTrigger.GetTextChangedEvenTrigger());
			// Bound to NornetixJSON itself, so the saved project picks up the value when sub-step
			// C saves.
			txtBoxPower.SetBinding(Entry.TextProperty, new Binding("BoxPowerMeasured", BindingMode.TwoWay, new IntToStringConverter(), source: NornetixService.Instance.NornetixJSON));

			var lblBoxPower = new Label
			{
				FontSize = Device.RuntimePlatform == "iOS" ? 8 : 10,
				Text = "W",
				TextColor = Constants.NornetixColor.Black,
				BackgroundColor = Constants.NornetixColor.BorderGray,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
			};

			stackBoxPower.Children.Add(txtBoxPower);
			stackBoxPower.Children.Add(lblBoxPower);

			stackPowerMeasured.Children.Add(lblPowerTitle);
			stackPowerMeasured.Children.Add(stackBoxPower);

			#endregion

			#region Voltage

			var stackVoltage = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var lblVoltageTitle = new Label
			{
				Text = AppResources.WizardStep4CalibrationCheckVoltageMeasuredLabel,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 19
			};

			var stackBoxVoltage = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				Padding = 1,
				Margin = new Thickness(0, 0, 0, 0),
				BackgroundColor = Constants.NornetixColor.BorderGray,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			var txtBoxVoltage = new Entry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Constants.NornetixColor.BorderGray,
				TextColor = Constants.NornetixColor.Black,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.RuntimePlatform == "iOS" ? 12 : 14,
				Keyboard = Keyboard.Numeric,
				MinimumWidthRequest = 45,
				WidthRequest = 45
			};
			txtBoxVoltage.Triggers.Add(OnlyNumbersTrigger.GetTextChangedEvenTrigger());
			// Works the same way as the power entry. The voltage goes into
			// NornetixJSON.BoxVoltageMeasured and is saved with the project when sub-step C
			// finishes.
			txtBoxVoltage.SetBinding(Entry.TextProperty, new Binding("BoxVoltageMeasured", BindingMode.TwoWay, new IntToStringConverter(), source: NornetixService.Instance.NornetixJSON));

			var lblBoxVoltage = new Forms9Patch.Label
			{
				FontSize = Device.RuntimePlatform == "iOS" ? 8 : 10,
				HtmlText = "V<sub>AC</sub>",
				TextColor = Constants.NornetixColor.Black,
				BackgroundColor = Constants.NornetixColor.BorderGray,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
			};

			stackBoxVoltage.Children.Add(txtBoxVoltage);
			stackBoxVoltage.Children.Add(lblBoxVoltage);

			stackVoltage.Children.Add(lblVoltageTitle);
			stackVoltage.Children.Add(stackBoxVoltage);

			#endregion

			wizardLayout.AddElement(lblTitle);
			wizardLayout.AddElement(lblSubTitle);

			// The calculated power row is added only for boxes that are not Energy and whose
			// PowerMax is neither null nor 0. For example, PowerMax 150 shows "150W".
			if (!NornetixService.Instance.IsEnergy)
			{
				if (NornetixService.Instance.NornetixJSON.Box?.Performance?.PowerMax != null)
				{
					if (NornetixService.Instance.NornetixJSON.Box?.Performance?.PowerMax != 0)
					{
						wizardLayout.AddElement(stackPower);
					}
				}
			}

			// The measured power and voltage rows are always added, whatever the box type.
			wizardLayout.AddElement(stackPowerMeasured);
			wizardLayout.AddElement(stackVoltage);

			wizardLayout.AddElement(new MeasurementDeviceCheck(MeasurementDeviceType.PowerMeasurement));

			wizardLayout.AddElement(btnNext);
		}

		private async Task Step5()
		{
			// Called by sub-step C only after the file is saved and StopCalib is sent.
			await Navigation.PushAsync(new WizardStep5());
		}

		/// <summary>
		/// Queued by StepB when the box is not connected. It awaits the connection alert and then
		/// calls StepA, which sets the badge back to A and adds a new title, subtitle and Next
		/// button.
		/// </summary>
		private async void btc()
		{
			await App.ShowBoxConnectionAlert();

			StepA();
		}

		#endregion
	}
}
