using Xamarin.Forms;

namespace ZalleDex.Controls.Badge
{
    /// <summary>
    /// A box with rounded corners (BoxView.CornerRadius). BoxNotification raises it like a
    /// notification bubble: the platform draws it with a shadow.
    /// </summary>
    public class RoundedBox : BoxView
    {
        public static readonly BindableProperty BoxNotificationProperty = BindableProperty.Create(nameof(BoxNotification), typeof(bool), typeof(RoundedBox), false);

        public bool BoxNotification
        {
            get => (bool)GetValue(BoxNotificationProperty);
            set => SetValue(BoxNotificationProperty, value);
        }
    }
}
