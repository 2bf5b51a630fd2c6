/*
 * Prepares the edit popup for one program point. It reads the point's program list and number out
 * of its name, and fills the text box and time picker from the point.
 */
using static ZalleDex.Helpers.Constants;
using ZalleDex.Service.BusinessObjects;
using System;
using Xamarin.Forms;

namespace ZalleDex.ViewModels.StatusAndControl
{
    public class ProgramPointPopupViewModel : BaseViewModel
    {

        private string _SettingTextBoxText;
        public string SettingTextBoxText
        {
            get
            {
                return this._SettingTextBoxText;
            }
            set
            {
                this._SettingTextBoxText = value;
                OnPropertyChanged("SettingTextBoxText");
            }
        }

        private TimeSpan _SettingTime;
        public TimeSpan SettingTime
        {
            get
            {
                return this._SettingTime;
            }
            set
            {
                this._SettingTime = value;
                OnPropertyChanged("SettingTime");
            }
        }

        private ModelTypes.ProgramPointListName _ZoneProgram;
        public ModelTypes.ProgramPointListName ZoneProgram
        {
            get
            {
                return this._ZoneProgram;
            }
            set
            {
                this._ZoneProgram = value;
                OnPropertyChanged("ZoneProgram");
            }
        }

        private int _PointNumber;
        public int PointNumber
        {
            get
            {
                return this._PointNumber;
            }
            set
            {
                this._PointNumber = value;
                OnPropertyChanged("PointNumber");
            }
        }
        
        /// <summary>
        /// The name is lowercased before matching. Example: "Workweek_Point3" becomes "3", giving
        /// Workweek and point 3. "Point7" contains neither "workweek" nor "weekend", so it becomes
        /// "7" with Everyday. Point must not be null, because its Value and Time are read at the
        /// end.
        /// </summary>
        public void ExecuteLoadCommand(string pointDefinition, ProgramPoint Point)
        {
            var pointName = pointDefinition.ToLower();
            if (pointName.Contains("workweek"))
            {
                pointName = pointName.Replace("workweek_point", "");
                ZoneProgram = ModelTypes.ProgramPointListName.Workweek;
            }
            else if (pointName.Contains("weekend"))
            {
                pointName = pointName.Replace("weekend_point", "");
                ZoneProgram = ModelTypes.ProgramPointListName.Weekend;
            }
            else
            {
                pointName = pointName.Replace("point", "");
                ZoneProgram = ModelTypes.ProgramPointListName.Everyday;
            }
            int pointNumber;
            // When what is left is not a whole number, PointNumber keeps its previous value.
            if (int.TryParse(pointName, out pointNumber))
                PointNumber = pointNumber;

            SettingTextBoxText = Point.Value.ToString();
            // Only the time-of-day part of Point.Time is kept.
            SettingTime = Point.Time.TimeOfDay;
        }
    }

}
