/*
 * Builds Newtonsoft JObjects from dictionaries and recurses into nested dictionaries. Each value
 * is handled according to its exact runtime type. A structure is either assembled field by field
 * with AddFields or replaced as a whole with BuildStructure.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace DM2WebLib
{
    public class JsonStructure
    {
        /// <summary>
        /// AddFields adds to this object, while BuildStructure replaces it. Adding a name that
        /// already exists makes JObject.Add throw.
        /// </summary>
        private JObject root = new JObject();

        public void AddFields(string name, Dictionary<string, object> fields)
        {
            root.Add(new JProperty(name, BuildJsonObject(fields)));
        }

        public void AddFields(string name, string value)
        {
            root.Add(new JProperty(name, value));
        }

        public override string ToString()
        {
            return root.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Types are matched exactly with GetType(), so subclasses and other generic dictionaries
        /// fall to the last branch. A null value throws at GetType().
        /// </summary>
        public JObject BuildJsonObject(Dictionary<string, object> attributes)
        {
            // This local root shadows the field. BuildJsonObject never changes the field itself.
            JObject root = new JObject();
            foreach (KeyValuePair<string, object> kvp in attributes)
            {
                if (kvp.Value.GetType() == typeof(Dictionary<string, string>))
                {
                    Dictionary<string, string> ileftAsDict = (Dictionary<string, string>)kvp.Value;
                    JObject item = new JObject();
                    foreach (KeyValuePair<string, string> stKvp in ileftAsDict)
                    {
                        item.Add(new JProperty(stKvp.Key, stKvp.Value));
                    }

                    root.Add(new JProperty(kvp.Key, item));
                }
                else if (kvp.Value.GetType() == typeof(Dictionary<string, object>))
                {
                    root.Add(new JProperty(kvp.Key, BuildJsonObject((Dictionary<string, object>)kvp.Value)));
                }
                else if (kvp.Value.GetType() == typeof(List<string>))
                {
                        JArray array = new JArray();
                        foreach (var item in (List<string>)kvp.Value)
                        {
                            // Each list item is inserted as raw JSON. "\"a\"" becomes a string and
                            // "5" becomes a number, while unquoted text gives invalid output.
                            array.Add(new JRaw(item));
                        }
                        root.Add(new JProperty(kvp.Key, array));
                }
                else
                {
                    // Any other value becomes a JSON token through JProperty's object constructor.
                    root.Add(new JProperty(kvp.Key, kvp.Value));
                }
            }
            return root;
        }

        public void BuildStructure(Dictionary<string, object> attributes)
        {
            root = BuildJsonObject(attributes); 
        }
    }
}
