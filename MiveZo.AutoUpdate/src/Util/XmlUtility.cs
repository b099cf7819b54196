/*
 * Converts objects to and from XML with XmlSerializer, through strings or files. Serializing uses
 * the object's runtime type, while loading uses the requested T. Both loaders swallow every
 * exception and return null, so a missing, unreadable or malformed source looks the same to the
 * caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;

namespace MiveZo.Util
{
    [Serializable]
    public class XmlUtility
    {
        /// <summary>
        /// Produces a fragment without the XML declaration or root attributes; obj must be
        /// non-null, because GetType is called on it.
        /// </summary>
        public static string ToXml(object obj)
        {
            Type objType = obj.GetType();
            XmlSerializer xmlSer = new XmlSerializer(objType);

            using (MemoryStream buffer = new MemoryStream())
            {

                xmlSer.Serialize(buffer, obj);
                string text = Encoding.UTF8.GetString(buffer.ToArray());
                // Removes the <?xml ...?> declaration; Singleline lets the match span line breaks.
                text = Regex.Replace(text, @"<\?.*?\?>", "", RegexOptions.Singleline);
                // Strips the root element's attributes, such as the namespace declarations,
                // leaving a bare "<TypeName>" tag, or "<TypeName/>" when the root is empty.
                text = Regex.Replace(text, string.Format(@"<{0}\s.+?(/?)>"
                    , objType.Name), string.Format(@"<{0}$1>", objType.Name));
                // Trim drops the line break left where the declaration was.
                return text.Trim();
            }
        }

        public static void SaveToXml(object obj, string savePath)
        {
            Type objType = obj.GetType();
            XmlSerializer xmlSer = new XmlSerializer(objType);
            // FileMode.Create overwrites an existing file, truncating it first.
            using (FileStream fs = new FileStream(savePath, FileMode.Create))
            {
                xmlSer.Serialize(fs, obj);
            }
        }

        public static T LoadFromXml<T>(string savePath)
            where T : class
        {

            T obj = null;

            try
            {

                if (File.Exists(savePath))
                {
                    XmlSerializer xmlSer = new XmlSerializer(typeof(T));
                    using (FileStream fs = new FileStream(savePath, FileMode.Open, FileAccess.Read))
                    {
                        obj = xmlSer.Deserialize(fs) as T;
                    }
                }
            }
            catch { }
            return obj;
        }

        public static T FromXml<T>(string xml)
            where T : class
        {
            try
            {
                using (StringReader sr = new StringReader(xml))
                {
                    XmlSerializer xmlSer = new XmlSerializer(typeof(T));
                    return xmlSer.Deserialize(sr) as T;
                }
            }
            catch
            {
                // Because T is constrained to class, default(T) is null. Null is also returned
                // when the root element does not match T.
                return default(T);
            }

        }

    }
}
