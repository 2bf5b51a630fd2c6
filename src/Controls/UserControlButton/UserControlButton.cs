/*
 * Shows a tappable icon inside a rounded outlined frame, where the icon image follows the control
 * level and the outline, background and icon colors follow the status together with the level.
 * Both values are bindable properties whose change callbacks feed the static lookup tables: a
 * level change swaps the image and recolors, and a status change only recolors. SetColor is the
 * single place that applies a colour scheme, reading both current property values each time. Taps
 * on the inner icon are re-raised through the public Tapped event.
 */
using System;
using System.Collections.Generic;
using ZalleDex.Helpers;
using ZalleDex.Renderers;
using Forms9Patch;
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Controls.UserControlButton
{
    public class UserControlButton : Forms9Patch.Frame
    {
        public event EventHandler Tapped;
        public static readonly BindableProperty UserControlLevelProperty = BindableProperty.Create(
            nameof(UserControlLevel),
            typeof(ControlLevel),
            typeof(UserControlButton),
            defaultValue: ControlLevel.None,
            propertyChanged: HandleUserControlLevelChanged,
            defaultBindingMode: BindingMode.OneWay
        );

        public static readonly BindableProperty StatusProperty = BindableProperty.Create(
            nameof(Status),
            typeof(ControlStatus),
            typeof(UserControlButton),
            defaultValue: ControlStatus.Inactive,
            propertyChanged: HandleUserControlStatusChanged,
            defaultBindingMode: BindingMode.OneWay
        );

        /// <summary>
        /// Only the property-changed callback refreshes the visuals here, since bindings and
        /// SetValue calls skip this setter.
        /// </summary>
        public ControlLevel UserControlLevel
        {
            get => (ControlLevel) GetValue(UserControlLevelProperty);
            set => SetValue(UserControlLevelProperty, value);
        }

        public ControlStatus Status
        {
            get => (ControlStatus) GetValue(StatusProperty);
            set
            {
                // SetValue fires the change callback only when the value actually differs, so
                // SetColor below also recolors when the same status is assigned again.
                SetValue(StatusProperty, value);
                SetColor(this);
            }
        }

        private IconView _imageButton = new IconView();
        /// <summary>
        /// A level without an entry here would make the lookup in the level callback throw; None
        /// maps to a null source, which leaves the icon without an image.
        /// </summary>
        private static readonly IDictionary<ControlLevel, string> _controlImage = new Dictionary<ControlLevel, string>
        {
            {ControlLevel.None, null},
            {ControlLevel.Low, "low.png"},
            {ControlLevel.Medium, "medium.png"},
            {ControlLevel.High, "high.png"},
            {ControlLevel.Auto, "auto.png"}
        };

        private struct ColorScheme
        {
            public Color Border { get; set; }
            public Color Background { get; set; }
            public Color Icon { get; set; }

            public ColorScheme(Color border, Color background, Color icon)
            {
                Border = border;
                Background = background;
                Icon = icon;
            }
        }

        /// <summary>
        /// Each status maps to a function of the level, so one status can yield different schemes.
        /// For example, Permanent at Medium gives a matching border and icon color on a black
        /// background, while Permanent at Auto gives the green scheme. EmptyHouse differs from the
        /// grey scheme only at Low.
        /// </summary>
        private static readonly IDictionary<ControlStatus, Func<ControlLevel, ColorScheme>> _statusColor = new Dictionary<ControlStatus, Func<ControlLevel, ColorScheme>>
        {
            {ControlStatus.None, lvl => lvl == ControlLevel.Auto ?
                    new ColorScheme(NornetixColor.Green, NornetixColor.Green, Color.White)
                    : new ColorScheme(Color.FromHex("FFC4C4C9"), Color.FromHex("FFC4C4C9"), Color.White) },
            {ControlStatus.Inactive, lvl => new ColorScheme(Color.FromHex("FFC4C4C9"), Color.FromHex("FFC4C4C9"), Color.White)},
            {ControlStatus.Temporary, lvl => lvl == ControlLevel.Auto ?
                    new ColorScheme(NornetixColor.Green, NornetixColor.Green, Color.White)
                    : new ColorScheme(Color.Black, Color.Black, Color.White)},
            {ControlStatus.Permanent, lvl => lvl == ControlLevel.Auto ?
                    new ColorScheme(NornetixColor.Green, NornetixColor.Green, Color.White)
                    : new ColorScheme(Color.FromRgb(255, 0, 255), Color.Black, Color.FromRgb(255, 0, 255)) },
            {ControlStatus.EmptyHouse, lvl => lvl == ControlLevel.Low ?
                    new ColorScheme(Color.FromRgb(0, 255, 255), Color.Black, Color.FromRgb(0, 255, 255))
                    : new ColorScheme(Color.FromHex("FFC4C4C9"), Color.FromHex("FFC4C4C9"), Color.White) }
        };

        public UserControlButton()
        {
            OutlineRadius = 8;
            OutlineWidth = 2;
            Padding = 5;
            // Inactive is already the default, so no change callback fires; the setter's own
            // SetColor call is what paints the initial colors.
            Status = ControlStatus.Inactive;

            var tapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // The recognizer sits on the icon view, not the frame, so touches on the frame's
            // padding do not raise Tapped.
            _imageButton.GestureRecognizers.Add(tapGestureRecognizer);
            tapGestureRecognizer.Tapped += OnTapped;

            Content = _imageButton;
        }

        private static void HandleUserControlLevelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (UserControlButton)bindable;
            // Guards against a value that is not a ControlLevel, such as null, before it is used
            // as a dictionary key.
            if (!(newValue is ControlLevel lvl))
            {
                return;
            }
           
            button._imageButton.Source = _controlImage[lvl];
            // Recolors because the schemes depend on the level as well as the status.
            SetColor(button);
        }

        private static void HandleUserControlStatusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (UserControlButton)bindable;
            if (!(newValue is ControlStatus))
            {
                return;
            }

            SetColor(button);
        }

        private void OnTapped(object sender, EventArgs e)
        {
            // Re-raises with this control as the sender instead of the gesture recognizer, so
            // handlers receive the button.
            Tapped?.Invoke(this, EventArgs.Empty);
        }

        private static void SetColor(UserControlButton button)
        {
            // Throws if the current status has no entry in _statusColor.
            ColorScheme sc = _statusColor[button.Status](button.UserControlLevel);
            button.OutlineColor = sc.Border;
            button._imageButton.Foreground = sc.Icon; 
            button.BackgroundColor = sc.Background;
        }
    }
}
