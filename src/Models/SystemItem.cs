using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZalleDex
{
    /// <summary>
    /// One unit in the list of saved and discovered units. SystemUniqueID is the unit's serial, the
    /// key of its profile in the saved file.
    /// </summary>
    public class SystemItem : INotifyPropertyChanged
    {
        private string _systemTitle, _systemDescription;
        private bool _systemIsOnline;
        private Color _backgroundColor = Color.Transparent;

        public event PropertyChangedEventHandler PropertyChanged;

        public string SystemTitle { get => _systemTitle; set { _systemTitle = value; OnPropertyChanged(); } }
        public string SystemDescription { get => _systemDescription; set { _systemDescription = value; OnPropertyChanged(); } }
        public string SystemIP { get; set; }
        public string SystemUniqueID { get; set; }

        public bool SystemIsOnline
        {
            get => _systemIsOnline;
            set
            {
                _systemIsOnline = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(WifiSignalImagePath));
                OnPropertyChanged(nameof(textColor));
            }
        }

        /// <summary>The row's colour in the wizard's list: highlighted when it is the chosen unit.</summary>
        public Color BackgroundColor { get => _backgroundColor; private set { _backgroundColor = value; OnPropertyChanged(); } }

        public Color cellBackgroundColor => Color.White;
        public Color textColor => SystemIsOnline ? Color.Black : Color.Gray;
        public string WifiSignalImagePath => SystemIsOnline ? "wifi_on.png" : "wifi_off.png";
        public string ArrowImagePath => "arrow_grey.png";

        public void SetBackgroundColor(bool selected)
        {
            BackgroundColor = selected ? Color.FromHex("#DDEFD0") : Color.Transparent;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
