/*
 * Holds node numbers received as JSON. The setter casts the value to a JArray and converts it to a
 * list of longs, and the getter returns that list typed as object.
 */
using static ZalleDex.Helpers.Constants;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ZalleDex.Service.BusinessObjects
{
    public class NodeList
    {
        private List<long> _nodelist;
        public object nodelist
        {
            get
            {
                return _nodelist; 
            }
            set
            {
                _nodelist = ((JArray)value).ToObject<List<long>>();
            }
        }
    }
}
