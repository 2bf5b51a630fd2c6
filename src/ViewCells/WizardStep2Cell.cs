/*
 * Defines a wizard row that shows a system's bold title above a grey description. Both labels bind
 * by name to SystemTitle and SystemDescription on the binding context, and OnBindingContextChanged
 * mirrors that context into the SystemItem property.
 */
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using Xamarin.Forms;

namespace ZalleDex.ViewCells
{
    public class WizardStep2Cell : ViewCell
    {
        public static readonly BindableProperty SystemItemProperty =
            BindableProperty.Create(propertyName: "SystemItem",
                returnType: typeof(SystemItem),
                declaringType: typeof(WizardStep2Cell),
                defaultBindingMode: BindingMode.OneWay, defaultValue: null, propertyChanged: null);

        public SystemItem SystemItem
        {
            get { return (SystemItem)GetValue(SystemItemProperty); }
            set
            {
                // The notification fires even when the same item is assigned again, because
                // SetValue alone only notifies on a change.
                SetValue(SystemItemProperty, value);
                OnPropertyChanged("SystemItem");
            }
        }

        public WizardStep2Cell()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HeightRequest = 60,
                Opacity = 1,
                Spacing = 0,
            };
            // The background follows the context's BackgroundColor property, and both labels must
            // fit within the fixed 60-unit height.
            layout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            Label titleLabel = new Label()
            {
                FontSize = 19,
                TextColor = NornetixColor.Black,
                FontAttributes = FontAttributes.Bold
            };
            titleLabel.SetBinding(Label.TextProperty, "SystemTitle");
            // Both labels get a 20-unit margin on the left and right and none on top or bottom.
            titleLabel.Margin = new Thickness(20, 0);
            titleLabel.AdjustFontSize();

            Label descriptionLabel = new Label()
            {
                FontSize = 16,
                TextColor = NornetixColor.TextGray
            };
            descriptionLabel.SetBinding(Label.TextProperty, "SystemDescription");
            descriptionLabel.Margin = new Thickness(20, 0);
            descriptionLabel.AdjustFontSize();

            layout.Children.Add(titleLabel);
            layout.Children.Add(descriptionLabel);
            View = layout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The cast throws when the context is not a SystemItem, and a null context sets
            // SystemItem to null.
            SystemItem = (SystemItem)BindingContext;
        }
    }
}
