using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZalleDex.Helpers;
using ZalleDex.Models;
using ZalleDex.Service.BusinessObjects;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex
{
    /// <summary>
    /// Nornetix ventilation service Interface.
    /// </summary>
    public interface INornetixService : IDisposable
    {
        /// <summary>
        /// Gets the air quality.
        /// </summary>
        /// <returns>the total air quality</returns>
        ZoneQualityStatus GetAirQuality();

        /// <summary>
        /// Gets the co 2 air quality.
        /// </summary>
        /// <returns>the CO2 air quality</returns>
        ZoneQualityStatus GetCO2AirQuality();

        /// <summary>
        /// Gets the rh air quality.
        /// </summary>
        /// <returns>the RH air quality</returns>
        ZoneQualityStatus GetRHAirQuality();

        /// <summary>
        /// Gets the last information update.
        /// </summary>
        /// <returns>the last information update</returns>
        string GetLastInfoUpdate();

        /// <summary>
        /// Gets the pair components list.
        /// </summary>
        /// <returns>the paired nodes</returns>
        List<PairComponents> GetPairComponentsList();

        /// <summary>
        /// Determines whether [has valves].
        /// </summary>
        /// <returns>a value indicating whether [has valves] is <c>true</c> if [has valves]; otherwise, <c>false</c></returns>
        bool? HasValves();

        /// <summary>
        /// Shows the node indicator.
        /// </summary>
        /// <param name="nodeNumber">The node number.</param>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        /// <returns>a boolean value whether the node indicator is shown</returns>
        Task<bool> ShowNodeIndicator(long nodeNumber, bool activate);

        /// <summary>
        /// Sets the install mode of the box.
        /// </summary>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        /// <returns>is install mode activated result</returns>
        Task<bool> SetInstallMode(bool activate);

        /// <summary>
        /// Saves the box configuration.
        /// </summary>
        /// <param name="boxModule">The box module.</param>
        /// <param name="boxConfigParameters">The box config parameters.</param>
        /// <returns>save box config result</returns>
        Task<bool> SaveBoxConfig(ModelTypes.BoxConfig boxModule, ModelTypes.BoxConfigParameters boxConfigParameters);

        /// <summary>
        /// Saves the node configuration.
        /// </summary>
        /// <param name="nodeConfig">The node configuration.</param>
        /// <param name="nodeParameter">The node parameter.</param>
        /// <returns>save node config result</returns>
        Task<bool> SaveNodeConfig(NodeConfig nodeConfig, ModelTypes.NodeConfig nodeParameter);

        /// <summary>
        /// Files the exists.
        /// </summary>
        /// <returns>does file exist</returns>
        Task<bool> FileExists();

        /// <summary>
        /// Creates the file.
        /// </summary>
        /// <param name="nornetixIPAddress">The nornetix IP address.</param>
        /// <returns>create file result</returns>
        Task<bool> CreateFile(string nornetixIPAddress);

        /// <summary>
        /// Saves the file.
        /// </summary>
        /// <returns>save file result</returns>
        Task<bool> SaveFile();

        /// <summary>
        /// Reads the file.
        /// </summary>
        /// <returns>the read json</returns>
        Task<NornetixJSON> ReadFile();
    }
}
