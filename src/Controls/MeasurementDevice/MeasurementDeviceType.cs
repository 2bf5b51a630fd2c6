namespace ZalleDex.Controls.MeasurementDevice
{
    /// <summary>
    /// Different MeasurementTypes.
    /// </summary>
    public enum MeasurementDeviceType
    {
        /// <summary>
        /// The power measurement.
        /// </summary>
        PowerMeasurement,

        /// <summary>
        /// The flow measurement.
        /// </summary>
        FlowMeasurement
    }
}
