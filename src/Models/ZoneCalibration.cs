using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZalleDex.Service.BusinessObjects;

namespace ZalleDex.Models
{
    /// <summary>
    /// One zone (valve, supply or the box) during the calibration wizard, with its flows and the
    /// exhaust vents measured in it.
    /// </summary>
    public class ZoneCalibration : INotifyPropertyChanged
    {
        private int _zoneFlow;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ZoneID { get; set; }
        public string ZoneName { get; set; }
        public int ZoneFlow { get => _zoneFlow; set { _zoneFlow = value; OnPropertyChanged(); } }
        public int ZoneMaxFlow { get; set; }
        public NodeInfo NodeInfo { get; set; }
        public List<NodeExhaustVent> ExhaustVents { get; set; }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
