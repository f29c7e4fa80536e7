using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace TypeLib
{
    /// <summary>
    /// XmlSerializer round trips of an object to a string or a file.
    /// </summary>
    public static class MyXml
    {
        public static string ObjectToXml(object o)
        {
            using (var sw = new StringWriter())
            {
                new XmlSerializer(o.GetType()).Serialize(sw, o);
                return sw.ToString();
            }
        }

        public static T XmlToObject<T>(string xml)
        {
            using (var sr = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(sr);
        }

        public static void ObjectToFileXml(string fileName, object o)
        {
            fileName = LocalPath.Of(fileName);
            var dir = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(fileName, ObjectToXml(o), Encoding.UTF8);
        }

        /// <summary>
        /// ok is false, and the result default, when the file is missing or can't be read as T.
        /// </summary>
        public static T ObjectFromFileXml<T>(string fileName, out bool ok)
        {
            ok = false;
            fileName = LocalPath.Of(fileName);
            try
            {
                if (!File.Exists(fileName))
                    return default(T);
                var res = XmlToObject<T>(File.ReadAllText(fileName, Encoding.UTF8));
                ok = true;
                return res;
            }
            catch
            {
                return default(T);
            }
        }
    }
}
