/*
 * Talks to the box through plain HTTP GET requests to the address in Constants, with one method
 * per box endpoint. Each method returns either the raw reply text or a deserialized business
 * object. Every public method makes up to numberOfTries attempts, swallows any exception (timeout,
 * non-success status, unparsable JSON) and returns null once all attempts fail, so callers must
 * treat null as failure. JSON replies pass through checkValidJson before Newtonsoft.Json parses
 * them. One HttpClient serves all calls until Dispose releases it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using ZalleDex.Helpers;
using Newtonsoft.Json;
using ZalleDex.Service.BusinessObjects;
using ModernHttpClient;

namespace ZalleDex.Service.DataAccessLayer
{
    public class BoxRepository : IBoxRepository
    {
        /// <summary>
        /// Created once in the constructor and shared by every request. It must not be used after
        /// Dispose.
        /// </summary>
        HttpClient _client;
        /// <summary>
        /// This counts total attempts, not retries after the first. With 2, a request is sent at
        /// most twice before the method returns null.
        /// </summary>
        int numberOfTries = 2;

        public BoxRepository()
        {
            _client = new HttpClient(new NativeMessageHandler());
            // The timeout applies to each attempt. A method can therefore wait up to numberOfTries
            // times HttpClientTimeOut seconds before giving up.
            _client.Timeout = TimeSpan.FromSeconds(Constants.Network.HttpClientTimeOut);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        #region Public Methods

        /// <summary>
        /// Returns the unparsed body from boxclearnetwork, or null after every attempt fails.
        /// </summary>
        public async Task<string> ClearNetwork()
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxclearnetwork");
                    // Turns any non-2xx status into an exception, so the catch handles it like a
                    // network error.
                    httpResponse.EnsureSuccessStatusCode();

                    return await httpResponse.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    // The failure is dropped without logging, and the loop sends the request
                    // again. A timeout surfaces here as a cancellation exception.
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the uptime, software version and network details that board_info reports.
        /// </summary>
        public async Task<BoardInfo> GetBoardInfo()
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/board_info");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();

                    // A JSON error after repair also lands in the catch, so a malformed reply is
                    // requested again and gives null if it stays bad.
                    return JsonConvert.DeserializeObject<BoardInfo>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }


            return null;
        }

        /// <summary>
        /// Reads the box configuration. SetConfig returns the same BoxConfig shape after a change.
        /// </summary>
        public async Task<BoxConfig> GetConfig()
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxconfigget");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<BoxConfig>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the eco configuration as an EcoConfig, the shape SetEcoConfig also returns.
        /// </summary>
        public async Task<EcoConfig> GetEcoConfig()
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/ecoconfigget");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<EcoConfig>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads general box information from boxinfoget.
        /// </summary>
        public async Task<BoxInfo> GetInfo()
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxinfoget");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<BoxInfo>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads eco status information from ecoinfoget.
        /// </summary>
        public async Task<EcoInfo> GetEcoInfo()
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/ecoinfoget");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<EcoInfo>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the full program table for both zones.
        /// </summary>
        public async Task<BoxProgramTable> GetProgramTable()
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxprogramget");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<BoxProgramTable>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Module, parameter and value are placed into the query string as given, without URL
        /// escaping. The reply is the updated configuration.
        /// </summary>
        public async Task<BoxConfig> SetConfig(string boxModule, string boxParameter, string boxValue)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxconfigset?mod={boxModule}&para={boxParameter}&value={boxValue}");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    // A reply starting with "{," has every "{," replaced before checkValidJson
                    // runs.
                    if (response.StartsWith("{,"))
                        response = response.Replace("{,", "{");

                    return JsonConvert.DeserializeObject<BoxConfig>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Same request shape as SetConfig, sent to ecoconfigset. The reply is the updated eco
        /// configuration.
        /// </summary>
        public async Task<EcoConfig> SetEcoConfig(string boxModule, string boxParameter, string boxValue)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/ecoconfigset?mod={boxModule}&para={boxParameter}&value={boxValue}");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    if (response.StartsWith("{,"))
                        response = response.Replace("{,", "{");

                    return JsonConvert.DeserializeObject<EcoConfig>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Convert.ToInt32 maps the flag to set=1 for true and set=0 for false. The reply body is
        /// returned unparsed.
        /// </summary>
        public async Task<string> SetInstallMode(bool activate)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxsetinstall?set={Convert.ToInt32(activate).ToString()}");
                    httpResponse.EnsureSuccessStatusCode();

                    return await httpResponse.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// The command text is sent unescaped as the set parameter, and the raw reply is returned.
        /// </summary>
        public async Task<string> SetCalibrationMode(string calibrationCommand)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxsetcalib?set={calibrationCommand}");
                    httpResponse.EnsureSuccessStatusCode();

                    return await httpResponse.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// The time string is passed through as given, so its format must already be one the box
        /// accepts.
        /// </summary>
        public async Task<string> SetTime(string time)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxsettime?time={time}");
                    httpResponse.EnsureSuccessStatusCode();

                    return await httpResponse.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// The zone number gets a "Zone" prefix, so 2 becomes zone=Zone2, matching the
        /// BoxProgramTable property names. The reply is the whole updated program table.
        /// </summary>
        public async Task<BoxProgramTable> AddBoxProgram(int zone, string zoneProgram)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxprogramadd?zone=Zone{zone.ToString()}&prog={zoneProgram}");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<BoxProgramTable>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// The point number gets a "Point" prefix, so 3 is sent as point=Point3, the matching
        /// ProgramPointList property name.
        /// </summary>
        public async Task<BoxProgramTable> DeleteBoxProgram(int zone, string zoneProgram, int point)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxprogramdel?zone=Zone{zone.ToString()}&prog={zoneProgram}&point=Point{point.ToString()}");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<BoxProgramTable>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        public async Task<BoxProgramTable> EditBoxProgram(int zone, string zoneProgram, int point, TimeSpan time, int value)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    // The "h\:mm" format writes the Hours component without a leading zero and
                    // minutes with two digits, so 7 h 5 min becomes 7:05. Days are dropped, so 1
                    // day 2 h gives 2:00.
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/boxprogramedit?zone=Zone{zone.ToString()}&prog={zoneProgram}&point=Point{point.ToString()}&time={time.ToString("h\\:mm")}&value={value.ToString()}");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<BoxProgramTable>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Patches a reply before parsing. It removes "{," sequences, counts '{' and '}'
        /// characters, then adds braces on the short side until the counts match. Splitting on a
        /// character gives n+1 pieces for n occurrences, hence the minus one. Braces inside JSON
        /// string values are counted too. Balanced input is returned unchanged apart from the "{,"
        /// step.
        /// </summary>
        private string checkValidJson(string content)
        {
            string newString = content;

            // Replace removes every "{," in the text, not only the leading one. For example,
            // {,"a":{,"b":1}} becomes {"a":{"b":1}}.
            if (newString.StartsWith("{,"))
                newString = newString.Replace("{,", "{");

            int leftTagCount = newString.Split('{').Length - 1;
            int rightTagCount = newString.Split('}').Length - 1;

            // Missing closers go at the end. {"a":{"b":1} has two '{' and one '}', so one '}' is
            // appended, giving {"a":{"b":1}}.
            if (leftTagCount > rightTagCount)
            {
                for (int i = 0; i < leftTagCount - rightTagCount; i++)
                    newString += "}";
            }
            else if (rightTagCount > leftTagCount)
            {
                // Missing openers go at the front, so "a":1} becomes {"a":1}.
                for (int i = 0; i < rightTagCount - leftTagCount; i++)
                    newString = "{" + newString;
            }

            return newString;
        }
    }
}
