// Stand-in for the platform's AppMsg message classes: the name and value maps.
using System.Collections.Generic;

namespace AppMsg
{
    public class NameValueMaps
    {
        public List<NameValueMap> nameValues;
    }

    public class NameValueMap
    {
        public string name;
        public string value;
        public List<string> values;
    }
}
