/*
 * Converts objects of type T to and from XML in two ways. File paths go through XmlSerializer
 * instances cached per type. Text readers and string output go through XMLDecoder.ReadXml and
 * XMLEncoder.encode. Only the file-based overloads use the cache, and each instance of the class
 * keeps its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using XmlManagedMsg;

namespace DM2WebLib
{

    // 기본 Serializer.Deserialize를 사용할 경우 Serialized 대상 객체 중 Collection 항목에 대해 배열로 인식해 java.util.Collection 으로 처리하지 못함
    // 이 Wrapper를 거치면 대상 객체 중 Collection 항목에 대해 배열로 인식하지 않고 java.util.Collection으로 처리함
    public class CustomXMLSerializer
    {
        /// <summary>
        /// Filled lazily by GetSerializer; once a type has an entry, that serializer is reused for
        /// the life of this instance.
        /// </summary>
        private Dictionary<String, XmlSerializer> serializerMap = new Dictionary<string, XmlSerializer>();
        
        public CustomXMLSerializer()
        {
        }

        public T Deserialize<T>(string filepath)
        {
            T deserializedObj = default(T);

            try
            {
                // FileMode.Open throws if the file is missing, and the using block disposes the
                // stream even when deserialization throws.
                using (FileStream fileStream = new FileStream(filepath, FileMode.Open))
                {
                    XmlSerializer serializer = GetSerializer(typeof(T));
                    deserializedObj = (T)serializer.Deserialize(fileStream);
                }
            }
            catch (Exception)
            {
                throw;
            }
            
            return (T)Convert.ChangeType(deserializedObj, typeof(T));
        }

        public T Deserialize<T> (TextReader reader)
        {
            T deserializedObj = default(T);

            try
            {
                // Reads everything left in the reader into one string before decoding, so the
                // reader is left at its end.
                deserializedObj = (T)XMLDecoder.ReadXml(reader.ReadToEnd(),deserializedObj);
            }
            catch (Exception)
            {
                throw;
            }

            return deserializedObj;
        }

        public void Serialize<T>(T obj, string filepath)
        {
            // FileMode.Create truncates an existing file or creates a new one, so earlier contents
            // are replaced.
            using (FileStream fileStream = new FileStream(filepath, FileMode.Create))
            {
                XmlSerializer serializer = GetSerializer(typeof(T));
                serializer.Serialize(fileStream, obj);
            }
        }

        public String Serialize<T> (T obj)
        {
            return XMLEncoder.encode(obj);

        }

        private XmlSerializer GetSerializer(Type t)
        {
            // The key is the type's ToString text, so two types that print the same text would
            // share one serializer.
            var key = t.ToString();

            if (!serializerMap.ContainsKey(key))
            {
                serializerMap[key] = new XmlSerializer(t);
            }

            return serializerMap[key];
        }
    }
}
