/*
 * Adds a saved column layout, per-column colours and a right-click header menu to a DataGridView
 * that already has its columns. The constructor opens a MySetting store named after the form and
 * the grid. The callback given to Load builds default entries from the grid's columns. The stored
 * widths, display order and colours are then applied to the matching columns. A Closing handler on
 * the owning form copies the live widths and order back and stores them. The header menu edits
 * colours or exports the grid to a tab-separated file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Lesenka
{
    public class DataGridAdd
    {
        /// <summary>
        /// Persisted layout. Its Data.Columns entries are matched to grid columns by Name.
        /// </summary>
        public readonly TypeLib.MySetting<StoreParameter> Setting;
        private readonly DataGridView _grid;

        /// <summary>
        /// One stored column entry. ColumnName is the lookup key, and both colours stay null when
        /// the constructor runs with noColor.
        /// </summary>
        public class MyColumns
        {
            public string ColumnName { get; set; }
            public int ColumnWidth { get; set; }
            public int DisplayIndex { get; set; }
            public MyNewDataGrid.SerializableColor colorBack { get; set; }
            public MyNewDataGrid.SerializableColor colorFont { get; set; }
        }

        public class StoreParameter
        {
            public List<MyColumns> Columns = new List<MyColumns>();
        }


        /// <summary>
        /// columnOrder gives the default display order and may be null, which leaves every default
        /// DisplayIndex at 0. noColor turns off colour storage, colour application and both colour
        /// menu items. FindForm must return a form, or tmpForm.Name throws.
        /// </summary>
        public DataGridAdd(DataGridView grid, List<string> columnOrder, bool noColor = false)
        {
            _grid = grid;
            var tmpForm = grid.FindForm();
            // The file name joins the form Name and the grid Name, so this pair must differ per
            // grid for their layouts to stay apart.
            Setting = new TypeLib.MySetting<StoreParameter>($"tmp\\{tmpForm.Name}_{_grid.Name}.xml", true);
            // Defaults get one entry per current grid column, with a white background and the
            // column's current ForeColor as text colour.
            Setting.Load(() =>
            {
                foreach (DataGridViewColumn col in _grid.Columns)
                {
                    MyColumns p = new MyColumns();
                    p.ColumnName = col.Name;
                    p.ColumnWidth = col.Width;
                    if (!noColor)
                    {
                        p.colorBack = MyNewDataGrid.SerializableColor.FromColor(Color.White);
                        p.colorFont = MyNewDataGrid.SerializableColor.FromColor(col.DefaultCellStyle.ForeColor);
                    }

                    if (columnOrder != null)
                    {
                        // A listed column gets its list index and an unlisted one the grid's last
                        // index, so it is appended. With the eight names from OrdersDataGrid,
                        // "Price" gets 2.
                        int appendNumber = _grid.Columns.Count - 1;
                        for (int i = 0; i < columnOrder.Count; i++)
                        {
                            if (col.Name == columnOrder[i])
                            {
                                appendNumber = i;
                                break;
                            }
                        }

                        p.DisplayIndex = appendNumber;
                    }

                    Setting.Data.Columns.Add(p);
                }
            });
            _grid.AllowUserToOrderColumns = true;
            _grid.RowHeadersVisible = false;
            //setting from disk
            List<MyColumns> sortedColumn = Setting.Data.Columns.OrderBy(x => x.DisplayIndex).ToList();
            foreach (DataGridAdd.MyColumns settingColumn in sortedColumn)
            {
                //Если в настройках есть колонка, которая есть в гриде
                if (_grid.Columns.Contains(settingColumn.ColumnName))
                {
                    DataGridViewColumn col = _grid.Columns[settingColumn.ColumnName];
                    col.Width = settingColumn.ColumnWidth;
                    col.DisplayIndex = settingColumn.DisplayIndex;
                    if (!noColor)
                    {
                        col.DefaultCellStyle.ForeColor = settingColumn.colorFont.ToColor();
                        col.DefaultCellStyle.BackColor = settingColumn.colorBack.ToColor();
                    }
                }
            }


            //saving on form close
            tmpForm.Closing += (snd, arg) =>
            {
                // Only width and display position are copied back, because colours are stored as
                // soon as they are edited. Grid columns with no stored entry are never added, so
                // they are never saved.
                foreach (DataGridViewColumn column in _grid.Columns)
                {
                    MyColumns colSetting = Setting.Data.Columns.Find(x => x.ColumnName == column.Name);

                    if (colSetting != null)
                    {
                        colSetting.ColumnWidth = column.Width;
                        colSetting.DisplayIndex = column.DisplayIndex;
                    }
                }

                Setting.Store();
            };

            // Set by the header click handler before the menu shows, then read by the colour items
            // to know which entry to edit.
            MyColumns columnEdit = null;
            ContextMenuStrip menu = new ContextMenuStrip();
            if (!noColor)
            {
                menu.Items.Add("Настроить фон столбца ...", null, (sender, args) =>
                {
                    // When EditColor returns true, the setting is stored, then the column style is
                    // updated and the grid redrawn. When it returns false, nothing changes.
                    if (columnEdit.colorBack.EditColor())
                    {
                        Setting.Store();
                        _grid.Columns[columnEdit.ColumnName].DefaultCellStyle.BackColor = columnEdit.colorBack.ToColor();
                        _grid.Refresh();
                    }
                });
                menu.Items.Add("Настроить цвет текста ...", null, (sender, args) =>
                {
                    if (columnEdit.colorFont.EditColor())
                    {
                        Setting.Store();
                        _grid.Columns[columnEdit.ColumnName].DefaultCellStyle.ForeColor = columnEdit.colorFont.ToColor();
                        _grid.Refresh();
                    }
                });
            }
            // Writes the header texts and then each row's cell values, each value followed by a
            // tab and each line ended by CRLF. Columns go in collection order, not display order,
            // and hidden columns are included.
            menu.Items.Add("Export in Excel",null,(sender, args) =>
            {
                try
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = "Excel Documents (*.xls)|*.xls";
                    saveFileDialog.FileName = "export.xls";

                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        string path = saveFileDialog.FileName;
                        StringBuilder sb = new StringBuilder();

                        for (int i = 0; i < _grid.Columns.Count; i++)
                        {
                            sb.Append(_grid.Columns[i].HeaderText + "\t");
                        }
                        sb.Append("\r\n");

                        for (int i = 0; i < _grid.RowCount; i++)
                        {
                            for (int j = 0; j < _grid.Rows[i].Cells.Count; j++)
                            {
                                // A null Value concatenates as an empty string, so an empty cell
                                // leaves only its tab.
                                sb.Append(_grid.Rows[i].Cells[j].Value + "\t");
                            }
                            sb.Append("\r\n");

                        }
                        // Plain code page 1251 bytes are written, with no byte-order mark.
                        Encoding myEncode = Encoding.GetEncoding(1251);
                        byte[] arrByte = myEncode.GetBytes(sb.ToString());

                        System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Create);
                        System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
                        bw.Write(arrByte, 0, arrByte.Length);
                        bw.Flush();
                        bw.Close();
                        fs.Close();

                    }
                    saveFileDialog.Dispose();
                }
                catch (Exception e)
                {
                    // Any failure in the dialog, the encoding or the file write ends up in this
                    // message box.
                    MessageBox.Show(e.Message, "Warning !!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            });
            _grid.ColumnHeaderMouseClick += (snd, arg) =>
            {
                // The menu opens only on a right-click over a column that has a stored entry.
                if (arg.Button != MouseButtons.Right) return;
                //если клик правой кнопкой по доступной колонке
                columnEdit = Setting.Data.Columns.Find(x => x.ColumnName ==_grid.Columns[arg.ColumnIndex].Name);
                if (columnEdit != null)
                {
                    menu.Show(Cursor.Position);
                }
            };
        }
    }
}
