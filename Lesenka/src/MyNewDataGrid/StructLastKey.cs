/*
 * XML-serializable list of string key/value pairs, each written as a CurLastKey element.
 */
namespace MyNewDataGrid
{
    public class StructLastKey
    {
        public struct TmpLastKey
        {
            public string Keys;
            public string Value;
        }
        [System.Xml.Serialization.XmlElement]
        public TmpLastKey[] CurLastKey;
    }
}
