using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZalleDex.Helpers;
using ZalleDex.Service.BusinessObjects;

namespace ZalleDex.Service.BusinessLogicLayer
{
    /// <summary>
    /// Node Service interface.
    /// </summary>
    public interface INodeService : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Shows the node indicator.
        /// </summary>
        /// <param name="nodeNumber">The node number.</param>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        /// <returns>a boolean value whether the node indicator is shown</returns>
        Task<bool> ShowNodeIndicator(long nodeNumber, bool activate);

        /// <summary>
        /// Determines whether box is connected.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="uniqueId">The unique id.</param>
        /// <param name="isInitOnlineCheck">if set to <c>true</c> [is initialize online check].</param>
        /// <returns>is connected</returns>
        Task<bool> IsBoxConnected(string ipAddress = null, string uniqueId = "", bool isInitOnlineCheck = false);

        /// <summary>
        /// Resets the node by node number.
        /// </summary>
        /// <param name="nodeNumber">node number</param>
        Task<bool> Reset(long nodeNumber);

        /// <summary>
        /// Gets the node information.
        /// </summary>
        /// <param name="nodeNumber">The node number.</param>
        /// <param name="isOnlineCheck">if set to <c>true</c> [is online check].</param>
        /// <returns>the node information</returns>
        Task<NodeInfo> GetInfo(long nodeNumber, bool isOnlineCheck = false);

        /// <summary>
        /// Gets the node configuration.
        /// </summary>
        /// <param name="nodeNumber">The node number.</param>
        /// <returns>the node configuration</returns>
        Task<NodeConfig> GetConfig(long nodeNumber);

        /// <summary>
        /// Sets the node configuration.
        /// </summary>
        /// <param name="nodeConfig">The node configuration.</param>
        /// <param name="nodeParameter">The node parameter.</param>
        /// <returns>the node configuration</returns>
        Task<NodeConfig> SetConfig(NodeConfig nodeConfig, Constants.ModelTypes.NodeConfig nodeParameter);

        /// <summary>
        /// Set operation state
        /// </summary>
        Task<bool> SetOperationState(long nodeNumber, Constants.NodeTypes.NodeOperationState stateValue);

        /// <summary>
        /// Gets the node configuration list.
        /// </summary>
        /// <returns>returns a list of node configurations</returns>
        Task<List<NodeConfig>> GetNodeConfigList();

        /// <summary>
        /// Gets the node information list.
        /// </summary>
        /// <returns>returns a list of node info</returns>
        Task<List<NodeInfo>> GetNodeInfoList();

        #endregion Public Methods
    }
}
