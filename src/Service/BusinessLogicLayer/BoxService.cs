/*
 * Turns typed requests about the box into the string calls the box repository takes, and turns its
 * replies back into typed results. Read calls pass straight through. The two config setters read
 * the value to send out of the given config object by reflection and clamp it to its bounds.
 * Command calls map the repository's text reply to true only for a success response. The
 * repository is created with the service and released by its Dispose, so the service owns it.
 */
using static ZalleDex.Helpers.Constants;
using System;
using Xamarin.Forms;
using ZalleDex.Service.BusinessObjects;
using System.Threading.Tasks;
using ZalleDex.Service.DataAccessLayer;
using System.Reflection;

namespace ZalleDex.Service.BusinessLogicLayer
{
    public class BoxService : IBoxService
    {
        private readonly BoxRepository _boxRepository;
        #region  Constructors

        public BoxService()
        {
            _boxRepository = new BoxRepository();
        }

        #endregion

        #region Disposable

        public void Dispose()
        {
            _boxRepository.Dispose();
        }

        #endregion

        #region IBoxService implementation
        public async Task<BoardInfo> GetBoardInfo()
        {
            return await _boxRepository.GetBoardInfo();
        }

        public async Task<BoxConfig> GetConfig()
        {
            return await _boxRepository.GetConfig();
        }

        public async Task<BoxInfo> GetInfo()
        {
            return await _boxRepository.GetInfo();
        }

        public async Task<EcoConfig> GetEcoConfig()
        {
            return await _boxRepository.GetEcoConfig();
        }

        public async Task<EcoInfo> GetEcoInfo()
        {
            return await _boxRepository.GetEcoInfo();
        }

        public async Task<BoxProgramTable> GetProgramTable()
        {
            return await _boxRepository.GetProgramTable();
        }

        public async Task<BoxConfig> SetConfig(BoxConfig boxConfig, ModelTypes.BoxConfig boxModule, ModelTypes.BoxConfigParameters boxConfigParameter)
        {
            try
            {
                // The part after the first underscore in the enum name is the property name: a
                // member named X_Y gives Y. A name with no underscore makes index 1 throw, and the
                // catch below returns null.
                var paramName = boxConfigParameter.ToString().Split('_')[1];
                object paramValue;

                // This is a two-level reflection lookup: first the config property named after the
                // module, then that object's property named paramName. For a missing property
                // GetRuntimeProperty returns null, so GetValue throws and the method returns null.
                var paramVal = boxConfig.GetType().GetRuntimeProperty(boxModule.ToString()).GetValue(boxConfig);
                var paramVal2 = paramVal.GetType().GetRuntimeProperty(paramName).GetValue(paramVal);
                if (paramVal2 is BoxDeviceConfig)
                {
                    // Val is clamped into Min..Max before sending: with Min 0 and Max 100, Val 120
                    // sends "100", Val -5 sends "0" and Val 40 sends "40".
                    paramValue = ((BoxDeviceConfig)paramVal2).Val < ((BoxDeviceConfig)paramVal2).Min
                        ? ((BoxDeviceConfig)paramVal2).Min.ToString()
                        : (((BoxDeviceConfig)paramVal2).Val > ((BoxDeviceConfig)paramVal2).Max
                            ? ((BoxDeviceConfig)paramVal2).Max.ToString()
                            : ((BoxDeviceConfig)paramVal2).Val.ToString());
                }
                else
                {
                    // Other values are sent through their own ToString; a null value throws there
                    // and the method returns null.
                    paramValue = paramVal2;
                }

                // The repository gets the module, property name and value as strings, and its
                // result is returned as is.
                return await _boxRepository.SetConfig(boxModule.ToString(), paramName, paramValue.ToString());
            }
            catch (Exception ex)
            {
                // Any failure, in the lookup or in the repository call, is swallowed and reported
                // as null.
                return null;
            }
        }
        public async Task<EcoConfig> SetEcoConfig(EcoConfig ecoConfig, ModelTypes.EcoConfig ecoModule, ModelTypes.EcoConfigParameters ecoConfigParameter)
        {
            try
            {
                // The same lookup and clamping as SetConfig, applied to the eco config and its
                // enums.
                var paramName = ecoConfigParameter.ToString().Split('_')[1];
                object paramValue;

                var paramVal = ecoConfig.GetType().GetRuntimeProperty(ecoModule.ToString()).GetValue(ecoConfig);
                var paramVal2 = paramVal.GetType().GetRuntimeProperty(paramName).GetValue(paramVal);
                if (paramVal2 is BoxDeviceConfig)
                {
                    paramValue = ((BoxDeviceConfig)paramVal2).Val < ((BoxDeviceConfig)paramVal2).Min
                        ? ((BoxDeviceConfig)paramVal2).Min.ToString()
                        : (((BoxDeviceConfig)paramVal2).Val > ((BoxDeviceConfig)paramVal2).Max
                            ? ((BoxDeviceConfig)paramVal2).Max.ToString()
                            : ((BoxDeviceConfig)paramVal2).Val.ToString());
                }
                else
                {
                    paramValue = paramVal2;
                }

                return await _boxRepository.SetEcoConfig(ecoModule.ToString(), paramName, paramValue.ToString());
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public async Task<bool> SetInstallMode(bool activate)
        {
            // The repository call sits outside the try, so its exceptions reach the caller; only
            // parsing the reply is guarded.
            var result = await _boxRepository.SetInstallMode(activate);
            try
            {
                // A null or empty reply counts as FAILED. Otherwise Enum.Parse, which is
                // case-sensitive, maps the text to a NodeResponse member (a numeric string maps by
                // value), and only SUCCESS gives true.
                return (!string.IsNullOrEmpty(result) ? (NodeTypes.NodeResponse)Enum.Parse(typeof(NodeTypes.NodeResponse), result) : NodeTypes.NodeResponse.FAILED) == NodeTypes.NodeResponse.SUCCESS;
            }
            catch (Exception)
            {
                // Reached only when the reply is non-empty but names no member; the literal reply
                // succes, in any letter case, is then still taken as success.
                if ((result.ToLower() == "succes")) { return true; }  // FIX SETVALVEBOX ON FIRMWARE
                return false;
            }
        }

        public async Task<bool> ClearNetwork()
        {
            var result = await _boxRepository.ClearNetwork();
            try
            {
                // The reply is handled the same way as in SetInstallMode.
                return (!string.IsNullOrEmpty(result) ? (NodeTypes.NodeResponse)Enum.Parse(typeof(NodeTypes.NodeResponse), result) : NodeTypes.NodeResponse.FAILED) == NodeTypes.NodeResponse.SUCCESS;
            }
            catch (Exception)
            {
                if ((result.ToLower() == "succes")) { return true; }  // FIX SETVALVEBOX ON FIRMWARE
                return false;
            }
        }

        public async Task<bool> SetCalibrationMode(ZalleDex.Helpers.Constants.BoxCalibrationCommands calibrationCommand)
        {
            // The command is sent as its enum member name, and the reply is mapped as in
            // SetInstallMode.
            var result = await _boxRepository.SetCalibrationMode(calibrationCommand.ToString());
            try
            {
                return (!string.IsNullOrEmpty(result) ? (NodeTypes.NodeResponse)Enum.Parse(typeof(NodeTypes.NodeResponse), result) : NodeTypes.NodeResponse.FAILED) == NodeTypes.NodeResponse.SUCCESS;
            }
            catch (Exception)
            {
                if ((result.ToLower() == "succes")) { return true; }  // FIX SETVALVEBOX ON FIRMWARE
                return false;
            }
        }

        public async Task<bool> SetTime(DateTime time)
        {
            // Seconds since the Unix epoch in UTC, with a local time converted first: 1970-01-01
            // 00:01:40 UTC gives 100, which is sent as "100".
            var timeInSeconds = (int)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            
            var result = await _boxRepository.SetTime(timeInSeconds.ToString());
            try
            {
                return (!string.IsNullOrEmpty(result) ? (NodeTypes.NodeResponse)Enum.Parse(typeof(NodeTypes.NodeResponse), result) : NodeTypes.NodeResponse.FAILED) == NodeTypes.NodeResponse.SUCCESS;
            }
            catch (Exception)
            {
                if ((result.ToLower() == "succes")) { return true; }  // FIX SETVALVEBOX ON FIRMWARE
                return false;
            }
        }

        public async Task<BoxProgramTable> AddBoxProgram(int zone, ModelTypes.ProgramPointListName zoneProgram)
        {
            // The program list is named by its enum member's text, while zone and point pass
            // through unchanged.
            return await _boxRepository.AddBoxProgram(zone, zoneProgram.ToString());
        }

        public async Task<BoxProgramTable> DeleteBoxProgram(int zone, ModelTypes.ProgramPointListName zoneProgram, int point)
        {
            return await _boxRepository.DeleteBoxProgram(zone, zoneProgram.ToString(), point);
        }

        public async Task<BoxProgramTable> EditBoxProgram(int zone, ModelTypes.ProgramPointListName zoneProgram, int point, TimeSpan time, int value)
        {
            return await _boxRepository.EditBoxProgram(zone, zoneProgram.ToString(), point, time, value);
        }
        #endregion
    }
}
