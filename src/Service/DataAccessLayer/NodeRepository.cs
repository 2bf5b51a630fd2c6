/*
 * Sends per-node commands and queries to the box over HTTP GET, naming the node by its number in
 * the query string. Each method returns the raw reply or a deserialized NodeConfig, NodeInfo or
 * NodeList. Each method makes up to numberOfTries attempts, swallows every exception and returns
 * null once all attempts fail. JSON replies are repaired by checkValidJson before Newtonsoft.Json
 * parses them. Only GetList can target another host, and only SetConfig escapes a query value.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

using ModernHttpClient;
using Newtonsoft.Json;
using ZalleDex.Helpers;
using ZalleDex.Service.BusinessObjects;

namespace ZalleDex.Service.DataAccessLayer
{
    public class NodeRepository : INodeRepository
    {
        /// <summary>
        /// One client serves every request for this repository's lifetime and is released by
        /// Dispose.
        /// </summary>
        private HttpClient _client;
        /// <summary>
        /// This counts total attempts, so 2 means one first try and at most one retry.
        /// </summary>
        private int numberOfTries = 2;

        public NodeRepository()
        {
            _client = new HttpClient(new NativeMessageHandler());
            // The timeout applies per attempt, so a failing call can take up to twice
            // HttpClientTimeOut seconds before it yields null.
            _client.Timeout = TimeSpan.FromSeconds(Constants.Network.HttpClientTimeOut);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        #region Endpoints

        /// <summary>
        /// Convert.ToInt32 turns true into value=1 and false into value=0. The reply body is
        /// returned unparsed.
        /// </summary>
        public async Task<string> ShowNodeIndicator(long nodeNumber, bool activate)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodeshow?node={nodeNumber.ToString()}&value={Convert.ToInt32(activate).ToString()}");
                    httpResponse.EnsureSuccessStatusCode();

                    return await httpResponse.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    // Non-success status, timeout and transport errors all end here without
                    // logging, and the loop retries.
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Asks the box to reset the given node and returns the reply text as is.
        /// </summary>
        public async Task<string> Reset(long nodeNumber)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodereset?node={nodeNumber.ToString()}");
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
        /// Asks the box to restore the node's default settings and returns the raw reply.
        /// </summary>
        public async Task<string> LoadDefaults(long nodeNumber)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodeloaddefaults?node={nodeNumber.ToString()}");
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
        /// Reads one node's configuration, which SetConfig returns in the same NodeConfig shape
        /// after a change.
        /// </summary>
        public async Task<NodeConfig> GetConfig(long nodeNumber)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodeconfigget?node={nodeNumber.ToString()}");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    // Parse errors also reach the catch, so a reply that stays malformed after
                    // repair is fetched again, then gives null.
                    return JsonConvert.DeserializeObject<NodeConfig>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads one node's status from nodeinfoget, with the usual retry and null-on-failure
        /// handling.
        /// </summary>
        public async Task<NodeInfo> GetInfo(long nodeNumber, bool isInitOnlineCheck = false)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodeinfoget?node={nodeNumber.ToString()}");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<NodeInfo>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// A null ipAddress queries the configured box. Any other text is used verbatim as the host
        /// part of the URL.
        /// </summary>
        public async Task<NodeList> GetList(string ipAddress = null)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{(ipAddress == null ? Constants.Network.BoxNetworkIPAddress : ipAddress)}/nodelist");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<NodeList>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends the overrule value as a plain number and returns the unparsed reply.
        /// </summary>
        public async Task<string> SetOverrule(long nodeNumber, long value)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodesetoverrule?node={nodeNumber.ToString()}&value={value.ToString()}");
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
        /// Sends the parent value for the node to nodesetparent and returns the raw reply.
        /// </summary>
        public async Task<string> SetParent(long nodeNumber, long value)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodesetparent?node={nodeNumber.ToString()}&value={value.ToString()}");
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
        /// Sends the association value to nodesetasso and returns the raw reply.
        /// </summary>
        public async Task<string> SetAssociation(long nodeNumber, long value)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodesetasso?node={nodeNumber.ToString()}&value={value.ToString()}");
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
        /// The flag is sent as 1 or 0, the same encoding ShowNodeIndicator uses.
        /// </summary>
        public async Task<string> SetLinkMode(long nodeNumber, bool activate)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodesetlinkmode?node={nodeNumber.ToString()}&value={Convert.ToInt32(activate).ToString()}");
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
        /// A null nodeValue sends an empty "value=" parameter; any other value is sent as its
        /// invariant-culture text.
        /// </summary>
        public async Task<NodeConfig> SetConfig(long nodeNumber, string nodeParameter, object nodeValue)
        {
            // InvariantCulture makes a double 1.5 become "1.5" even where the device culture
            // writes a comma. EscapeDataString then turns "a b" into "a%20b". nodeParameter itself
            // goes into the URL unescaped.
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    // The value is URL-escaped.
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodeconfigset?node={nodeNumber.ToString()}&para={nodeParameter}&value={Uri.EscapeDataString(Convert.ToString(nodeValue, CultureInfo.InvariantCulture))}");
                    httpResponse.EnsureSuccessStatusCode();

                    var response = await httpResponse.Content.ReadAsStringAsync();
                    // The reply is the node's configuration after the change, repaired and parsed
                    // the same way as in GetConfig.
                    return JsonConvert.DeserializeObject<NodeConfig>(checkValidJson(response));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// stateValue is inserted into the query string as given, and the reply text is returned
        /// unparsed.
        /// </summary>
        public async Task<string> SetOperationState(long nodeNumber, string stateValue)
        {
            for (int i = 0; i < numberOfTries; i++)
            {
                try
                {
                    var httpResponse = await _client.GetAsync($"http://{Constants.Network.BoxNetworkIPAddress}/nodesetoperstate?node={nodeNumber.ToString()}&value={stateValue}");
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


        #endregion

        /// <summary>
        /// Repairs the reply the same way as in BoxRepository. Every "{," becomes "{", then braces
        /// are added until the '{' and '}' counts match. Braces inside string values count as well.
        /// </summary>
        private string checkValidJson(string content)
        {
            string newString = content;

            if (newString.StartsWith("{,"))
                newString = newString.Replace("{,", "{");

            int leftTagCount = newString.Split('{').Length - 1;
            int rightTagCount = newString.Split('}').Length - 1;

            if (leftTagCount > rightTagCount)
            {
                // Closing braces are appended. For example, {"n":{"x":2} gains one '}' to become
                // {"n":{"x":2}}.
                for (int i = 0; i < leftTagCount - rightTagCount; i++)
                    newString += "}";
            }
            else if (rightTagCount > leftTagCount)
            {
                // Opening braces are prepended. For example, "x":2}} has zero '{' and two '}', so
                // it becomes {{"x":2}}.
                for (int i = 0; i < rightTagCount - leftTagCount; i++)
                    newString = "{" + newString;
            }

            return newString;
        }
    }
}
