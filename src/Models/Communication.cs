/*
 * Plain data holder for one node row: its ID, location, description and images. DetailImage is not
 * stored; it builds a new file image source on every read.
 */
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;

namespace ZalleDex.Models
{
    public class Communication
    {
        #region Properties
        public int NodeID { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public ImageSource ZoneImage { get; set; }
        public ImageSource StatusImage { get; set; }
        public ImageSource DetailImage => ImageSource.FromFile("arrow_grey.png");
        public int componentID { get; set; }
        #endregion
    }
}
