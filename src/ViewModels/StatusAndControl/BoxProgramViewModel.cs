/*
 * Builds bindable state for one zone's box program from the JSON data cached by NornetixService.
 * ExecuteLoadCommand is the only method: it reads the zone's program mode, turns it into display
 * text, and copies the zone's non-null program points into one or two observable lists. Every call
 * first resets all flags and replaces both lists, so each load fully overwrites the state left by
 * the previous zone. Every property setter raises a change notification, and all of them are
 * assigned from a background task inside the load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ZalleDex.Service;
using ZalleDex.Service.BusinessObjects;
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;

namespace ZalleDex.ViewModels.StatusAndControl {
    public class BoxProgramViewModel : BaseViewModel {
        /// <summary>
        /// Holds the raw mode value from the zone's Energy config, cast to the enum; it decides
        /// which point lists get filled.
        /// </summary>
        private BoxTypes.BoxProgramMode _CurrentBoxProgramMode;
        public BoxTypes.BoxProgramMode CurrentBoxProgramMode {
            get { return _CurrentBoxProgramMode; }
            set {
                _CurrentBoxProgramMode = value;
                OnPropertyChanged("CurrentBoxProgramMode");
            }
        }
        /// <summary>
        /// Display text produced by ToDescription from CurrentBoxProgramMode during a load.
        /// </summary>
        private string _CurrentBoxProgramModeString;
        public string CurrentBoxProgramModeString {
            get { return _CurrentBoxProgramModeString; }
            set {
                _CurrentBoxProgramModeString = value;
                OnPropertyChanged("CurrentBoxProgramModeString");
            }
        }
        /// <summary>
        /// True only when the mode is EVERYDAY or WORKWEEKWEEKEND and the zone program exists; it
        /// stays false for any other mode.
        /// </summary>
        private bool _IsNotAutomatic;
        public bool IsNotAutomatic {
            get { return _IsNotAutomatic; }
            set {
                _IsNotAutomatic = value;
                OnPropertyChanged("IsNotAutomatic");
            }
        }
        /// <summary>
        /// True only in EVERYDAY mode while online and with the eighth everyday slot empty.
        /// </summary>
        private bool _IsEveryDay;
        public bool IsEveryDay {
            get { return _IsEveryDay; }
            set {
                _IsEveryDay = value;
                OnPropertyChanged("IsEveryDay");
            }
        }
        /// <summary>
        /// Set together with IsWeekend in WORKWEEKWEEKEND mode, whether or not the service is
        /// online.
        /// </summary>
        private bool _IsWorkweek;
        public bool IsWorkweek {
            get { return _IsWorkweek; }
            set {
                _IsWorkweek = value;
                OnPropertyChanged("IsWorkweek");
            }
        }
        private bool _IsWeekend;
        public bool IsWeekend {
            get { return _IsWeekend; }
            set {
                _IsWeekend = value;
                OnPropertyChanged("IsWeekend");
            }
        }
        /// <summary>
        /// Snapshot of the service's isOnline at load time; later changes are not picked up until
        /// the next load.
        /// </summary>
        private bool _IsOnline;
        public bool IsOnline {
            get { return _IsOnline; }
            set {
                _IsOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }
        /// <summary>
        /// Starts equal to IsOnline and is cleared only when the eighth workweek slot is filled, so
        /// outside WORKWEEKWEEKEND mode it just mirrors the online state.
        /// </summary>
        private bool _IsWorkweekNotFull;
        public bool IsWorkweekNotFull {
            get { return _IsWorkweekNotFull; }
            set {
                _IsWorkweekNotFull = value;
                OnPropertyChanged("IsWorkweekNotFull");
            }
        }
        private bool _IsWeekendNotFull;
        public bool IsWeekendNotFull {
            get { return _IsWeekendNotFull; }
            set {
                _IsWeekendNotFull = value;
                OnPropertyChanged("IsWeekendNotFull");
            }
        }
        /// <summary>
        /// Entries are added only for non-null slots, in slot order, with keys naming the slot. For
        /// example, with only Point1 and Point3 set, the list holds two entries keyed Point1 and
        /// Point3.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, ProgramPoint>> _PointList;
        public ObservableCollection<KeyValuePair<string, ProgramPoint>> PointList {
            get { return _PointList; }
            set {
                _PointList = value;
                OnPropertyChanged("PointList");
            }
        }
        /// <summary>
        /// Filled only in WORKWEEKWEEKEND mode, with keys prefixed Weekend_; otherwise it stays
        /// empty after a load.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, ProgramPoint>> _PointListWeekend;
        public ObservableCollection<KeyValuePair<string, ProgramPoint>> PointListWeekend {
            get { return _PointListWeekend; }
            set {
                _PointListWeekend = value;
                OnPropertyChanged("PointListWeekend");
            }
        }

        /// <summary>
        /// Loads the program for a zone: 1 selects Zone1 data, and any other value, such as 0 or 3,
        /// selects Zone2.
        /// </summary>
        public async Task ExecuteLoadCommand(int zone) {
            // A call made while a load is running returns at once and is dropped, not queued.
            if (IsBusy) {
                return;
            }

            IsBusy = true;
            // The work runs on a thread-pool thread, so every PropertyChanged and
            // CollectionChanged notification below is raised from that thread, not the UI thread.
            await Task.Run(() => {
                try {
                    IsOnline = NornetixService.Instance.isOnline;
                    // New collection instances are assigned rather than the old ones cleared, so
                    // bindings see a PropertyChanged for the list itself before the items are
                    // added.
                    PointList = new ObservableCollection<KeyValuePair<string, ProgramPoint>>();
                    PointListWeekend = new ObservableCollection<KeyValuePair<string, ProgramPoint>>();

                    IsNotAutomatic = false;
                    IsWorkweek = false;
                    IsWeekend = false;
                    IsEveryDay = false;
                    // Both NotFull flags start at the online value, so when offline they stay
                    // false no matter which points exist.
                    IsWorkweekNotFull = IsOnline;
                    IsWeekendNotFull = IsOnline;

                    // Mode comes from BoxConfig.Energy and points from BoxProgramTable; if either
                    // section is missing, the access throws and ends up in the catch below.
                    CurrentBoxProgramMode = (BoxTypes.BoxProgramMode)(zone == 1 ?
                        NornetixService.Instance.NornetixJSON.BoxConfig.Energy.ProgramModeZone1.Val :
                        NornetixService.Instance.NornetixJSON.BoxConfig.Energy.ProgramModeZone2.Val);
                    CurrentBoxProgramModeString = CurrentBoxProgramMode.ToDescription();

                    ZoneProgram program = (zone == 1) ?
                        NornetixService.Instance.NornetixJSON.BoxProgramTable.Zone1 :
                        NornetixService.Instance.NornetixJSON.BoxProgramTable.Zone2;
                    // With no program for the zone, the mode text is still set but both lists stay
                    // empty and all mode flags stay false.
                    if (program != null) {
                        if (CurrentBoxProgramMode == BoxTypes.BoxProgramMode.EVERYDAY) {
                            IsNotAutomatic = true;
                            IsEveryDay = IsOnline;
                            // The Everyday object itself is not null-checked; if it is null, this
                            // line throws and the file-read alert is shown.
                            if (program.Everyday.Point1 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Point1", program.Everyday.Point1));
                            }
                            if (program.Everyday.Point2 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Point2", program.Everyday.Point2));
                            }
                            if (program.Everyday.Point3 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Point3", program.Everyday.Point3));
                            }
                            if (program.Everyday.Point4 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Point4", program.Everyday.Point4));
                            }
                            if (program.Everyday.Point5 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Point5", program.Everyday.Point5));
                            }
                            if (program.Everyday.Point6 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Point6", program.Everyday.Point6));
                            }
                            if (program.Everyday.Point7 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Point7", program.Everyday.Point7));
                            }
                            // Only the eighth slot is tested, so a filled Point8 clears IsEveryDay
                            // even when earlier slots are empty.
                            if (program.Everyday.Point8 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Point8", program.Everyday.Point8));
                                IsEveryDay = false;
                            }
                        } else if (CurrentBoxProgramMode == BoxTypes.BoxProgramMode.WORKWEEKWEEKEND) {
                            // Unlike IsEveryDay, these flags do not depend on IsOnline; only the
                            // NotFull flags do.
                            IsNotAutomatic = true;
                            IsWorkweek = true;
                            IsWeekend = true;
                            if (program.WorkWeek.Point1 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Workweek_Point1", program.WorkWeek.Point1));
                            }
                            if (program.WorkWeek.Point2 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Workweek_Point2", program.WorkWeek.Point2));
                            }
                            if (program.WorkWeek.Point3 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Workweek_Point3", program.WorkWeek.Point3));
                            }
                            if (program.WorkWeek.Point4 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Workweek_Point4", program.WorkWeek.Point4));
                            }
                            if (program.WorkWeek.Point5 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Workweek_Point5", program.WorkWeek.Point5));
                            }
                            if (program.WorkWeek.Point6 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Workweek_Point6", program.WorkWeek.Point6));
                            }
                            if (program.WorkWeek.Point7 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Workweek_Point7", program.WorkWeek.Point7));
                            }
                            // As in everyday mode, only the eighth slot decides whether the
                            // workweek counts as full.
                            if (program.WorkWeek.Point8 != null) {
                                PointList.Add(new KeyValuePair<string, ProgramPoint>("Workweek_Point8", program.WorkWeek.Point8));
                                IsWorkweekNotFull = false;
                            }

                            // Weekend points go into the separate weekend list, using the same
                            // slot-by-slot, skip-null rule.
                            if (program.Weekend.Point1 != null) {
                                PointListWeekend.Add(new KeyValuePair<string, ProgramPoint>("Weekend_Point1", program.Weekend.Point1));
                            }
                            if (program.Weekend.Point2 != null) {
                                PointListWeekend.Add(new KeyValuePair<string, ProgramPoint>("Weekend_Point2", program.Weekend.Point2));
                            }
                            if (program.Weekend.Point3 != null) {
                                PointListWeekend.Add(new KeyValuePair<string, ProgramPoint>("Weekend_Point3", program.Weekend.Point3));
                            }
                            if (program.Weekend.Point4 != null) {
                                PointListWeekend.Add(new KeyValuePair<string, ProgramPoint>("Weekend_Point4", program.Weekend.Point4));
                            }
                            if (program.Weekend.Point5 != null) {
                                PointListWeekend.Add(new KeyValuePair<string, ProgramPoint>("Weekend_Point5", program.Weekend.Point5));
                            }
                            if (program.Weekend.Point6 != null) {
                                PointListWeekend.Add(new KeyValuePair<string, ProgramPoint>("Weekend_Point6", program.Weekend.Point6));
                            }
                            if (program.Weekend.Point7 != null) {
                                PointListWeekend.Add(new KeyValuePair<string, ProgramPoint>("Weekend_Point7", program.Weekend.Point7));
                            }
                            if (program.Weekend.Point8 != null) {
                                PointListWeekend.Add(new KeyValuePair<string, ProgramPoint>("Weekend_Point8", program.Weekend.Point8));
                                IsWeekendNotFull = false;
                            }
                        }
                    }
                } catch {
                    // The alert is queued on the main thread without waiting for it, so the
                    // background task finishes and IsBusy is cleared before the alert appears.
                    Device.BeginInvokeOnMainThread(async () => {
                        await App.ShowFileReadErrorAlert();
                        return;
                    });
                }
            });
            // Reached on failure as well, because the catch swallows every exception, so a failed
            // load never leaves the view model stuck busy.
            IsBusy = false;
        }

    }
}
