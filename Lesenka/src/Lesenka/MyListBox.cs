/*
 * A ListBox bound to a SQL template (its ~WHERE~ marker replaced by the Where filter), an Array or
 * a DataTable, which reports the selected int key through ValueChanged. Loading runs SetSource,
 * then SetSourceDataTable, then Start. Start opens the _start gate that lets
 * OnSelectedValueChanged fire and can restore the last key from an XML store written when the form
 * closes. Lists fed by SQL join the static RefreshCombo.RefreshAll event, so a create, edit or
 * delete through an AddMenuTableList menu reloads every subscribed list whose query mentions the
 * changed table or fields.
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
  public class MyListBox : ListBox
  {
    /// <summary>
    /// Set by SetSource(select, storeRestore, connect); Start reassigns it to itself, so array and
    /// table sources keep whatever connection was stored before.
    /// </summary>
    private SqlConnect _connect;
    /// <summary>
    /// The query template with ~WHERE~ still in it; null or empty for lists not fed by SQL, which
    /// makes OnRefresh do nothing.
    /// </summary>
    private string _selectQuery;
    /// <summary>
    /// Last key passed to ValueChanged. OnSelectedValueChanged compares against it so an unchanged
    /// key raises nothing, and OnRefresh uses it to reselect the same row after a reload.
    /// </summary>
    private int _lastVal;
    /// <summary>
    /// Key used when the XML store has no entry; only the SetSource array overloads set it, 0 by
    /// default.
    /// </summary>
    private int _defVal;
    /// <summary>
    /// Gate for OnSelectedValueChanged: false until Start runs and while SetSource or OnRefresh
    /// rebinds, so passing selections during a reload raise no events.
    /// </summary>
    private bool _start;
    /// <summary>
    /// Per-list store of the last key, created only when Start runs with storeRestore.
    /// </summary>
    private MySetting<MyStoreClass> _mySetting;

    public MyListBox()
    {
      Validating += MyListBoxValidating;
      // A filter change reruns the saved template with the saved connection.
      Where.ChangeWhere += WhereChangeWhere;
    }

    private void WhereChangeWhere(object sender, EventArgs e)
    {
      SetSource(_selectQuery, false, _connect);
    }

    #region Store

    /// <summary>
    /// XML-serialised payload of the store: only the last selected key.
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

    /// <summary>
    /// Handed to _mySetting.Load in Start; when invoked it seeds LastKey with _defVal.
    /// </summary>
    private void NotFoundSetting()
    {
      _mySetting.Data.LastKey = _defVal;
    }

    #endregion

    /// <summary>
    /// Its CreateWhereAndParameters output replaces ~WHERE~ and supplies the SQL parameters.
    /// </summary>
    public readonly MyWhere Where = new MyWhere();
    /// <summary>
    /// AddMenuTableList registers its edit and delete items here; OnSelectedValueChanged enables
    /// the Control entries.
    /// </summary>
    public AddControl MyAddControls = new AddControl();

    /// <summary>
    /// Process-wide broadcast: Refresh passes search strings to every subscribed list, and each
    /// list reloads if its query text contains any of them.
    /// </summary>
    public static class RefreshCombo
    {
      public class MyArgs : EventArgs
      {
        private readonly string[] _findStr;

        public MyArgs(string[] findStr)
        {
          _findStr = findStr;
        }

        public string[] FindStr
        {
          get { return _findStr; }
        }
      }

      public static event EventHandler<MyArgs> RefreshAll;
      public static void Refresh(string[] findStr)
      {
        if (RefreshAll != null)
          RefreshAll?.Invoke(null, new MyArgs(findStr));
      }
    }

    public class AddMenuTableList
    {
      private readonly SqlConnect _connect;
      private readonly MyListBox _control;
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

      public AddMenuTableList(MyListBox control, string nameObject, string selectQuery, string deleteQuery, string updateQuery, string insertQuery, string newValue, string[] findForRefresh, SqlConnect connect)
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
        // An existing menu is kept, and the new items follow a separator.
        if (control.ContextMenuStrip == null)
          menu = new ContextMenuStrip();
        else
        {
          menu = control.ContextMenuStrip;
          menu.Items.Add("-");
        }
        // Create needs only the insert query; edit and delete also need selectQuery, which reads
        // the current name.
        if (_insertQuery != "")
          menu.Items.Add(string.Format("Создать {0}", nameObject), null, PressAdd);
        if (_updateQuery != "" & _selectQuery != "")
        {
          _menuUpd = new ToolStripMenuItem(string.Format("Изменить {0}", _nameObject), null, PressUpd);
          menu.Items.Add(_menuUpd);
          _control.MyAddControls.Enabled.Add(_menuUpd);
        }
        if (_deleteQuery != "" & _selectQuery != "")
        {
          _menuDel = new ToolStripMenuItem(string.Format("Удалить {0}", _nameObject), null, PressDel);
          menu.Items.Add(_menuDel);
          _control.MyAddControls.Enabled.Add(_menuDel);
        }

        control.ContextMenuStrip = menu;
        control.SelectedValueChanged += ControlSelectedValueChanged;
        // Called once directly so edit and delete start disabled when nothing is selected.
        ControlSelectedValueChanged(control, new EventArgs());
      }

      private void ControlSelectedValueChanged(object sender, EventArgs e)
      {
        _control.MyAddControls.Enabled.AllEnabled = ((ListBox)sender).SelectedIndex != -1;
      }
      /// <summary>
      /// The arrays are parallel: when check query i returns nonzero, messageFound[i] is shown, so
      /// messageFound needs at least as many entries as verifiDel.
      /// </summary>
      public void AddVerifiDel(string[] verifiDel, string[] messageFound)
      {
        _verifiDel = verifiDel;
        _messageFound = messageFound;
      }
      private void PressAdd(object sender, EventArgs e)
      {
        string val = _newValue;
        if (MyInput.InputBox("Добавление", "Введите наименование", ref val) == DialogResult.OK)
        {
          if (val != "")
          {
            var par = new SqlParameter("@val", val);
            // The insert query must return the new key as a scalar; the broadcast runs first, so
            // this list already holds the new row when SetValue selects it.
            var id = _connect.GetScalarInt(_insertQuery, new[] { par });
            RefreshCombo.Refresh(_findForRefresh);
            SetValue(_control, id);
          }
        }
      }
      private void PressUpd(object sender, EventArgs e)
      {
        int key = _control.CurValue();
        // CurValue gives 0 when no int key is selected, so a row whose key is 0 cannot be edited
        // or deleted either.
        if (key == 0) return;
        var val = _connect.GetScalar(_selectQuery, new[] { new SqlParameter("@key", key) }).ToString();
        if (MyInput.InputBox("Редактирование", "Измените наименование", ref val) == DialogResult.OK)
        {
          if (val != "")
          {
            bool res = _connect.RunSql(_updateQuery, new SqlParameter("@key", key), new SqlParameter("@val", val));
            if (res)
            {
              RefreshCombo.Refresh(_findForRefresh);
            }
          }
        }
      }
      private void PressDel(object sender, EventArgs e)
      {
        int key = _control.CurValue();
        if (key == 0) return;
        if (_verifiDel != null)
        {
          for (int i = 0; i < _verifiDel.Length; i++)
          {
            var par = new SqlParameter("@key", key);
            // Any nonzero scalar from a check query shows its message and stops before the
            // confirmation dialog.
            if (_connect.GetScalarInt(_verifiDel[i], new[] { par }) != 0)
            {
              MessageBox.Show(_messageFound[i], "Ошибка !!!");
              return;
            }
          }
        }

        var par1 = new SqlParameter("@key", key);
        // The current name is read only for the confirmation text.
        var text = _connect.GetScalarStr(_selectQuery, new[] { par1 });
        if (MessageBox.Show(string.Format("Вы действительно хотите удалить {0} с наименованием ({1})", _nameObject, text),
              "Удаление !!!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
        {
          var par = new SqlParameter("@key", key);
          bool res = _connect.RunSql(_deleteQuery, par);
          if (res)
            RefreshCombo.Refresh(_findForRefresh);
        }
      }
    }
    /// <summary>
    /// The menu keeps _connect as it is now, so call this after SetSource(select, storeRestore,
    /// connect) has stored the connection.
    /// </summary>
    public void AddMenuTable(string nameObject, string selectQuery, string deleteQuery, string updateQuery, string insertQuery, string newValue, string[] findForRefresh, string[] verifiDel, string[] messageFound)
    {
      var menu = new AddMenuTableList(this,nameObject, selectQuery, deleteQuery, updateQuery, insertQuery, newValue, findForRefresh, _connect);
      menu.AddVerifiDel(verifiDel, messageFound);
    }

    // nameTable - таблица, keyFild - ключевое поле,
    // nameFild - что отображается
    public void AddMenuTable(string nameObject, string newValue, string nameTable, string keyFild, string nameFild, string[] verifiDel, string[] messageFound)
    {
      // Example: nameTable "Unit", keyFild "Id", nameFild "Name" gives "Select [Name] From [Unit]
      // Where [Id] = @key". The insert ends with Ident_Current('Unit'), the last identity
      // generated for that table, which becomes the new key. All three names are search strings,
      // so any list whose query merely mentions a column called Name also reloads.
      AddMenuTable(
        nameObject,
        string.Format("Select [{2}] From [{0}] Where [{1}] = @key", nameTable, keyFild, nameFild),
        string.Format("Delete From [{0}] Where [{1}] = @key", nameTable, keyFild, nameFild),
        string.Format("Update [{0}] Set [{2}] = @val Where [{1}] = @key", nameTable, keyFild, nameFild),
        string.Format("Insert Into [{0}] ([{2}]) Values (@val); Select Ident_Current('{0}')", nameTable, keyFild, nameFild),
        newValue,
        new[] { nameTable, keyFild, nameFild },
        verifiDel,
        messageFound);
    }

    /// <summary>
    /// First call hands the table to SetSource(DataTable, ...), which ends in Start; later calls,
    /// e.g. from a filter change, rebind while keeping the current key.
    /// </summary>
    public void SetSource(string select, bool storeRestore, SqlConnect connect)
    {
      _connect = connect;
      _selectQuery = select;

      string where;
      SqlParameter[] par;
      Where.CreateWhereAndParameters(out where, out par);

      select = select.Replace("~WHERE~", where);

      var dt = _connect.GetDataTable(select, par);

      // Rebinding with _start off hides the temporary selection. Example: key 7 selected and the
      // new filter drops row 7: SetSourceDataTable has picked row 0, SetValue can't find 7 and
      // returns to row 0, so the key differs and the event reports row 0; Text is cleared if the
      // list came back empty.
      if (_start)
      {
        int val = CurValue();
        _start = false;
        SetSourceDataTable(dt);
        SetValue(val);
        _start = true;

        if (val != CurValue())
        {
          OnSelectedValueChanged(new EventArgs());
          if (SelectedIndex == -1) Text = "";
        }
      }
      else
      {
        SetSource(dt, storeRestore);
      }

      // Remove-then-add keeps one subscription although each filter change calls this again, and
      // the same goes for Closing; FindForm() is used unchecked, so the list must already be on a
      // form.
      RefreshCombo.RefreshAll -= RefreshComboRefreshAll;
      RefreshCombo.RefreshAll += RefreshComboRefreshAll;
      FindForm().Closing -= MyListBoxClosing;
      FindForm().Closing += MyListBoxClosing;
    }

    /// <summary>
    /// A static event keeps a reference to each subscriber, so without this the list would go on
    /// reloading after its form closes.
    /// </summary>
    private void MyListBoxClosing(object sender, CancelEventArgs e)
    {
      RefreshCombo.RefreshAll -= RefreshComboRefreshAll;
    }

    public void SetSource(Array listCombo, string typeKey, bool storeRestore)
    {
      SetSource(listCombo, typeKey, storeRestore, 0);
    }
    public void SetSource(Array listCombo, string typeKey, bool storeRestore, int defVal)
    {
      _defVal = defVal;

      //  1. демонстрирует простые значения 
      //  2. подразумевает, что ключи идут как симпл-значение,
      //     а рисуется число по первой строчке и текст по второй
      switch (listCombo.Rank)
      {
        // Rank 1 fills Items without a DataSource, so CurValue stays 0 for such lists; other ranks
        // change nothing but still reach Start.
        case 1:
          Items.Clear();
          for (int i = listCombo.GetLowerBound(0); i <= listCombo.GetUpperBound(0); i++)
          {
            Items.Add(listCombo.GetValue(i));
          }
          break;
        // Example: new object[,] { { 1, "A" }, { 2, "B" } } with "System.Int32" gives keys 1 and 2
        // in Column0 and texts "A" and "B" in Column1.
        case 2:
          DataTable dt = ArrayToDataTable(listCombo, typeKey);
          SetSourceDataTable(dt);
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
    /// Display column is visColumn, else the second column, else unchanged for a one-column table;
    /// the key column is keyColumn, else the first.
    /// </summary>
    private void SetSourceDataTable(DataTable data, string keyColumn = "", string visColumn = "")
    {
      if (visColumn != "")
        DisplayMember = data.Columns[visColumn].ColumnName;
      else if (data.Columns.Count > 1)
        DisplayMember = data.Columns[1].ColumnName;

      ValueMember = keyColumn != "" ? data.Columns[keyColumn].ColumnName : data.Columns[0].ColumnName;

      DataSource = data;

      if (Items.Count > 0 & SelectedIndex == -1)
        SelectedIndex = 0;
    }

    /// <summary>
    /// The store file is tmp\Combo\&lt;Parent.Name&gt;_&lt;Name&gt;.xml under the startup folder,
    /// so Parent must be set, and two lists with the same parent and control names share one file.
    /// </summary>
    private void Start(bool storeRestore, SqlConnect connect)
    {
      _connect = connect;
      _start = true;
      // 5 - восстановление из хранилища
      string key = Parent.Name + "_" + Name;
      int val = 0;
      if (storeRestore)
      {
        //хранилище активно
        _mySetting = new MySetting<MyStoreClass>(string.Format("{0}\\tmp\\Combo\\{1}.xml", Application.StartupPath, key));
        _mySetting.Load(NotFoundSetting);
        val = _mySetting.Data.LastKey;
        SetValue(this,val);

        var frm = FindForm();
        if (frm != null) frm.Closing += ListBoxClosing;
      }

      // On a first load the bind ran with _start false and reported nothing; this raise reports
      // the auto-selected row, e.g. key 5 differs from _lastVal 0 and ValueChanged(5) fires. When
      // a nonzero key is restored and SetValue changes the selection, that change raises the event
      // instead.
      if (val == 0 & _lastVal == 0)
        OnSelectedValueChanged(new EventArgs());
    }

    public void SetValue(int val)
    {
      SetValue(this, val);
    }

    /// <summary>
    /// Empty list: nothing. One row: it is selected whatever val is. Several rows: tries val, else
    /// falls back to the index selected before the call; e.g. keys 3, 7, 9 with row 1 selected and
    /// val 4: setting 4 leaves nothing selected, so row 1 is selected again.
    /// </summary>
    public static void SetValue(ListBox list, int val)
    {
      if (list.Items.Count > 0)
      {
        if (list.Items.Count == 1)
        {
          if (list.SelectedIndex == -1)
          {
            list.SelectedIndex = 0;
          }
        }
        else
        {
          int prev = list.SelectedIndex;
          if (list.SelectedIndex == -1)
          {
            list.SelectedValue = val;
            if (list.SelectedIndex != -1) return;
          }
          // Only an int key equals val; with another key type the previous index is kept.
          if (list.SelectedIndex != -1 && Equals(list.SelectedValue, val)) return;
          if (list.SelectedIndex != -1 && !Equals(list.SelectedValue, val)) list.SelectedValue = val;
          if (list.SelectedIndex == -1)
          {
            if (list.Items.Count >= prev - 1) list.SelectedIndex = prev;
            else list.SelectedIndex = list.Items.Count - 1;
          }
        }
      }
    }

    /// <summary>
    /// Plain substring test ignoring case: a search string "Unit" also matches a query mentioning
    /// [UnitPrice].
    /// </summary>
    private void RefreshComboRefreshAll(object sender, RefreshCombo.MyArgs e)
    {
      bool found = false;
      for (int i = 0; i < e.FindStr.Length; i++)
      {
        if (_selectQuery.IndexOf(e.FindStr[i], StringComparison.CurrentCultureIgnoreCase) != -1)
        {
          found = true;
          break;
        }
      }
      if (found) OnRefresh();
    }

    /// <summary>
    /// Reloads with the stored template and the current filter, keeping DisplayMember and
    /// ValueMember; events are held back and raised once at the end, so ValueChanged fires only if
    /// the key now selected differs from _lastVal.
    /// </summary>
    public void OnRefresh()
    {
      if (string.IsNullOrEmpty(_selectQuery)) return;

      _start = false;
      int oldInd = SelectedIndex;

      string where;
      SqlParameter[] par;
      Where.CreateWhereAndParameters(out where, out par);

      // _selectQuery keeps the template, so later filter changes still reach the query.
      string select = _selectQuery.Replace("~WHERE~", where);

      DataSource = _connect.GetDataTable(select, par);

      // Если список не пустой, устанавливается последнее запомненное в _lastVal значение
      if (Items.Count > 0)
      {
        // _lastVal - это значение КЛЮЧА !!! Местами так устанавливаем
        SelectedValue = _lastVal;
        // Если не найдено, устанавливается запомненный индес если он в диапазоне или последняя
        // запись
        if (SelectedIndex == -1)
        {
          // Example: row 4 was selected and the reload returns 3 rows; 4 is out of range, so the
          // last row, index 2, is selected.
          if (Items.Count - 1 >= oldInd & oldInd != -1) SelectedIndex = oldInd;
          else SelectedIndex = Items.Count - 1;
        }
      }
      else
      {
        // Если список пустой, сбрасывается текст
        try
        {
          if (Text != "") Text = "";
        }
        catch (Exception)
        {
          // ignored
        }
      }
      _start = true;
      OnSelectedValueChanged(new EventArgs());
    }

    /// <summary>
    /// Registered only when Start used the store; saves the key selected at close, 0 when none.
    /// </summary>
    private void ListBoxClosing(object sender, CancelEventArgs e)
    {
      _mySetting.Data.LastKey = CurValue();
      _mySetting.Store("");
    }

    /// <summary>
    /// Keeps focus while the list has rows but none selected; an empty list always passes.
    /// </summary>
    public static void MyListBoxValidating(object sender, CancelEventArgs e)
    {
      if (((ListBox)sender).SelectedIndex == -1 && ((ListBox)sender).Items.Count > 0)
      {
        MessageBox.Show("Выберите значение из списка!");
        e.Cancel = true;
      }
    }

    /// <summary>
    /// 0 means no usable key: unbound (as with rank-1 arrays), no ValueMember, nothing selected, or
    /// a key of another type such as string or long.
    /// </summary>
    public int CurValue()
    {
      if (DataSource == null || ValueMember == "" || SelectedValue == null) return 0;
      if (SelectedValue.GetType() == typeof(int)) return (int)SelectedValue;
      return 0;
    }

    /// <summary>
    /// Column 0 gets the type named by typeFirst, a Type.GetType name such as "System.Int32"; the
    /// rest are strings. Rows follow the first dimension, indexed from 0, so the array needs zero
    /// lower bounds.
    /// </summary>
    private DataTable ArrayToDataTable(Array arr, string typeFirst)
    {
      var dt = new DataTable();
      for (int i = 0; i < arr.Rank; i++)
      {
        var column = new DataColumn("Column" + i) { DataType = Type.GetType(i == 0 ? typeFirst : "System.String") };
        dt.Columns.Add(column);
      }
      for (int i = 0; i < arr.GetLength(0); i++)
      {
        DataRow row = dt.NewRow();
        for (int j = 0; j < arr.Rank; j++)
        {
          row[j] = arr.GetValue(i, j);
        }
        dt.Rows.Add(row);
      }
      return dt;
    }

    //------------- EVENT ---------------
    #region Event

    public class MyComboArgs:EventArgs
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
    /// Raised with the new int key, only when it differs from the last one reported.
    /// </summary>
    public event EventHandler<MyComboArgs> ValueChanged;

    protected override void OnDataSourceChanged(EventArgs e)
    {
      base.OnDataSourceChanged(e);
    }
    protected override void OnValueMemberChanged(EventArgs e)
    {
      base.OnValueMemberChanged(e);
    }
    protected override void OnSelectedValueChanged(EventArgs e)
    {
      if (!_start) return;

      var val = CurValue();
      // The base SelectedValueChanged, which AddMenuTableList listens to, also fires only on a key
      // change; moving between two rows whose keys are both non-int raises nothing.
      if (_lastVal != val)
      {
        _lastVal = CurValue();
        MyAddControls.SetValue = _lastVal != 0;
        base.OnSelectedValueChanged(e);
        if (ValueChanged != null) ValueChanged.Invoke(this, new MyComboArgs(val));

        foreach (object o in MyAddControls.Enabled.MyObj)
        {
          Control c = o as Control;
          // Only Control entries are switched here; the menu items AddMenuTableList registers are
          // handled through Enabled.AllEnabled.
          if (c != null) c.Enabled = SelectedIndex != -1;
        }
      }
    }
    #endregion
  }
}
