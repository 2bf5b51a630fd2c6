/*
 * Declares an asynchronous, disposable contract for working with nodes addressed by a long number:
 * reading their info, list and configuration, and sending commands, most of which complete with a
 * string.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ZalleDex.Service.BusinessObjects;

namespace ZalleDex.Service.DataAccessLayer
{
    public interface INodeRepository : IDisposable
    {
        Task<String> ShowNodeIndicator(long nodeNumber, bool activate);
        Task<String> Reset(long nodeNumber);
        Task<String> LoadDefaults(long nodeNumber);
        Task<NodeInfo> GetInfo(long nodeNumber, bool isOnlineCheck = false);
        Task<NodeList> GetList(String ipAddress = null);
        Task<NodeConfig> GetConfig(long nodeNumber);
        Task<String> SetOverrule(long nodenumber, long value);
        Task<String> SetParent(long nodenumber, long newParent);
        Task<String> SetAssociation(long nodenumber, long newAssociation);
        Task<String> SetLinkMode(long nodeNumber, bool activate);
        /// <summary>
        /// Unlike the other setters, this one completes with a NodeConfig rather than a string, and
        /// takes its value as an untyped object.
        /// </summary>
        Task<NodeConfig> SetConfig(long nodeNumber, string nodeParameter, object nodeValue);
        Task<String> SetOperationState(long nodeNumber, String stateValue);
    }
}
