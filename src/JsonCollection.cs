/*
 * Collects JSON objects and raw JSON strings into one array, which ToString writes compactly
 * without indentation.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace DM2WebLib
{
    internal class JsonCollection
    {
        private JArray rootCollection = new JArray();

        public void AddJsonStructure(Dictionary<string, object> attributes)
        {
            rootCollection.Add(new JsonStructure().BuildJsonObject(attributes));
        }
        public void AddJsonString(string attributes)
        {
            // The string is inserted as raw text, not quoted, so it must already be valid JSON.
            rootCollection.Add(new JRaw(attributes));
        }        
        
        public override string ToString()
        {
            return rootCollection.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
