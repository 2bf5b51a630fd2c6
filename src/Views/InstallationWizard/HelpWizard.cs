/*
 * Builds a page entirely in code whose only content is a stack layout holding one label with fixed
 * text.
 */
using Xamarin.Forms;

namespace ZalleDex.Views.InstallationWizard
{
    public class HelpWizard : ContentPage
    {
        public HelpWizard()
        {
            var content = new StackLayout();
            content.Children.Add(new Label
            {
                Text = "Hello Page"
            });
            Content = content;
        }
    }
}
