/*
 * Holds a project's owner, building and ventilation-system details, with a constructor that sets
 * most strings to empty, the calibration date to DateTime.MinValue and both quality flags to
 * false.
 */
using static ZalleDex.Helpers.Constants;
using System;
using Xamarin.Forms;

namespace ZalleDex.Service.BusinessObjects
{
    public class ProjectInformation
    {
        public string Project { get; set; }
        public string ProjectOwner { get; set; }
        public string BuildingType { get; set; }
        public string EPBFileNumber { get; set; }

        public string ProjectOwnerAddress { get; set; }
        public string ProjectOwnerPostalcode { get; set; }
        public string ProjectOwnerCity { get; set; }

        public DateTime CalibrationDate { get; set; }

        public string VentilationSystemType { get; set; }
        /// <summary>
        /// Not set in the constructor, so unlike the other strings it starts as null.
        /// </summary>
        public string VentilationSystemFreducHeat { get; set; }
        public bool VentilationSystemExecutionQuality1 { get; set; }
        public bool VentilationSystemExecutionQuality2 { get; set; }
        /// <summary>
        /// Nullable so that null (no value entered) stays distinct from 0.
        /// </summary>
        public Nullable<int> VentilationSystemExecutionQuality2LeakExhaust { get; set; }
        public Nullable<int> VentilationSystemExecutionQuality2LeakSupply { get; set; }
                
        public ProjectInformation()
        {
            // Initialize to empty strings
            this.Project = "";
            this.ProjectOwner = "";
            this.BuildingType = "";
            this.EPBFileNumber = "";

            this.ProjectOwnerAddress = "";
            this.ProjectOwnerPostalcode = "";
            this.ProjectOwnerCity = "";

            this.VentilationSystemType = "";
            // new DateTime() equals DateTime.MinValue, so an unset date can be detected by
            // comparing against it.
            this.CalibrationDate = new DateTime();
            this.VentilationSystemExecutionQuality1 = false;
            this.VentilationSystemExecutionQuality2 = false;
        }
    }
}
