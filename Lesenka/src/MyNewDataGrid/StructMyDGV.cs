using System.Drawing;
using System.Windows.Forms;

namespace MyNewDataGrid
{
/// <summary>
/// Settings of one grid: column names, widths and formats, sort, sizes, stored widths and captions,
/// and colour rules.
/// </summary>
public class StructMyDGV
    {
        public struct CurColumn
        {
            public string FildName;
            public int FildWidth;
            public string FildFormat;
        }

        /// <summary>
        /// A struct, so an element read from ColorPraviloNum into a local is a copy. Write it back
        /// to change the array.
        /// </summary>
        public struct MyPraviloColor
        {
            public int BMR; //0 - равно  -1 - Меньше  1 - Больше
            public decimal Num; //0
            public bool LocalFon; //False
            public SerializableColor FildColorText; //Color.Black
            public SerializableColor FildColorFon; //Color.White
            public SerializableFont Font; //Шрифт в ячейке
            public string Where;  //Пример "Base_HitBtcPrice_Name = 'BTC/USD'"
            public string NameColumn;  //Пример "ARBITR" - Имя колонки
            public string TypeColumn;  //Пример "Stringr" - тип колонки (если decimal то работу окрашивание со значениями)
            public bool ForAllLine;  //Окрасить всю строку вместо одной ячейки
            public string FildOnly;
        }

        //Входные данные:
        //
        // TypeColumn: тип колонки в любую ячейку которой помещается значение.
        //
        // Num: значение, которое сравнивается с ячейкой указанной колонки, по тту ячейку окрашивает цветами
        //
        // FildColorText: цвет букв или фона (FildColorFon - цвет фона)
        //
        // BMR: тип сравнения Num с ячейкой (1=больше, -1=меньше, 0=равно ячейки)
        //
        // Where: условие выборки
        //
        // NameColumn: имя ячейки
        //
        // ForAllLine: окрашивание всей строки 
        public static MyPraviloColor SetAllSettingColor(int BMR, decimal NumForDecimal, SerializableColor ColorText, bool Local,
            SerializableColor ColorFon, SerializableFont FontText, string WhereForString, string NameColumn, string TypeColumn, bool ForAllLine, string FildOnly)
        {
            // C# requires every field of a local struct to be assigned before it is returned, so a
            // new field needs a line here.
            MyPraviloColor Struct;
            Struct.BMR = BMR;
            Struct.Num = NumForDecimal;
            Struct.LocalFon = Local;
            Struct.FildColorText = ColorText;
            Struct.FildColorFon = ColorFon;
            Struct.Font = FontText;
            Struct.Where = WhereForString;
            Struct.NameColumn = NameColumn;
            Struct.TypeColumn = TypeColumn;
            Struct.ForAllLine = ForAllLine;
            Struct.FildOnly = FildOnly;

            return Struct;

        }

        /// <summary>
        /// Public fields, like the rest of the class, so each one is part of the stored settings
        /// shape.
        /// </summary>
        public string Top100Percent;
        public CurColumn[] Column;
        public string StrSort;
        public bool StorePosition;
        public int ColumnHeadersHeight;
        public int SizeHeight;
        public string ForStoreWidth;
        public string ForStoreCaption;
        public int RowHeadersWidth;
        public SerializableColor CellStyleBackColor;
        public MyPraviloColor[] ColorPraviloNum;
        public bool ColorGlobal;
    }
}
