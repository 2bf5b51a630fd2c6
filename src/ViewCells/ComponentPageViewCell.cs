/*
 * Shows one configuration entry as an editable label with a title and subtitle, for a binding
 * context that is a string-keyed pair whose value is a NodeDeviceConfig, BoxDeviceConfig or
 * ProgramPoint. When the context changes, OnBindingContextChanged stores the pair in the matching
 * bindable property, looks up a localized title through a prefixed resource key, and passes the
 * key and the value as text to checkSettingMode. That method picks a formatting rule by key name
 * and turns the raw number into display text: localized true/false strings, a date, a clock time,
 * a temperature, a formatted quantity or an enum's display value. A trailing arrow is added only
 * if the service reports being online when the cell is built.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ZalleDex.Controls.CustomLabel;
using ZalleDex.Service;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.Resources;
using Xamarin.Forms;
using EditableLabel = ZalleDex.Controls.CustomLabel.EditableLabel;

namespace ZalleDex.ViewCells
{
	public class ComponentPageViewCell : ViewCell
	{
		/// <summary>
		/// Getter and setter go through the bindable property; the setter then raises a change
		/// notification under the same name as the property.
		/// </summary>
		public KeyValuePair<string, NodeDeviceConfig> ViewItemNodeConfig
		{
			get
			{
				return (KeyValuePair<string, NodeDeviceConfig>)GetValue(ViewItemNodeConfigProperty);
			}
			set {
				SetValue(ViewItemNodeConfigProperty, value);
				OnPropertyChanged("ViewItemNodeConfig");
			}
		}

		public KeyValuePair<string, BoxDeviceConfig> ViewItemBoxConfig
		{
			get
			{
				return (KeyValuePair<string, BoxDeviceConfig>)GetValue(ViewItemBoxConfigProperty);
			}
			set
			{
				SetValue(ViewItemBoxConfigProperty, value);
				OnPropertyChanged("ViewItemBoxConfig");
			}
		}

		public KeyValuePair<string, ProgramPoint> ViewItemBoxProgramPoint
		{
			get
			{
				return (KeyValuePair<string, ProgramPoint>)GetValue(ViewItemBoxProgramPointProperty);
			}
			set
			{
				SetValue(ViewItemBoxProgramPointProperty, value);
				OnPropertyChanged("ViewItemBoxProgramPoint");
			}
		}

		/// <summary>
		/// Created once in the constructor and rewritten on every context change, so a recycled
		/// cell shows the newest entry's texts.
		/// </summary>
		EditableLabel label;

		/// <summary>
		/// Defaults to an empty pair, with a null key and a default value.
		/// </summary>
		public static readonly BindableProperty ViewItemNodeConfigProperty =
			BindableProperty.Create("ViewItemNodeConfig", typeof(KeyValuePair<string, NodeDeviceConfig>), typeof(ComponentPageViewCell),new KeyValuePair<string, NodeDeviceConfig>(),
									propertyChanged: null);

		public static readonly BindableProperty ViewItemBoxConfigProperty =
			BindableProperty.Create("ViewItemBoxConfig", typeof(KeyValuePair<string, BoxDeviceConfig>), typeof(ComponentPageViewCell), new KeyValuePair<string, BoxDeviceConfig>(),
			                        propertyChanged: null);

		public static readonly BindableProperty ViewItemBoxProgramPointProperty =
			BindableProperty.Create("ViewItemBoxProgramPoint", typeof(KeyValuePair<string, ProgramPoint>), typeof(ComponentPageViewCell), new KeyValuePair<string, ProgramPoint>(),
			                        propertyChanged: null);

		public ComponentPageViewCell()
		{
			StackLayout layout = new StackLayout();
			layout.Orientation = StackOrientation.Horizontal;
			layout.Margin = new Thickness(30, 15, 30, 15);

			label = new EditableLabel();
			label.IconPosition = IconPosition.None;
			label.WithSubtitle = true;

			Image rightArrow = new Image();
			rightArrow.Aspect = Aspect.AspectFit;
			rightArrow.HorizontalOptions = LayoutOptions.End;
			rightArrow.Source = "arrow_grey.png";

			layout.Children.Add(label);
			// The online state is read only here, so a cell built while offline never gains the
			// arrow, even if the service goes online later.
			if (NornetixService.Instance.isOnline)
			{
				layout.Children.Add(rightArrow);
			}

			View = layout;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// The pattern tests match the boxed pair type exactly; a null context or a pair of any
			// other value type falls through to the final else branch.
			if (BindingContext is KeyValuePair<string, NodeDeviceConfig>)
			{
				ViewItemNodeConfig = (KeyValuePair<string, NodeDeviceConfig>) BindingContext;

				// The resource key is "NodeConfig_" plus the entry key; GetString returns null
				// when there is no such resource, and the raw key is then used as the title.
				string itemName = AppResources.ResourceManager.GetString("NodeConfig_" + ViewItemNodeConfig.Key, AppResources.Culture);

				label.DescriptionText = itemName ?? ViewItemNodeConfig.Key;
				label.SubtitleText = checkSettingMode(ViewItemNodeConfig.Key, ViewItemNodeConfig.Value.Val.ToString());
			}
			else if (BindingContext is KeyValuePair<string, BoxDeviceConfig>)
			{
				ViewItemBoxConfig = (KeyValuePair<string, BoxDeviceConfig>)BindingContext;

				string itemName = AppResources.ResourceManager.GetString("BoxConfig_" + ViewItemBoxConfig.Key, AppResources.Culture);

				label.DescriptionText = itemName ?? ViewItemBoxConfig.Key;
				label.SubtitleText = checkSettingMode(ViewItemBoxConfig.Key, ViewItemBoxConfig.Value.Val.ToString());
			}
			else if (BindingContext is KeyValuePair<string, ProgramPoint>)
			{
				ViewItemBoxProgramPoint = (KeyValuePair<string, ProgramPoint>)BindingContext;

				// The title is the localized name followed directly by the point's time in 24-hour
				// form, such as "06:30".
				string itemName = AppResources.ResourceManager.GetString("BoxProgramPoint_" + ViewItemBoxProgramPoint.Key, AppResources.Culture) + ViewItemBoxProgramPoint.Value.Time.ToString("HH:mm");

				label.DescriptionText = itemName ?? ViewItemBoxProgramPoint.Key;
				// A percent sign is appended before formatting; for keys that reach the last
				// branch of checkSettingMode, the text is returned as it is, so a value of 45
				// shows as "45%".
				label.SubtitleText = checkSettingMode(ViewItemBoxProgramPoint.Key, ViewItemBoxProgramPoint.Value.Value.ToString() + "%");
			}
			else
			{
				// Any other context resets the node and box pairs to empty defaults, while the
				// label keeps the texts it already shows.
				ViewItemNodeConfig = new KeyValuePair<string, NodeDeviceConfig>();
				ViewItemBoxConfig = new KeyValuePair<string, BoxDeviceConfig>();
			}

		}

		/// <summary>
		/// Compares the key with each name using case-sensitive, culture-insensitive Equals, and
		/// the first match decides the format. Every branch that parses the value uses int.Parse,
		/// so a value that is not an integer throws FormatException there. A key that matches no
		/// rule returns the value unchanged.
		/// </summary>
		public string checkSettingMode(string keyName, string valueName)
		{
			if (keyName.Equals("TempDependent") || keyName.Equals("ActiveMonday") || keyName.Equals("ActiveTuesday") || keyName.Equals("ActiveWednesday")
			    || keyName.Equals("ActiveThursday") || keyName.Equals("ActiveFriday") || keyName.Equals("ActiveSaturday") || keyName.Equals("ActiveSunday") || keyName.Equals("Active")
			    || keyName.Equals("CalibOnMan2") || keyName.Equals("GroundBound") || keyName.Equals("RhDelta") || keyName.Equals("BypassAdaptive") || keyName.Equals("FrostProtHeaterAllowed"))
			{
				// Only the exact text "1" counts as true; "0", "2" and every other value show the
				// false string.
				if (valueName == "1")
				{
					return AppResources.ApplicationTrue;
				}
				else
				{
					return AppResources.ApplicationFalse;
				}
			}
			else if (keyName.Equals("BoxDateTime"))
			{
				// The value is a count of seconds since 1970-01-01 UTC, and the result stays in
				// UTC with no conversion to local time. For example, "86400" gives "2/1/1970
				// 0:00", with "/" replaced by the current culture's date separator.
				DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				dateTime = dateTime.AddSeconds(int.Parse(valueName));
				return dateTime.ToString("d/M/yyyy H:mm");
			}
			else if (keyName.Equals("StartMonth") || keyName.Equals("StopMonth"))
			{
				// IsDefined checks the parsed number against the enum's defined values; numbers
				// that are not defined are shown as the raw text.
				if (Enum.IsDefined(typeof(Helpers.Constants.Month), int.Parse(valueName)))
				{
					return ((Helpers.Constants.Month)(int.Parse(valueName))).ToValue();
				}
				else
				{
					return valueName;
				}
			}
			else if (keyName.Equals("StartTime") || keyName.Equals("StopTime"))
			{
				// The value is minutes since midnight: "545" gives 9 hours and 5 minutes, shown as
				// "9:05" with no leading zero on the hour.
				var hours = int.Parse(valueName) / 60;
				var minutes = int.Parse(valueName) % 60;
				return string.Format("{0:0.}:{1:00.}", hours, minutes);
			}
			else if (keyName.Equals("TempCtrlLow") || keyName.Equals("TempCtrlHigh") || keyName.Equals("StartTemp") || keyName.Equals("ComfortTemperature"))
			{
				// StartTemp is shown as stored. The other three are stored in tenths, and integer
				// division drops the fraction, so "215" shows as 21 degrees and "-15" as -1.
				return string.Format(AppResources.ZoneDetailPageTemperatureFormat, keyName.Equals("StartTemp") ? valueName : (int.Parse(valueName) / 10).ToString());
			}
			else if (keyName.Equals("AutoMin") || keyName.Equals("AutoMax") || keyName.Equals("Manual1") || keyName.Equals("Manual2") || keyName.Equals("Manual3")
			         || keyName.Equals("MaxHighLevel") || keyName.Equals("BalanceThresh")
			         || keyName.Equals("SwitchValue") || keyName.Equals("HybridValue") || keyName.Equals("SensorVisuLevel"))
			{
				// These keys all share one quantity format and pass the value through unchanged.
				return string.Format(AppResources.ZoneDetailPageExhaustFormat, valueName);
			}
			else if (keyName.Equals("HeadCount"))
			{
				return string.Format(AppResources.ZoneDetailPageHeadCount, valueName);
			}
			else if (keyName.Equals("Capacity"))
			{
				return string.Format(AppResources.ZoneDetailPageFlowRateFormat, valueName);

			}
			else if (keyName.Equals("ManualTimeout"))
			{
				return string.Format(AppResources.ZoneDetailPageManualTimeFormat, valueName);
			}
			else if (keyName.Equals("Range"))
			{
				return string.Format(AppResources.ZoneDetailPageRangeFormat, valueName);
			}
			else if (keyName.Equals("CO2Setpoint"))
			{
				return string.Format(AppResources.ZoneDetailPageCO2Format, valueName);
			}
			else if (keyName.Equals("RHSetpoint"))
			{
				return string.Format(AppResources.ZoneDetailPageRHFormat, valueName);
			}
			else if (keyName.Equals("Mode"))
			{
				// The remaining enum-backed keys follow the same pattern as the month keys: a
				// defined value shows its enum's display text, and any other value shows the raw
				// number.
				if (Enum.IsDefined(typeof(Helpers.Constants.BoxTypes.BoxVentCoolMode), int.Parse(valueName)))
				{
					return ((Helpers.Constants.BoxTypes.BoxVentCoolMode)(int.Parse(valueName))).ToValue();
				}
				else
				{
					return valueName;
				}
			}
			else if (keyName.Equals("BypassMode"))
			{
				if (Enum.IsDefined(typeof(Helpers.Constants.BoxTypes.BoxBypassMode), int.Parse(valueName)))
				{
					return ((Helpers.Constants.BoxTypes.BoxBypassMode)(int.Parse(valueName))).ToValue();
				}
				else
				{
					return valueName;
				}
			}
			else if (keyName.Equals("Parity"))
			{
				if (Enum.IsDefined(typeof(Helpers.Constants.BoxTypes.BoxModbusParityMode), int.Parse(valueName)))
				{
					return ((Helpers.Constants.BoxTypes.BoxModbusParityMode)(int.Parse(valueName))).ToValue();
				}
				else
				{
					return valueName;
				}
			}
			else if (keyName.Equals("Speed"))
			{
				if (Enum.IsDefined(typeof(Helpers.Constants.BoxTypes.BoxModbusSpeedMode), int.Parse(valueName)))
				{
					return ((Helpers.Constants.BoxTypes.BoxModbusSpeedMode)(int.Parse(valueName))).ToValue();
				}
				else
				{
					return valueName;
				}
			}
			else if (keyName.Equals("SwitchMode"))
			{
				if (Enum.IsDefined(typeof(Helpers.Constants.NodeTypes.NodeSwitchMode), int.Parse(valueName)))
				{
					return ((Helpers.Constants.NodeTypes.NodeSwitchMode)(int.Parse(valueName))).ToValue();
				}
				else
				{
					return valueName;
				}
			}
			else if (keyName.Equals("ActuatorType"))
			{
				if (Enum.IsDefined(typeof(Helpers.Constants.NodeTypes.NodeActuatorType), int.Parse(valueName)))
				{
					return ((Helpers.Constants.NodeTypes.NodeActuatorType)(int.Parse(valueName))).ToValue();
				}
				else
				{
					return valueName;
				}
			}
			else 
			{
				// Keys not listed above, such as program point values, pass through untouched.
				return valueName;
			}
		}
	}
}
