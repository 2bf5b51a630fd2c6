/*
 * Shows a bold one-line description over a smaller subtitle, with optional edit and delete icons
 * around them, and lets the user edit the description in place. Tapping an edit icon, or the
 * labels in EditLeft mode, hides the labels and icons and shows a focused entry holding the
 * description text. When the entry loses focus, its text goes back into DescriptionText and the
 * label, and the subtitle and icons are shown again. One dictionary maps each IconPosition to an
 * action that sets icon visibility, and the setter, the tap handler and the unfocus handler all
 * call it. The icon buttons must exist before any of those actions runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZalleDex.Behaviors;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Renderers;
using Forms9Patch;
using Xamarin.Forms;
using StackLayout = Forms9Patch.StackLayout;
using Label = Forms9Patch.Label;
using Image = Xamarin.Forms.Image;

namespace ZalleDex.Controls.CustomLabel
{
	public class EditableLabel : StackLayout
	{
		public CustomEntry txtDescription { get; set; }
		public Label lbDescription { get; set; }
		public Label lbSubtitle { get; set; }

		public Image EditTitleLeftButton { get; set; }
		public Image EditTitleRightButton { get; set; }
		public Image DeleteTitleRightButton { get; set; }

		/// <summary>
		/// Maps each icon layout to an action that sets the three icons' visibility. The flag is
		/// true for normal display and false while editing, so icons hide during editing. The None
		/// action ignores the flag and always hides every icon.
		/// </summary>
		private readonly Dictionary<IconPosition, Action<bool>> IconPosistionActions;
		private IconPosition _iconPosition;

		private TapGestureRecognizer _evtDeleteTapped;
		public event EventHandler DeleteTap;
		private TapGestureRecognizer evtTapped;

		public IconPosition IconPosition
		{
			get
			{
				return this._iconPosition;
			}

			set
			{
				this._iconPosition = value;
				// Applies the layout at once. Setting a value that has no key in the dictionary
				// throws here.
				this.IconPosistionActions[this._iconPosition](true);
			}
		}

		private bool _withSubtitle { get; set; }
		/// <summary>
		/// The setter remembers the wanted state in _withSubtitle so the unfocus handler can
		/// restore it after editing. The getter reports the label's current visibility, so it reads
		/// false while the entry is open even when a subtitle was requested.
		/// </summary>
		public bool WithSubtitle
		{
			get
			{
				return lbSubtitle.IsVisible;
			}

			set
			{
				_withSubtitle = value;
				lbSubtitle.IsVisible = value;
			}
		}

		/// <summary>
		/// Two-way bound. The change callback pushes the text into the description label, and a
		/// null new value falls back to the old one. Setting HtmlText also raises the label's
		/// PropertyChanged event, and propertyChangedEventHandler then shows or hides the label.
		/// </summary>
		public static readonly BindableProperty DescriptionTextProperty =
			BindableProperty.Create(
				propertyName: "DescriptionText",
				returnType: typeof(string),
				declaringType: typeof(EditableLabel),
				defaultValue: string.Empty,
				defaultBindingMode: BindingMode.TwoWay,
				propertyChanged: (o, oVal, nVal) => {
					((EditableLabel)o).lbDescription.HtmlText = (nVal ?? oVal).ToString();
				});

		public string DescriptionText
		{
			get { return (string)GetValue(DescriptionTextProperty); }
			set { SetValue(DescriptionTextProperty, value); }
		}

		public double DescriptionFontSize
		{
			get { return this.lbDescription.FontSize; }
			set { this.lbDescription.FontSize = value; }
		}

		/// <summary>
		/// Works like DescriptionTextProperty, but nothing watches the subtitle label's HtmlText.
		/// Its visibility comes only from WithSubtitle and the edit cycle.
		/// </summary>
		public static readonly BindableProperty SubtitleTextProperty =
			BindableProperty.Create(
				propertyName: "SubtitleText",
				returnType: typeof(string),
				declaringType: typeof(EditableLabel),
				defaultValue: string.Empty,
				defaultBindingMode: BindingMode.TwoWay,
				propertyChanged: (o, oVal, nVal) => {
					((EditableLabel)o).lbSubtitle.HtmlText = (nVal ?? oVal).ToString();
				});

		public string SubtitleText
		{
			get { return (string)GetValue(SubtitleTextProperty); }
			set { SetValue(SubtitleTextProperty, value); }
		}

		public double SubtitleFontSize
		{
			get { return this.lbSubtitle.FontSize; }
			set { this.lbSubtitle.FontSize = value; }
		}

		/// <summary>
		/// The dictionary is filled before BuildElements, yet its actions run only later, once the
		/// icons and gesture recognizer exist.
		/// </summary>
		public EditableLabel() : base()
		{
			IconPosistionActions = new Dictionary<IconPosition, Action<bool>>
			{
				{ ZalleDex.Controls.CustomLabel.IconPosition.None, visibility => {
					this.EditTitleLeftButton.IsVisible = false;
					this.EditTitleRightButton.IsVisible = false;
					this.DeleteTitleRightButton.IsVisible = false;
				}},
				{ ZalleDex.Controls.CustomLabel.IconPosition.EditLeft, visibility => {
					this.EditTitleLeftButton.IsVisible = visibility;
					this.EditTitleRightButton.IsVisible = false;
					this.DeleteTitleRightButton.IsVisible = false;

					// EditLeft also makes the labels themselves tappable to start editing. The
					// Contains checks stop the same recognizer from being added again each time
					// this action runs, for example after every edit.
					if (evtTapped != null && lbDescription != null) {
						if (!lbDescription.GestureRecognizers.Contains(evtTapped)) {
							lbDescription.GestureRecognizers.Add(evtTapped);
						}

						if (!lbSubtitle.GestureRecognizers.Contains(evtTapped)) {
							lbSubtitle.GestureRecognizers.Add(evtTapped);
						}
					}
				}},
				{ ZalleDex.Controls.CustomLabel.IconPosition.EditRight, visibility => {
					this.EditTitleLeftButton.IsVisible = false;
					this.EditTitleRightButton.IsVisible = visibility;
					this.DeleteTitleRightButton.IsVisible = false;
				}},{ ZalleDex.Controls.CustomLabel.IconPosition.EditDeleteRight, visibility => {
					this.EditTitleLeftButton.IsVisible = false;
					this.EditTitleRightButton.IsVisible = visibility;
					this.DeleteTitleRightButton.IsVisible = visibility;
				}}
			};

			this.BuildElements();
			// Watches this control's own HorizontalOptions so the labels can follow it.
			this.PropertyChanged += this.HorizontalChangedEventHandler;
		}

		/// <summary>
		/// From left to right the children are: left edit icon, then a column of entry, description
		/// and subtitle, then right edit icon, then delete icon. The entry and both labels start
		/// hidden. The description label appears once it gets non-empty HtmlText, and the subtitle
		/// appears through WithSubtitle.
		/// </summary>
		private void BuildElements()
		{
			this.Orientation = StackOrientation.Horizontal;
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			this.Spacing = 0;

			StackLayout stackLayoutLabel = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

			txtDescription = new CustomEntry
			{
				FontSize = 19,
				Keyboard = Keyboard.Text,
				TextColor = NornetixColor.Black,
				WidthRequest = 40,
				IsVisible = false,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Limits typed descriptions to 20 characters.
			txtDescription.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 20 });
            MethodExtensions.AdjustFontSize(txtDescription);

            lbDescription = new Label
			{
				FontSize = 19,
				FontAttributes = FontAttributes.Bold,
				TextColor = NornetixColor.Black,
				IsVisible = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
				Lines = 1,
				Fit = LabelFit.Width,
				LineBreakMode = LineBreakMode.WordWrap
			};
            MethodExtensions.AdjustFontSize(lbDescription);

			lbSubtitle = new Label
			{
				FontSize = 13,
				TextColor = NornetixColor.TextGray,
				IsVisible = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
				Lines = 2,
				Fit = LabelFit.Width,
				LineBreakMode = LineBreakMode.WordWrap
			};
            MethodExtensions.AdjustFontSize(lbSubtitle);

            EditTitleLeftButton = new Image
			{
				Source = "edit_pencil.png",
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Start
			};

			EditTitleRightButton = new Image
			{
				Source = "edit_button.png",
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.End
			};

			DeleteTitleRightButton = new Image
			{
				Source = "delete_button.png",
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(10, 0, 0, 0)
			};

			evtTapped = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			// Switches to edit mode. It seeds the entry with the current label text, hides the
			// labels, and calls the current layout's action with false to hide the icons. It then
			// focuses the entry so the user can type right away and so a later Unfocused event
			// ends the edit.
			evtTapped.Tapped += (s, e) =>
			{
				this.txtDescription.Text = this.lbDescription.HtmlText;
				this.lbSubtitle.IsVisible = false;
				this.lbDescription.IsEnabled = false;
				this.lbDescription.IsVisible = false;
				this.txtDescription.IsVisible = true;
				this.IconPosistionActions[this.IconPosition](false);
				this.txtDescription.Focus();
				this.txtDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
			};

			EditTitleLeftButton.GestureRecognizers.Add(evtTapped);
			EditTitleRightButton.GestureRecognizers.Add(evtTapped);

			// Delete taps go to a separate recognizer so they raise DeleteTap instead of starting
			// an edit.
			_evtDeleteTapped = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			DeleteTitleRightButton.GestureRecognizers.Add(_evtDeleteTapped);

			_evtDeleteTapped.Tapped += OnDeleteTapped;
			this.txtDescription.Unfocused += this.txtDescription_Unfocused;
			// Only the description label is watched, so it hides itself whenever its text becomes
			// empty.
			lbDescription.PropertyChanged += propertyChangedEventHandler;

			stackLayoutLabel.Children.Add(txtDescription);
			stackLayoutLabel.Children.Add(this.lbDescription);
			stackLayoutLabel.Children.Add(this.lbSubtitle);

			StackLayout stackLayoutIn = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
			stackLayoutIn.Children.Add(stackLayoutLabel);

			this.Children.Add(EditTitleLeftButton);
			this.Children.Add(stackLayoutIn);
			this.Children.Add(EditTitleRightButton);
			this.Children.Add(DeleteTitleRightButton);
		}

		/// <summary>
		/// Ends edit mode: it commits the typed text, shows the label again only if the text is not
		/// empty, and restores the subtitle and icon visibility.
		/// </summary>
		public void txtDescription_Unfocused(object sender, FocusEventArgs e)
		{
			this.DescriptionText = this.txtDescription.Text;
			// A bindable property does not raise its change callback when the value is unchanged,
			// so the label is set directly as well.
			this.lbDescription.HtmlText = this.txtDescription.Text;
			// Set explicitly because an unchanged HtmlText raises no PropertyChanged event, and
			// the label, hidden during editing, would otherwise stay hidden.
			this.lbDescription.IsVisible = this.txtDescription.Text != string.Empty;
			this.txtDescription.IsVisible = false;
			this.lbSubtitle.IsVisible = this._withSubtitle;
			this.IconPosistionActions[this.IconPosition](true);
		}

		/// <summary>
		/// Hides a label whose HtmlText is null or empty and shows it otherwise. For example,
		/// DescriptionText "" hides the description, and "Name" shows it.
		/// </summary>
		protected virtual void propertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "HtmlText")
			{
				var lblSender = (Forms9Patch.Label)sender;
				lblSender.IsVisible = lblSender.HtmlText != null && lblSender.HtmlText != "";
			}
		}

		/// <summary>
		/// Copies this layout's HorizontalOptions to both labels and maps it to a text alignment.
		/// Center, Start and End, with or without Expand, each pick the matching alignment. Fill
		/// and FillAndExpand match no branch and leave the previous alignment as it was.
		/// </summary>
		protected virtual void HorizontalChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "HorizontalOptions")
			{
				var stackLayout = (Xamarin.Forms.StackLayout)sender;

				this.lbDescription.HorizontalOptions = stackLayout.HorizontalOptions;
				this.lbSubtitle.HorizontalOptions = stackLayout.HorizontalOptions;

				if (stackLayout.HorizontalOptions.Equals(LayoutOptions.Center) || stackLayout.HorizontalOptions.Equals(LayoutOptions.CenterAndExpand))
				{
					this.lbDescription.HorizontalTextAlignment = TextAlignment.Center;
					this.lbSubtitle.HorizontalTextAlignment = TextAlignment.Center;
				}

				if (stackLayout.HorizontalOptions.Equals(LayoutOptions.Start) || stackLayout.HorizontalOptions.Equals(LayoutOptions.StartAndExpand))
				{
					this.lbDescription.HorizontalTextAlignment = TextAlignment.Start;
					this.lbSubtitle.HorizontalTextAlignment = TextAlignment.Start;
				}

				if (stackLayout.HorizontalOptions.Equals(LayoutOptions.End) || stackLayout.HorizontalOptions.Equals(LayoutOptions.EndAndExpand))
				{
					this.lbDescription.HorizontalTextAlignment = TextAlignment.End;
					this.lbSubtitle.HorizontalTextAlignment = TextAlignment.End;
				}
			}
		}

		/// <summary>
		/// Raises DeleteTap with this control as the sender.
		/// </summary>
		private void OnDeleteTapped(object sender, EventArgs e)
		{
			DeleteTap?.Invoke(this, EventArgs.Empty);
		}
	}
}
