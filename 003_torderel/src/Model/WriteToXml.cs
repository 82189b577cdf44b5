using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace torderel.Model
{
    /// <summary>
    /// Static helpers that save and load planning data models as XML files or strings through
    /// XmlSerializer.
    /// </summary>
    public class WriteToXml
    {
        /// <summary>
        /// Serializuje datové modely k exportu plánu kotvení do XML
        /// <typeparam name="T"><see cref="T"/>Datový model, který se má serializovat.</typeparam>
        /// <param name="obj">Datový model, který se má serializovat.</param>
        /// <param name="file">Cesta k souboru, do kterého se bude výstup exportovat</param>
        /// </summary>
        public static void SerializeElement<T>(T obj, string file)
        {
            // Any failure reaches the caller as a plain Exception carrying only the original
            // message, so callers cannot catch specific exception types.
            try
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(T));

                // Creates the file or overwrites an existing one; the target folder must already
                // exist.
                using (StreamWriter writer = new StreamWriter(file))
                {
                    xmlSer.Serialize(writer, obj);
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        /// Deserializuje datové modely k načtení plánu kotvení z distribučního XML
        /// <typeparam name="T"><see cref="T"/>Datový model, který se má načíst.</typeparam>
        /// <param name="file">Plná cesta k souboru, ze kterého se bude export načítat.</param>
        /// <returns>Metoda vrací ručně zvolený datový typ.</returns>
        /// </summary>
        public static T DeserializeElement<T>(string file)
        {
            try
            {
                // A missing file also ends up as a plain Exception, because the throw below is
                // caught by this method's own handler.
                if (System.IO.File.Exists(file))
                {
                    XmlSerializer xmlSer = new XmlSerializer(typeof(T));
                    using (StreamReader strReader = new StreamReader(file))
                    {
                        return (T)xmlSer.Deserialize(strReader);
                    }
                }
                throw new System.IO.FileNotFoundException(String.Format("Soubour nebyl nalezen {0}", file.ToString()));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        /// Serializuje datové modely k exportu plánu kotvení do XML jako string
        /// <typeparam name="T"><see cref="T"/>Datový model, který se má serializovat.</typeparam>
        /// <param name="obj">Datový model, který se má serializovat.</param>
        /// <returns>Metoda vrací string ze serializace.</returns>
        /// </summary>
        public static string SerializeToString<T>(T obj)
        {
            // Null yields an empty string rather than XML, so the result cannot be deserialized
            // back.
            if (obj == null)
                return string.Empty;
            // Output is a single line with no XML declaration.
            var settings = new XmlWriterSettings()
            {
                Indent = false,
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Auto,
                NewLineChars = string.Empty,
                NewLineHandling = NewLineHandling.None,
                Encoding = System.Text.Encoding.UTF8
            };
            try
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(T));

                using (var stringWriter = new StringWriter())
                {
                    using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                    {
                        // An empty namespace set stops the serializer from adding xmlns:xsi and
                        // xmlns:xsd to the root element.
                        XmlSerializerNamespaces nmsps = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
                        xmlSer.Serialize(xmlWriter, obj, nmsps);
                        return stringWriter.ToString();
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        /// Deserializuje datové modely a slouží k načtení distribučního plánu kotvení z XML stringu
        /// <typeparam name="T"><see cref="T"/>Datový model, který se má načíst.</typeparam>
        /// <param name="xmlString">XML string, ze kterého se bude model načítat.</param>
        /// <returns>Metoda vrací ručně zvolený datový typ.</returns>
        /// </summary>
        public static T DeserializeFromString<T>(string xmlString)
        {
            // The string must hold a whole document whose root matches T; an empty string throws.
            try
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(T));
                using (StringReader strReader = new StringReader(xmlString))
                {
                    return (T)xmlSer.Deserialize(strReader);
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }
    }
}
