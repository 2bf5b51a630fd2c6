/*
 * Wraps the node repository: a connection check, per-node reads and commands, and list builders
 * that gather the config or info of every node the repository lists. Command replies become a
 * success flag by parsing the text as a NodeResponse. The config setter picks the value to send by
 * reflection and clamps it. The service creates its repository and disposes it in Dispose.
 */
using static ZalleDex.Helpers.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.Service.DataAccessLayer;
using System.Reflection;

namespace ZalleDex.Service.BusinessLogicLayer
{
    public class NodeService : INodeService
    {
        #region Private variables

        private readonly NodeRepository _nodeRepository;

        #endregion

        #region  Constructors

        public NodeService()
        {
            _nodeRepository = new NodeRepository();
        }

        #endregion

        #region Disposable

        public void Dispose()
        {
            _nodeRepository.Dispose();
        }

        #endregion

        #region INodeService implementation

        public async Task<bool> IsBoxConnected(string ipAddress = null, string uniqueId = "", bool isInitOnlineCheck = false)
        {
            try
            {

                // Any uniqueId other than the empty string, null included, takes the identity
                // path. That path assigns ipAddress to the shared Network.BoxNetworkIPAddress
                // before asking for the box's unique ID.
                if (uniqueId != "")
                {
                    ZalleDex.Helpers.Constants.Network.BoxNetworkIPAddress = ipAddress;
                    var boxUniqueId = await NornetixService.GetBoxUniqueID(isInitOnlineCheck);
                    // Connected only if the returned ID equals uniqueId exactly.
                    return boxUniqueId == uniqueId;
                }
                else
                {
                    // Without an ID, any non-null node list from ipAddress counts as connected,
                    // even an empty one.
                    var nodeList = await _nodeRepository.GetList(ipAddress);
                    return nodeList != null;
                }
            }
            catch (Exception ex)
            {
                // Every exception, from either path, reports not connected.
                return false;
            }
        }

        public async Task<bool> Reset(long nodeNumber)
        {
            // The repository call is outside the try, so its exceptions reach the caller.
            var result = await _nodeRepository.Reset(nodeNumber);
            try
            {
                // A null or empty reply is FAILED. Other text is parsed case-sensitively as a
                // NodeResponse name or number, and only SUCCESS yields true.
                return (!string.IsNullOrEmpty(result) ? (NodeTypes.NodeResponse)Enum.Parse(typeof(NodeTypes.NodeResponse), result) : NodeTypes.NodeResponse.FAILED) == NodeTypes.NodeResponse.SUCCESS;
            }
            catch (Exception)
            {
                // Reached only for non-empty text that is not a member; the reply succes in any
                // letter case still counts as success.
                if ((result.ToLower() == "succes")) { return true; }  // FIX SETVALVEBOX ON FIRMWARE
                return false;
            }

        }

        public async Task<NodeConfig> GetConfig(long nodeNumber)
        {
            return await _nodeRepository.GetConfig(nodeNumber);
        }

        public async Task<NodeInfo> GetInfo(long nodeNumber, bool isInitOnlineCheck = false)
        {
            return await _nodeRepository.GetInfo(nodeNumber, isInitOnlineCheck);
        }

        public async Task<NodeConfig> SetConfig(NodeConfig nodeConfig, ModelTypes.NodeConfig nodeParameter)
        {
            try
            {
                object paramValue;
                // One reflection step finds the NodeConfig property named by the enum member's
                // text. A missing property makes GetValue throw, and the method returns null.
                var paramVal = nodeConfig.GetType().GetRuntimeProperty(nodeParameter.ToString()).GetValue(nodeConfig);
                if (paramVal is NodeDeviceConfig)
                {
                    // Val is clamped into Min..Max: with Min 1 and Max 10, Val 0 sends "1", Val 12
                    // sends "10" and Val 5 sends "5".
                    paramValue = ((NodeDeviceConfig)paramVal).Val < ((NodeDeviceConfig)paramVal).Min
                        ? ((NodeDeviceConfig)paramVal).Min.ToString()
                        : (((NodeDeviceConfig)paramVal).Val > ((NodeDeviceConfig)paramVal).Max
                            ? ((NodeDeviceConfig)paramVal).Max.ToString()
                            : ((NodeDeviceConfig)paramVal).Val.ToString());
                }
                else
                {
                    paramValue = paramVal;
                }

                // The node number comes from the config itself, not from a separate argument.
                return await _nodeRepository.SetConfig(nodeConfig.node, nodeParameter.ToString(), paramValue.ToString());
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async Task<bool> ShowNodeIndicator(long nodeNumber, bool activate)
        {
            var result = await _nodeRepository.ShowNodeIndicator(nodeNumber, activate);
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

        public async Task<bool> SetOperationState(long nodeNumber, NodeTypes.NodeOperationState stateValue)
        {
            // The state is sent as its enum member name.
            var result = await _nodeRepository.SetOperationState(nodeNumber, stateValue.ToString());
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

        public async Task<bool> SetLinkMode(long nodeNumber, bool activate)
        {
            var result = await _nodeRepository.SetLinkMode(nodeNumber, activate);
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

        public async Task<List<NodeConfig>> GetNodeConfigList()
        {
            try
            {
                var parentNodeConfigList = new List<NodeConfig>();

                var nodeList = await _nodeRepository.GetList(null);
                // A failed listing gives null, while an empty list gives an empty result.
                if (nodeList == null) { return null; }

                // Nodes are fetched one at a time in list order, each awaited before the next.
                foreach (long nodeNo in (List<long>)nodeList.nodelist)
                {
                    var nodeInfo = await GetConfig(nodeNo);
                    parentNodeConfigList.Add(nodeInfo);
                }

                // All or nothing: if any node's config came back null the whole result is null, so
                // callers never get a partial list.
                return parentNodeConfigList.Any(f => f == null) ? null : parentNodeConfigList;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed cast of the node list, yields null.
                return null;
            }
        }

        public async Task<List<NodeInfo>> GetNodeInfoList()
        {
            try
            {
                var parentNodeInfoList = new List<NodeInfo>();

                var nodeList = await _nodeRepository.GetList(null);
                if (nodeList == null) { return null; }

                foreach (long nodeNo in (List<long>)nodeList.nodelist)
                {
                    // Follows the same order and all-or-nothing rule as GetNodeConfigList, reading
                    // each node's info with the initial online check flag left false.
                    var nodeInfo = await GetInfo(nodeNo);
                    parentNodeInfoList.Add(nodeInfo);
                }

                return parentNodeInfoList.Any(f => f == null) ? null : parentNodeInfoList;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        #endregion
    }
}
