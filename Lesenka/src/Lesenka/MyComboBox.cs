/*
 * A WinForms combo box that loads integer-keyed rows from a SQL query, an array or a DataTable,
 * and raises ValueChanged when the selected key changes. SetSource puts the clause built by Where
 * in place of the ~WHERE~ marker and reloads whenever Where changes. The _start flag mutes change
 * notices while rows are swapped, and _lastVal drops repeats. Start can restore the last key from
 * a per-control XML file and saves it when the form closes. The static RefreshCombo event reloads
 * every combo whose query mentions a given name, and AddMenuTableCombo fires it after its insert,
 * update and delete commands.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Serialization;
using TypeLib;

namespace Lesenka
{
	public class MyComboBox : ComboBox
	{
		/// <summary>
		/// Raised from OnSelectedValueChanged with the key from CurValue, and only when that key
		/// differs from _lastVal.
		/// </summary>
		public event EventHandler<MyComboArgs> ValueChanged;
	
		/// <summary>
		/// Set by SetSource and Start. AddMenuTable hands its current value to the menu, so a
		/// SQL-backed combo needs SetSource with a connection before AddMenuTable is called.
		/// </summary>
		private SqlConnect _connect;
		/// <summary>
		/// Kept with the ~WHERE~ marker still in it, so that OnRefresh and Where changes can
		/// rebuild the final query, and RefreshComboRefreshAll searches this text.
		/// </summary>
		private string _selectQuery;

		/// <summary>
		/// Last key reported. It is 0 when nothing is selected, because CurValue returns 0 in that
		/// case.
		/// </summary>
		private int _lastVal;
		private int _defVal;
		/// <summary>
		/// While false, OnSelectedValueChanged returns at once.
		/// </summary>
		private bool _start;

		private MySetting<MyStoreClass> _mySetting;
		/// <summary>
		/// Passed to _mySetting.Load. When no stored setting exists, it seeds LastKey with the
		/// default key.
		/// </summary>
		private void NotFoundSetting()
		{
			_mySetting.Data.LastKey = _defVal;
		}

		/// <summary>
		/// Each ChangeWhere reloads the list through SetSource with storeRestore false.
		/// </summary>
		public readonly MyWhere Where = new MyWhere();
		public AddControl MyAddControls = new AddControl();

		public MyComboBox()
		{
			Validating += MyComboBoxValidating;
			Where.ChangeWhere += WhereChangeWhere;
			KeyDown += MyComboBox_KeyDown;
		}

		/// <summary>
		/// SuppressKeyPress keeps the base combo from also acting on PageDown.
		/// </summary>
		private void MyComboBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.PageDown)
			{
				DroppedDown = true;
				e.SuppressKeyPress = true;
			}
		}

		private void WhereChangeWhere(object sender, EventArgs e)
		{
			SetSource(_selectQuery, false, _connect);
		}

		public void AddMenuTable(string nameObject, string selectQuery, string deleteQuery, string updateQuery, string insertQuery, string newValue, string[] findForRefresh, string[] verifiDel, string[] messageFound)
		{
			AddMenuTableCombo add = new AddMenuTableCombo(this, nameObject, selectQuery, deleteQuery, updateQuery, insertQuery, newValue, findForRefresh, _connect);
			add.AddVerifiDel(verifiDel, messageFound);
		}

		public void AddMenuTable(string nameObject, string newValue, string nameTable, string keyFild, string nameFild, string[] verifiDel, string[] messageFound)
		{
			AddMenuTable(nameObject, $"Select [{nameFild}] From [{nameTable}] Where [{keyFild}] = @key",
								$"Delete From [{nameTable}] Where [{keyFild}] = @key",
								$"Update [{nameTable}] Set [{nameFild}] = @val Where [{keyFild}] = @key",
								$"Insert Into [{nameTable}] ([{nameFild}]) Values (@val); Select Ident_Current('{nameTable}')",
								newValue, new[] {nameTable, keyFild, nameFild}, verifiDel, messageFound);
		}


		/// <summary>
		/// The first call (_start false) binds the rows, runs Start and reports the first value.
		/// Later calls keep the current key across the rebind.
		/// </summary>
		public void SetSource(string select, bool storeRestore, SqlConnect connect)
		{
			_connect = connect;
			_selectQuery = select;

			Where.CreateWhereAndParameters(out string sWhere, out SqlParameter[] parWhere);
			select = select.Replace("~WHERE~", sWhere);
			var data = _connect.GetDataTable(select, parWhere, null, true);

			if (_start)
			{
				// The key is read before rebinding, because the rebind changes the selection.
				int v = CurValue();
				_start = false;
				SetSourceDataTable(data);
				SetValue(v);
				_start = true;
				// Notices were muted during the rebind, so a lost key is reported here by hand.
				// Text is cleared when no row is left selected.
				if (v != CurValue())
				{
					OnSelectedValueChanged(new EventArgs());
					if (SelectedIndex == -1) Text = "";
				}
			}
			else
			{
				SetSourceDataTable(data);
				Start(storeRestore, _connect);
				OnSelectedValueChanged(new EventArgs());
			}

			// Removing before adding leaves exactly one subscription however often SetSource runs.
			RefreshCombo.RefreshAll -= RefreshComboRefreshAll;
			RefreshCombo.RefreshAll += RefreshComboRefreshAll;

			// FindForm is null until the control sits on a form, and then no unsubscribe on
			// closing is set up.
			Form f = FindForm();
			if (f != null)
			{
				f.Closing -= MyComboBoxClosing;
				f.Closing += MyComboBoxClosing;
			}
		}

		/// <summary>
		/// Detaches from the static event when the form closes, since a static event keeps a
		/// reference to every subscriber.
		/// </summary>
		private void MyComboBoxClosing(object sender, CancelEventArgs e)
		{
			RefreshCombo.RefreshAll -= RefreshComboRefreshAll;
		}

		public void SetSource(Array listCombo, string typeKey, bool storeRestore)
		{
			SetSource(listCombo, typeKey, storeRestore, 0);
		}

		/// <summary>
		/// A one-dimensional array fills Items directly with no ValueMember, so CurValue gives 0. A
		/// two-dimensional array becomes a table whose column 0 is the key. For any other rank
		/// nothing is loaded, but Start still runs.
		/// </summary>
		public void SetSource(Array listCombo, string typeKey, bool storeRestore, int defVal)
		{
			_defVal = defVal;
			switch (listCombo.Rank)
			{
				case 1:
					Items.Clear();
					for (int i = listCombo.GetLowerBound(0); i <= listCombo.GetUpperBound(0); i++)
					{
						Items.Add(listCombo.GetValue(i));
					}
					break;
				case 2:
					DataTable data = ArrayToDataTable(listCombo, typeKey);
					SetSourceDataTable(data);
					break;
			}
			Start(storeRestore, _connect);
		}

		public void SetSource(DataTable data, bool storeRestore, string keyColumn = "", string visColumn = "")
		{
			SetSourceDataTable(data, keyColumn, visColumn);
			Start(storeRestore, _connect);
		}

		/// <summary>
		/// The display column defaults to column 1 and the key column to column 0. With a single
		/// column, DisplayMember is left unchanged.
		/// </summary>
		private void SetSourceDataTable(DataTable data, string keyColumn = "", string visColumn = "")
		{
			if (visColumn != "")
				DisplayMember = data.Columns[visColumn].ColumnName;
			else if (data.Columns.Count > 1)
				DisplayMember = data.Columns[1].ColumnName;
			ValueMember = keyColumn != "" ? data.Columns[keyColumn].ColumnName : data.Columns[0].ColumnName;
			DataSource = data;
			if (Items.Count > 0 & SelectedIndex == -1) SelectedIndex = 0;

		}

		/// <summary>
		/// The storage key is the parent's name plus the control's name. For example, panel "p1"
		/// and combo "cb" give tmp\Combo\p1_cb.xml under the startup path.
		/// </summary>
		private void Start(bool storeRestore, SqlConnect connect)
		{
			_connect = connect;
			_start = true;
			string ctrlParent = "null";
			if (Parent != null)
				ctrlParent = Parent.Name;
			string key = ctrlParent + "_" + Name;
			int val = 0;
			if (storeRestore & (Parent != null))
			{
				_mySetting = new MySetting<MyStoreClass>($"{Application.StartupPath}\\tmp\\Combo\\{key}.xml", false);
				_mySetting.Load(NotFoundSetting);

				val = _mySetting.Data.LastKey;
				SetValue(this, val);
				Form f = FindForm();
				if (f != null)
					f.Closing += ComboBoxClosing;
			}
			// When no stored key was applied and nothing has been reported yet, this reports the
			// key of the row that binding selected.
			if (val == 0 & _lastVal == 0)
				OnSelectedValueChanged(new EventArgs());
		}

		public void SetValue(int val)
		{
			SetValue(this, val);
		}

		/// <summary>
		/// With a single item it only makes sure that item is selected and ignores val. With
		/// several items it tries val, and if val is not found it falls back to the previous index
		/// or the last item.
		/// </summary>
		public static void SetValue(ComboBox combo, int val)
		{
			if (combo.Items.Count > 0)
			{
				if (combo.Items.Count == 1)
				{
					if (combo.SelectedIndex == -1)
					{
						combo.SelectedIndex = 0;
					}
				}
				else
				{
					int previousIndex = combo.SelectedIndex;
					if (combo.SelectedIndex == -1)
					{
						combo.SelectedValue = val;
						if (combo.SelectedIndex != -1) return;
					}
					else if (Equals(combo.SelectedValue, val))
						return;
					if (combo.SelectedIndex != -1 && !Equals(combo.SelectedValue, val))
						combo.SelectedValue = val;
					if (combo.SelectedIndex == -1)
					{
						if (combo.Items.Count >= previousIndex - 1)
							combo.SelectedIndex = previousIndex;
						else
							combo.SelectedIndex = combo.Items.Count - 1;
					}
				}
			}
		}

		/// <summary>
		/// A static broadcast that every combo loaded by SQL SetSource listens to.
		/// </summary>
		public static class RefreshCombo
		{
			public static event EventHandler<MyArgs> RefreshAll;

			public static void Refresh(string[] findStr)
			{
				RefreshAll?.Invoke(null, new MyArgs(findStr));
			}

			public class MyArgs : EventArgs
			{
				private readonly string[] _findStr;

				public MyArgs(string[] findStr)
				{
					_findStr = findStr;
				}

				public string[] FindStr => _findStr;
			}
		}

		/// <summary>
		/// A case-insensitive substring match of any one string against the raw query is enough to
		/// reload.
		/// </summary>
		private void RefreshComboRefreshAll(object sender, RefreshCombo.MyArgs e)
		{
			bool found = false;
			for (int i = 0; i < e.FindStr.Length; i++)
			{
				if (!(_selectQuery.IndexOf(e.FindStr[i], StringComparison.CurrentCultureIgnoreCase) == -1))
				{
					found = true;
					break;
				}
			}
			if (found) OnRefresh();
		}

		/// <summary>
		/// Reruns the query with the current Where and tries to reselect _lastVal. If that key is
		/// gone, it keeps the old index when still in range, else takes the last row. For example,
		/// index 4 with 3 new rows selects index 2. The closing call reports a change only if the
		/// key differs.
		/// </summary>
		public void OnRefresh()
		{
			_start = false;
			int v = SelectedIndex;

			Where.CreateWhereAndParameters(out string sWhere, out SqlParameter[] parWhere);
			string select = _selectQuery.Replace("~WHERE~", sWhere);
			DataSource = _connect.GetDataTable(select, parWhere, null, true);

			if (Items.Count > 0)
			{
				SelectedValue = _lastVal;
				if (SelectedIndex == -1)
				{
					if (Items.Count - 1 >= v & v != -1) SelectedIndex = v; else SelectedIndex = Items.Count - 1;
				}
			}
			else
			{
				try
				{
					if (Text != "") Text = "";
				}
				catch (Exception)
				{
					//ignored
				}
			}
			_start = true;
			OnSelectedValueChanged(new EventArgs());
		}

		/// <summary>
		/// Subscribed only by Start with storeRestore, so _mySetting exists whenever this runs.
		/// </summary>
		private void ComboBoxClosing(object sender, CancelEventArgs e)
		{
			_mySetting.Data.LastKey = CurValue();
			_mySetting.Store("");
		}

		/// <summary>
		/// Static, so it works for any ComboBox. It blocks leaving the control only when the list
		/// has items and none is selected; an empty list passes.
		/// </summary>
		public static void MyComboBoxValidating(object sender, CancelEventArgs e)
		{
			if (((ComboBox)sender).SelectedIndex == -1 && ((ComboBox)sender).Items.Count > 0)
			{
				MessageBox.Show("Выберите значение из списка!");
				e.Cancel = true;
				((ComboBox)sender).DroppedDown = true;
			}
		}

		/// <summary>
		/// Returns 0 when there is no data source, no ValueMember, no selection, or a key that is
		/// not int (a long or decimal key included). A row with key 0 therefore reads as no
		/// selection.
		/// </summary>
		public int CurValue()
		{
			if (DataSource == null || ValueMember == "" || SelectedValue == null) return 0;
			if (SelectedValue.GetType() == typeof(int))
			{
				return (int) SelectedValue;
			}
			return 0;
		}

		/// <summary>
		/// Only two-dimensional arrays reach here, giving two columns: Column0 typed from typeFirst
		/// and Column1 typed as string. For example, {{1,"A"},{2,"B"}} with "System.Int32" gives
		/// rows (1,"A") and (2,"B"). CurValue reads a key only when typeFirst is System.Int32.
		/// </summary>
		private DataTable ArrayToDataTable(Array arr, string typeFirst)
		{
			DataTable table = new DataTable();

			for (int i = 0; i < arr.Rank; i++)
			{
				DataColumn column = new DataColumn("Column" + i) {DataType = Type.GetType(i == 0 ? typeFirst : "System.String")};
				table.Columns.Add(column);
			}

			for (int j = 0; j < arr.GetLength(0); j++)
			{
				DataRow row = table.NewRow();
				for (int i = 0; i < arr.Rank; i++)
				{
					row[i] = arr.GetValue(j, i);
				}
				table.Rows.Add(row);
			}
			return table;
		}

		protected override void OnDataSourceChanged(EventArgs e)
		{
			base.OnDataSourceChanged(e);
		}

		protected override void OnValueMemberChanged(EventArgs e)
		{
			base.OnValueMemberChanged(e);
		}

		/// <summary>
		/// The order of checks matters: muted, then unchanged key, and only then are _lastVal and
		/// the add-on controls updated.
		/// </summary>
		protected override void OnSelectedValueChanged(System.EventArgs e)
		{
			if (!_start) return;
			int v = CurValue();
			if (_lastVal == v) return;
			_lastVal = CurValue();
			MyAddControls.SetValue = _lastVal != 0;

			base.OnSelectedValueChanged(e);
			ValueChanged?.Invoke(this, new MyComboArgs(v));
			// Each registered control is enabled only while a row is selected.
			foreach (var item in MyAddControls.Enabled.MyObj)
				{
					if (item is Control c) c.Enabled = !(SelectedIndex == -1);
				}
		}

		/// <summary>
		/// Adds create, edit and delete entries to the combo's context menu, placing a separator
		/// after any existing items. Edit and delete also need the select query, and they are
		/// registered in MyAddControls.Enabled so they follow the selection.
		/// </summary>
		public class AddMenuTableCombo
		{
			private readonly SqlConnect _connect;
			private readonly MyComboBox _control;
			private readonly string _nameObject;
			private readonly string _selectQuery;
			private readonly string _updateQuery;
			private readonly string _deleteQuery;
			private readonly string _insertQuery;
			private readonly string _newValue;
			private readonly string[] _findForRefresh;
			private readonly ToolStripMenuItem _menuUpd;
			private readonly ToolStripMenuItem _menuDel;
			private string[] _verifiDel;
			private string[] _messageFound;

			public AddMenuTableCombo(MyComboBox control, string nameObject, string selectQuery, string deleteQuery,
				string updateQuery, string insertQuery, string newValue, string[] findForRefresh, SqlConnect connect)
			{
				_control = control;
				_nameObject = nameObject;
				_selectQuery = selectQuery;
				_updateQuery = updateQuery;
				_deleteQuery = deleteQuery;
				_insertQuery = insertQuery;
				_newValue = newValue;
				_findForRefresh = findForRefresh;
				_connect = connect;

				ContextMenuStrip menu;
				if (control.ContextMenuStrip == null)
					menu = new ContextMenuStrip();
				else
				{
					menu = control.ContextMenuStrip;
					menu.Items.Add("-");
				}

				if (_insertQuery != "")
					menu.Items.Add($"Создать {_nameObject}", null, PressAdd);

				if (_updateQuery != "" & _selectQuery != "")
				{
					_menuUpd = new ToolStripMenuItem($"Изменить {_nameObject}", null, PressUpd);
					menu.Items.Add(_menuUpd);
					control.MyAddControls.Enabled.Add(_menuUpd);
				}

				if (_deleteQuery != "" & _selectQuery != "")
				{
					_menuDel = new ToolStripMenuItem($"Удалить {_nameObject}", null, PressDel);
					menu.Items.Add(_menuDel);
					control.MyAddControls.Enabled.Add(_menuDel);
				}

				control.ContextMenuStrip = menu;
				control.SelectedValueChanged += ControlSelectedValueChanged;

				// Runs once now so the entries start in the right enabled state.
				ControlSelectedValueChanged(control, new EventArgs());
			}

			private void ControlSelectedValueChanged(object sender, EventArgs e)
			{
				_control.MyAddControls.Enabled.AllEnabled = !(((ComboBox)sender).SelectedIndex == -1);
			}

			public void AddVerifiDel(string[] verifiDel, string[] messageFound)
			{
				_verifiDel = verifiDel;
				_messageFound = messageFound;
			}

			/// <summary>
			/// Cancel or empty input does nothing. The refresh runs before SetValue so that the new
			/// row is already in the list to select.
			/// </summary>
			private void PressAdd(object sender, EventArgs e)
			{
				string newValue = _newValue;

				if (MyInput.InputBox("Добавление", "Введите наименование", ref newValue, null) == DialogResult.OK)
				{
					if (newValue != "")
					{
						SqlParameter par = new SqlParameter("@val", newValue);
						int key = _connect.GetScalarInt(_insertQuery, new[] { par });
						RefreshCombo.Refresh(_findForRefresh);
						SetValue(_control, key);
					}
				}
			}

			private void PressUpd(object sender, EventArgs e)
			{
				int key = _control.CurValue();
				if (key == 0) return;

				// Prefills the prompt with the name stored for the current key.
				string curvalue = _connect.GetScalar(_selectQuery, new[] { new SqlParameter("@key", key) }, "").ToString();
				if (MyInput.InputBox("Редактирование", "Измените наименование", ref curvalue, null) == DialogResult.OK)
				{
					if (curvalue != "")
					{
						SqlParameter[] pr = new SqlParameter[2];
						pr[0] = new SqlParameter("@key", key);
						pr[1] = new SqlParameter("@val", curvalue);
						// The refresh is broadcast only when RunSql reports success.
						if (_connect.RunSql(_updateQuery, pr)) RefreshCombo.Refresh(_findForRefresh);
					}
				}
			}

			private void PressDel(object sender, EventArgs e)
			{
				int key = _control.CurValue();
				if (key == 0) return;
				// Dependency checks run in order and stop at the first hit.
				if (_verifiDel != null)
					for (int i = 0; i < _verifiDel.Length; i++)
					{
						var par = new SqlParameter("@key", key);
						if (_connect.GetScalarInt(_verifiDel[i], new[] { par }) != 0)
						{
							MessageBox.Show(_messageFound[i], "Ошибка !!!");
							return;
						}
					}
				var p = new SqlParameter("@key", key);
				string curvalue = _connect.GetScalarStr(_selectQuery, new[] { p }, "");
				if (MessageBox.Show($@"Вы действительно хотите удалить {_nameObject} с наименованием ({curvalue})",
					"Удаление !!!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					// A fresh parameter is made for each command, because an SqlParameter already
					// held by one command's collection cannot join another's.
					p = new SqlParameter("@key", key);
					if (_connect.RunSql(_deleteQuery, new[] { p })) RefreshCombo.Refresh(_findForRefresh);
				}
			}
		}

		public class MyComboArgs : EventArgs
		{
			private readonly int _newVal;

			public int Val
			{
				get { return _newVal; }
			}

			public MyComboArgs(int newVal)
			{
				_newVal = newVal;
			}
		}

		/// <summary>
		/// Serialized to XML by MySetting and holds one stored key per combo.
		/// </summary>
		public class MyStoreClass
		{
			private int _lastKey;

			[XmlElement]
			public int LastKey
			{
				get { return _lastKey; }
				set { _lastKey = value; }
			}
		}

	}
}
