using System.IO;
using System.Xml.Serialization;

namespace BralaDor
{
    public static class XmlTool
    {
        /// <summary>
        /// The T that XmlSerializer reads from the XML file at path.
        /// </summary>
        public static T LoadFromXml<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
