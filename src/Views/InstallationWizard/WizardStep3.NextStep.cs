/*
 * Handles the Next button of the third installation wizard step, which moves through a calibration
 * sequence of badges A to E. The work done depends on whether the service reports an energy unit,
 * an eco unit or neither. Each tap reads wizardLayout.SelectedBadge and does that badge's work on
 * the unit through NornetixService.Instance: calibration-mode commands, box, eco and node config
 * saves, and the local file via SaveFile. It then calls the Step method that shows the next badge,
 * or Step4. The desired exhaust values in ZoneList are summed per zone to give the flow figures
 * written to the config. The vents themselves are stored in InletExhaustVents, keyed by zone ID.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using Forms9Patch;
using Acr.UserDialogs;

using ZalleDex.Controls.WizardContentPage;
using ZalleDex.Helpers;
using ZalleDex.Service;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.Resources;
using ZalleDex.Models;

namespace ZalleDex.Views.InstallationWizard
{
    public partial class WizardStep3 : WizardContentPage
    {
        /// <summary>
        /// This is an async void event handler, so the caller does not wait for it and each await
        /// hands control back to the UI loop. The three outer branches are tested in order and only
        /// one runs. A unit reporting both IsEnergy and IsEco therefore takes only the energy path,
        /// and a unit reporting neither takes the last switch.
        /// </summary>
        private async void btnNext_Tapped(Object sender, EventArgs e)
        {
            // Energy units: badge A starts ConfigMax, B checks and saves flows, C and D choose
            // pressure views from the zone layout and ptype, and E starts calibration.
            if (NornetixService.Instance.IsEnergy == true)
            {
                switch (wizardLayout.SelectedBadge)
                {
                    case Constants.WizardStepBadgeType.A:

                        // The ConfigMax command is sent and awaited before the set-flow view is
                        // shown, so the unit is already in that mode when flows are entered.
                        await NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.ConfigMax);

                        StepBEnergy_SetFlow();
                        break;

                    case Constants.WizardStepBadgeType.B:

                        // The fan speed task is stopped before the flow check, so it stays stopped
                        // even when the check below returns early and the wizard remains on badge
                        // B.
                        if (App.WizardFanSpeedTask.IsTaskRunning)
                            App.WizardFanSpeedTask.Stop();

                        // On two-zone energy units outside the Netherlands, the exhaust totals of
                        // nodes 67 and 68 together must equal node 1's total before anything is
                        // saved. Example: node 67 has desired values 40 and 30 and node 68 has 50,
                        // giving 120. Node 1 has 60 and 50, giving 110. The totals differ, so the
                        // alert is shown and the handler returns without moving on.
                        if (NornetixService.Instance.IsEnergyTwoZone == true 
                            && NornetixService.Instance.GetCountry != Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                        {
                            try
                            {
                                // Single throws if a node is missing from ZoneList or appears more
                                // than once. The catch below takes any such exception, the
                                // comparison is skipped, and the step goes on as if the flows
                                // matched.
                                ZoneCalibration node67 = ZoneList.Single(x => x.NodeInfo.node == 67);
                                ZoneCalibration node68 = ZoneList.Single(x => x.NodeInfo.node == 68);
                                ZoneCalibration node1 = ZoneList.Single(x => x.NodeInfo.node == 1);

                                Int32 capacityNode1 = node67.ExhaustVents.Sum(v => v.ValueDesired) + node68.ExhaustVents.Sum(v => v.ValueDesired);
                                Int32 capacityNode2 = node1.ExhaustVents.Sum(v => v.ValueDesired);

                                if (capacityNode1 != capacityNode2)
                                {
                                    // The alert is posted to the main thread and not awaited. The
                                    // return runs at once, so nothing is saved and no next view is
                                    // shown for this tap.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await App.ShowEnergySup12EtaFlowNotOkAlert();
                                    });
                                    return;
                                }
                            }
                            catch (Exception)
                            {

                            }

                        }
                        else if (NornetixService.Instance.IsEnergyTwoZone == false)
                        {
                            // Single-zone energy units need the exhaust total of the zone with
                            // ZoneID -1 to equal that of zone 1. For example, 90 against 90
                            // passes, while 90 against 85 shows the alert and returns. Unlike the
                            // two-zone check, this one also runs in the Netherlands and matches
                            // zones by ZoneID, not by node number.
                            try
                            {
                                ZoneCalibration node65 = ZoneList.Single(x => x.ZoneID == -1);
                                ZoneCalibration node1 = ZoneList.Single(x => x.ZoneID == 1);

                                Int32 capacityNode1 = node65.ExhaustVents.Sum(v => v.ValueDesired);
                                Int32 capacityNode2 = node1.ExhaustVents.Sum(v => v.ValueDesired);

                                if (capacityNode1 != capacityNode2)
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await App.ShowEnergySupEtaFlowNotOkAlert();
                                    });
                                    return;
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }

                        // The connection is checked once, before the pressure view and all saves.
                        // If it fails, only the connection alert and StepAEnergy_BeforeCalib run;
                        // nothing is saved.
                        if (await NornetixService.Instance.IsBoxConnected())
                        {
                            // The loading dialog stays up while the next view is prepared and
                            // every zone is saved, and it closes when this block is left.
                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                            {

                                // For a two-zone unit in the Netherlands, the tapped
                                // MaterialButton's text picks the view. If it equals the zone-2
                                // next label, the zone-2 pressure step is shown; any other text
                                // gives zone 1. The view is set up before the saves below, so a
                                // later failed save replaces it with the StepA view.
                                if (NornetixService.Instance.IsEnergyTwoZone == true
                                    && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands
                                    && ((MaterialButton)sender).Text == AppResources.WizardStep3CExhaustButtonNextZone2)
                                    StepCEnergy_PressureZone2();
                                else
                                    StepCEnergy_PressureZone1();



                                // Two-zone units with valves save one flow per node: node 67 goes
                                // to CalibQinZone1, node 68 to CalibQinZone2, and node 1 to
                                // CalibQout. Each value is the sum of the zone's desired exhaust
                                // values. It is written into the cached JSON first and then sent
                                // with SaveBoxConfig for that one parameter.
                                if (NornetixService.Instance.IsEnergyTwoZone == true
                                    && NornetixService.Instance.HasValves == true
                                    && ZoneList != null)
                                {
                                    foreach (ZoneCalibration zone in ZoneList)
                                    {
                                        // Starts true, so nodes with no case below, and node 1
                                        // outside the Netherlands, count as saved and only have
                                        // their vents recorded.
                                        Boolean boxConfigNodeSaved = true;

                                        switch (zone.NodeInfo.node)
                                        {
                                            case 1:

                                                if (NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                                                {
                                                    // Node 1's total is written to CalibQout only in the
                                                    // Netherlands. Elsewhere it was only compared
                                                    // against nodes 67 and 68 above.
                                                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibQout.Val = zone.ExhaustVents.Sum(v => v.ValueDesired);
                                                    boxConfigNodeSaved = await NornetixService.Instance.SaveBoxConfig(Constants.ModelTypes.BoxConfig.Energy, Constants.ModelTypes.BoxConfigParameters.Energy_CalibQout);
                                                }
                                                break;

                                            case 67:

                                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibQinZone1.Val = zone.ExhaustVents.Sum(v => v.ValueDesired);
                                                boxConfigNodeSaved = await NornetixService.Instance.SaveBoxConfig(Constants.ModelTypes.BoxConfig.Energy, Constants.ModelTypes.BoxConfigParameters.Energy_CalibQinZone1);
                                                break;

                                            case 68:

                                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibQinZone2.Val = zone.ExhaustVents.Sum(v => v.ValueDesired);
                                                boxConfigNodeSaved = await NornetixService.Instance.SaveBoxConfig(Constants.ModelTypes.BoxConfig.Energy, Constants.ModelTypes.BoxConfigParameters.Energy_CalibQinZone2);
                                                break;

                                        }

                                        // On the first failed save, the alert and the return to
                                        // StepAEnergy_BeforeCalib are queued to the main thread,
                                        // and break leaves the foreach. Later zones are therefore
                                        // neither saved nor recorded, but SaveFile after the loop
                                        // still runs.
                                        if (!boxConfigNodeSaved)
                                        {
                                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                                            {
                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    await App.ShowActionNotPerformedAlert();
                                                    StepAEnergy_BeforeCalib();
                                                });
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // Vents are recorded by ZoneID only after the zone's
                                            // save succeeded. AddOrUpdate replaces any list kept
                                            // earlier for the same zone.
                                            NornetixService.Instance.NornetixJSON.InletExhaustVents.AddOrUpdate(zone.ZoneID, zone.ExhaustVents);
                                        }
                                    }

                                    // Writes the cached data, including the vents recorded above,
                                    // once after the loop instead of once per zone.
                                    await NornetixService.Instance.SaveFile();
                                }
                                else
                                {
                                    // Other energy units (single-zone, or without valves): zone 1
                                    // saves its exhaust total to CalibQout, and the zone with
                                    // ZoneID -1 needs no save.
                                    foreach (ZoneCalibration zone in ZoneList)
                                    {
                                        // Starts false, so any ZoneID other than 1 or -1 counts as
                                        // a failed save and triggers the alert and the return to
                                        // StepA.
                                        Boolean saveConfigSuccess = false;

                                        switch (zone.ZoneID)
                                        {
                                            case 1:

                                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibQout.Val = zone.ExhaustVents.Sum(v => v.ValueDesired);
                                                saveConfigSuccess = await NornetixService.Instance.SaveBoxConfig(Constants.ModelTypes.BoxConfig.Energy, Constants.ModelTypes.BoxConfigParameters.Energy_CalibQout);
                                                break;

                                            case -1:

                                                saveConfigSuccess = true;
                                                break;

                                        }

                                        // Unlike the valve branch, vents are recorded before the
                                        // save result is checked. The zone whose save failed is
                                        // still stored before the loop ends.
                                        NornetixService.Instance.NornetixJSON.InletExhaustVents.AddOrUpdate(zone.ZoneID, zone.ExhaustVents);

                                        if (!saveConfigSuccess)
                                        {
                                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                                            {
                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    await App.ShowActionNotPerformedAlert();
                                                    StepAEnergy_BeforeCalib();
                                                });
                                                break;
                                            }
                                        }
                                    }

                                    // Also runs after a failed save has ended the loop, keeping
                                    // the vents recorded up to and including the failing zone.
                                    await NornetixService.Instance.SaveFile();
                                }
                            }
                        }
                        else
                        {
                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                            {
                                // The connection alert and the return to StepAEnergy_BeforeCalib
                                // are posted to the main thread, and the handler does not wait for
                                // them.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await App.ShowBoxConnectionAlert();
                                    StepAEnergy_BeforeCalib();
                                });
                            }
                        }
                        break;

                    case Constants.WizardStepBadgeType.C:

                        using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                        {
                            // FanSpeedSyncEnergy runs before the fan speed task is stopped, and
                            // only if the task is running.
                            FanSpeedSyncEnergy();

                            if (App.WizardFanSpeedTask.IsTaskRunning)
                            {
                                App.WizardFanSpeedTask.Stop();
                            }

                            // Two-zone units in the Netherlands choose the next pressure view by
                            // ptype: sup1 leads to the zone-2 view and any other value to zone 1.
                            // All other energy units go to the exhaust pressure view.
                            if (NornetixService.Instance.IsEnergyTwoZone == true
                                && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                            {
                                if (ptype == EnergyCalibType.sup1)
                                    StepDEnergy_PressureZone2();
                                else
                                    StepDEnergy_PressureZone1();
                            }
                            else
                            {
                                StepDEnergy_PressureExhaust();
                            }
                        }
                        break;

                    case Constants.WizardStepBadgeType.D:

                        using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                        {
                            FanSpeedSyncEnergy();

                            // When ptype is eha, the fan task is stopped, StartCalib is sent and
                            // awaited, and Step4 follows, all under a nested loading dialog. Any
                            // other ptype shows the badge E exhaust pressure view instead.
                            if (ptype == EnergyCalibType.eha)
                            {
                                using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                                {
                                    App.WizardFanSpeedTask.Stop();

                                    await NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.StartCalib);

                                    await Step4();
                                }
                            }
                            else
                            {
                                if (App.WizardFanSpeedTask.IsTaskRunning)
                                {
                                    App.WizardFanSpeedTask.Stop();
                                }

                                StepEEnergy_PressureExhaust();
                            }
                        }
                        break;

                    case Constants.WizardStepBadgeType.E:
                        // The fan speed is synced before the loading dialog opens, unlike badges C
                        // and D.
                        FanSpeedSyncEnergy();

                        using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                        {
                            // CalibSubState is reset to 0 and saved before StartCalib is sent. The
                            // save result is not checked, so calibration starts either way.
                            NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibSubState.Val = 0;
                            await NornetixService.Instance.SaveBoxConfig(Constants.ModelTypes.BoxConfig.Energy, Constants.ModelTypes.BoxConfigParameters.Energy_CalibSubState);

                            App.WizardFanSpeedTask.Stop();
                            await NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.StartCalib);
                            await Step4();
                        }
                        break;
                }
            }
            else if (NornetixService.Instance.IsEco == true)
            {
                // Eco units use the same badge order, but flows are saved to EcoConfig.EcoFan and
                // there is no flow comparison before the saves.
                switch (wizardLayout.SelectedBadge)
                {
                    case Constants.WizardStepBadgeType.A:

                        await NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.ConfigMax);

                        // After ConfigMax, ConfigMaxSubState is set to 0 and saved before the
                        // set-flow view is shown. The save result is not checked.
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.ConfigMaxSubState.Val = 0;
                        await NornetixService.Instance.SaveEcoConfig(Constants.ModelTypes.EcoConfig.EcoFan,
                                                    Constants.ModelTypes.EcoConfigParameters.EcoFan_ConfigMaxSubState);

                        StepBEco_SetFlow();
                        break;

                    case Constants.WizardStepBadgeType.B:

                        if (App.WizardFanSpeedTask.IsTaskRunning)
                            App.WizardFanSpeedTask.Stop();

                        // As in the energy branch, the connection is checked once. The zone-1
                        // pressure view is shown first and the flows are saved after it.
                        if (await NornetixService.Instance.IsBoxConnected())
                        {
                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                            {

                                StepCEco_PressureZone1();

                                // Two-zone eco units save per node: node 3 to QZone1Max and node 4
                                // to QZone2Max. Other nodes keep boxConfigNodeSaved true and only
                                // have their vents recorded.
                                if (NornetixService.Instance.IsEcoTwoZone == true
                                    && ZoneList != null)
                                {
                                    foreach (ZoneCalibration zone in ZoneList)
                                    {
                                        Boolean boxConfigNodeSaved = true;

                                        switch (zone.NodeInfo.node)
                                        {
                                            case 3:

                                                NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.QZone1Max.Val = zone.ExhaustVents.Sum(v => v.ValueDesired);
                                                boxConfigNodeSaved = await NornetixService.Instance.SaveEcoConfig(Constants.ModelTypes.EcoConfig.EcoFan, Constants.ModelTypes.EcoConfigParameters.EcoFan_QZone1Max);
                                                break;

                                            case 4:

                                                NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.QZone2Max.Val = zone.ExhaustVents.Sum(v => v.ValueDesired);
                                                boxConfigNodeSaved = await NornetixService.Instance.SaveEcoConfig(Constants.ModelTypes.EcoConfig.EcoFan, Constants.ModelTypes.EcoConfigParameters.EcoFan_QZone2Max);
                                                break;

                                        }

                                        // A failed save queues the alert and the return to
                                        // StepAEco_BeforeCalib, and break ends the loop. The vents
                                        // of that zone are not recorded.
                                        if (!boxConfigNodeSaved)
                                        {
                                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                                            {
                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    await App.ShowActionNotPerformedAlert();
                                                    StepAEco_BeforeCalib();
                                                });
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            NornetixService.Instance.NornetixJSON.InletExhaustVents.AddOrUpdate(zone.ZoneID, zone.ExhaustVents);
                                        }
                                    }

                                    await NornetixService.Instance.SaveFile();
                                }
                                else
                                {
                                    // Single-zone eco units: zone 1 writes its exhaust total to
                                    // QZone1Max, zone -1 needs no save, and any other ZoneID
                                    // counts as failed. Vents are recorded before the check, as in
                                    // the single-zone energy branch.
                                    foreach (ZoneCalibration zone in ZoneList)
                                    {
                                        Boolean saveConfigSuccess = false;

                                        switch (zone.ZoneID)
                                        {
                                            case 1:

                                                NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.QZone1Max.Val = zone.ExhaustVents.Sum(v => v.ValueDesired);
                                                saveConfigSuccess = await NornetixService.Instance.SaveEcoConfig(Constants.ModelTypes.EcoConfig.EcoFan, Constants.ModelTypes.EcoConfigParameters.EcoFan_QZone1Max);
                                                break;

                                            case -1:

                                                saveConfigSuccess = true;
                                                break;

                                        }

                                        NornetixService.Instance.NornetixJSON.InletExhaustVents.AddOrUpdate(zone.ZoneID, zone.ExhaustVents);

                                        if (!saveConfigSuccess)
                                        {
                                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                                            {
                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    await App.ShowActionNotPerformedAlert();
                                                    StepAEco_BeforeCalib();
                                                });
                                                break;
                                            }
                                        }
                                    }

                                    await NornetixService.Instance.SaveFile();
                                }
                            }
                        }
                        else
                        {
                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await App.ShowBoxConnectionAlert();
                                    StepAEco_BeforeCalib();
                                });
                            }
                        }
                        break;

                    case Constants.WizardStepBadgeType.C:

                        using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                        {
                            FanSpeedSyncEco();

                            // Two-zone eco units go on to the zone-2 pressure view. Single-zone
                            // units stop the fan task and run StepEEco_Calibration at once,
                            // passing badge D.
                            if (NornetixService.Instance.IsEcoTwoZone)
                            {
                                StepDEco_PressureZone2();
                            }
                            else
                            {
                                using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                                {
                                    App.WizardFanSpeedTask.Stop();

                                    await StepEEco_Calibration(Constants.WizardStepBadgeType.D);
                                }
                            }
                        }
                        break;

                    case Constants.WizardStepBadgeType.D:
                        FanSpeedSyncEco();

                        using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                        {
                            // Two-zone units run StepEEco_Calibration here, passing badge E.
                            // Single-zone units, which already ran it at badge C, go straight to
                            // Step4.
                            if (NornetixService.Instance.IsEcoTwoZone)
                            {
                                App.WizardFanSpeedTask.Stop();

                                await StepEEco_Calibration(Constants.WizardStepBadgeType.E);
                            }
                            else
                            {
                                await Step4();
                            }
                        }
                        break;

                    case Constants.WizardStepBadgeType.E:
                        // The fan speed is synced outside the loading dialog, then Step4 is
                        // awaited inside it.
                        FanSpeedSyncEco();

                        using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                        {
                            await Step4();
                        }
                        break;

                }
            }
            else
            {
                // Units that are neither energy nor eco. With valves: A applies the mode and shows
                // flows at B, B saves node capacities and shows calibration at C, and C goes to
                // Step4. Without valves: A shows the mode view at B, B applies the mode and shows
                // flows at C, C records vents and shows fan speed at D, D saves MaxHighLevel and
                // shows calibration at E, and E goes to Step4.
                switch (wizardLayout.SelectedBadge)
                {
                    case Constants.WizardStepBadgeType.A:

                        if (NornetixService.Instance.HasValves)
                        {
                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                            {
                                // Save command later...
                                NornetixService.Instance.NornetixJSON.BoxConfig.Fan.CalibOnMan2.Val = calibrationMode;

                                // The queued action sets the chosen mode again just before it
                                // saves, since the config may have been re-read from the unit by then.
                                App.AddWizardAction(new TaskReference(() =>
                                {
                                    NornetixService.Instance.NornetixJSON.BoxConfig.Fan.CalibOnMan2.Val = calibrationMode;
                                    return NornetixService.Instance.SaveBoxConfig(Constants.ModelTypes.BoxConfig.Fan, Constants.ModelTypes.BoxConfigParameters.Fan_CalibOnMan2);
                                }));

                                StepCalibrationFlows_SilentFocus(Constants.WizardStepBadgeType.B);

                            }
                        }
                        else
                        {
                            // Without valves, no mode is applied at badge A. The mode view is
                            // shown at badge B, and the mode is applied on the next tap.
                            StepCalibrationMode_SilentFocus(Constants.WizardStepBadgeType.B);
                        }
                        break;

                    case Constants.WizardStepBadgeType.B:

                        using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                        {
                            if (NornetixService.Instance.HasValves
                                && ZoneList != null)
                            {
                                foreach (ZoneCalibration zone in ZoneList)
                                {
                                    // Each zone is matched to the NodeConfig whose node equals its
                                    // ZoneID. Zones with no match are skipped and neither saved
                                    // nor recorded. The capacity is the sum of the desired exhaust
                                    // values; for example, vents of 25, 25 and 30 give 80.
                                    NodeConfig nodeConfig = NornetixService.Instance.NornetixJSON.NodeConfigs.Where(w => w.node == zone.ZoneID).FirstOrDefault();

                                    if (nodeConfig != null)
                                    {
                                        nodeConfig.Capacity.Val = zone.ExhaustVents.Sum(v => v.ValueDesired);
                                        // The result of SaveNodeConfig is not checked, and the
                                        // vents are recorded whatever it returns.
                                        await NornetixService.Instance.SaveNodeConfig(nodeConfig, Constants.ModelTypes.NodeConfig.Capacity);

                                        NornetixService.Instance.NornetixJSON.InletExhaustVents.AddOrUpdate(zone.ZoneID, zone.ExhaustVents);
                                    }
                                }

                                await NornetixService.Instance.SaveFile();

                                await StepCalibration_SilentFocus(Constants.WizardStepBadgeType.C);
                            }
                            else
                            {
                                // Without valves, badge B applies and queues the chosen mode the
                                // same way badge A does for valve units, then shows the flows view
                                // at badge C.
                                NornetixService.Instance.NornetixJSON.BoxConfig.Fan.CalibOnMan2.Val = calibrationMode;

                                App.AddWizardAction(new TaskReference(() =>
                                {
                                    NornetixService.Instance.NornetixJSON.BoxConfig.Fan.CalibOnMan2.Val = calibrationMode;
                                    return NornetixService.Instance.SaveBoxConfig(Constants.ModelTypes.BoxConfig.Fan, Constants.ModelTypes.BoxConfigParameters.Fan_CalibOnMan2);
                                }));

                                StepCalibrationFlows_SilentFocus(Constants.WizardStepBadgeType.C);
                            }
                        }
                        break;

                    case Constants.WizardStepBadgeType.C:

                        // The fan task is stopped before the connection check and without checking
                        // IsTaskRunning, so it is stopped even when the connection alert follows.
                        App.WizardFanSpeedTask.Stop();

                        if (await NornetixService.Instance.IsBoxConnected())
                        {
                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                            {
                                // if it was a valve config
                                if (NornetixService.Instance.HasValves)
                                {
                                    // Valve units already saved their node capacities at badge B,
                                    // so they move straight to Step4.
                                    await Step4();
                                }
                                else
                                {
                                    // Non-valve units only record vents here, and only for zones
                                    // with a matching NodeConfig. No capacity is written to the
                                    // unit at this badge.
                                    foreach (ZoneCalibration zone in ZoneList)
                                    {
                                        NodeConfig nodeConfig = NornetixService.Instance.NornetixJSON.NodeConfigs.Where(w => w.node == zone.ZoneID).FirstOrDefault();

                                        if (nodeConfig != null)
                                        {
                                            NornetixService.Instance.NornetixJSON.InletExhaustVents.AddOrUpdate(zone.ZoneID, zone.ExhaustVents);
                                        }
                                    }

                                    await NornetixService.Instance.SaveFile();

                                    StepCalibrationSetFanspeed_SilentFocus(Constants.WizardStepBadgeType.D);
                                }
                            }
                        }
                        else
                        {
                            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await App.ShowBoxConnectionAlert();
                                    // On a lost connection, this branch returns to the
                                    // introduction view at badge A rather than to a StepA
                                    // calibration method.
                                    StepIntroduction_SilentFocus(Constants.WizardStepBadgeType.A);
                                });
                            }
                        }
                        break;

                    case Constants.WizardStepBadgeType.D:

                        using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                        {
                            // FanSpeed becomes MaxHighLevel and is saved and awaited before the
                            // calibration view at badge E is shown. The save result is not
                            // checked.
                            NornetixService.Instance.NornetixJSON.BoxConfig.Fan.MaxHighLevel.Val = FanSpeed;
                            await NornetixService.Instance.SaveBoxConfig(Constants.ModelTypes.BoxConfig.Fan, Constants.ModelTypes.BoxConfigParameters.Fan_MaxHighLevel);

                            await StepCalibration_SilentFocus(Constants.WizardStepBadgeType.E);
                        }
                        break;

                    case Constants.WizardStepBadgeType.E:

                        using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                        {
                            // Step4 is awaited inside the loading dialog, so the dialog stays up
                            // until Step4 finishes.
                            await Step4();
                        }
                        break;
                }
            }
        }
    }
}
