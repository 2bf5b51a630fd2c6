/*
 * Holds an installer's contact details and the measurement devices they use, with a constructor
 * that leaves every string empty and both device dictionaries allocated so callers can read or add
 * without null checks.
 */
using static ZalleDex.Helpers.Constants;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZalleDex.Service.BusinessObjects
{
    public class InstallerInformation
    {
        public string InstallerCompany { get; set; }
        public string InstallerName { get; set; }
        public string InstallerCompanyNumber { get; set; }
        public bool VentilationReporter { get; set; }

        public string InstallerStreetNr { get; set; }
        public string InstallerPostalcode { get; set; }
        public string InstallerCity { get; set; }

        /// <summary>
        /// Devices are keyed by int; Dictionary.Add with an existing key throws ArgumentException,
        /// while assigning through the indexer replaces the entry.
        /// </summary>
        public Dictionary<int, MeasurementDevice> FlowMeasurementDevices { get; set; }
        public Dictionary<int, MeasurementDevice> PowerMeasurementDevices { get; set; }

        public InstallerInformation()
        {
            // Initialize to empty strings
            this.InstallerName = "";
            this.InstallerCompany = "";
            this.InstallerCompanyNumber = "";
            this.VentilationReporter = false;

            this.InstallerStreetNr = "";
            this.InstallerCity = "";
            this.InstallerPostalcode = "";

            this.FlowMeasurementDevices = new Dictionary<int, MeasurementDevice>();
            this.PowerMeasurementDevices = new Dictionary<int, MeasurementDevice>();
        }
    }

    /// <summary>
    /// No constructor: the name is null and the calibration date is DateTime.MinValue until set.
    /// </summary>
    public class MeasurementDevice
    {
        public string MeasurementDeviceName { get; set; }
        public DateTime MeasurementDeviceCalibrationDate { get; set; }
    }
}
