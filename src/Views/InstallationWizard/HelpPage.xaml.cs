/*
 * Help screen: after loading its XAML, it starts the shared App.RunningTask unless that task is
 * already running, and a single tap on the help image pops this page off the navigation stack.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalleDex.Views.InstallationWizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();

            // Runs after InitializeComponent because it uses imgHelp, which only exists once the
            // XAML has been loaded.
            Init();
        }

        private void Init()
        {
            // Start the task
            if (!App.RunningTask.IsTaskRunning)
            {
                App.RunningTask.Start();
            }
            var tapGestureRecognizerImgHelp = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };
            tapGestureRecognizerImgHelp.Tapped += (s, e) =>
            {
                Navigation.PopAsync();
            };
            imgHelp.GestureRecognizers.Add(tapGestureRecognizerImgHelp);
        }
    }
}
