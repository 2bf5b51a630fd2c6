/*
 * Holds the component pairs shown in a wizard step. ExecuteLoadItems reads the pair list on a
 * background task and returns listPairComponents, which the constructor starts as an empty
 * collection.
 */
using ZalleDex.Models;
using ZalleDex.Resources;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ZalleDex.ViewModels.InstallationWizard
{
    public class WizardStepViewModel : BaseViewModel
    {
		#region Attributes
        ObservableCollection<PairComponents> _listPairComponents { get; set; }

		public ObservableCollection<PairComponents> listPairComponents 
		{
			get { return _listPairComponents; }
			set 
			{
                // Assigning the same instance again raises no change notification.
                if (_listPairComponents != value)
                {
                    _listPairComponents = value;
                    OnPropertyChanged("listPairComponents");
                }
			}
		}

      
		#endregion
		public WizardStepViewModel()
		{
            listPairComponents = new ObservableCollection<PairComponents>();
		}

      public async Task<ObservableCollection<PairComponents>> ExecuteLoadItems()
      {
          // While a load is running, the current collection is returned without a new fetch.
          if (IsBusy)
              return listPairComponents;

          IsBusy = true;

          await Task.Run(() =>
          {
              try
              {
                  var listpair = NornetixService.Instance.GetPairComponentsList(true);

                  // A null or empty result keeps the previous collection, so such a load, or one
                  // that throws, returns what was there before.
                  if (listpair != null && listpair.Count > 0)
                  {
                      listPairComponents = new ObservableCollection<PairComponents>(listpair);
                  }
              }
              catch (Exception)
              {
            
              }
          });

          IsBusy = false;

          return listPairComponents;
      }
    }
}
