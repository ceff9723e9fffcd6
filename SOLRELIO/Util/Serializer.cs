using System.IO;
using System.Xml.Serialization;

namespace SOLRELIO.Util
{
    /// <summary>
    /// XML serialisation of the objects that cross the BO/UI boundary as strings.
    /// </summary>
    public static class Serializer<T>
    {
        private static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(T));

        /// <summary>Returns the XML of the value, or null when it can't be serialised.</summary>
        public static string Serialize(T value)
        {
            if (value == null)
                return null;
            try
            {
                using (StringWriter writer = new StringWriter())
                {
                    _Serializer.Serialize(writer, value);
                    return writer.ToString();
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>Returns the object read from the XML, or null when it can't be read.</summary>
        public static object Deserialize(string data)
        {
            if (string.IsNullOrEmpty(data))
                return null;
            try
            {
                using (StringReader reader = new StringReader(data))
                    return _Serializer.Deserialize(reader);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
