/*
 * Builds a list row from five views bound by property name to ZoneImage, StatusImage, Location,
 * Description and DetailImage on the row's binding context, and wraps them in a NornetixFrame.
 * Left to right the row holds a picture with a badge laid over it, a column with a location line
 * above a description line, and a detail image at the far end. The location line starts hidden,
 * and a property-changed handler shows it only while its bound HtmlText is non-empty.
 */
using System.ComponentModel;
using ZalleDex.Controls.NornetixFrame;
using Xamarin.Forms;

namespace ZalleDex.ViewCells
{
	/// <summary>
	/// List row for a zone: picture with a status badge, location and description text, and a
	/// trailing detail image, all inside a NornetixFrame.
	/// </summary>
	public class CommunicationViewCell : ViewCell
	{
		public CommunicationViewCell()
		{
			Image zoneImage = new Image
			{
				Aspect=Aspect.AspectFit,
				HorizontalOptions=LayoutOptions.StartAndExpand,
				VerticalOptions=LayoutOptions.Center,
			};
			zoneImage.SetBinding(Image.SourceProperty, "ZoneImage");

			// The badge shares grid cell (0,0) with the zone picture, and the translations move it
			// 35 up and 20 right so it sits over the picture's upper part rather than beside it.
			Image statusImage = new Image
			{
				MinimumHeightRequest=12,
				MinimumWidthRequest=12,
				HorizontalOptions=LayoutOptions.Center,
				VerticalOptions=LayoutOptions.Center,
				TranslationY=-35,
				TranslationX=20,
			};
			statusImage.SetBinding(Image.SourceProperty, "StatusImage");

			Forms9Patch.Label location = new Forms9Patch.Label
			{
				FontFamily="Arial",
				FontSize=19,
				FontAttributes= FontAttributes.Bold,
				TextColor=Helpers.Constants.NornetixColor.Black,
				IsVisible=false,
			};
			location.SetBinding(Forms9Patch.Label.HtmlTextProperty, "Location");
			// Visibility follows the bound text: each HtmlText change re-runs the check, so the
			// line reappears when a later context supplies a location and disappears again when it
			// is cleared.
			location.PropertyChanged += propertyChangedEventHandler;
			location.AdjustFontSize();

			Forms9Patch.Label description = new Forms9Patch.Label
			{
				FontFamily="Arial",
				TextColor=Helpers.Constants.NornetixColor.TextGray,
				FontSize=16
			};
			description.SetBinding(Forms9Patch.Label.HtmlTextProperty, "Description");
			// The description label has no such handler, so it keeps its space in the row even
			// when its text is empty.
			description.AdjustFontSize();

			Image detailImage = new Image
			{
				Aspect=Aspect.AspectFit,
				HorizontalOptions=LayoutOptions.EndAndExpand,
				VerticalOptions=LayoutOptions.Center,
				Margin=new Thickness(0,0,15,0),
			};
			detailImage.SetBinding(Image.SourceProperty, "DetailImage");

			View = new NornetixFrame
			{
				Content = new StackLayout {
						Orientation = StackOrientation.Horizontal, 
						VerticalOptions=LayoutOptions.FillAndExpand,
						HorizontalOptions=LayoutOptions.FillAndExpand,
						HeightRequest=100,
						Spacing=0,
						Children = {
								new Grid
								{
									// One 100-high by 80-wide cell, matching the row's
									// HeightRequest of 100, holds both the picture and its badge.
									RowDefinitions =
									{
										new RowDefinition { Height = 100 },
									},
									ColumnDefinitions =
									{
										 new ColumnDefinition {Width=80 },
									},
									Margin=new Thickness(15,0,0,0),
									Children= 
									{
										{ zoneImage, 0, 0 },
										{ statusImage, 0, 0 },
									}
								},
								new Forms9Patch.StackLayout
								{
									Orientation=StackOrientation.Vertical,
									HorizontalOptions=LayoutOptions.FillAndExpand,
									Children=
									{
										new StackLayout
										{
											Orientation=StackOrientation.Vertical,
											HorizontalOptions=LayoutOptions.FillAndExpand,
											VerticalOptions=LayoutOptions.CenterAndExpand,
											Padding= new Thickness(10,0,0,0),
											Children=
											{
												location,
												description,
											}
										}
									}
								},
								detailImage,
						}
				},
				VerticalOptions=LayoutOptions.CenterAndExpand,
				Margin=new Thickness(0,0,0,8),
				Padding=5,
			};
		}

		/// <summary>
		/// Reacts only to the "HtmlText" property and casts the sender to Forms9Patch.Label, so it
		/// must only be attached to labels of that type; being virtual, a subclass can replace the
		/// rule.
		/// </summary>
		protected virtual void propertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "HtmlText")
			{
				((Forms9Patch.Label)sender).IsVisible = ((Forms9Patch.Label)sender).HtmlText != null && ((Forms9Patch.Label)sender).HtmlText != "";
			}
		}
	}
}
