using Xamarin.Forms;
using ZalleDex.Service.BusinessObjects;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Controls.NornetixNotification
{
    /// <summary>
    /// One notification of the unit; Node is the component it is about, if any.
    /// </summary>
    public class NornetixNotification
    {
        public NornetixNotification()
        {
        }

        public NornetixNotification(NodeInfo node)
        {
            Node = node;
        }

        public NodeInfo Node { get; }
        public NotificationsType NotificationsType { get; set; }

        /// <summary>The text, with HTML markup.</summary>
        public string Text { get; set; }
        public ImageSource Icon { get; set; }
    }
}
