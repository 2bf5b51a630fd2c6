using System;
using ZalleDex.Resources;
using ZalleDex.Views.StatusAndControl;
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;

namespace ZalleDex.Controls.BoxProgram
{
    /// <summary>
    /// The unit's week program: one row per zone with its program mode. A tap on a row opens that
    /// zone's program. With withFrame each row is a card, as the other parameters on its page.
    /// </summary>
    public class BoxProgram : StackLayout
    {
        private readonly bool withFrame;

        public BoxProgram(bool withFrame)
        {
            this.withFrame = withFrame;
            Refresh();
        }

        /// <summary>Shows the zones' program modes as the unit's file holds them now.</summary>
        public void Refresh()
        {
            Children.Clear();
            var energy = NornetixService.Instance.NornetixJSON.BoxConfig?.Energy;
            bool twoZones = NornetixService.Instance.IsEnergyTwoZone;
            for (int zone = 1; zone <= (twoZones ? 2 : 1); zone++)
            {
                var mode = (BoxTypes.BoxProgramMode)((zone == 1 ? energy?.ProgramModeZone1?.Val : energy?.ProgramModeZone2?.Val) ?? 0);
                var row = new StackLayout
                {
                    Children =
                    {
                        Helpers.Controls.CreateHtmlLabel(twoZones ? string.Format(AppResources.BoxProgram_ZoneX, zone) : AppResources.BoxProgram_NoZone, NornetixColor.Black, FontAttributes.Bold, 19),
                        Helpers.Controls.CreateHtmlLabel(mode.ToDescription(), NornetixColor.TextGray, FontAttributes.None, 16)
                    }
                };
                int programZone = zone;
                EventHandler open = async (s, e) =>
                {
                    var page = new BoxProgramPage(programZone);
                    NavigationPage.SetHasNavigationBar(page, false);
                    await Navigation.PushAsync(page);
                };
                if (withFrame)
                {
                    Children.Add(new NornetixFrame.NornetixFrame { Content = row, Tapped = open });
                }
                else
                {
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += open;
                    row.GestureRecognizers.Add(tap);
                    Children.Add(row);
                }
            }
        }
    }
}
