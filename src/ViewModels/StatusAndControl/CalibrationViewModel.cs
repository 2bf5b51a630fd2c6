/*
 * Fills listCalibration with one Calibration row per path, reading the shared NornetixService
 * singleton and choosing the data source by device kind. ExecuteLoadItems does the work on a
 * background task under the IsBusy guard and returns the collection when it is done. Energy boxes
 * get fixed rows from Box.EnergyCalib. Eco boxes get rows computed from the Eco fan calibration
 * and configuration for valve nodes 2 to 4. Any other box maps each zone returned by GetZones. The
 * result replaces the whole collection rather than editing it, so bound views see one property
 * change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using System.Threading.Tasks;
using ZalleDex.ViewModels;
using ZalleDex.Models;

using Xamarin.Forms;
using ZalleDex.Service.BusinessObjects;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using System.Collections.Generic;

namespace ZalleDex.ViewModels.StatusAndControl
{
	/// <summary>
	/// Builds one calibration row per supply or extract path. Energy boxes, Eco boxes and all other
	/// boxes each read different parts of NornetixJSON.
	/// </summary>
	public class CalibrationViewModel : BaseViewModel
	{
        #region Privates

        /// <summary>
        /// Backing store for listCalibration; write it through the public property, whose setter
        /// raises the change notification.
        /// </summary>
        ObservableCollection<Calibration> _listCalibration { get; set; }

        public ObservableCollection<Calibration> listCalibration
        {
            get { return _listCalibration; }
            set
            {
                // Assigning the same instance raises no notification; each successful load assigns
                // a new collection, so each load notifies.
                if (_listCalibration != value)
                {
                    _listCalibration = value;
                    OnPropertyChanged("listCalibration");
                }
            }
        }
        #endregion

        #region  Constructors

        public CalibrationViewModel()
        {
            // Starts with an empty collection, so a view bound before the first load sees no rows
            // instead of null.
            listCalibration = new ObservableCollection<Calibration>();
        }

        /// <summary>
        /// Returns the current list at once when a load is already running, so such a caller gets
        /// the previous rows.
        /// </summary>
        public async Task<ObservableCollection<Calibration>> ExecuteLoadItems()
        {
            if (IsBusy)
                return listCalibration;

            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    List<Calibration> calibrations = null;
                    // Node 1 supplies the image shown on every Energy row.
                    var box = NornetixService.Instance.NornetixJSON.Nodes?.FirstOrDefault(w => w.node == 1);

                    // IsEnergy is tested first, so a box reporting both Energy and Eco is built as
                    // Energy.
                    if (NornetixService.Instance.IsEnergy)
                    {
                        // A two-zone Energy box yields three rows (supply zone 1, supply zone 2,
                        // extract); a single-zone one yields two (supply, extract).
                        if (NornetixService.Instance.IsEnergyTwoZone)
                        {
                            calibrations = new List<Calibration>
                            {
                                new Calibration
                                {
                                    // Every Energy row is inactive, carries ZoneID 1 and
                                    // PressureValve -1, and shows the calibrated flow with " m³/h"
                                    // appended; for example, CalibQinZone1 of 120 gives "120
                                    // m³/h".
                                    IsZoneActive = false,
                                    ZoneID = 1,
                                    PressureOut = NornetixService.Instance.NornetixJSON.Box.EnergyCalib.CalibPinMaxZone1,
                                    PressureValve = -1,
                                    ZoneImage = box.NodeImageInfo.Image,
                                    ZoneName = AppResources.CalibrationPageSupplyZone1,
                                    ZoneDetail = NornetixService.Instance.NornetixJSON.Box.EnergyCalib.CalibQinZone1 + " m³/h"
                                },
                                new Calibration
                                {
                                    IsZoneActive = false,
                                    ZoneID = 1,
                                    PressureOut = NornetixService.Instance.NornetixJSON.Box.EnergyCalib.CalibPinMaxZone2,
                                    PressureValve = -1,
                                    ZoneImage = box.NodeImageInfo.Image,
                                    ZoneName = AppResources.CalibrationPageSupplyZone2,
                                    ZoneDetail = NornetixService.Instance.NornetixJSON.Box.EnergyCalib.CalibQinZone2 + " m³/h"
                                },
                                new Calibration
                                {
                                    IsZoneActive = false,
                                    ZoneID = 1,
                                    PressureOut = NornetixService.Instance.NornetixJSON.Box.EnergyCalib.CalibPoutMax,
                                    PressureValve = -1,
                                    ZoneImage = box.NodeImageInfo.Image,
                                    ZoneName = AppResources.CalibrationPageExtract,
                                    ZoneDetail = NornetixService.Instance.NornetixJSON.Box.EnergyCalib.CalibQout + " m³/h"
                                }
                            };
                        }
                        else
                        {
                            calibrations = new List<Calibration>
                            {
                                new Calibration
                                {
                                    // The single-zone supply row uses the zone 1 calibration
                                    // values under the plain supply label.
                                    IsZoneActive = false,
                                    ZoneID = 1,
                                    PressureOut = NornetixService.Instance.NornetixJSON.Box.EnergyCalib.CalibPinMaxZone1,
                                    PressureValve = -1,
                                    ZoneImage = box.NodeImageInfo.Image,
                                    ZoneName = AppResources.CalibrationPageSupply,
                                    ZoneDetail = NornetixService.Instance.NornetixJSON.Box.EnergyCalib.CalibQinZone1 + " m³/h"
                                },
                                new Calibration
                                {
                                    IsZoneActive = false,
                                    ZoneID = 1,
                                    PressureOut = NornetixService.Instance.NornetixJSON.Box.EnergyCalib.CalibPoutMax,
                                    PressureValve = -1,
                                    ZoneImage = box.NodeImageInfo.Image,
                                    ZoneName = AppResources.CalibrationPageExtract,
                                    ZoneDetail = NornetixService.Instance.NornetixJSON.Box.EnergyCalib.CalibQout + " m³/h"
                                }
                            };
                        }
                    }
                    else if (NornetixService.Instance.IsEco)
                    {
                        // Starts empty, so an Eco box without valid calibration produces an empty
                        // list rather than null.
                        calibrations = new List<Calibration>();
                        // A missing EcoFanCalibInfo counts as invalid through the null-conditional
                        // and ?? false.
                        if (NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo?.CalibIsValid ?? false)
                        {
                            // Extract pressure is the square of a fixed 600 m³/h times CalibKout
                            // divided by 2^24; for CalibKout 1048576 (2^20) this gives 360000 / 16
                            // = 22500, truncated to int when stored.
                            var _MaxQout = 600;
                            var _Pout = Math.Pow(_MaxQout, 2) * (NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo.CalibKout / Math.Pow(2.0, 24.0));

                            // The flow shown on node 2's row is 600 minus one tenth of each zone
                            // maximum. With QZone1Max.Val 1500 and QZone2Max.Val 1000, it is 600 -
                            // 150 - 100 = 350. QZone2Max is subtracted only when it is present.
                            var _EcoMaxQZone = _MaxQout - (0.1 * NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.QZone1Max.Val);
                            if (NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.QZone2Max != null)
                            {
                                _EcoMaxQZone = _EcoMaxQZone - (0.1 * NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.QZone2Max.Val);
                            }
                            // Node 2's valve pressure uses the same squared formula with that
                            // remaining flow and CalibKodaValve; for 350 this is 122500 times
                            // CalibKodaValve / 2^24.
                            var _Valve = Math.Pow(_EcoMaxQZone, 2) * (NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo.CalibKodaValve / Math.Pow(2.0, 24.0));

                            // Only nodes whose devtype maps to a valve type are visited, and of
                            // those only node numbers 2, 3 and 4 produce rows; the switch skips
                            // the rest.
                            foreach (var node in NornetixService.Instance.NornetixJSON.Nodes?.Where(x => ((NodeTypes.NodeDeviceType)x.devtype).IsValve()))
                            {
                                // With a location set, the title is the location and the detail is
                                // "OfficialName (n)". Without one, the title is "OfficialName (n)"
                                // and the detail is empty, so the row's detail text starts
                                // directly with the flow.
                                var zoneTitle = (!string.IsNullOrEmpty(node.location) ? node.location : node.NodeImageInfo?.OfficialName + " (" + node.node + ")");
                                var zoneDetail = (!string.IsNullOrEmpty(node.location) ? node.NodeImageInfo?.OfficialName + " (" + node.node + ")" : "");

                                switch (node.node)
                                {
                                    case 2:
                                        // Node 2 shows the computed valve pressure and remaining
                                        // flow; with a location set, its detail reads
                                        // "OfficialName (2) - 350 m³/h" for the numbers above.
                                        calibrations.Add(new Calibration
                                        {
                                            IsZoneActive = node.show,
                                            ZoneID = node.node,
                                            PressureOut = (int)_Pout,
                                            PressureValve = (int)_Valve,
                                            ZoneImage = node.NodeImageInfo.Image,
                                            ZoneName = zoneTitle,
                                            ZoneDetail = (zoneDetail != "" ? zoneDetail + " - " : "") + (int)_EcoMaxQZone + " m³/h"
                                        });
                                        break;
                                    case 3:
                                        // Node 3 takes its valve pressure straight from PZone1Max
                                        // and shows one tenth of QZone1Max as its flow, so 1500 is
                                        // shown as 150 m³/h.
                                        calibrations.Add(new Calibration
                                        {
                                            IsZoneActive = node.show,
                                            ZoneID = node.node,
                                            PressureOut = (int)_Pout,
                                            PressureValve = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val,
                                            ZoneImage = node.NodeImageInfo.Image,
                                            ZoneName = zoneTitle,
                                            ZoneDetail = (zoneDetail != "" ? zoneDetail + " - " : "") + (int)(0.1 * NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.QZone1Max.Val) + " m³/h"
                                        });
                                        break;
                                    case 4:
                                        // Node 4 mirrors node 3, using the zone 2 maximums.
                                        calibrations.Add(new Calibration
                                        {
                                            IsZoneActive = node.show,
                                            ZoneID = node.node,
                                            PressureOut = (int)_Pout,
                                            PressureValve = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val,
                                            ZoneImage = node.NodeImageInfo.Image,
                                            ZoneName = zoneTitle,
                                            ZoneDetail = (zoneDetail != "" ? zoneDetail + " - " : "") + (int)(0.1 * NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.QZone2Max.Val) + " m³/h"
                                        });
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other boxes map each zone from GetZones(false). Every row shares the
                        // box's PressureOut, and GetPressureValve looks up the valve pressure per
                        // node.
                        calibrations = NornetixService.Instance.GetZones(false).Select(c => new Calibration
                        {
                            IsZoneActive = c.IsZoneActive,
                            ZoneID = c.NodeID,
                            PressureOut = NornetixService.Instance.NornetixJSON.Box.Performance.PressureOut,
                            PressureValve = NornetixService.GetPressureValve(c.NodeID),
                            ZoneImage = c.ZoneImage,
                            ZoneName = c.Title,
                            ZoneDetail = (c.SubTitle != "" ? c.SubTitle + " - " : "") + c.FlowRate + " m³/h"
                        }).ToList();
                    }

                    if (calibrations == null)
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await App.ShowBoxConnectionAlert();
                        });
                    }
                    else
                    {
                        // Wrapping the list in a new collection replaces listCalibration in one
                        // step through its notifying setter.
                        listCalibration = new ObservableCollection<Calibration>(calibrations);
                    }
                }
                #region Exceptions
                catch (Exception)
                { }

                #endregion
            });

            // Exceptions thrown while building the rows are discarded inside the task, so IsBusy
            // is still cleared here and the previously loaded list is returned.
            IsBusy = false;
            return listCalibration;
        }

        #endregion
    }
}
