/*
 * A list cell for an installation wizard step that shows one paired node with an icon, an editable
 * title and subtitle, an indicator toggle image and an edit image. OnBindingContextChanged casts
 * the BindingContext to PairComponents and stores it in PairComponent, then sets the border,
 * images, visibility and outline from it. Tapping the toggle image asks NornetixService to start
 * or stop the node indicator, and the local flag flips only when that call succeeds. Tapping the
 * cell asks the service to switch link mode, refreshes the nodes and calls StepB on the parent
 * page. Editing the title swaps the label for an entry, and losing focus writes the new text as
 * the node's location and saves the config.
 */
using System;
using Xamarin.Forms;
using System.Windows.Input;
using System.Threading.Tasks;
using ZalleDex.Controls;
using ZalleDex.Resources;
using ZalleDex.Controls.CustomLabel;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.Views.InstallationWizard;
using Acr.UserDialogs;

namespace ZalleDex.ViewCells
{
    public class WizardStepCell : MR.Gestures.ViewCell
    {
        #region Variables

        /// <summary>
        /// Its border mirrors the indicator state. It is set from the binding context and flipped
        /// by the toggle tap.
        /// </summary>
        private SquareImage _icon;
        /// <summary>
        /// Its source switches between the on and off images whenever the indicator flag is set or
        /// flipped.
        /// </summary>
        private Image imageGreenFinger;
        private Image imageEdit;
        /// <summary>
        /// Root view of the cell. Its outline marks a node whose linking is active.
        /// </summary>
        private Forms9Patch.StackLayout HorizontalContainer;


        /// <summary>
        /// The toggle handler reads and writes PairComponent.IsIndicatorActive, not this bindable
        /// property.
        /// </summary>
        public static readonly BindableProperty IsIndicatorActiveProperty =
       BindableProperty.Create(propertyName: "IsIndicatorActive",
                               returnType: typeof(bool),
                               declaringType: typeof(WizardStepCell),
                               defaultValue: default(bool),
                               defaultBindingMode: BindingMode.OneWay);

        public bool IsIndicatorActive
        {
            get { return (bool)GetValue(IsIndicatorActiveProperty); }
            set { SetValue(IsIndicatorActiveProperty, value); }
        }

        public static readonly BindableProperty PairComponentProperty =
        BindableProperty.Create(propertyName: "PairComponent",
                                returnType: typeof(PairComponents),
                                declaringType: typeof(WizardStepCell),
                                defaultValue: default(PairComponents),
                                defaultBindingMode: BindingMode.TwoWay);

        public PairComponents PairComponent
        {
            get { return (PairComponents)GetValue(PairComponentProperty); }
            // Raises PropertyChanged explicitly after SetValue.
            set
            {
                SetValue(PairComponentProperty, value);
                OnPropertyChanged("PairComponent");
            }
        }

        public static readonly BindableProperty ParentPageProperty =
            BindableProperty.Create(propertyName: "ParentPage",
                                    returnType: typeof(ContentPage),
                                    declaringType: typeof(WizardStepCell),
                                    defaultValue: default(ContentPage),
                                    defaultBindingMode: BindingMode.TwoWay);

        public ContentPage ParentPage
        {
            // Reads cast the stored page to WizardStep1, so the page given to the constructor must
            // be one or the read throws InvalidCastException.
            get { return (WizardStep1)GetValue(ParentPageProperty); }
            set
            {
                SetValue(ParentPageProperty, value);
                OnPropertyChanged("ParentPage");
            }
        }

        #endregion

        #region Code
        /// <summary>
        /// The layout is built once here. Its content comes from bindings to the context's Margin,
        /// BackgroundColor, Icon, Title and SubTitle, so one cell instance can show different
        /// components.
        /// </summary>
        public WizardStepCell(ContentPage page)
        {
            ParentPage = page;

            HorizontalContainer = new Forms9Patch.StackLayout
            {
                HeightRequest = 70,
                Opacity = 1,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(5, 0, 5, 0)
            };

            // Once the context supplies a Margin, it replaces the 5,0,5,0 padding set above.
            HorizontalContainer.SetBinding(Layout.PaddingProperty, "Margin");
            HorizontalContainer.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));


            _icon = new SquareImage()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = new Thickness(0, 0, 8, 0),
                BorderColor = NornetixColor.ShowNodeColor
            };


            _icon.SetBinding(SquareImage.SourceProperty, "Icon");
            // Takes PairComponent as it stands at construction, before any binding context exists.
            // The icon's own PairComponent is not updated later when the context changes.
            _icon.PairComponent = PairComponent;

            var _title = new EditableLabel()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            _title.lbDescription.VerticalTextAlignment = TextAlignment.Center;

            // The entry and the label both show Title: the entry is for editing and the label
            // displays the text as HTML.
            _title.txtDescription.SetBinding(Entry.TextProperty, new Binding("Title"));
            _title.txtDescription.HorizontalOptions = LayoutOptions.FillAndExpand;

            _title.lbDescription.SetBinding(Forms9Patch.Label.HtmlTextProperty, new Binding("Title"));
            _title.lbSubtitle.SetBinding(Forms9Patch.Label.HtmlTextProperty, new Binding("SubTitle"));

            _title.WithSubtitle = true;
            _title.IconPosition = IconPosition.None;

            // The label's own unfocus handler runs first. The location saved is whatever
            // lbDescription holds after it runs.
            _title.txtDescription.Unfocused += async (s, e) =>
            {
                _title.txtDescription_Unfocused(s, e);

                // The ?. makes each lookup null when its list is null. Both the node info and the
                // config must be found by NodeID, otherwise nothing is written or saved.
                var nInfo = NornetixService.Instance.NornetixJSON.Nodes?.Find(w => w.node == PairComponent.NodeID);
                var nConfig = NornetixService.Instance.NornetixJSON.NodeConfigs?.Find(w => w.node == PairComponent.NodeID);

                if (nInfo != null && nConfig != null)
                {
                    nInfo.location = _title.lbDescription.HtmlText;
                    nConfig.Location = _title.lbDescription.HtmlText;

                    // Only the config is saved. The node info is updated only in memory.
                    await NornetixService.Instance.SaveNodeConfig(nConfig, ModelTypes.NodeConfig.Location).ConfigureAwait(true);
                }
            };


            imageEdit = new Image
            {
                Source = ImageSource.FromFile("small_edit_button.png"),
                WidthRequest = 25,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(5, 0, 3, 0)
            };

            imageGreenFinger = new Image
            {
                Source = ImageSource.FromFile("small_green_finger_off.png"),
                WidthRequest = 25,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(3, 0, 5, 0)
            };

            // A single tap toggles the node's indicator (the blinking node).
            var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                // The loading dialog is disposed when the using block ends, and that includes the
                // early returns.
                using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                {
                    if (!await NornetixService.Instance.IsBoxConnected())
                    {
                        // The alert is posted to the main thread and not awaited, so the loading
                        // dialog closes right after the return.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.ShowBoxConnectionAlert();
                        });

                        return;
                    }

                    //Start/stop blinking node
                    if (!await NornetixService.Instance.ShowNodeIndicator(PairComponent.NodeID, !PairComponent.IsIndicatorActive))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.ShowActionNotPerformedAlert();
                        });

                        return;
                    }

                    
                    // The flag flips only after the service reports success. For example, false
                    // sends a request for true; on success the flag becomes true, the border
                    // toggles and the "on" image is shown.
                    PairComponent.IsIndicatorActive = !PairComponent.IsIndicatorActive;
                    _icon.TurnBorderOnOff();

                    (s as Image).Source = (PairComponent.IsIndicatorActive) ?
                        ImageSource.FromFile("small_green_finger_on.png") : 
                        ImageSource.FromFile("small_green_finger_off.png");
                }
            };

            imageGreenFinger.GestureRecognizers.Add(tapGestureRecognizer);


            var tapGestureRecognizerEdit = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Copies the label text into the entry, hides the label and subtitle, then shows and
            // focuses the entry. The Unfocused handler above takes over from there.
            tapGestureRecognizerEdit.Tapped += (s, e) =>
            {
                _title.txtDescription.Text = _title.lbDescription.HtmlText;
                _title.lbSubtitle.IsVisible = false;
                _title.lbDescription.IsEnabled = false;
                _title.lbDescription.IsVisible = false;
                _title.txtDescription.IsVisible = true;

                _title.txtDescription.Focus();
            };

            imageEdit.GestureRecognizers.Add(tapGestureRecognizerEdit);

            // The order these are added sets the left-to-right order: icon, title, toggle image,
            // edit image.
            HorizontalContainer.Children.Add(_icon);
            HorizontalContainer.Children.Add(_title);
            HorizontalContainer.Children.Add(imageGreenFinger);
            HorizontalContainer.Children.Add(imageEdit);

            Tapped += WizardStepCell_Tapped;

            View = HorizontalContainer;
        }

        /// <summary>
        /// Requests the opposite of the current IsLinkingActive. On success it reloads the nodes
        /// and then advances the wizard through StepB on the parent page. Unlike the indicator
        /// toggle, this handler does not change the local flag.
        /// </summary>
        private async void WizardStepCell_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                if (!await NornetixService.Instance.IsBoxConnected())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.ShowBoxConnectionAlert();
                    });

                    return;
                }

                //Set node to link mode on or off
                if (await NornetixService.Instance.SetLinkMode(PairComponent.NodeID, !PairComponent.IsLinkingActive))
                {
                    await NornetixService.Instance.RefreshNodes();
                    ((WizardStep1)ParentPage).StepB();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.ShowActionNotPerformedAlert();
                    });
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A context of another type makes this cast throw. A null context gives a null
            // PairComponent, which the checks below handle.
            PairComponent = (PairComponents)BindingContext;

            // With no component, the border keeps whatever state it already had.
            _icon.IsBorderActive = (PairComponent == null) ? _icon.IsBorderActive : PairComponent.IsIndicatorActive;

            imageGreenFinger.Source = (PairComponent != null && PairComponent.IsIndicatorActive) ?
                ImageSource.FromFile("small_green_finger_on.png") : 
                ImageSource.FromFile("small_green_finger_off.png");

            // The edit image is hidden for NodeID 1 and when there is no component.
            imageEdit.IsVisible = PairComponent != null && (PairComponent.NodeID != 1);

            // Node 1 always shows the toggle. Any other node shows it only when NodeInfo.IsVIRT()
            // is false, and because of the short-circuit NodeInfo must be non-null for those
            // nodes.
            imageGreenFinger.IsVisible = PairComponent != null && (PairComponent.NodeID == 1 || !PairComponent.NodeInfo.IsVIRT());

            // The green outline is applied only when linking is active, and cleared otherwise.
            if (PairComponent != null && PairComponent.IsLinkingActive)
            {
                HorizontalContainer.OutlineWidth = 2;
                HorizontalContainer.OutlineRadius = 3;
                HorizontalContainer.OutlineColor = NornetixColor.Green;
            }
            else
            {
                // OutlineRadius is left at its last value here, and only the width and colour are
                // cleared.
                HorizontalContainer.OutlineWidth = 0;
                HorizontalContainer.OutlineColor = Color.Transparent;
            }
        }
        #endregion
    }
}
