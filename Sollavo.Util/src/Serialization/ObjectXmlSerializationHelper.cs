using System.IO;
using System.Xml.Serialization;

namespace Sollavo.Util.Serialization
{
    /// <summary>
    /// The formats an object can be saved in.
    /// </summary>
    public enum SerializedFormat
    {
        XML
    }

    /// <summary>
    /// Loads and saves objects of type T as files, with XmlSerializer.
    /// </summary>
    public static class ObjectXmlSerializationHelper<T> where T : class
    {
        public static T load(string path)
        {
            return load(path, SerializedFormat.XML);
        }

        public static T load(string path, SerializedFormat format)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void save(T value, string path)
        {
            save(value, path, SerializedFormat.XML);
        }

        public static void save(T value, string path, SerializedFormat format)
        {
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
