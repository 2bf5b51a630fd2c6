/*
 * Builds a reports screen inside a menu layout with two tappable frames. The top frame saves the
 * network data through the service singleton, stages it under a timestamped name, asks for storage
 * permission if needed, opens it in the platform document viewer and then deletes it. If staging
 * fails, it shows an alert instead. The bottom frame shows a loading dialog while a PDF helper is
 * constructed. The back button sends installers to the system chooser and asks everyone else
 * whether to close the app.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using ZalleDex.Controls.MenuLayout;
using ZalleDex.Extensions;
using ZalleDex.Models;
using ZalleDex.Resources;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace ZalleDex.Views.Reports
{
	public partial class ReportsPage : ContentPage
	{
		public static List<ZoneCalibration> ZoneList { get; set; }

		public ReportsPage()
		{
			InitializeComponent();

			// The XAML scroll view is handed to the menu layout, and the menu then replaces the
			// page content, so the scroll view is only shown through the menu.
			var menu = new MenuLayout(Scroll, this, AppResources.ReportsPageTitle, Helpers.Constants.NornetixColor.Green, Helpers.Constants.PageSegmentUserType.EndUser);
			BackgroundColor = Color.White;
			menu.ShowTopMenu = false;
			Content = menu;

			lblHeader.TextColor = Helpers.Constants.NornetixColor.TextGray;
			lblHeader.FontSize = 16.0;
			lblHeader.AdjustFontSize();

			lblTitleTop.TextColor = Helpers.Constants.NornetixColor.Green;
			lblTitleTop.FontSize = 22.0;
			lblTitleTop.AdjustFontSize();

			lblTitleBottom.TextColor = Helpers.Constants.NornetixColor.Green;
			lblTitleBottom.FontSize = 22.0;
			lblTitleBottom.AdjustFontSize();

			Label lblFrameTopTitle = new Label()
			{
				Text = AppResources.ReportsPageInstallerFrameTitle,
				TextColor = Helpers.Constants.NornetixColor.TextGray,
				FontSize = 16.0,
				VerticalTextAlignment = TextAlignment.Center
			};
			lblFrameTopTitle.AdjustFontSize();

			frameTop.Content = new StackLayout() {
				Orientation = StackOrientation.Horizontal,
				Children = {
					{new Image() {
							Source = ImageSource.FromFile("icon_O2.png"),
							Margin = new Thickness(0,0,5,0),
							Aspect = Aspect.AspectFit,
							HorizontalOptions = LayoutOptions.Start
						}},
					lblFrameTopTitle,
					{new Image () {
							Source = ImageSource.FromFile("arrow_grey.png"),
							WidthRequest = 10.0,
							Aspect = Aspect.AspectFit,
							HorizontalOptions = LayoutOptions.EndAndExpand
						}}
				}
			};

			TapGestureRecognizer topTap = new TapGestureRecognizer();
			topTap.Tapped += async (s, e) =>
			{
				// The save is awaited before staging so the file prepared below is built after
				// saving has finished.
				await NornetixService.Instance.SaveFile();
				// The name combines the box ID with a local timestamp to the second, e.g.
				// NornetixNetwork_<id>_DVA_240305-143012.dnt, so two taps in the same second give
				// the same name.
				string fileName = $"NornetixNetwork_{Helpers.Constants.Network.BoxUniqueID}_DVA_{DateTime.Now.ToString("yyMMdd-HHmmss")}.dnt";
				// A false result means nothing was staged, so the else branch alerts and skips
				// both the viewer and the deletion.
				if (await NornetixService.Instance.PrepareToSendFile(fileName))
				{
					try
					{
						// Permission is requested only when the check does not already return
						// Granted, and the request's answer for Storage then replaces the checked
						// status.
						var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
						if (permissionStatus != PermissionStatus.Granted)
						{
							var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
							permissionStatus = results[Permission.Storage];
						}

						if (permissionStatus == PermissionStatus.Granted)
							DependencyService.Get<Interfaces.IMethodsPlatforms>().ShowDocumentFile(fileName, "application/json");
						else
							await DisplayAlert(AppResources.ReportsPagePermissionsTitle, AppResources.ReportsPagePermissionsMessage, AppResources.ReportsPagePermissionsOk);
					}
					catch (Exception) { }

					// The staged file is deleted whether permission was granted, refused or threw.
					await NornetixService.Instance.DeleteFile(fileName);
				}
				else
				{
					await DisplayAlert(AppResources.FileSaveAlertTitle, AppResources.FileSaveAlertMessage, AppResources.FileSaveAlertConfirm);
				}
			};
			frameTop.GestureRecognizers.Add(topTap);
			
			Label lblFrameBottomTitle = new Label()
			{
				Text = AppResources.ReportsPageGovernmentFrameTitle,
				TextColor = Helpers.Constants.NornetixColor.TextGray,
				FontSize = 16.0,
				VerticalTextAlignment = TextAlignment.Center
			};
			lblFrameBottomTitle.AdjustFontSize();

			frameBottom.Content = new StackLayout() {
				Orientation = StackOrientation.Horizontal,
				Children = {
					{new Image() {
							Source = ImageSource.FromFile("icon_pdf.png"),
							Margin = new Thickness(0,0,5,0),
							Aspect = Aspect.AspectFit,
							HorizontalOptions = LayoutOptions.Start
						}},
					lblFrameBottomTitle,
					{new Image () {
							Source = ImageSource.FromFile("arrow_grey.png"),
							WidthRequest = 10.0,
							Aspect = Aspect.AspectFit,
							HorizontalOptions = LayoutOptions.EndAndExpand
						}}
				}
			};

			TapGestureRecognizer bottomTap = new TapGestureRecognizer();
			bottomTap.Tapped += (s, e) =>
			{
				// The loading dialog is disposed when the using block ends, so it stays visible
				// only while the constructor below runs.
				using (var progress = UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
				{
					// The new instance is not kept, so only its construction runs on each tap.
					new Helpers.GeneratePDF();
				}
			};
			frameBottom.GestureRecognizers.Add(bottomTap);
		}

		/// <summary>
		/// Both branches return true, so the platform never handles the back press itself and the
		/// page is not popped by default.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if (App.IsInstallerUser)
			{
				// The running task is stopped before navigating away to the system chooser.
				App.RunningTask.Stop();
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Navigation.ToPageWithoutNavigationBar<ChooseSystemPage>();
				});
				return true;
			}
			// The question is asked asynchronously on the main thread, and the press is already
			// reported as handled before the user answers.
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (await DisplayAlert(AppResources.ApplicationAlert, AppResources.ApplicationExit, AppResources.ApplicationYes, AppResources.ApplicationNo))
				{
					// The null-conditional call means nothing happens if no platform
					// implementation is registered.
					DependencyService.Get<Interfaces.IMethodsPlatforms>()?.CloseApp();
				}
			});
			return true;
		}
	}
}
