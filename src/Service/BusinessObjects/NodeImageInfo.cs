/*
 * Plain data holder pairing a node's official name with its icon, image and label images.
 */
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;

namespace ZalleDex.Service.BusinessObjects
{
    public class NodeImageInfo
    {
        public string OfficialName { get; set; }
        public ImageSource Icon { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource Label { get; set; }
    }
}
