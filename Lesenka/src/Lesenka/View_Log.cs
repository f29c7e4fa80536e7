/*
 * Keeps a log table of at most 300 rows, newest first, bound through one BindingSource to a grid
 * and to a message text box. Log marshals each entry onto the grid's thread before touching the
 * table. A checkbox narrows the view to the key-work value that boxRunning currently reports.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace Lesenka
{
	public class View_Log
	{
		private readonly DataGridView _grid;
		private readonly DataTable _loggerData;

		/// <summary>
		/// Stored as its name text in the Status column.
		/// </summary>
		public enum StatusWarning
		{
			TRACE = 1,
			DEBUG = 2,
			INFO = 3,
			WARN = 4,
			ERROR = 5,
			FATAL = 6
		}

		/// <summary>
		/// Each entry also goes to Dbg.StatLog. With a debugger attached, the debugger breaks on a
		/// few message prefixes. Failures inside are passed to dbg.SendLogExept instead of being
		/// thrown.
		/// </summary>
		public void Log(StatusWarning status, string text, int keyWork)
		{
			SQLConnectWait.InvokeEx(_grid, () => // процедура будет вызвана из потока
			{
				Dbg dbg = new Dbg(status, text, keyWork);
				try
				{
					Dbg.StatLog.Trace(text);
					if (System.Diagnostics.Debugger.IsAttached)
						if (text.StartsWith("Ссылка на объект не указывает на экземпляр объекта"))
							System.Diagnostics.Debugger.Break();
						else if (text.StartsWith("Timestamp for this request is outside of the recvWindow"))
							System.Diagnostics.Debugger.Break();
						else if (text.StartsWith("Precision is over the maximum defined for this asset"))
							System.Diagnostics.Debugger.Break();
						else if (text.StartsWith("API"))
							System.Diagnostics.Debugger.Break();

					var tableLog = _loggerData;
					var row = tableLog.NewRow();

					row["Status"] = status.ToString();
					row["Note"] = text;
					row["Date"] = DateTime.Now;
					row["KeyWork"] = keyWork;
					tableLog.Rows.InsertAt(row, 0);
					// The 301st entry pushes out the oldest row at the bottom.
					if (tableLog.Rows.Count > 300) tableLog.Rows.Remove(tableLog.Rows[tableLog.Rows.Count - 1]);
				}
				catch (Exception e)
				{
					dbg.SendLogExept(e);
				}
			});

		}

		public View_Log(DataGridView grid, TextBox textBox_message, CheckBox check, Box_Work boxRunning)
		{
			{
				_grid = grid;
				_loggerData = new DataTable("Logger");
				_loggerData.Columns.Add(new DataColumn("Status", typeof(string)));
				_loggerData.Columns.Add(new DataColumn("Note", typeof(string)));
				_loggerData.Columns.Add(new DataColumn("Date", typeof(DateTime)));
				_loggerData.Columns.Add(new DataColumn("KeyWork", typeof(int)));
				BindingSource bs = new BindingSource {DataSource = _loggerData};
				grid.DataSource = bs;
				// Mono's grid doesn't show the rows added while it was hidden: they are bound again once it shows.
				grid.VisibleChanged += (snd, arg) => { if (grid.Visible) grid.BeginInvoke((Action)(() => bs.ResetBindings(false))); };
				grid.AllowUserToAddRows = false;
				grid.Columns["Note"].Width = 1000;
				grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
				// Follows the BindingSource's current row, so it shows the Note of the selected
				// grid row.
				textBox_message.DataBindings.Add(new Binding("Text", bs, "Note", true));
				new DataGridAdd(grid, null, false);
				// For example, a key work of 7 gives the filter "KeyWork = 7". The filter is
				// rebuilt when the checkbox or the key work changes.
				var applyFilter = new Action(() =>
				{
					if (check.Checked)
						bs.Filter = @"KeyWork = " + boxRunning.GetKeyWork();
					else
						bs.Filter = "";
				});
				check.CheckedChanged += (snd, arg) =>
				{
					applyFilter();
				};
				boxRunning.KeyWorkChanged += (snd, arg) =>
				{
					applyFilter();
				};
			}
		}
	}
}
