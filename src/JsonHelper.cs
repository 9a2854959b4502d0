/*
 * Offers two JSON paths. The Newtonsoft methods log failures and fall back to an empty string or
 * default(T). The DataContractJsonSerializer methods let exceptions reach the caller.
 */
using DM2WebLib.Utils;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DM2WebLib
{
    public class JsonHelper
    {
        /// <summary>
        /// A null object gives an empty string, not the JSON literal "null". Serialization errors
        /// also give an empty string.
        /// </summary>
        public static string SerializeJson(object obj)
        {
            try
            {
                if (obj != null)
                {
                    return JsonConvert.SerializeObject(obj);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl("SerializeJson", 1, "Failed to serialize object. Exception msg [{0}]", ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// A null value or invalid JSON gives default(T): null for reference types and 0 for
        /// numeric types.
        /// </summary>
        public static T DeSerializeJson<T>(string value)
        {
            //Careful while passing generic type, as it may not throw crash, but you may not get the result you expect
            try
            {
                if (value != null)
                {
                    return JsonConvert.DeserializeObject<T>(value);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl("DeSerializeJson", 1, "Failed to DeSerializeJson object [{0}]. Exception msg [{1}]", value, ex.Message);
            }
            return default(T);
        }

        public static string Serialize<T>(T obj)
        {
            // The serializer uses the runtime type of obj, not T, so a null obj throws here.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                return Encoding.Default.GetString(ms.ToArray());
            }
        }

        public static T Deserialize<T>(string json)
        {
            // T needs a public parameterless constructor. The instance made here is used only for
            // its runtime type. The JSON text is handed to the serializer as UTF-16 bytes.
            T obj = Activator.CreateInstance<T>();
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(obj.GetType()).ReadObject(ms);
            }
        }
    }
}
