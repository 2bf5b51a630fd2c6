/*
 * Builds the last page of the installation wizard: a scrollable grid with a title, a subtitle, a
 * report button with its description, and a quit button, all hosted inside a LayoutWizard. The
 * report button runs GeneratePDF while a loading dialog is shown. Both the quit button and the
 * wizard title bar's left button push SystemConfigurationPage onto the navigation stack.
 */
using System;

using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;
using Acr.UserDialogs;
using ZalleDex.Resources;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Controls;
using ZalleDex.Helpers;

namespace ZalleDex.Views.InstallationWizard
{
	public class WizardFinalStep : ContentPage
	{

        /// <summary>
        /// Kept in a field so the constructor can reach the wizard's navigation title bar after the
        /// layout is created.
        /// </summary>
        LayoutWizard _wizardLayout = null;

		public WizardFinalStep ()
		{
            ScrollView scrollView = new ScrollView();
            // The scroll view is handed to the wizard layout while still empty; it is only filled
            // at the end of the constructor, once the grid is built.
            Content = (_wizardLayout = new LayoutWizard(WizardStepType.FinalStep, 0, this, scrollView, NornetixColor.Green, true));

            // The title bar's left button shares Quit_Tapped with the quit button, so both lead to
            // the same page.
            _wizardLayout.Nav.TitleBar.BtnLeft.Click += Quit_Tapped;

            // The first three rows size to their content. The fourth is a star row that takes the
            // remaining height, which lets the quit stack, set to EndAndExpand, settle at the
            // bottom of the page.
            Grid grid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition() { Height = new GridLength (0.5, GridUnitType.Auto) },
                    new RowDefinition() { Height = new GridLength (0.5, GridUnitType.Auto) },
                    new RowDefinition() { Height = new GridLength (0.5, GridUnitType.Auto) },
                    new RowDefinition() { Height = new GridLength (2, GridUnitType.Star) },
                }
            };


            // WizardStepFinalTitle
            NornetixLabel labelTitle = ZalleDex.Helpers.Controls.CreateHtmlLabel(AppResources.WizardStepFinalTitle, NornetixColor.White, FontAttributes.Bold, 36);
            labelTitle.HorizontalTextAlignment = TextAlignment.Center;
            labelTitle.VerticalTextAlignment = TextAlignment.Center;

            // WizardStepFinalSubTitle
            NornetixLabel labelSubTitle = ZalleDex.Helpers.Controls.CreateHtmlLabel(AppResources.WizardStepFinalSubTitle, NornetixColor.White, FontAttributes.None, 19);
            labelSubTitle.HorizontalTextAlignment = TextAlignment.Center;
            labelSubTitle.Margin = new Thickness(20, 20);

            // Button GenReport
            NoCapsButton buttonGenReport = ZalleDex.Helpers.Controls.CreateRoundedButton(AppResources.WizardStepFinalButtonGenerateReport);
            buttonGenReport.Clicked += GenReport_Tapped;


            NornetixLabel labelGenReportDescription = new NornetixLabel()
            {
                Text = AppResources.WizardStepFinalButtonGenerateReportDescription,
                FontSize = 19,
                TextColor = NornetixColor.White,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            labelGenReportDescription.Margin = new Thickness(20, 0);
            labelGenReportDescription.AdjustFontSize();

            // Groups the report button with its description so that both occupy a single grid row.
            StackLayout stackButtonGenReport = new StackLayout();
            stackButtonGenReport.Children.Add(buttonGenReport);
            stackButtonGenReport.Children.Add(labelGenReportDescription);

            // Button Quit
            NoCapsButton buttonQuit = ZalleDex.Helpers.Controls.CreateRoundedButton(AppResources.WizardStepFinalButtonQuit);
            buttonQuit.TextColor = NornetixColor.Red;
            buttonQuit.Margin = new Thickness(20, 40, 20, 20);
            buttonQuit.VerticalOptions = LayoutOptions.EndAndExpand;
            buttonQuit.Clicked += Quit_Tapped;

            StackLayout stackButtonQuit = new StackLayout()
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
            };
            stackButtonQuit.Children.Add(buttonQuit);

            grid.Children.Add(labelTitle, 0, 0);
            grid.Children.Add(labelSubTitle, 0, 1);
            grid.Children.Add(stackButtonGenReport, 0, 2);
            grid.Children.Add(stackButtonQuit, 0, 3);

            scrollView.Content = grid;
        }

        void GenReport_Tapped(object sendr, EventArgs e)
        {

            // The loading dialog is shown before the report object is built. The finally block
            // disposes it even if the GeneratePDF constructor throws.
            IProgressDialog ipd = UserDialogs.Instance.Loading(AppResources.ApplicationLoading, null, null, true, null);

            try
            {
                GeneratePDF pdf = new GeneratePDF();
            }
            finally
            {
                ipd?.Dispose();
            }
        }

        /// <summary>
        /// Pushes rather than pops, so the configuration page goes on top of the wizard pages
        /// already in the stack.
        /// </summary>
        void Quit_Tapped(object sendr, EventArgs e)
        {
            Navigation.PushAsync(new SystemConfigurationPage());
        }
	}
}
