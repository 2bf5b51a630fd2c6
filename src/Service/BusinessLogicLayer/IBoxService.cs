using System;
using System.Threading.Tasks;
using ZalleDex.Helpers;
using ZalleDex.Service.BusinessObjects;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Service.BusinessLogicLayer
{
    /// <summary>
    /// Box Service interface.
    /// </summary>
    public interface IBoxService : IDisposable
    {
        /// <summary>
        /// Gets information about the box.
        /// </summary>
        /// <returns>the box information</returns>
        Task<BoxInfo> GetInfo();

        /// <summary>
        /// Gets the configuration from the box.
        /// </summary>
        /// <returns>the configurations from the box</returns>
        Task<BoxConfig> GetConfig();

        /// <summary>
        /// Sets the time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>a value whether [set time] is <c>true</c> if [set time]; otherwise <c>false</c></returns>
        Task<bool> SetTime(DateTime time);

        /// <summary>
        /// Sets the install mode.
        /// </summary>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        /// <returns>a value whether [set install mode] is <c>true</c> if [set install mode]; otherwise <c>false</c></returns>
        Task<bool> SetInstallMode(bool activate);

        /// <summary>
        /// Sets the calibration mode.
        /// </summary>
        /// <param name="calibrationCommand">The calibration command.</param>
        /// <returns>a value whether [set calibration mode] is <c>true</c> if [set calibration mode]; otherwise <c>false</c></returns>
        Task<bool> SetCalibrationMode(BoxCalibrationCommands calibrationCommand);

        /// <summary>
        /// Sets the configuration.
        /// </summary>
        /// <param name="boxConfig">The box configuration.</param>
        /// <param name="boxModule">The box enum parameter.</param>
        /// <param name="boxParameter">The box parameter.</param>
        /// <returns>returns the boxConfig async</returns>
        Task<BoxConfig> SetConfig(BoxConfig boxConfig, ModelTypes.BoxConfig boxModule, ModelTypes.BoxConfigParameters boxParameter);

        /// <summary>
        /// Sets the eco configuration.
        /// </summary>
        /// <param name="boxConfig">The box configuration.</param>
        /// <param name="boxModule">The box module.</param>
        /// <param name="boxParameter">The box parameter.</param>
        /// <returns>returns the ecoConfig async</returns>
        Task<EcoConfig> SetEcoConfig(EcoConfig boxConfig, ModelTypes.EcoConfig boxModule, ModelTypes.EcoConfigParameters boxParameter);
    }
}
