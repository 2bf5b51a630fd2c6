using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using ZalleDex.Service.BusinessObjects;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Models
{
    /// <summary>
    /// One paired component in the network tree. Level1 to Level3 give its depth under the box;
    /// Parent is the entry it hangs under.
    /// </summary>
    public class PairComponents : INotifyPropertyChanged
    {
        private bool _isIndicatorActive, _isLinkingActive;

        public event PropertyChangedEventHandler PropertyChanged;

        public int NodeID { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public NodeInfo NodeInfo { get; set; }
        public NodeTypes.NodeNetwork NetworkType { get; set; }
        public ImageSource Icon { get; set; }
        public bool Level1 { get; set; }
        public bool Level2 { get; set; }
        public bool Level3 { get; set; }
        public PairComponents Parent { get; set; }

        /// <summary>The component's indicator (its light) is blinking.</summary>
        public bool IsIndicatorActive { get => _isIndicatorActive; set { _isIndicatorActive = value; OnPropertyChanged(); } }

        /// <summary>The component is in link mode.</summary>
        public bool IsLinkingActive { get => _isLinkingActive; set { _isLinkingActive = value; OnPropertyChanged(); } }

        /// <summary>The row's indent: deeper levels sit further right.</summary>
        public Thickness Margin => new Thickness(Level3 ? 60 : Level2 ? 30 : 0, 0, 0, 0);

        public Color BackgroundColor => Level1 ? Color.White : Color.FromHex("#F5F5F5");

        /// <summary>Air quality of the component and its children; of the whole unit without a node.</summary>
        public ZoneQualityStatus AirQualityStatus => NornetixService.Instance.GetAirQuality(NodeInfo);

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
