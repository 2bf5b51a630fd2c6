/*
 * Builds a list row for one system: a framed horizontal strip with a signal image, a title with
 * subtitle that can be edited, and an arrow, each bound to the row's binding context. The row's
 * context menu offers delete and rename. Rename swaps the title label for a text box and focuses
 * it. When that box loses focus, the new name is written into node 1's info and config in the
 * cached profile for that system's ID. When online, the change is saved through the service and
 * rolled back if the save fails; when offline it stays local. A loading dialog shows the whole
 * time.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using ZalleDex.Controls.CustomLabel;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using ZalleDex.ViewModels;
using ZalleDex.Views;
using Xamarin.Forms;

namespace ZalleDex.ViewCells
{
    public class ChooseSystemViewCell : ViewCell
    {
        /// <summary>
        /// Shared by the constructor, which builds and binds it, and the unfocus handler, which
        /// reads the typed name from its text box.
        /// </summary>
        private EditableLabel titleLabel = new EditableLabel();

        /// <summary>
        /// One-way bindable property, null by default, holding the row's item.
        /// OnBindingContextChanged copies the binding context into it, and the unfocus handler
        /// reads its unique ID and IP.
        /// </summary>
        public static readonly BindableProperty SystemItemProperty = BindableProperty.Create("SystemItem", typeof(SystemItem), typeof(ChooseSystemViewCell), default(SystemItem), BindingMode.OneWay);

        public SystemItem SystemItem
        {
            get
            {
                return (SystemItem)GetValue(SystemItemProperty);
            }
            set
            {
                SetValue(SystemItemProperty, value);
                // SetValue already raises PropertyChanged when the value changes; this call raises
                // it again even when the same item is set.
                OnPropertyChanged("SystemItem");
            }
        }

        public ChooseSystemViewCell()
        {
            var panel = new Forms9Patch.StackLayout();
            var wifiStateImage = new Image();
            var arrowImage = new Image();

            // These paths resolve against the binding context, the row's SystemItem, so title,
            // subtitle, colours and images all follow that item.
            titleLabel.SetBinding(EditableLabel.DescriptionTextProperty, new Binding("SystemTitle"));
            titleLabel.SetBinding(EditableLabel.SubtitleTextProperty, new Binding("SystemDescription"));
            titleLabel.SetBinding(VisualElement.BackgroundColorProperty, new Binding() { Path = "cellBackgroundColor" });
            panel.SetBinding(VisualElement.BackgroundColorProperty, new Binding() { Path = "cellBackgroundColor" });
            wifiStateImage.SetBinding(Image.SourceProperty, new Binding("WifiSignalImagePath"));
            arrowImage.SetBinding(Image.SourceProperty, new Binding("ArrowImagePath"));

            titleLabel.lbDescription.SetBinding(Label.TextColorProperty, new Binding() { Path = "textColor" });

            panel.Orientation = StackOrientation.Horizontal;
            panel.VerticalOptions = LayoutOptions.CenterAndExpand;
            panel.Padding = new Thickness(20, 0, 20, 0);
            wifiStateImage.HorizontalOptions = LayoutOptions.Start;
            wifiStateImage.VerticalOptions = LayoutOptions.Center;
            wifiStateImage.WidthRequest = 30;
            arrowImage.HorizontalOptions = LayoutOptions.End;
            arrowImage.VerticalOptions = LayoutOptions.Center;
            arrowImage.WidthRequest = 10;

            titleLabel.WithSubtitle = true;
            titleLabel.IconPosition = IconPosition.None;
            titleLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            titleLabel.Padding = new Thickness(20, 0, 20, 0);

            panel.Children.Add(wifiStateImage);
            panel.Children.Add(titleLabel);
            panel.Children.Add(arrowImage);

            // Leaving the text box that rename shows is what commits the new name.
            titleLabel.txtDescription.Unfocused += TitleLabel_Unfocused;

            var deleteAction = new MenuItem { Text = AppResources.ChooseSystemPageDelete, IsDestructive = true };
            // The "." path passes the row's own item as the delete parameter.
            deleteAction.SetBinding(MenuItem.CommandParameterProperty, ".");
            // The command comes from a view model instance created here for this cell, not from
            // the binding context.
            deleteAction.SetBinding(MenuItem.CommandProperty, new Binding("DeleteCommand", source: new ChooseSystemPageViewModel()));

            MenuItem renameAction = new MenuItem { Text = AppResources.ChooseSystemPageRename };
            renameAction.Clicked += (object sender, EventArgs e) =>
            {
                // The box starts with the current HTML title. Subtitle and label are hidden so
                // only the box shows until it loses focus.
                titleLabel.txtDescription.Text = titleLabel.lbDescription.HtmlText;

                titleLabel.lbSubtitle.IsVisible = false;
                titleLabel.lbDescription.IsEnabled = false;
                titleLabel.lbDescription.IsVisible = false;
                titleLabel.txtDescription.IsVisible = true;

                titleLabel.txtDescription.Focus();

                titleLabel.txtDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            };

            ContextActions.Add(deleteAction);
            ContextActions.Add(renameAction);

            // Fixed 100-high frame with an 8 bottom margin that spaces consecutive rows.
            View = new Controls.NornetixFrame.NornetixFrame { HeightRequest = 100, Content = panel, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 0, 8), Padding = 0 };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A context that is not a SystemItem throws here. A null context leaves SystemItem
            // null.
            this.SystemItem = (SystemItem)this.BindingContext;
        }

        async void TitleLabel_Unfocused(object sender, FocusEventArgs e)
        {
            // The dialog is disposed when the block ends, which happens only after the awaited
            // save returns.
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                // Only node 1 is renamed; the unit's saved profile and both its info and config
                // must exist, or nothing is changed or saved.
                var nodeInfo = NornetixService.Instance.NornetixJSONList?.Profiles?.GetValueOrDefault(SystemItem.SystemUniqueID)?.Nodes?.Find(w => w.node == 1);
                var nodeconfig = NornetixService.Instance.NornetixJSONList?.Profiles?.GetValueOrDefault(SystemItem.SystemUniqueID)?.NodeConfigs?.Find(w => w.node == 1);

                // Saved before the edit so a failed save can restore the model and the box.
                string oldValue = nodeInfo?.location;

                if (nodeInfo != null && nodeconfig != null)
                {
                    nodeInfo.location = titleLabel.txtDescription.Text;
                    nodeconfig.Location = titleLabel.txtDescription.Text;

                                if (NornetixService.Instance.isOnline)
                                {
                                    // Points the shared network target at this row's system before
                                    // saving, so the save goes to this system.
                                    Network.BoxNetworkIPAddress = SystemItem.SystemIP;
                                    Network.BoxUniqueID = SystemItem.SystemUniqueID;
                                    if (!await NornetixService.Instance.SaveNodeConfig(nodeconfig, ModelTypes.NodeConfig.Location))
                                    {
                                        // A failed save reverts both node records and the text box
                                        // together, so they never disagree; the alert is queued on
                                        // the main thread.
                                        nodeInfo.location = oldValue;
                                        nodeconfig.Location = oldValue;
                                        titleLabel.txtDescription.Text = oldValue;
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await App.ShowActionNotPerformedAlert();
                                        });
                                    }
                                }
                                else
                                {
                                    // Offline, the new name stays in the cached models only, and
                                    // the user is told it was saved locally.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await App.ShowActionOnlyLocallySavedAlert();
                                    });
                            }
                }

                // Runs in every case, even when node 1 was missing and nothing changed, after any
                // save has finished.
                titleLabel.txtDescription_Unfocused(sender, e);
            }
        }
    }
}
