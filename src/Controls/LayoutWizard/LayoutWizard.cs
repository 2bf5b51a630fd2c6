/*
 * A wizard screen for the installation flow, built as one AbsoluteLayout with two layers. The back
 * layer is a vertical stack: the navigation bar, a five-column step header, a strip with a pointer
 * under the current step, the centre area and an optional bottom bar. The front layer is a centred
 * loading indicator. Callers fill the centre through WizardContent, AddElement and ClearContent,
 * and fill the bottom through BottomStack. The Badges and SelectedBadge setters rebuild the badge
 * row above the content, and SelectedBadge also empties WizardContent.
 */
using ZalleDex.Controls.Navigation;
using ZalleDex.Extensions;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Renderers;
using ZalleDex.Resources;
using ZalleDex.Views.InstallationWizard;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace ZalleDex.Controls.LayoutWizard
{
    /// <summary>
    /// The header always draws five steps, labelled from the first five WizardStepType values. Taps
    /// on the header open WizardStep1 to WizardStep5 only while the selected badge is A.
    /// </summary>
    public class LayoutWizard : AbsoluteLayout
    {
        /// <summary>
        /// Created by SetLoading and toggled by Loading; it is the only child of LoadingStack.
        /// </summary>
        private ActivityIndicator loading;

        /// <summary>
        /// The constructor sets this before it builds the header, because the header colours are
        /// worked out once from it. Setting SelectedStep later changes none of the colours.
        /// </summary>
        private WizardStepType _SelectedStep;
        private int _Badges;
        private WizardStepBadgeType _SelectedBadge;
        private bool _HideBottom;
        /// <summary>
        /// Holds CenterFrame. ScrollToTop and ScrollToElement scroll this view even when a caller's
        /// centerView is shown instead.
        /// </summary>
        private ScrollView _scrollView;

        private CustomFrame CenterFrame { get; set; }
        /// <summary>
        /// Horizontal row of badges at the top of CenterFrame, above WizardContent. The constructor
        /// and the Badges and SelectedBadge setters fill it.
        /// </summary>
        private StackLayout stackSubSteps
        {
            get;
            set;
        }
        /// <summary>
        /// Created empty. Callers add their own buttons. It is placed in the page only when the
        /// constructor's hideBottom is false.
        /// </summary>
        public StackLayout BottomStack
        {
            get;
            private set;
        }
        /// <summary>
        /// Holds the caller's page content inside CenterFrame. The SelectedBadge setter clears it,
        /// so add content after choosing the badge.
        /// </summary>
        public StackLayout WizardContent
        {
            get;
            private set;
        }
        public StackLayout LoadingStack
        {
            get;
            set;
        }
        /// <summary>
        /// Set to the caller's centerView when one is given, otherwise to the internal scroll view.
        /// </summary>
        public View CenterView
        {
            get;
            set;
        }
        public NavigationController Nav
        {
            get;
            set;
        }
        public WizardStepType SelectedStep
        {
            get
            {
                return _SelectedStep;
            }
            set
            {
                _SelectedStep = value;
            }
        }
        /// <summary>
        /// Getter returns the stored count, which the setter clamps and the constructor does not.
        /// </summary>
        public int Badges
        {
            get
            {
                return _Badges;
            }
            set
            {
                // Clamps to the range from 1 to the number of WizardStepBadgeType names. For
                // example, 0 or negative gives 1, and with four names, 9 gives 4.
                _Badges = (value <= 1) ? 1 : (value >= Enum.GetNames(typeof(WizardStepBadgeType)).Length) ? Enum.GetNames(typeof(WizardStepBadgeType)).Length : value;
                // Rebuilds the row from scratch so that no badges from an earlier count remain.
                stackSubSteps.Children.Clear();
                for (int i = 0; i < Badges; i++)
                {
                    // Enum.ToObject maps the loop index to the enum member whose underlying value
                    // is i. Badge i is therefore labelled with that member's name and is green
                    // only when it matches SelectedBadge.
                    bool IsSelected = (_SelectedBadge == (WizardStepBadgeType)Enum.ToObject(typeof(WizardStepBadgeType), i)) ? true : false;
                    stackSubSteps.Children.Add(Helpers.Controls.CreateBadge(20, 10, ((WizardStepBadgeType)Enum.ToObject(typeof(WizardStepBadgeType), i)).ToString(), IsSelected ? NornetixColor.Green : NornetixColor.ButtonGray, LayoutOptions.Center));
                }
            }
        }
        /// <summary>
        /// Setting this redraws the badges and wipes WizardContent, even when the value does not
        /// change.
        /// </summary>
        public WizardStepBadgeType SelectedBadge
        {
            get
            {
                return _SelectedBadge;
            }
            set
            {
                _SelectedBadge = value;

                WizardContent.Children.Clear();
                stackSubSteps.Children.Clear();

                for (int i = 0; i < Badges; i++)
                {
                    bool IsSelected = (_SelectedBadge == (WizardStepBadgeType)Enum.ToObject(typeof(WizardStepBadgeType), i)) ? true : false;
                    stackSubSteps.Children.Add(Helpers.Controls.CreateBadge(20, 10, ((WizardStepBadgeType)Enum.ToObject(typeof(WizardStepBadgeType), i)).ToString(), IsSelected ? NornetixColor.Green : NornetixColor.ButtonGray, LayoutOptions.Center));
                }
            }
        }
        /// <summary>
        /// Only toggles visibility. If the constructor was given hideBottom true, BottomStack was
        /// never added, so setting false shows nothing. The constructor does not initialise this
        /// field.
        /// </summary>
        public bool HideBottom
        {
            get
            {
                return _HideBottom;
            }
            set
            {
                _HideBottom = value;
                BottomStack.IsVisible = !_HideBottom;
            }
        }

        /// <summary>
        /// numBadges is stored without the clamp that the Badges setter applies. A count larger
        /// than the enum produces badges labelled with plain numbers, because Enum.ToObject accepts
        /// values that have no named member.
        /// </summary>
        public LayoutWizard(WizardStepType step, int numBadges, Page page, View centerView = null, Color? centerBackgroundColor = null, bool hideBottom = false)
        {
            _SelectedStep = step;
            _Badges = numBadges;

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = 0;
            Margin = 0;

            var Layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,

                BackgroundColor = centerBackgroundColor ?? NornetixColor.LightGray,
            };

            Nav = new NavigationController();
            // The title bar raises the navigation bar for the given page, with left and right
            // buttons.
            Layout.Children.Add(Nav.CreateNav(page, TitleBar.BarBtnEnum.bbLeftRight, AppResources.WizardPageTitle, NornetixColor.Green));

            // One 95-unit row with five equal columns. Each column gets a coloured BoxView with a
            // stack of labels above it in the same cell.
            var Steps = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                HeightRequest = 95,
                BackgroundColor = NornetixColor.LightGray,
                VerticalOptions = LayoutOptions.Start,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = 95 },
                }
            };

            // A 20-unit strip under the header with the same five columns. Only the column of the
            // current step gets a canvas, which draws the pointer.
            var BackgroundBar = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                HeightRequest = 20,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions =
                {
                    new RowDefinition { Height = 20 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // The loop runs over indices 0 to 4 to match the five columns. It uses the first five
            // WizardStepType values for the step labels.
            for (int i = 0; i <= 4; i++)
            {
                var boxView = new BoxView
                {
                    ClassId = (page as WizardFinalStep != null) ? null : i.ToString(),
                };

                // One recognizer is shared by the box and both labels, so a tap anywhere in the
                // column has the same effect. The handler closes over this iteration's boxView.
                var tapRecognizeer = new TapGestureRecognizer();
                tapRecognizeer.Tapped += (s, e) =>
                {
                    // On WizardStep3 with badge D, header taps are ignored entirely.
                    if (page as WizardStep3 != null && SelectedBadge == WizardStepBadgeType.D)
                    {
                        return;
                    }
                    // ClassId holds the column index as text. Column n opens the page for step
                    // n+1, and only while the selected badge is A.
                    switch (boxView.ClassId)
                    {
                        case "0":
                            // Navigation is queued on the main thread; the tap handler itself does
                            // not wait for it.
                            if (_SelectedBadge == WizardStepBadgeType.A)
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Navigation.ToPageWithoutNavigationBar<WizardStep1>();
                                });
                            break;
                        case "1":
                            if (_SelectedBadge == WizardStepBadgeType.A)
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Navigation.ToPageWithoutNavigationBar<WizardStep2>();
                                });
                            break;
                        case "2":
                            if (_SelectedBadge == WizardStepBadgeType.A)
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Navigation.ToPageWithoutNavigationBar<WizardStep3>();
                                });
                            break;
                        case "3":
                            if (_SelectedBadge == WizardStepBadgeType.A)
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Navigation.ToPageWithoutNavigationBar<WizardStep4>();
                                });
                            break;
                        case "4":
                            if (_SelectedBadge == WizardStepBadgeType.A)
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Navigation.ToPageWithoutNavigationBar<WizardStep5>();
                                });
                            break;
                    }
                };
                boxView.GestureRecognizers.Add(tapRecognizeer);

                var label1 = new Xamarin.Forms.Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Text = (i + 1).ToString(),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                };
                label1.AdjustFontSize();

                var label2 = new Forms9Patch.Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HtmlText = ((WizardStepType)Enum.ToObject(typeof(WizardStepType), i)).ToDescription(),
                    FontSize = 12,
                    Fit = Forms9Patch.LabelFit.Width,
                    Lines = 2,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Margin = new Thickness(3, 0)
                };
                label2.AdjustFontSize();

                label1.GestureRecognizers.Add(tapRecognizeer);
                label2.GestureRecognizers.Add(tapRecognizeer);

                var innerStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center
                };
                innerStack.Children.Add(label1);
                innerStack.Children.Add(label2);

                // Compares the current step's position among Enum.GetValues with the column. For
                // example, if the current step is at position 2, columns 0 and 1 are green, column
                // 2 is black with a pointer, and columns 3 and 4 are light gray.
                if (Array.IndexOf(Enum.GetValues(SelectedStep.GetType()), SelectedStep) > i)
                {
                    boxView.Color = NornetixColor.Green;
                    label1.TextColor = NornetixColor.White;
                    label2.TextColor = NornetixColor.White;
                }
                else if (Array.IndexOf(Enum.GetValues(SelectedStep.GetType()), SelectedStep) == i)
                {
                    // The pointer canvas sits in the strip below the black current-step box.
                    SKCanvasView skiaView = new SKCanvasView();
                    skiaView.PaintSurface += Canvas_PaintSurface;
                    BackgroundBar.Children.Add(skiaView, i, 0);

                    boxView.Color = NornetixColor.Black;
                    label1.TextColor = NornetixColor.White;
                    label2.TextColor = NornetixColor.White;
                }
                else
                {
                    boxView.Color = NornetixColor.LightGray;
                    label1.TextColor = NornetixColor.Black;
                    label2.TextColor = NornetixColor.Black;
                }

                // innerStack is added after the box, so it draws on top of the box in the same
                // cell.
                Steps.Children.Add(boxView, i, 0);
                Steps.Children.Add(innerStack, i, 0);
            }

            CenterFrame = new CustomFrame
            {
                BackgroundColor = NornetixColor.White,
                Margin = 25,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderRadius = 12,
                BorderWidth = 2
            };

            _scrollView = new ScrollView();
            _scrollView.Content = CenterFrame;

            BottomStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = NornetixColor.LightGray
            };

            stackSubSteps = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                MinimumHeightRequest = 20
            };
            
            for (int i = 0; i < _Badges; i++)
            {
                bool IsSelected = (_SelectedBadge == (WizardStepBadgeType)Enum.ToObject(typeof(WizardStepBadgeType), i)) ? true : false;
                stackSubSteps.Children.Add(Helpers.Controls.CreateBadge(20, 10, ((WizardStepBadgeType)Enum.ToObject(typeof(WizardStepBadgeType), i)).ToString(), IsSelected ? NornetixColor.Green : NornetixColor.ButtonGray, LayoutOptions.Center));
            }

            WizardContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Stacks the badge row over WizardContent. TranslationY lifts both 30 units at render
            // time without changing their measured space.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                },
                TranslationY = -30
            };
            grid.Children.Add(stackSubSteps, 0, 0);
            grid.Children.Add(WizardContent, 0, 1);

            CenterFrame.Content = grid;

            // With a caller's centerView, CenterFrame, the badges and WizardContent are built but
            // not shown.
            CenterView = centerView ?? _scrollView;

            Layout.Children.Add(Steps);
            Layout.Children.Add(BackgroundBar);
            Layout.Children.Add(CenterView);
            if (!hideBottom)
            {
                Layout.Children.Add(BottomStack);
            }
            LoadingStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = 12,
            };

            // Proportional bounds of 0,0,1,1 make the main stack fill the whole AbsoluteLayout.
            Children.Add(Layout, new Rectangle(0, 0, 1, 1),AbsoluteLayoutFlags.All);

            // Centred by proportional position. The -1 sizes let the loading stack take its own
            // natural size.
            Children.Add(LoadingStack, new Rectangle(0.5, 0.5, -1, -1), AbsoluteLayoutFlags.PositionProportional);

            // Runs last because it adds to LoadingStack, which must already exist. LoadingStack
            // stays visible until Loading is first called.
            SetLoading();
        }

        /// <summary>
        /// Draws a filled black triangle pointing down, spanning the full width of the canvas at
        /// the top and meeting at the bottom centre. Sizes come from e.Info, so they are in surface
        /// pixels.
        /// </summary>
        private void Canvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            // The clear colour fills the canvas around the triangle.
            SKColor backgroundColor = new SKColor(242, 242, 242);


            canvas.Clear(backgroundColor);

            using (var paint = new SKPaint())
            {

                paint.IsAntialias = true;
                paint.Color = SKColors.Black;
                paint.IsStroke = false;
                paint.StrokeCap = SKStrokeCap.Round;

                using (var path = new SKPath())
                {
                    // On an empty path, LineTo starts the contour at the origin, which is the
                    // top-left corner.
                    path.LineTo(0, 0);
                    path.LineTo(e.Info.Width, 0);
                    path.LineTo(0.5f * e.Info.Width, e.Info.Height);
                    path.Close();

                    canvas.DrawPath(path, paint);
                }
            }
        }

        /// <summary>
        /// Creates the indicator in its idle state. Loading(true) starts it.
        /// </summary>
        private void SetLoading()
        {
            loading = new ActivityIndicator
            {
                Color = NornetixColor.Green,
            };
            LoadingStack.Children.Add(loading);
        }

        /// <summary>
        /// Appends below any earlier content. Elements only appear on screen when the internal
        /// scroll view is the CenterView.
        /// </summary>
        public void AddElement(View element)
        {
            WizardContent.Children.Add(element);
        }
        public void ClearContent()
        {
            WizardContent.Children.Clear();
        }
        /// <summary>
        /// Opacity applies to the whole layout, the loading layer included. While busy, everything,
        /// the spinner too, draws at 60 percent.
        /// </summary>
        public void Loading(bool IsBusy)
        {
            if (IsBusy)
            {
                Opacity = .6;
            }
            else
            {
                Opacity = 1;
            }
            if (loading != null)
            {
                loading.IsRunning = IsBusy;
                loading.IsVisible = IsBusy;
                // Hiding the stack as well removes the padded loading area when the spinner is not
                // running.
                LoadingStack.IsVisible = IsBusy;
            }
        }

        /// <summary>
        /// Scrolls the internal scroll view to its origin. It has no effect on a centerView that a
        /// caller supplied.
        /// </summary>
        public async Task ScrollToTop(bool animated)
        {
            await _scrollView.ScrollToAsync(0, 0, animated);
        }

        /// <summary>
        /// The element should be inside CenterFrame's content for the scroll view to locate it.
        /// </summary>
        public async Task ScrollToElement(Element element, ScrollToPosition position, bool animated)
        {
            await _scrollView.ScrollToAsync(element, position, animated);
        }
    }
}
