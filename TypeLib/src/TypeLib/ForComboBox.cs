using System.Data;
using System.Windows.Forms;

namespace TypeLib
{
    public static class ForComboBox
    {
        /// <summary>
        /// Binds a combo box to a table whose first column is the id and second the name.
        /// </summary>
        public class ComboBoxSetSource
        {
            private readonly ComboBox _combo;
            private readonly bool _withEmpty;
            private readonly bool _sorted;

            /// <param name="withEmpty">adds an empty item with id -1 before the table's rows</param>
            /// <param name="sorted">lists the names in order</param>
            public ComboBoxSetSource(ComboBox combo, bool withEmpty, bool sorted)
            {
                _combo = combo;
                _withEmpty = withEmpty;
                _sorted = sorted;
            }

            public void SetSource(DataTable dt)
            {
                var table = dt.Copy();
                if (_withEmpty)
                {
                    var row = table.NewRow();
                    row[0] = -1;
                    row[1] = "";
                    table.Rows.InsertAt(row, 0);
                }
                if (_sorted)
                    table.DefaultView.Sort = table.Columns[1].ColumnName;
                _combo.DisplayMember = table.Columns[1].ColumnName;
                _combo.ValueMember = table.Columns[0].ColumnName;
                _combo.DataSource = table.DefaultView;
            }
        }
    }
}
