/*
 * Writes an object to an XML file and reads one back with the framework XmlSerializer, with an
 * optional root element name on save and DTD handling turned off on load.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;
using System.Xml.Serialization;

namespace SSXmlSerializer
{
    /// <summary>
    /// XmlSerializer xml序列化。
    /// </summary>
    public static class XmlSerializer
    {
        /// <summary>
        /// Returns without writing when the path is blank or the object is null; a null type falls
        /// back to the object's runtime type, and a blank root name keeps the type's default root.
        /// </summary>
        public static void SaveToXml(string filePath, object sourceObj, Type type, string xmlRootName)
        {
            if (IsNullOrWhiteSpace(filePath) || sourceObj == null)
            {
                return;
            }
            type = type != null ? type : sourceObj.GetType();

            using (StreamWriter sw = new StreamWriter(filePath))
            {
                System.Xml.Serialization.XmlSerializer xs = IsNullOrWhiteSpace(xmlRootName) ?
                    new System.Xml.Serialization.XmlSerializer(type) :
                    new System.Xml.Serialization.XmlSerializer(type, new XmlRootAttribute(xmlRootName));
                xs.Serialize(sw, sourceObj);
            }
        }

        /// <summary>
        /// True for null, empty or all-whitespace text, so " \t" counts as blank.
        /// </summary>
        public static bool IsNullOrWhiteSpace(string value)
        {
            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (!char.IsWhiteSpace(value[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null when the file does not exist; DTDs are ignored and the resolver is null, so
        /// no external resources are fetched while reading.
        /// </summary>
        public static object LoadFromXml(string filePath, Type type)
        {
            object result = null;
            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    var settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(sr, settings))
                    {
                        var xs = new System.Xml.Serialization.XmlSerializer(type);
                        result = xs.Deserialize(reader);
                    }
                }
            }
            return result;
        }
    }
}
