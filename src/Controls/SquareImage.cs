/*
 * A square control that layers an image over a RoundedBox sized larger than the control, so the
 * box's background shows around the image as a border when IsBorderActive is on. Source and
 * CornerRadius reach the children through bindings made in the constructor. Sizes and border state
 * are pushed to the children by the OnPropertyChanged override. TurnBorderOnOff flips
 * IsBorderActive, which either binds the box's background to BorderColor or resets it to
 * Color.Default.
 */
using ZalleDex.Controls.Badge;
using ZalleDex.Models;
using Xamarin.Forms;

namespace ZalleDex.Controls
{
    public class SquareImage : AbsoluteLayout
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SquareImage), Color.Default);
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SquareImage));
        
        public static readonly BindableProperty IsBorderActiveProperty = BindableProperty.Create(nameof(IsBorderActive), typeof(bool), typeof(SquareImage), false);
        public static readonly BindableProperty ImageHeightRequestProperty = BindableProperty.Create(nameof(ImageHeightRequest), typeof(double), typeof(SquareImage), default(double));
        public static readonly BindableProperty ImageWidthRequestProperty = BindableProperty.Create(nameof(ImageWidthRequest), typeof(double), typeof(SquareImage), default(double));
        /// <summary>
        /// CornerRadius defaults to 8 and StrokeSize to 6; StrokeSize is the extra size the box
        /// gets beyond the control's own requests.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SquareImage), 8d);
        public static readonly BindableProperty StrokeSizeProperty = BindableProperty.Create(nameof(StrokeSize), typeof(int), typeof(SquareImage), 6);
        public static readonly BindableProperty PairComponentProperty = BindableProperty.Create(nameof(PairComponent), typeof(PairComponents), typeof(SquareImage));
        /// <summary>
        /// bv is the border box drawn behind the image, and bodyImage shows Source.
        /// </summary>
        private RoundedBox bv;
        private Image bodyImage;

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool IsBorderActive
        {
            get => (bool) GetValue(IsBorderActiveProperty);
            set => SetValue(IsBorderActiveProperty, value);
        }

        public double ImageHeightRequest
        {
            get => (double) GetValue(ImageHeightRequestProperty);
            set => SetValue(ImageHeightRequestProperty, value);
        }

        public double ImageWidthRequest
        {
            get => (double) GetValue(ImageWidthRequestProperty);
            set => SetValue(ImageWidthRequestProperty, value);
        }
        
        public double CornerRadius
        {
            get => (double) GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public int StrokeSize
        {
            get => (int) GetValue(StrokeSizeProperty);
            set => SetValue(StrokeSizeProperty, value);
        }

        public PairComponents PairComponent
        {
            get => (PairComponents)GetValue(PairComponentProperty);
            // Besides SetValue, this setter calls OnPropertyChanged with the caller name
            // PairComponent; the override has no branch for that name and just passes it on to
            // base.
            set
            {
                SetValue(PairComponentProperty, value);
                OnPropertyChanged();
            }
        }

        public SquareImage()
        {
            // The 5,5,0,0 margin moves the image 5 units right and down inside the layout.
            bodyImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5,5,0,0)
            };
            // Binding with this as the source keeps the image's Source in step with the control's
            // Source without going through OnPropertyChanged.
            bodyImage.SetBinding(Image.SourceProperty,new Binding(nameof(Source), source:this));

            bv = new RoundedBox
            {
                BoxNotification = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // CornerRadius is also assigned to bv directly in OnPropertyChanged, so it reaches the
            // box both ways.
            bv.SetBinding(RoundedBox.CornerRadiusProperty, new Binding(nameof(CornerRadius), source: this));
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            
            // Adding bv before bodyImage draws the box underneath, so only its edges show around
            // the image.
            Children.Add(bv);
            Children.Add(bodyImage);
        }

        /// <summary>
        /// Receives every property change on the control and forwards the relevant ones to bv or
        /// bodyImage. A null or blank name returns early, so base is not called for it.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return;
            }

            if (Equals(propertyName, nameof(IsBorderActive)))
            {
                if (IsBorderActive)
                {
                    // While the border is active, the binding makes later BorderColor changes
                    // recolor the box.
                    bv.SetBinding(BackgroundColorProperty, new Binding(nameof(BorderColor), source: this));
                }
                else
                {
                    bv.BackgroundColor = Color.Default;
                }
            }

            if (Equals(propertyName, nameof(HeightRequest)))
            {
                // The box is sized from StrokeSize as it is at this moment; for example,
                // HeightRequest 60 with StrokeSize 6 gives a box height of 66. A later change to
                // StrokeSize alone does not resize the box, since there is no branch for it.
                bv.HeightRequest = HeightRequest + StrokeSize;
            }

            if (Equals(propertyName, nameof(WidthRequest)))
            {
                bv.WidthRequest = WidthRequest + StrokeSize;
            }

            if (Equals(propertyName, nameof(CornerRadius)))
            {
                bv.CornerRadius = CornerRadius;
            }

            if (Equals(propertyName, nameof(ImageHeightRequest)))
            {
                bodyImage.HeightRequest = ImageHeightRequest;
            }

            if (Equals(propertyName, nameof(ImageWidthRequest)))
            {
                bodyImage.WidthRequest = ImageWidthRequest;
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Toggles IsBorderActive, and the resulting property change runs the IsBorderActive branch
        /// of OnPropertyChanged.
        /// </summary>
        public void TurnBorderOnOff()
        {
            if (IsBorderActive)
            {
                IsBorderActive = false;
            }
            else
            {
                IsBorderActive = true;
            }
        }
    }
}
