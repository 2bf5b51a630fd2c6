namespace ZalleDex.Interfaces
{
    /// <summary>
    /// Different orientations.
    /// </summary>
    public enum DeviceOrientations
    {
        /// <summary>
        /// The undefined.
        /// </summary>
        Undefined,

        /// <summary>
        /// The landscape.
        /// </summary>
        Landscape,

        /// <summary>
        /// The portrait.
        /// </summary>
        Portrait
    }

    /// <summary>
    /// Orientation service interface.
    /// </summary>
    public interface IDeviceOrientation
    {
        /// <summary>
        /// Returns Undefined when the orientation cannot be classed as landscape or portrait.
        /// </summary>
        DeviceOrientations GetOrientation();
    }
}
