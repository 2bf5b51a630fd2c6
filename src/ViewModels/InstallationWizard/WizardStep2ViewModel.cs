/*
 * Supplies the second installation-wizard step with the list of other systems the user can pick
 * from. Binding LoadCommand runs ExecuteLoadCommand, which returns at once while IsBusy is set.
 * Otherwise it fetches the system items on a background task behind a loading dialog and publishes
 * them through ListSystemItem, whose setter raises the change notification the view binds to.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace ZalleDex.ViewModels.InstallationWizard
{
    public class WizardStep2ViewModel : BaseViewModel
    {
        private System.Collections.ObjectModel.ObservableCollection<SystemItem> _listSystemItem { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<SystemItem> ListSystemItem
        {
            get { return _listSystemItem; }
            set
            {
                _listSystemItem = value;
                OnPropertyChanged("ListSystemItem");
            }
        }

        public WizardStep2ViewModel()
        {
        }

        #region Commands

        ICommand _loadCommand;

        public ICommand LoadCommand
        {
            get
            {
                // Built on first read and cached, so every later read returns the same command
                // instance.
                return _loadCommand ?? (_loadCommand = new Command(async () => await ExecuteLoadCommand()));
            }
        }

        #endregion

        #region Methods

        public async Task ExecuteLoadCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            await Task.Run(async () =>
            {
                try
                {
                    // The loading dialog closes when the using block ends, also when the fetch
                    // throws.
                    using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                    {
                        var listSystems = await NornetixService.Instance.GetSystemItems();
                        // Leaves out the entry for the currently loaded system: with items A, B
                        // and C, where B's SystemUniqueID equals the loaded UniqueID, the list
                        // holds A and C.
                        ListSystemItem = new System.Collections.ObjectModel.ObservableCollection<SystemItem>(listSystems.Where(w => w.SystemUniqueID != NornetixService.Instance.NornetixJSON.UniqueID));
                    }
                }
                catch (Exception)
                {
                   
                }
            });

            IsBusy = false;
        }

        #endregion
    }
}
