// Stand-in for the platform's XmlManagedMsg library: the calling thread's job id and user name,
// and the XML encoder and decoder of message objects, whose root element is the object's full
// type name.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    public static class ThreadSpecific
    {
        [ThreadStatic]
        private static ulong jobId;
        [ThreadStatic]
        private static string userName;

        public static ulong JobId
        {
            get { return jobId; }
            set { jobId = value; }
        }

        public static string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
    }

    public static class XMLEncoder
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        /// <summary>
        /// One serializer a type, built once: a serializer with a root override is not cached by
        /// the framework, and each one built loads an assembly of its own.
        /// </summary>
        internal static XmlSerializer GetSerializer(Type type)
        {
            return serializers.GetOrAdd(type, t => new XmlSerializer(t, new XmlRootAttribute(XmlConvert.EncodeLocalName(t.FullName))));
        }

        /// <summary>
        /// The object's public fields and properties as XML.
        /// </summary>
        public static string encode(object obj)
        {
            using (var writer = new StringWriter())
            {
                GetSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }
    }

    public static class XMLDecoder
    {
        /// <summary>
        /// Builds the object back from XML written by XMLEncoder. Without an object to take the
        /// type from, the type is the one the root element names, among the loaded assemblies.
        /// </summary>
        public static object ReadXml(string xml, object obj)
        {
            Type type = obj?.GetType();
            if (type == null)
            {
                var document = new XmlDocument();
                document.LoadXml(xml);
                string typeName = XmlConvert.DecodeName(document.DocumentElement.LocalName);
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = type ?? assembly.GetType(typeName);
                }
                if (type == null)
                {
                    throw new InvalidOperationException("No loaded type is named " + typeName);
                }
            }
            using (var reader = new StringReader(xml))
            {
                return XMLEncoder.GetSerializer(type).Deserialize(reader);
            }
        }
    }
}
