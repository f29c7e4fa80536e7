/*
 * Settings kept by XML serialization for grids: a global back color with color rules, and
 * replacement captions that pair a field name with its caption.
 */
using System.Xml.Serialization;
namespace MyNewDataGrid
{
    public class GlobalStructStoreDGV
    {
        public struct GlobSettingColor
        {
            public SerializableColor CellStyleBackColor;
            public StructMyDGV.MyPraviloColor[] ColorPraviloNum;
        }

        public struct NewColumnCaption
        {
            public string FildName;
            public string FildCaption;
        }
        
        [XmlElement]
        public GlobSettingColor GlobalColor {get;set;}
        [XmlElement]
        public NewColumnCaption[] NewColCaption {get;set;}
    }
}
