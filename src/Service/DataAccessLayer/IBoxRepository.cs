using ZalleDex.Service.BusinessObjects;
using System;
using System.Threading.Tasks;

namespace ZalleDex.Service.DataAccessLayer
{
    /// <summary>
    /// Box Repository interface.
    /// </summary>
    public interface IBoxRepository : IDisposable
    {
        /// <summary>
        /// Gets the board information.
        /// </summary>
        /// <returns>the board information</returns>
        Task<BoardInfo> GetBoardInfo();

        /// <summary>
        /// Gets the box information.
        /// </summary>
        /// <returns>the box information</returns>
        Task<BoxInfo> GetInfo();

        /// <summary>
        /// Gets the box configuration.
        /// </summary>
        /// <returns>the box configuration</returns>
        Task<BoxConfig> GetConfig();

        /// <summary>
        /// Gets the box time program.
        /// </summary>
        /// <returns>the box time program</returns>
        Task<BoxProgramTable> GetProgramTable();

        /// <summary>
        /// Sets the time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>the response</returns>
        Task<string> SetTime(string time);

        /// <summary>
        /// Sets the install mode.
        /// </summary>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        /// <returns>the response</returns>
        Task<string> SetInstallMode(bool activate);

        /// <summary>
        /// Clears the network.
        /// </summary>
        /// <returns>the response</returns>
        Task<string> ClearNetwork();

        /// <summary>
        /// Sets the calibration mode.
        /// </summary>
        /// <param name="calibrationCommand">The calibration command.</param>
        /// <returns>the response</returns>
        Task<string> SetCalibrationMode(string calibrationCommand);

        /// <summary>
        /// Sets the configuration.
        /// </summary>
        /// <param name="boxModule">The box module.</param>
        /// <param name="boxParameter">The box parameter.</param>
        /// <param name="boxValue">The box value.</param>
        /// <returns>the box configuration</returns>
        Task<BoxConfig> SetConfig(string boxModule, string boxParameter, string boxValue);

        /// <summary>
        /// Adds the box program.
        /// </summary>
        /// <param name="zone">The zone.</param>
        /// <param name="zoneProgram">The zone program.</param>
        /// <returns>the box time program</returns>
        Task<BoxProgramTable> AddBoxProgram(int zone, string zoneProgram);

        /// <summary>
        /// Deletes the box program.
        /// </summary>
        /// <param name="zone">The zone.</param>
        /// <param name="zoneProgram">The zone program.</param>
        /// <param name="point">The point.</param>
        /// <returns>the box time program</returns>
        Task<BoxProgramTable> DeleteBoxProgram(int zone, string zoneProgram, int point);

        /// <summary>
        /// Edits the box program.
        /// </summary>
        /// <param name="zone">The zone.</param>
        /// <param name="zoneProgram">The zone program.</param>
        /// <param name="point">The point.</param>
        /// <param name="time">The time.</param>
        /// <param name="value">The value.</param>
        /// <returns>the box time program</returns>
        Task<BoxProgramTable> EditBoxProgram(int zone, string zoneProgram, int point, TimeSpan time, int value);
    }
}
