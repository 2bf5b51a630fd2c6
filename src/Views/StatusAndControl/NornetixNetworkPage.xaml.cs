/*
 * Shows the network's master box and a list of paired components, and lets an installer open a
 * component's page or switch the master's show-node indicator on and off. Init builds the view
 * model, awaits its load, and then styles controls from the loaded master state, so the order of
 * those steps matters. RefreshNetwork rebuilds the master entry and the list from NornetixService.
 * Leaving the page sends an off request for every node whose indicator is on, and the back button
 * goes to ChooseSystemPage.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.ViewModels.StatusAndControl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace ZalleDex.Views.StatusAndControl
{
    public partial class NornetixNetworkPage: ContentPage
    {
		/// <summary>
		/// Null until Init assigns BindingContext, so any member that reads ViewModel must run
		/// after that assignment.
		/// </summary>
		NornetixNetworkViewModel ViewModel => BindingContext as NornetixNetworkViewModel;
		object syncLock = new object();

		public NornetixNetworkPage()
		{
			InitializeComponent();
			Init();
		}

        async void Init() 
		{
			NavigationPage.SetHasNavigationBar(this, false);

			//Nornetix Network master viewcell
			BindingContext = new NornetixNetworkViewModel();
			// Awaited before the Master reads below, so the border and icon reflect the loaded
			// indicator state and not a default.
			await ViewModel.ExecuteLoadCommand();

			//Nornetix Network display components
            NornetixNetworkPageTextLabel.TextColor = NornetixColor.TextGray;
            NornetixNetworkPageTextLabel.FontSize = 16;
			NornetixNetworkPageTextLabel.AdjustFontSize();

			NornetixNetworkPageMasterTitleLabel.TextColor = NornetixColor.Green;
            NornetixNetworkPageMasterTitleLabel.FontSize = 22;
			NornetixNetworkPageMasterTitleLabel.AdjustFontSize();

            NornetixNetworkPageExhaustTitleLabel.TextColor = NornetixColor.Green;
            NornetixNetworkPageExhaustTitleLabel.FontSize = 22;
			NornetixNetworkPageExhaustTitleLabel.AdjustFontSize();

			imgMasterIcon.BorderColor = NornetixColor.ShowNodeColor;
			imgMasterIcon.IsBorderActive = ViewModel.Master.IsIndicatorActive;
			btnMasterShowNode.Source = (ViewModel.Master.IsIndicatorActive) ? ImageSource.FromFile("small_green_finger_on.png") : ImageSource.FromFile("small_green_finger_off.png");
			btnMasterShowNode.WidthRequest = 25;
			// The show-node button is hidden unless the service reports it is online.
			btnMasterShowNode.IsVisible = NornetixService.Instance.isOnline;

			// Tapping the master frame opens the component page for node 1.
			frameBox.Tapped = NornetixFrame_TappedEvent;

			//add tap gesture to show node indicator image
			var masterShowListner = new TapGestureRecognizer();
            masterShowListner.Tapped += async (s, e) => 
			{
				//Show busy indicator
                using (UserDialogs.Instance.Loading(ZalleDex.Resources.AppResources.ApplicationLoading, null, null, true))
				{
                    //check box connection
					if (await NornetixService.Instance.IsBoxConnected())
					{
						// Asks the box to set node 1's indicator to the opposite of the current
						// border state. On success the border and icon flip together and the
						// return skips the failure alert; the loading dialog closes when the using
						// block exits.
						if (await NornetixService.Instance.ShowNodeIndicator(1, !imgMasterIcon.IsBorderActive))
						{
							imgMasterIcon.TurnBorderOnOff();
							btnMasterShowNode.Source = (imgMasterIcon.IsBorderActive) ? ImageSource.FromFile("small_green_finger_on.png") : ImageSource.FromFile("small_green_finger_off.png");
							return ;
						}

					//nornetix action not performed
					Device.BeginInvokeOnMainThread(
						async () => 
							{
								await App.ShowActionNotPerformedAlert();
								return;
							});

					}
					else
					{
						Device.BeginInvokeOnMainThread(
							async () =>
							{
								await App.ShowBoxConnectionAlert();
								return;
							});
					}
				}
			};
			btnMasterShowNode.GestureRecognizers.Add(masterShowListner);

			//master view with menu layout
			Content = new Controls.MenuLayout.MenuLayout(Scroll, this, ZalleDex.Resources.AppResources.NornetixNetworkPageTitle, NornetixColor.Black, PageSegmentUserType.InstallerUser);
			this.BackgroundColor = Color.White;
		}

		/// <summary>
		/// Resizes the list each time an item appears, at 80 units per row, so 5 components give a
		/// height of 400.
		/// </summary>
		void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e) 
		{
			ListView listView = sender as ListView;

			if (listView.ItemsSource != null)
			{
				listView.HeightRequest = (listView.ItemsSource as ObservableCollection<PairComponents>).Count * 80;
			}

		}

		//Navigate to master component page
        async void NornetixFrame_TappedEvent(object sender, EventArgs e)
        {
            //Show busy indicator
            using (UserDialogs.Instance.Loading(ZalleDex.Resources.AppResources.ApplicationLoading, null, null, true))
			{
				var nextPage = new ComponentPage(1);
				NavigationPage.SetHasNavigationBar(nextPage,false);
				await Navigation.PushAsync(nextPage);
			}
        }

        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
			//Show busy indicator
            using (UserDialogs.Instance.Loading(ZalleDex.Resources.AppResources.ApplicationLoading, null, null, true))
			{
				// A null or non-PairComponents item returns at once, and the using block still
				// closes the loading dialog.
				if (e.Item == null || !(e.Item is PairComponents))
					return;

				var nextPage = new ComponentPage((e.Item as PairComponents).NodeID);
				NavigationPage.SetHasNavigationBar(nextPage,false);
	            await Navigation.PushAsync(nextPage);
			}
        }


		public void RefreshNetwork() 
		{
			// The master is the first node for which IsBox() is true; a null node list also gives
			// null here.
			var master = NornetixService.Instance.NornetixJSON.Nodes?.FirstOrDefault(w => w.IsBox());

			if (master != null)      //nornetix box available
			{
				ViewModel.Master = new PairComponents()
				{
					Title = master.location,
					SubTitle = master.NodeImageInfo?.OfficialName,
					Icon = master.NodeImageInfo?.Icon,
					IsIndicatorActive = master.show,
					IsLinkingActive = master.link
				};
			}
			else     //empty nornetix box
			{
				// With no box found, an empty PairComponents keeps Master non-null, so the label
				// updates below still run, using its default Title and SubTitle.
				ViewModel.Master = new PairComponents();
			}

			//Refresh master view
            MasterLabel.DescriptionText = ViewModel.Master.Title;
            MasterLabel.SubtitleText = ViewModel.Master.SubTitle;

			//Refresh network listview
			var listViewPairComponents = NornetixService.Instance.GetPairComponentsList(false);
			if (listViewPairComponents == null)
			{
				// A null result becomes an empty collection, so the list always gets a non-null
				// source.
				ViewModel.ListViewPairComponents = new System.Collections.ObjectModel.ObservableCollection<PairComponents>();
			}
			else
			{
				ViewModel.ListViewPairComponents = new System.Collections.ObjectModel.ObservableCollection<PairComponents>(listViewPairComponents);
			}

			// A new collection is created on each refresh, so ItemsSource has to be assigned
			// again.
			componentListView.ItemsSource = ViewModel.ListViewPairComponents;
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the back press. Instead of popping, this stops
			// App.RunningTask and pushes ChooseSystemPage without animation.
			App.RunningTask.Stop();

			Device.BeginInvokeOnMainThread(
				async () =>
				{
					await Navigation.PushAsync(new ChooseSystemPage(), false);
					return ;
				});
            return true;
		}


		protected async override void OnDisappearing()
		{
			base.OnDisappearing();

			using(UserDialogs.Instance.Loading(ZalleDex.Resources.AppResources.ApplicationLoading, null, null, true))
			{
				try {
					//turn off all node indicator
					if (NornetixService.Instance.NornetixJSON.Nodes.Any(a => a.show)) 
					{
						foreach (var node in NornetixService.Instance.NornetixJSON.Nodes) 
						{
							if (node.show)
							{
								await NornetixService.Instance.ShowNodeIndicator(node.node, false);
							}
						}
					}
				} catch {
				}
			}
		}

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // clear the selection
            var listView = sender as ListView;
            // Clearing the selection lets the same row be selected again. The resulting
            // null-selection event only sets null again.
            listView.SelectedItem = null;
        }
    }
}
