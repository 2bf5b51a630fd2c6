/*
 * Builds a list row for a paired component: an icon, a title and subtitle label, an optional
 * green-finger image and a grey arrow, all inside a NornetixFrame. Text, icon, padding and
 * background come from bindings on the binding context. OnBindingContextChanged copies that
 * context into PairComponent and sets the icon border and finger image from its IsIndicatorActive
 * flag. Tapping the finger image asks NornetixService to switch the node's indicator, and the
 * local state changes only when that call reports success.
 */
using System;
using Acr.UserDialogs;
using ZalleDex.Controls;
using ZalleDex.Controls.CustomLabel;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Resources;
using Xamarin.Forms;

namespace ZalleDex.ViewCells
{
    public class NornetixNetworkViewCell : ViewCell
    {
        private SquareImage icon;
        Image imageGreenFinger;
        /// <summary>
        /// Bindable bool that defaults to false and binds two-way; the tap handler and
        /// OnBindingContextChanged read PairComponent.IsIndicatorActive, not this property.
        /// </summary>
        public static readonly BindableProperty IsIndicatorActiveProperty =
            BindableProperty.Create(nameof(IsIndicatorActive), typeof(bool),
                typeof(NornetixNetworkViewCell), false, BindingMode.TwoWay);

        public static readonly BindableProperty PairComponentProperty =
           BindableProperty.Create(propertyName: "PairComponent",
               returnType: typeof(Models.PairComponents),
               declaringType: typeof(NornetixNetworkViewCell),
               defaultBindingMode: BindingMode.OneWay, defaultValue: null, propertyChanged: null);

        public bool IsIndicatorActive
        {
            get { return (bool)GetValue(IsIndicatorActiveProperty); }
            set { SetValue(IsIndicatorActiveProperty, value); }
        }

        public PairComponents PairComponent
        {
            get { return (Models.PairComponents)GetValue(PairComponentProperty); }
            // The extra notification fires even when the same component is assigned again, because
            // SetValue alone only notifies on a real change.
            set
            {
                SetValue(PairComponentProperty, value);
                OnPropertyChanged("PairComponent");
            }
        }

        public NornetixNetworkViewCell()
        {
            var layout = new Forms9Patch.StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 70,
                Opacity = 1,
                Spacing = 0,
            };
            // The row's padding comes from the context's Margin property, resolved against the
            // binding context the View inherits from the cell.
            layout.SetBinding(Layout.PaddingProperty, "Margin");
            layout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            // PairComponent still holds its default null while the constructor runs, and
            // OnBindingContextChanged later gives the icon the bound component.
            icon = new SquareImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = new Thickness(25, 0, 8, 0),
                BorderColor = NornetixColor.ShowNodeColor,
                
                PairComponent = PairComponent
            };
            icon.SetBinding(SquareImage.SourceProperty, "Icon");


            var editableLabel = new EditableLabel
            {
                WithSubtitle = true,
                IconPosition = IconPosition.None,
                Margin = new Thickness(0, 0, 5, 0)
            };
            // The subtitle is held to one line, and both the Entry and the display label bind to
            // Title, so edit and read modes show the same text.
            editableLabel.lbSubtitle.Lines = 1;
            editableLabel.txtDescription.SetBinding(Entry.TextProperty, "Title");
            editableLabel.lbDescription.SetBinding(Forms9Patch.Label.HtmlTextProperty, "Title");
            editableLabel.lbSubtitle.SetBinding(Forms9Patch.Label.HtmlTextProperty, "SubTitle");

            var imageLocation = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                Source = "arrow_grey.png",
                Margin = new Thickness(15, 0, 25, 0)
            };

            // Kept as a field so OnBindingContextChanged can give it the on or off image for each
            // new context; it has no Source before that.
            imageGreenFinger = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 25,
            }
            ;

            var descriptionTapped = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // The loading dialog stays open until the using block ends, after both awaited calls.
            // The node is asked for the opposite of the current flag. For example, with
            // IsIndicatorActive false, ShowNodeIndicator(NodeID, true) is sent; on success the
            // flag becomes true, the border toggles and the on image appears.
            descriptionTapped.Tapped += async (s, e) =>
            {
                using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading, null, null, true))
                {
                    if (await NornetixService.Instance.IsBoxConnected())
                    {
                        if (await NornetixService.Instance.ShowNodeIndicator(PairComponent.NodeID, !PairComponent.IsIndicatorActive))
                        {
                            PairComponent.IsIndicatorActive = PairComponent.IsIndicatorActive ? false : true;
                            // The sender is imageGreenFinger, the only view that carries this
                            // recognizer, so the cast yields that image.
                            icon.TurnBorderOnOff();
                            (s as Image).Source = PairComponent.IsIndicatorActive
                                          ? ImageSource.FromFile("small_green_finger_on.png")
                                          : ImageSource.FromFile("small_green_finger_off.png");
                          }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await App.ShowActionNotPerformedAlert();
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.ShowBoxConnectionAlert();
                        });
                    }
                }
            };
            imageGreenFinger.GestureRecognizers.Add(descriptionTapped);
            layout.Children.Add(icon);
            layout.Children.Add(editableLabel);
            // Online state is read only once, here, so a cell built while offline gets no finger
            // image even if the service comes online later.
            if (NornetixService.Instance.isOnline == true)
            {
                layout.Children.Add(imageGreenFinger);
            }

            layout.Children.Add(imageLocation);

            View = new Controls.NornetixFrame.NornetixFrame
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,               
                Margin=new Thickness(0,0,0,8),
                Content = layout,
                Padding = 0,
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Both casts throw if the context is not a PairComponents, and a null context leaves
            // both components null.
            PairComponent = (PairComponents)BindingContext;
            icon.PairComponent = (PairComponents)BindingContext;
            // With no component, the border keeps its current state instead of being reset.
            this.icon.IsBorderActive = PairComponent == null ? this.icon.IsBorderActive : PairComponent.IsIndicatorActive;

            // A null context and an inactive indicator both show the off image.
            this.imageGreenFinger.Source = PairComponent != null && PairComponent.IsIndicatorActive?
                          ImageSource.FromFile("small_green_finger_on.png")
                          : ImageSource.FromFile("small_green_finger_off.png");
        }

    }
}
