using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TypeLib;

namespace MyNewDataGrid
{
    /// <summary>
    /// A grid that loads its rows through OleDa and keeps its layout per settings key in
    /// tmp\DGV\&lt;NameDataGrid&gt;_&lt;key&gt;.xml beside the exe (StructMyDGV: column widths and
    /// formats, sort, background and colour rules). The column captions and colour rules shared by
    /// all grids are in tmp\DGV\Global.xml (GlobalStructStoreDGV); a grid whose ColorGlobal is set
    /// uses the shared rules instead of its own.
    /// </summary>
    public class MyDataGrid1 : DataGridView
    {
        public OleDbDataAdapter OleDa { get; set; }

        /// <summary>
        /// The grid's name in its settings file and in refresh broadcasts: form name and grid name.
        /// </summary>
        public string NameDataGrid => (FindForm()?.Name ?? "") + "_" + Name;

        private MySetting<StructMyDGV> _setting;
        private MySetting<GlobalStructStoreDGV> _global;
        private string _setKey;
        // Rows of the loaded table that meet each rule's Where, worked out once per load.
        private readonly Dictionary<string, HashSet<DataRow>> _whereRows = new Dictionary<string, HashSet<DataRow>>();
        private readonly Dictionary<SerializableFont, Font> _fonts = new Dictionary<SerializableFont, Font>();

        /// <summary>
        /// Starts the grid on its form: colour rules on, layout stored when the form closes, data
        /// loaded with the settings of setKey.
        /// </summary>
        public void DgvStart(string setKey)
        {
            CellFormatting += ColorCells;
            FindForm().Closing += (s, e) => StoreLayout();
            ChangeGlobalSetting();
            DgvLoadDataFromBase(setKey);
        }

        /// <summary>
        /// Reads the rows again through OleDa and lays them out with the settings of setKey (the
        /// settings in use are stored first when the key changes).
        /// </summary>
        public void DgvLoadDataFromBase(string setKey)
        {
            if (_setting == null || _setKey != setKey)
            {
                StoreLayout();
                _setKey = setKey;
                _setting = new MySetting<StructMyDGV>($"tmp\\DGV\\{NameDataGrid}_{setKey}.xml", true);
                _setting.Load();
            }
            if (OleDa == null) return;
            var table = new DataTable();
            OleDa.Fill(table);
            _whereRows.Clear();
            DataSource = new DataView(table) { Sort = _setting.Data.StrSort ?? "" };
            ApplyLayout();
        }

        /// <summary>
        /// Reads the shared captions and colour rules again and shows the grid with them.
        /// </summary>
        public void ChangeGlobalSetting()
        {
            _global = new MySetting<GlobalStructStoreDGV>("tmp\\DGV\\Global.xml", true);
            _global.Load();
            _whereRows.Clear();
            ApplyLayout();
            Invalidate();
        }

        private void ApplyLayout()
        {
            var s = _setting?.Data;
            if (s == null) return;
            if (s.ColumnHeadersHeight > 0) ColumnHeadersHeight = s.ColumnHeadersHeight;
            if (s.RowHeadersWidth > 0) RowHeadersWidth = s.RowHeadersWidth;
            if (s.CellStyleBackColor != null) DefaultCellStyle.BackColor = s.CellStyleBackColor.ToColor();
            foreach (var c in (s.Column ?? new StructMyDGV.CurColumn[0]).Where(c => Columns.Contains(c.FildName)))
            {
                if (c.FildWidth > 0) Columns[c.FildName].Width = c.FildWidth;
                Columns[c.FildName].DefaultCellStyle.Format = c.FildFormat;
            }
            foreach (var c in (_global?.Data.NewColCaption ?? new GlobalStructStoreDGV.NewColumnCaption[0]).Where(c => Columns.Contains(c.FildName)))
                Columns[c.FildName].HeaderText = c.FildCaption;
        }

        private void StoreLayout()
        {
            if (_setting == null) return;
            _setting.Data.Column = Columns.Cast<DataGridViewColumn>()
                .Select(c => new StructMyDGV.CurColumn { FildName = c.Name, FildWidth = c.Width, FildFormat = c.DefaultCellStyle.Format })
                .ToArray();
            if (DataSource is DataView view) _setting.Data.StrSort = view.Sort;
            _setting.Store();
        }

        /// <summary>
        /// A rule colours its column's cell, or the whole row with ForAllLine, when the row meets
        /// its Where (a DataView filter, e.g. "Name = 'BTC/USD'") and, for a decimal column, when
        /// the cell compares to Num as BMR says (1 greater, -1 less, 0 equal). LocalFon also paints
        /// the background.
        /// </summary>
        private void ColorCells(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || _setting == null || !(Rows[e.RowIndex].DataBoundItem is DataRowView row)) return;
            var rules = _setting.Data.ColorGlobal ? _global?.Data.GlobalColor.ColorPraviloNum : _setting.Data.ColorPraviloNum;
            foreach (var r in rules ?? new StructMyDGV.MyPraviloColor[0])
            {
                if (!r.ForAllLine && r.NameColumn != Columns[e.ColumnIndex].DataPropertyName) continue;
                if (!Meets(r, row.Row)) continue;
                if (r.FildColorText != null) e.CellStyle.ForeColor = r.FildColorText.ToColor();
                if (r.LocalFon && r.FildColorFon != null) e.CellStyle.BackColor = r.FildColorFon.ToColor();
                if (r.Font != null)
                {
                    if (!_fonts.TryGetValue(r.Font, out var font)) _fonts[r.Font] = font = r.Font.ToFont();
                    e.CellStyle.Font = font;
                }
            }
        }

        private bool Meets(StructMyDGV.MyPraviloColor r, DataRow row)
        {
            if (!string.IsNullOrEmpty(r.Where))
            {
                if (!_whereRows.TryGetValue(r.Where, out var rows))
                    _whereRows[r.Where] = rows = new HashSet<DataRow>(row.Table.Select(r.Where));
                if (!rows.Contains(row)) return false;
            }
            if ((r.TypeColumn ?? "").IndexOf("decimal", StringComparison.OrdinalIgnoreCase) < 0) return true;
            if (!row.Table.Columns.Contains(r.NameColumn) || row[r.NameColumn] == DBNull.Value) return false;
            return Math.Sign(Convert.ToDecimal(row[r.NameColumn]).CompareTo(r.Num)) == r.BMR;
        }
    }
}
