/*
 * Shows a list of order jobs in a DataGridView through a bound DataTable. The constructor binds
 * the table and hides id and Mode. It hands the grid to DataGridAdd for a saved layout without
 * colours and colours each row by side and Mode as it paints. SetData rebuilds all rows from a job
 * list, filtered and sorted according to the onlyCurrent check box. It keeps that list and setting
 * so toggling the box can rebuild from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using Lesenka.Bot;

namespace Lesenka
{
    class OrdersDataGrid
    {
        private readonly DataTable _data;
        private readonly System.Windows.Forms.DataGridView _grid;
        private readonly System.Windows.Forms.CheckBox _onlyCurrent;
        /// <summary>
        /// Last arguments given to SetData, reused when onlyCurrent changes. Before the first
        /// SetData the empty list yields an empty table, and the null setting is never read.
        /// </summary>
        private List<Worker.JobCalc> olderJob=new List<Worker.JobCalc>();
        private SettingWork olderSetting;

        public OrdersDataGrid(System.Windows.Forms.DataGridView grid, System.Windows.Forms.CheckBox onlyCurrent)
        {
            _onlyCurrent = onlyCurrent;
            _grid = grid;
            
            _data = GetTable();
           
            var bindingSource1 = new System.Windows.Forms.BindingSource {DataSource = _data};
            
            _grid.DataSource = bindingSource1;

            _grid.AllowUserToAddRows = false;
            _grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            _grid.MultiSelect = false;
            _grid.AllowUserToResizeRows = false;
            _grid.AutoGenerateColumns = false;
            _grid.RowHeadersVisible = false;

            // The empty handler stops the grid's default error dialog for values that fail to
            // format or parse.
            _grid.DataError += (snd, arg) => { };
            // These names come from GetTable and must match the grid columns.
            _grid.Columns["id"].Visible = false;
            _grid.Columns["Mode"].Visible = false;
            
            var colOrder = new List<string>()
            {
                "id", "Quantity", "Price", "Side", "QuantityFilled", "ClientOrderId", "OrderId","Mode"
            };
            // id leads and Mode trails the default order. Both are hidden, so the visible defaults
            // run Quantity, Price, Side, QuantityFilled, ClientOrderId, OrderId.
            new DataGridAdd(_grid,colOrder,true);

            _grid.RowPrePaint += (snd, arg) =>
            {
                // Indices outside the grid are ignored. The single | evaluates both tests.
                if (arg.RowIndex <= -1 | arg.RowIndex >= _grid.RowCount) return;
                
                //colorize
                DataRowView m = (DataRowView) _grid.Rows[arg.RowIndex].DataBoundItem;
                // Mode 0 rows get strong colours with yellow text, other modes pale backgrounds
                // only. The (byte) unbox works because Mode is a Byte column. Styles are assigned
                // only when the back colour differs, so a repaint does not set them again.
                if (m["Side"].ToString() == "Buy" & (byte) m["Mode"] == 0)
                {
                    if (_grid.Rows[arg.RowIndex].DefaultCellStyle.BackColor != Color.Green)
                    {
                        _grid.Rows[arg.RowIndex].DefaultCellStyle.BackColor = Color.Green;
                        _grid.Rows[arg.RowIndex].DefaultCellStyle.ForeColor = Color.Yellow;
                    }
                }
                else if (m["Side"].ToString() == "Sell" & (byte) m["Mode"] == 0)
                {
                    if (_grid.Rows[arg.RowIndex].DefaultCellStyle.BackColor != Color.Red)
                    {
                        _grid.Rows[arg.RowIndex].DefaultCellStyle.BackColor = Color.Red;
                        _grid.Rows[arg.RowIndex].DefaultCellStyle.ForeColor = Color.Yellow;
                    }
                }
                else if (m["Side"].ToString() == "Sell")
                {
                    if (_grid.Rows[arg.RowIndex].DefaultCellStyle.BackColor != Color.Pink)
                        _grid.Rows[arg.RowIndex].DefaultCellStyle.BackColor = Color.Pink;
                }
                else if (m["Side"].ToString() == "Buy")
                {
                    if (_grid.Rows[arg.RowIndex].DefaultCellStyle.BackColor != Color.GreenYellow)
                        _grid.Rows[arg.RowIndex].DefaultCellStyle.BackColor = Color.GreenYellow;
                }
            };
            onlyCurrent.CheckedChanged += (snd, arg) =>
            {
                SetData(olderJob, olderSetting);
            };
        }

        public void SetData(List<Worker.JobCalc> job, SettingWork set)
        {
          // The whole rebuild, including saving job and set, runs inside SQLConnectWait.InvokeEx
          // with the grid.
          SQLConnectWait.InvokeEx(_grid, () =>
          {
              olderJob = job;
              olderSetting = set;
               List<Worker.JobCalc> sort ;
               // Checked shows only Mode 0 jobs by price, high to low. Unchecked shows all jobs by
               // OrderId, high to low. The grid is sorted on the same column, so rows added below
               // display in that order too.
               if (_onlyCurrent.Checked)
               {
                   sort= job.Select(x => x)
                       .Where(x => x.Mode == 0)
                       .OrderByDescending(x => x.Price).ToList();
                    _grid.Sort(_grid.Columns["Price"],ListSortDirection.Descending);
               }
               else
               {
                   sort = job.Select(jobCalc => jobCalc).OrderByDescending(x => x.OrderId).ToList();
                   _grid.Sort(_grid.Columns["OrderId"], ListSortDirection.Descending);
               }

               // id numbers the rows in sorted order. For example, with prices 10, 12 and 11 and
               // the box checked, 12 gets id 1, 11 gets 2 and 10 gets 3.
               _data.Rows.Clear();
               int i = 0;
               foreach (Worker.JobCalc record in sort)
               {
                   i++;
                   DataRow row = _data.NewRow();

                   row["id"] = i;
                   // Quantity and price pass through set.SVal before storage. set is read only
                   // inside this loop, so an empty job list never touches it.
                   row["Quantity"] = set.SVal.GetCorrectQuantity(record.Quantity);
                   row["Price"] = set.SVal.GetCorrectPrice(record.Price);
                   row["Side"] = record.Side.ToString();
                   row["QuantityFilled"] = record.QuantityFilled.ToStringTrim();
                   row["ClientOrderId"] = record.ClientOrderId;
                   row["OrderId"] = record.OrderId;
                   row["Mode"] = record.Mode;

                   //add row in DataTable
                   _data.Rows.Add(row);
               }
           });
        }

        /// <summary>
        /// The column types decide how values are held and sorted. Mode must stay Byte for the cast
        /// in RowPrePaint, and OrderId is Int64 so it sorts numerically.
        /// </summary>
        private DataTable GetTable()
        {
            DataTable table = new DataTable("TableOrders");
            table.Columns.Add("id", Type.GetType("System.Int32"));
            table.Columns.Add("Mode", Type.GetType("System.Byte"));
            table.Columns.Add("Quantity", Type.GetType("System.Decimal"));
            table.Columns.Add("Price", Type.GetType("System.Decimal"));
            table.Columns.Add("Side", Type.GetType("System.String"));
            table.Columns.Add("QuantityFilled", Type.GetType("System.Decimal"));
            table.Columns.Add("ClientOrderId", Type.GetType("System.String"));
            table.Columns.Add("OrderId", Type.GetType("System.Int64"));
            return table;
        }
    }
}
