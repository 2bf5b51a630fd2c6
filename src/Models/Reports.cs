/*
 * Groups the TypeVentilation data holder, four string fields describing a ventilation type, under
 * the Reports class.
 */
using Xamarin.Forms;

namespace ZalleDex.Models
{
    public class Reports
    {
        public class TypeVentilation
        {
            public string Value { get; set; }
            public string Name { get; set; }
            public string DescriptionSubscript { get; set; }
            public string Description { get; set; }
        }
    }
}
