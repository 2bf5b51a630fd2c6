/*
 * Holds board details that GetBoardInfo deserializes from the box's JSON reply.
 */
namespace ZalleDex.Service.BusinessObjects
{
    public class BoardInfo
    {
        public int uptime;
        public string swversion;
        public string mac;
        public string ip;
    }
}
