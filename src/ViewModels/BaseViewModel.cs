using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ZalleDex.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification and the busy state that pages read while a
    /// load runs.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
                OnPropertyChanged("IsNotBusy");
            }
        }

        public bool IsNotBusy => !IsBusy;

        /// <summary>
        /// Nothing pages the data, so there is always more to load.
        /// </summary>
        public bool CanLoadMore { get; } = true;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs the load action with IsBusy set.
        /// </summary>
        protected Task ExecuteLoadCommand(Action action)
        {
            IsBusy = true;
            try
            {
                action();
            }
            finally
            {
                IsBusy = false;
            }
            return Task.CompletedTask;
        }
    }
}
