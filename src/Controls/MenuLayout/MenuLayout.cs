/*
 * Builds a page shell as a vertical stack holding, in order, a title bar, a segmented top menu,
 * the page's own content and a bottom tab menu. The constructor picks the top segments from the
 * user-type argument and the bottom buttons from App.IsInstallerUser. It marks the segment and
 * button that match the runtime type of the given page as selected. Each segment's Selected
 * handler and each bottom button handler navigates to a fixed page through
 * Navigation.ToPageWithoutNavigationBar, except the More button's, which opens an action sheet. A
 * shared selection handler recolours the segments, and the notifications badge is bound to
 * NotificationsCount, which RefreshInformation reloads from NornetixService.
 */
using System;
using ZalleDex.Controls.Navigation;
using ZalleDex.Interfaces;
using ZalleDex.Extensions;
using ZalleDex.Resources;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Views;
using Xamarin.Forms;
using Forms9Patch;
using Acr.UserDialogs;
using ZalleDex.Views.Notifications;
using ZalleDex.Views.Reports;

namespace ZalleDex.Controls.MenuLayout
{
    [ContentProperty("Source")]
    public class MenuLayout : Xamarin.Forms.StackLayout
    {
        /// <summary>
        /// Backing field for NotificationsCount, which holds the notification count as text so it
        /// can feed the badge binding directly.
        /// </summary>
        private string _NotificationsCount;
        /// <summary>
        /// The caller's content view; it is wrapped in its own FillAndExpand stack so it takes the
        /// space left between the top segments and the bottom menu.
        /// </summary>
        public View CenterLayout { get; private set; }
        /// <summary>
        /// Segment icons are loaded per instance as multi-resolution embedded resources; each
        /// segment created below picks one of them.
        /// </summary>
        private Xamarin.Forms.ImageSource IconStatus = Forms9Patch.ImageSource.FromMultiResource("ZalleDex.Resources.menu_enduser_status");
        private Xamarin.Forms.ImageSource IconZones = Forms9Patch.ImageSource.FromMultiResource("ZalleDex.Resources.menu_enduser_zones");
        private Xamarin.Forms.ImageSource IconSystemParameters = Forms9Patch.ImageSource.FromMultiResource("ZalleDex.Resources.menu_enduser_parameters");
        private Xamarin.Forms.ImageSource IconSystemConfiguration = Forms9Patch.ImageSource.FromMultiResource("ZalleDex.Resources.menu_installer_home_white");
		private Xamarin.Forms.ImageSource IconNornetixNetwork = Forms9Patch.ImageSource.FromMultiResource("ZalleDex.Resources.menu_installer_network");
        private Xamarin.Forms.ImageSource IconCommunication = Forms9Patch.ImageSource.FromMultiResource("ZalleDex.Resources.menu_installer_communication");
        private Xamarin.Forms.ImageSource IconCalibration = Forms9Patch.ImageSource.FromMultiResource("ZalleDex.Resources.menu_installer_calibration");
        private Xamarin.Forms.ImageSource IconBottomControl = Forms9Patch.ImageSource.FromMultiResource("ZalleDex.Resources.menu_bottom_control");

	    /// <summary>
	    /// Kept after construction because the segment selection handler reads it to choose the
	    /// highlight colour: green for end users, black otherwise.
	    /// </summary>
	    private PageSegmentUserType PageSegmentUserType { get; set; }

        /// <summary>
        /// Defaults to true, so the segmented top menu is visible unless a caller turns it off; the
        /// segmented control's IsVisible is bound to it.
        /// </summary>
        public static readonly BindableProperty ShowTopMenuProperty = BindableProperty.Create(nameof(ShowTopMenu),
            typeof(bool), typeof(MenuLayout), true, BindingMode.TwoWay);

        public bool ShowTopMenu
        {
            get { return (bool) GetValue(ShowTopMenuProperty); }

            set
            {
                SetValue(ShowTopMenuProperty, value);
                OnPropertyChanged(nameof(ShowTopMenu));
            }
        }

        /// <summary>
        /// Bound as the badge text of the notifications button, so raising PropertyChanged in the
        /// setter is what makes the badge update.
        /// </summary>
        public string NotificationsCount
        {
            get { return _NotificationsCount; }
            set
            {
                _NotificationsCount = value;
                OnPropertyChanged(nameof(NotificationsCount));
            }
        }

		/// <summary>
		/// Initializes a new instance of <see cref="T:ZalleDex.Controls.MenuLayout.MenuLayout"/> class.
		/// </summary>
		/// <param name="page">Page.</param>
		/// <param name="pageTitle">Title of page</param>
		/// <param name="colorNavigation">Color navigation bar</param>
		/// <param name="pageSegmentUserType">UserType for segment control type</param>
		public MenuLayout(View centerLayout, Page page, string pageTitle, Color colorNavigation, PageSegmentUserType pageSegmentUserType)
		{
		    // The constructor's documented parameters leave out centerLayout, which is stored here
		    // and placed between the segments and the bottom menu.
		    CenterLayout = centerLayout;

		    // FillAndExpand with zero spacing lets the four children stack flush and fill the page
		    // height.
		    VerticalOptions = LayoutOptions.FillAndExpand;
		    Orientation = StackOrientation.Vertical;
		    Spacing = 0;

		    PageSegmentUserType = pageSegmentUserType;

		    BackgroundColor = Color.White;

			// The title bar is added first so it sits at the top; bbNone requests no bar buttons.
			var navigationController = new NavigationController();
		    Children.Add(navigationController.CreateNav(page, TitleBar.BarBtnEnum.bbNone, pageTitle,
		        colorNavigation));

			// Radio toggle behaviour keeps at most one segment selected at a time.
			var segmentControl = new MaterialSegmentedControl
			{
				GroupToggleBehavior = GroupToggleBehavior.Radio,
				FontSize = 12,
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = NornetixColor.LightGray,
				OutlineColor = NornetixColor.LightGray,
                OutlineWidth = 3,
				SeparatorWidth = 0,
				OutlineRadius = 10,
				Margin = 15,
				HeightRequest = 50,
				WidthRequest = 10,
				HasTightSpacing = true,
			};

			// The shared handler restyles segments whenever the selection changes; it is also
			// called directly once the segments exist.
			segmentControl.SegmentSelected += segmentControlTop_SegmentSelected;
            // Binding to this instance means setting ShowTopMenu to false hides the whole
            // segmented bar.
            segmentControl.SetBinding(IsVisibleProperty, new Binding(nameof(ShowTopMenu)) {Source = this});

            // EndUser gets the status, zones and parameters segments. Any other value gets the
            // four installer segments: configuration, network, communication and calibration.
            if (pageSegmentUserType == Helpers.Constants.PageSegmentUserType.EndUser)
			{
				// IsSelected is derived from the runtime type of the page, so only the segment for
				// the current page starts selected, and none does if the page matches no segment.
				var segmentStatus = new Segment
				{
					ImageSource = IconStatus,
					IsSelected = page is StatusPage,
					FontColor = Color.White
				};

				segmentStatus.Selected += SegmentStatus_Selected;
				segmentControl.Segments.Add(segmentStatus);

				var segmentZones = new Segment
				{
					ImageSource = IconZones,
					IsSelected = page is ZonesPage,
					FontColor = Color.White
				};

				segmentZones.Selected += SegmentZones_Selected;
				segmentControl.Segments.Add(segmentZones);

				var segmentSystemParameters = new Segment
				{
					ImageSource = IconSystemParameters,
					IsSelected = page is SystemParametersPage,
					FontColor = Color.White
				};

				segmentSystemParameters.Selected += SegmentSystemParameters_Selected;
				segmentControl.Segments.Add(segmentSystemParameters);
			}
			else
			{
				var segmentSystemConfiguration = new Segment
				{
					ImageSource = IconSystemConfiguration,
                    IsSelected = page is SystemConfigurationPage,
					FontColor = NornetixColor.White
                };
				segmentSystemConfiguration.Selected += SegmentSystemConfiguration_Selected;
				segmentControl.Segments.Add(segmentSystemConfiguration);

                var segmentNornetixNetwork = new Segment
                {
					ImageSource = IconNornetixNetwork,
                    IsSelected = page is Views.StatusAndControl.NornetixNetworkPage,
					FontColor = NornetixColor.White
                };
				segmentNornetixNetwork.Selected += SegmentNornetixNetwork_Selected;
				segmentControl.Segments.Add(segmentNornetixNetwork);

                var segmentCommunication = new Segment
                {
					ImageSource = IconCommunication,
                    IsSelected = page is Views.StatusAndControl.CommunicationPage,
					FontColor = NornetixColor.White
                };
				segmentCommunication.Selected += SegmentCommunication_Selected;
				segmentControl.Segments.Add(segmentCommunication);

                var segmentCalibration = new Segment
                {
					ImageSource = IconCalibration,
                    IsSelected = page is Views.StatusAndControl.CalibrationPage,
					FontColor = NornetixColor.White
                };
				segmentCalibration.Selected += SegmentCalibration_Selected;
				segmentControl.Segments.Add(segmentCalibration);
			}

            // The handler is invoked directly so that the preselected segment gets the same
            // colouring as a tapped one. For example, on ZonesPage for an end user, index 1 turns
            // green and indexes 0 and 2 turn light gray. When no segment matches the page, this is
            // skipped.
            if(segmentControl.SelectedIndexes.Count > 0)
                segmentControlTop_SegmentSelected(segmentControl, new SegmentedControlEventArgs(segmentControl.SelectedIndexes[0], segmentControl.SelectedSegments[0]));

			var centerLayoutStackLayout = new Xamarin.Forms.StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				Children = { CenterLayout }
			};

			// The segments go in after the title bar and before the content, which fixes their
			// place in the vertical stack.
			Children.Add(segmentControl);
			Children.Add(centerLayoutStackLayout);

		    // This is a snapshot taken at construction; later changes reach the badge only through
		    // RefreshInformation.
		    NotificationsCount = NornetixService.Instance.GetNotifications().Count.ToString();

            // Buttons are added left to right: control, notifications, reports, configuration for
            // installers only, and more. That gives four buttons for other users and five for
            // installers.
            var bottomMenu = new Controls.BottomMenu.BottomMenu();
		    bottomMenu.TopBorderColor = NornetixColor.BorderGray;

            var bottomBtnControl = new Controls.BottomMenu.BottomButton
            {
		        Image = "menu_bottom_control.png",
                ImageColor = NornetixColor.TextGray,
		        ImageColorSelected = NornetixColor.Green,
				Text = AppResources.MenuLayoutControl,
				TextColor = NornetixColor.TextGray,
                TextColorSelected = NornetixColor.Green,
				IsSelected = (page is StatusPage || page is ZonesPage || page is SystemParametersPage)
            };
		    bottomBtnControl.OnSelected += NavControl_OnSelected;
            bottomMenu.Add(bottomBtnControl);

            var bottomBtnNotifications = new Controls.BottomMenu.BottomButton
            {
                Image = "menu_bottom_notifications.png",
                ImageColor = NornetixColor.TextGray,
                ImageColorSelected = NornetixColor.Green,
		        Text = AppResources.MenuLayoutNotifications,
                TextColor = NornetixColor.TextGray,
                TextColorSelected = NornetixColor.Green,
                IsSelected = page is NotificationsPage
            };
			// The badge text follows NotificationsCount on this instance, so no manual badge
			// update is needed after the property changes.
			bottomBtnNotifications.SetBinding(Controls.BottomMenu.BottomButton.BadgeTextProperty, new Binding(nameof(NotificationsCount)) {Source = this});
		    bottomBtnNotifications.OnSelected += NavNotify_OnSelected;
            bottomMenu.Add(bottomBtnNotifications);


            var bottomBtnReports = new Controls.BottomMenu.BottomButton
            {
                Image = "menu_bottom_reports.png",
                ImageColor = NornetixColor.TextGray,
                ImageColorSelected = NornetixColor.Green,
		        Text = AppResources.MenuLayoutReports,
                TextColor = NornetixColor.TextGray,
                TextColorSelected = NornetixColor.Green,
                IsSelected = page is ReportsPage
            };
            bottomBtnReports.OnSelected += NavReports_OnSelected;
            bottomMenu.Add(bottomBtnReports);

            // Its IsSelected covers the four installer segment pages, and its handler opens
            // SystemConfigurationPage, the first installer segment.
            if (App.IsInstallerUser)
            {
                var bottomBtnConfiguration = new Controls.BottomMenu.BottomButton
                {
                    Image = "menu_bottom_configuration.png",
                    ImageColor = NornetixColor.TextGray,
                    ImageColorSelected = NornetixColor.Green,
                    Text = AppResources.MenuLayoutConfiguration ,
                    TextColor = NornetixColor.TextGray,
                    TextColorSelected = NornetixColor.Green,
                    IsSelected = page is SystemConfigurationPage || page is Views.StatusAndControl.NornetixNetworkPage || page is Views.StatusAndControl.CommunicationPage || page is Views.StatusAndControl.CalibrationPage
                };
                bottomBtnConfiguration.OnSelected += NavConfig_OnSelected;
                bottomMenu.Add(bottomBtnConfiguration);
            }

            // AllowSelected and IsSelected are both true only when the current page is the FAQ
            // page. On any other page the button keeps neither state, because tapping it only
            // opens a sheet.
            var bottomBtnMore = new Controls.BottomMenu.BottomButton
            {
                AllowSelected = page is Views.More.FaqAndHelpPage,
                Image = "menu_bottom_more.png",
                ImageColor = NornetixColor.TextGray,
                ImageColorSelected = NornetixColor.Green,
                Text = AppResources.MenuLayoutMore ,
                TextColor = NornetixColor.TextGray,
                TextColorSelected = NornetixColor.Green,
                IsSelected = page is Views.More.FaqAndHelpPage
            };
		    bottomBtnMore.OnSelected += NavMore_OnSelected;
            bottomMenu.Add(bottomBtnMore);

            Children.Add(bottomMenu);
        }

        /// <summary>
        /// The sheet has three navigation options, an About link that opens an external URI, and a
        /// version row. The version row has a null action, so tapping it only closes the sheet.
        /// </summary>
        private void NavMore_OnSelected(object sender, EventArgs e)
        {
            var actionSheet = new ActionSheetConfig();
            actionSheet.SetUseBottomSheet(true);
            actionSheet.Cancel = new ActionSheetOption(AppResources.MenuMoreCancel, null);
            // Each option's action runs only when that row is tapped, after the sheet has been
            // shown.
            actionSheet.Add(AppResources.MenuMoreChooseSystem, async() => { await Navigation.ToPageWithoutNavigationBar<ChooseSystemPage>(); });
            actionSheet.Add(AppResources.MenuMoreChooseProfile, async () => { await Navigation.ToPageWithoutNavigationBar<ChooseProfilePage>(); });
            actionSheet.Add(AppResources.FaqAndHelpPageTitle, async () => { await Navigation.ToPageWithoutNavigationBar<Views.More.FaqAndHelpPage>(); });
            actionSheet.Add(AppResources.MenuMoreAbout, () => { Device.OpenUri(new Uri("http://www.vendor.example/")); });
            // If no IMethodsPlatforms implementation is registered, the null-conditional call
            // yields null and string.Format inserts an empty string in place of the version.
            actionSheet.Add(string.Format(AppResources.MenuMoreVersion, DependencyService.Get<IMethodsPlatforms>()?.GetVersion()), null);

            // The sheet is shown without waiting for a choice, so this handler returns at once.
            UserDialogs.Instance.ActionSheet(actionSheet);
        }

        /// <summary>
        /// These handlers are async void because they are event handlers, and none of them catches
        /// an exception thrown while navigating.
        /// </summary>
        private async void NavConfig_OnSelected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<SystemConfigurationPage>();
        }

        private async void NavControl_OnSelected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<StatusPage>();
        }

        private async void NavReports_OnSelected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<ReportsPage>();
        }

        private async void NavNotify_OnSelected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<NotificationsPage>();
        }

        private async void SegmentCommunication_Selected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<Views.StatusAndControl.CommunicationPage>();
        }

        private async void SegmentSystemConfiguration_Selected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<SystemConfigurationPage>();
        }

        private async void SegmentNornetixNetwork_Selected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<Views.StatusAndControl.NornetixNetworkPage>();
        }

        private async void SegmentStatus_Selected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<StatusPage>();
        }

        private async void SegmentZones_Selected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<ZonesPage>();
        }

        private async void SegmentSystemParameters_Selected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<SystemParametersPage>();
        }

        private async void SegmentCalibration_Selected(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<Views.StatusAndControl.CalibrationPage>();
        }

        /// <summary>
        /// Recolours every segment after a selection. The chosen one is filled green for end users
        /// or black otherwise, with white text, and all the others are reset to light gray with
        /// gray text.
        /// </summary>
        private void segmentControlTop_SegmentSelected(object sender, SegmentedControlEventArgs e)
        {
			// The sender must be the MaterialSegmentedControl; both callers pass it, and any other
			// sender would leave self null and fail at the loop below.
			var self = sender as MaterialSegmentedControl;

            // The highlight is applied only if the segment reports itself as selected; the reset
            // of the others below runs either way.
            if (e.Segment.IsSelected)
            {
                ((MaterialButton)e.Segment.VisualElement).OutlineColor = PageSegmentUserType == Helpers.Constants.PageSegmentUserType.EndUser ? NornetixColor.Green : NornetixColor.Black;
                ((MaterialButton)e.Segment.VisualElement).BackgroundColor = PageSegmentUserType == Helpers.Constants.PageSegmentUserType.EndUser ? NornetixColor.Green : NornetixColor.Black;
                ((MaterialButton)e.Segment.VisualElement).FontColor = NornetixColor.White;
            }

			// Each segment's VisualElement is cast to MaterialButton, so this relies on the
			// segmented control rendering its segments as MaterialButton instances.
			foreach (Segment segment in self.Segments)
			{
				// Segments are matched by position against e.Index, so the selected segment is the
				// only one left with its highlight.
				if (self.Segments.IndexOf(segment) != e.Index)
				{
					((MaterialButton)segment.VisualElement).OutlineColor = NornetixColor.LightGray;
					((MaterialButton)segment.VisualElement).BackgroundColor = NornetixColor.LightGray;
					((MaterialButton)segment.VisualElement).FontColor = NornetixColor.TextGray;
				}
			}
        }

        /// <summary>
        /// Re-reads the notification list from the service. The property setter raises
        /// PropertyChanged, so the bound badge shows the new count.
        /// </summary>
        public void RefreshInformation()
        {
            NotificationsCount = NornetixService.Instance.GetNotifications().Count.ToString();
        }
    }
}
