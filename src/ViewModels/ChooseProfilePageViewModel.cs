/*
 * Exposes two commands for a profile-choosing page. Each is created on the first read of its
 * property and then reused, so every binding gets the same instance. Each command awaits its
 * Execute method, which returns at once if IsBusy is already set and otherwise sets IsBusy, awaits
 * a background task and clears IsBusy. NornetixJSON, FileExist and IsFileCreated are plain
 * settable properties with no change notification.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PCLStorage;

using ZalleDex.Models;
using static ZalleDex.Helpers.Constants;
using Newtonsoft.Json;
using ZalleDex.Service.BusinessObjects;

namespace ZalleDex.ViewModels
{
	public class ChooseProfilePageViewModel : BaseViewModel
	{
        #region Privates

        ICommand _loadCommand, _loadCreateFileCommand;

        #endregion

        public NornetixJSON NornetixJSON { get; set; }
        public bool FileExist { get; set; }
        public bool IsFileCreated { get; set; }
		public ChooseProfilePageViewModel ()
		{
        }

        #region FileRead Command

        public ICommand LoadCommand
        {
            get { return _loadCommand ?? (_loadCommand = new Command(async () => await ExecuteLoadCommand())); }
        }

        public ICommand LoadCreateFileCommand
        {
            get { return _loadCreateFileCommand ?? (_loadCreateFileCommand = new Command(async () => await ExecuteCreateFileCommand())); }
        }

        public async Task ExecuteLoadCommand()
        {
            // A second tap while a run is in progress is ignored rather than queued.
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
            });
            IsBusy = false;
        }

        public async Task ExecuteCreateFileCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {

            });
            IsBusy = false;
        }

        #endregion
    }
}
