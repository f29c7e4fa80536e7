/*
 * Offers a reusable text snippet menu for a WinForms TextBox, with snippets stored in the
 * MyZagotovka table and scoped by a kind key. PopUpPrepare rebuilds the whole context menu from
 * the database. It runs at construction, when extra queries are set, whenever a filter control
 * changes, and after every add, edit or delete. Each menu item carries its action and context
 * packed into its Tag by JoinTag. ClickZagotovka unpacks that Tag to insert, edit, delete or add a
 * snippet. Shared snippets are stored with an empty filter; local ones are stored with the filter
 * string built from the current control values.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.IO;
using System.ComponentModel;
using System.Data;

namespace TypeLib
{
	/// <summary>
	/// Attaches the snippet menu, a PageDown shortcut, a tooltip and focus colouring to one TextBox
	/// for its whole lifetime.
	/// </summary>
	public class MyZagotovka
	{
		/// <summary>
		/// Describes an extra snippet source: Sql is run against the connection and the first
		/// column of each row becomes an insertable item, grouped under a submenu titled Caption.
		/// </summary>
		public struct MyAddSql
		{
			public string Sql;
			public string Caption;
		}

		private readonly TextBox _textBox;
		/// <summary>
		/// Appears in every query and insert, so snippets made for one kind never show in a menu
		/// built for another.
		/// </summary>
		private readonly int _keyVid;
		private readonly ContextMenuStrip _popUp;
		private readonly ToolTip _tt;
		private readonly Control[] _addFiltr;
		public event EventHandler<System.EventArgs> ChangeFiltr;
		private MyAddSql[] _addSql;
		private readonly SqlConnect _connect;

		/// <summary>
		/// Separates the five Tag fields. A group name or filter text that contains this character
		/// would shift the fields when ClickZagotovka splits the Tag.
		/// </summary>
		const char Sep = (char)160;

		/// <summary>
		/// Builds the menu right away, so the database is queried during construction. The filter
		/// controls are wired after that first build, so later changes rebuild the menu.
		/// </summary>
		public MyZagotovka(TextBox textBox, int keyVid, Control[] addFiltr, SqlConnect connect)
		{
			_textBox = textBox;
			_keyVid = keyVid;
			_addFiltr = addFiltr;
			_connect = connect;

			_popUp = new ContextMenuStrip {Tag = "root"};
		    _popUp.Opening += PopUpOpening;
			_textBox.ContextMenuStrip = _popUp;
			_textBox.KeyDown += TextBoxKeyDown;

			// At this point _addSql is still null, so only the database catalogues are listed
			// until AddSqlValues is called.
			PopUpPrepare(null, new EventArgs());

			if (addFiltr != null)
				foreach (Control ctrl in addFiltr)
				{
					if (ctrl is TextBox) (ctrl as TextBox).TextChanged += ChangeCtrl;
					if (ctrl is ComboBox | ctrl is MultiColumnComboBox) (ctrl as ComboBox).SelectedValueChanged += ChangeCtrl;
					if (ctrl is DateTimePicker) (ctrl as DateTimePicker).ValueChanged += ChangeCtrl;
					if (ctrl is CheckBox) (ctrl as CheckBox).CheckedChanged += ChangeCtrl;
					if (ctrl is RadioButton) (ctrl as RadioButton).CheckedChanged += ChangeCtrl;
				}

			_tt = new ToolTip();
			_tt.SetToolTip(_textBox, "По нажатию клавиши PageDown \r\n вызывается меню заготовок");
			_textBox.BackColor = System.Drawing.Color.LightYellow;
			_textBox.GotFocus += TextBoxGotFocus;
			_textBox.LostFocus += TextBoxLostFocus;
		}

		private void PopUpOpening(object sender, CancelEventArgs e)
		{
		    // When the executable file name differs from one specific name (compared
		    // case-insensitively), the menu never opens; the helper dialog opens instead.
		    if (new FileInfo(Application.ExecutablePath).Name.ToLower() != "itkafe.exe".ToLower())
		    {
		        e.Cancel = true;
		        
		        OpenHelp(this, new EventArgs());
		    }
		}

		void TextBoxLostFocus(object sender, EventArgs e)
		{
			_textBox.BackColor = System.Drawing.Color.LightYellow;
		}

		void TextBoxGotFocus(object sender, EventArgs e)
		{
			_textBox.BackColor = System.Drawing.Color.GreenYellow;
		}

		public void AddSqlValues(MyAddSql[] sqlAdd)
		{
			// Replaces any earlier set of extra queries and rebuilds the menu at once, which runs
			// each query.
			_addSql = sqlAdd;
			PopUpPrepare(null, new EventArgs());
		}

		private void TextBoxKeyDown(object sender, KeyEventArgs e)
		{
			// KeyData includes modifiers, so the menu opens only for a plain Next key press, not
			// for Shift or Ctrl combinations.
			if (e.KeyData == Keys.Next)
			{
				// Showing the menu this way still raises Opening, so the executable-name check
				// applies here too.
				_popUp.Show(_textBox, _textBox.Width/2, _textBox.Height/2);
			}
		}

		/// <summary>
		/// Produces tag|key|group|global|filtr joined by Sep. For example, ("Add", 0, "+NewGroup+",
		/// true, "") becomes five fields with an empty final field.
		/// </summary>
		string JoinTag(string tag, int key, string group, bool global, string filtr)
		{
			return tag + Sep + key + Sep + group + Sep + global + Sep + filtr;
		}

		void ChangeCtrl(object sender, EventArgs e)
		{
			// Subscribers are told about the change before the menu is rebuilt with the new filter
			// values.
			if (ChangeFiltr != null) ChangeFiltr(this, new System.EventArgs());

			PopUpPrepare(sender, e);
		}

		void PopUpPrepare(object sender, EventArgs e)
		{
            // The old items are discarded each time. Every rebuild queries the database again,
            // about two queries per group per catalogue.
            _popUp.Items.Clear();
		    
            _popUp.Items.Add("Открыть помощника", Properties.Resources.settings, OpenHelp);
            _popUp.Items.Add("-");

            //добавляем общие заготовки из дополнительных sql-ников
			if (_addSql != null)
			{
				for (int i = 0; i < _addSql.Length; i++)
				{
					// Checks placeholders @values1 through @values8. If a query uses a placeholder
					// with no matching control, a message is shown and the rebuild stops, leaving
					// only the helper item and the separator.
					for (int j = 0; j < 8; j++)
						if (_addSql[i].Sql.IndexOf("@values" + (j + 1)) != -1 &
							(_addFiltr == null || _addFiltr.Length< j + 1))
						{
							MessageBox.Show("Неправильное соответствие параметров запроса и элементов управления");
							return ;
						}

					SqlParameter[] param = null;

					if (_addFiltr != null)
					{
						param= new SqlParameter[_addFiltr.Length];
						for (int j = 0; j < _addFiltr.Length; j++)
						{
							// A control value of null is sent to SQL as 0, so the parameter always
							// gets a value.
							object val = JalnetixControls.GetValue(_addFiltr[j], 0) ?? 0;
							param[j] = new SqlParameter("@values" + (j + 1), val);
						}
					}

					// A query that returns no rows adds no submenu at all.
					DataTable dtzag = _connect.GetDataTable(_addSql[i].Sql, param);
					if (dtzag.Rows.Count > 0)
					{
						var subMenu = new ToolStripMenuItem(_addSql[i].Caption, Properties.Resources.folder);
                        _popUp.Items.Add(subMenu);
						for (int j = 0; j < dtzag.Rows.Count; j++)
							subMenu.DropDownItems.Add(new ToolStripMenuItem(dtzag.Rows[j][0].ToString(), null,
							                                                ClickZagotovka){Tag = JoinTag("Insert", 0, "", false, "")});
					}
				}
			}

			//добавляем общие заготовки из БД
			var sharedMenu = new ToolStripMenuItem("Общие заготовки");
			// The shared catalogue sits in its own submenu and ignores the filter; the local
			// catalogue below is added straight to the root menu.
			AddKatalog(sharedMenu, true, "");
            _popUp.Items.Add(sharedMenu);

            _popUp.Items.Add("-");

			// The local part uses the current filter string, so it lists only snippets saved under
			// exactly the same control values.
			AddKatalog(_popUp, false, GetCurrFiltr());
		}

		private void OpenHelp(object sender, EventArgs e)
		{
			var zag = new MyLib.MyZag(_textBox, _keyVid, _addFiltr, _connect);
			zag.ShowDialog();
		}

		/// <summary>
		/// popUp is either the root ContextMenuStrip or a submenu item; each add branches on that
		/// type. global forces an empty filter, matching how shared snippets are stored.
		/// </summary>
		void AddKatalog(object popUp, bool global, string filtr)
		{
			if (global) filtr = "";

			if (popUp is ToolStripMenuItem)
			{
				//добавляем кнопки "Добавить новую""Создать в новую группу"	
				((ToolStripMenuItem) popUp).DropDownItems.Add(new ToolStripMenuItem("Добавить новую", Properties.Resources.list_add,
                                                     ClickZagotovka) { Tag = JoinTag("Add", 0, "", global, filtr) });
				((ToolStripMenuItem)popUp).DropDownItems.Add(new ToolStripMenuItem("Создать в новую группу", Properties.Resources.add_dir, ClickZagotovka) { Tag = JoinTag("Add", 0, "+NewGroup+", global, filtr) });
			}
			else
			{//добавляем кнопки "Добавить новую""Создать в новую группу"	
				((ContextMenuStrip)popUp).Items.Add(new ToolStripMenuItem("Добавить новую", Properties.Resources.list_add,
												 ClickZagotovka) { Tag = JoinTag("Add", 0, "", global, filtr) });
				((ContextMenuStrip)popUp).Items.Add(new ToolStripMenuItem("Создать в новую группу", Properties.Resources.add_dir, ClickZagotovka) { Tag = JoinTag("Add", 0, "+NewGroup+", global, filtr) });
			}

			SqlParameter[] param = new SqlParameter[2];
			param[0] = new SqlParameter("@ForAll", global);
			param[1] = new SqlParameter("@Filtr", filtr);

			// Non-empty group names become folders in alphabetical order; each folder gets its own
			// add item and its own snippet query.
			DataTable dtGroup =
				_connect.GetDataTable("SELECT DISTINCT ZagGroup FROM MyZagotovka WHERE ZagGroup <> '' AND ForAll = @ForAll "+
				"AND KeyVid = " + _keyVid + " AND @Filtr = Filtr ORDER BY ZagGroup", param);

			if (dtGroup.Rows.Count > 0)
			{
				//добавляем разделитель
				if (popUp is ToolStripMenuItem)
					((ToolStripMenuItem)popUp).DropDownItems.Add("-");
				else
					((ContextMenuStrip)popUp).Items.Add("-");
					
				for (int i = 0; i < dtGroup.Rows.Count; i++)
				{
					var gr = new ToolStripMenuItem((string) dtGroup.Rows[i]["ZagGroup"], Properties.Resources.folder);
					if (popUp is ToolStripMenuItem) ((ToolStripMenuItem) popUp).DropDownItems.Add(gr);
					else ((ContextMenuStrip) popUp).Items.Add(gr);

					param = new SqlParameter[3];
					param[0] = new SqlParameter("@ForAll", global);
					param[1] = new SqlParameter("@Filtr", filtr);
					param[2] = new SqlParameter("@Group", dtGroup.Rows[i]["ZagGroup"]);

					DataTable dt =
						_connect.GetDataTable(
							"Select * From MyZagotovka Where KeyVid = " + _keyVid +
							" AND ZagGroup = @Group AND ForAll = @ForAll AND @Filtr = Filtr Order By ZagText", param);

					//добавленяем кнопки "Добавить новую"
					gr.DropDownItems.Add(new ToolStripMenuItem("Добавить новую", Properties.Resources.list_add,
															   ClickZagotovka) { Tag = JoinTag("Add", 0, (string)dtGroup.Rows[i]["ZagGroup"], global, filtr) });
					//разделитель
					gr.DropDownItems.Add("-");
					
					for (int j = 0; j < dt.Rows.Count; j++)
						gr.DropDownItems.Add(NewZagotovka((int) dt.Rows[j]["KeyMyZag"], (string) dt.Rows[j]["ZagText"],
						                                  (string) dtGroup.Rows[i]["ZagGroup"], global, filtr));
				}
			}

			//заготовки без группы
			param = new SqlParameter[3];
			param[0] = new SqlParameter("@ForAll", global);
			param[1] = new SqlParameter("@Filtr", filtr);
			param[2] = new SqlParameter("@Group", "");

			// This query can return at most one row, the empty group, so the loop below runs zero
			// times or once.
			dtGroup = _connect.GetDataTable("SELECT DISTINCT ZagGroup FROM MyZagotovka "+
				"WHERE ZagGroup = @Group AND ForAll = @ForAll AND KeyVid = " + _keyVid +
				" AND @Filtr = Filtr ORDER BY ZagGroup", param);

			if (dtGroup.Rows.Count > 0)
			{
				if (popUp is ToolStripMenuItem)
					((ToolStripMenuItem)popUp).DropDownItems.Add("-");
				else
					((ContextMenuStrip)popUp).Items.Add("-");
					
				for (int i = 0; i < dtGroup.Rows.Count; i++)
				{
					param = new SqlParameter[3];
					param[0] = new SqlParameter("@ForAll", global);
					param[1] = new SqlParameter("@Filtr", filtr);
					param[2] = new SqlParameter("@Group", "");

					DataTable dt =
						_connect.GetDataTable("Select * From MyZagotovka Where KeyVid = " + _keyVid +
                        " AND ZagGroup = @Group AND ForAll = @ForAll AND @Filtr = Filtr Order By ZagText", param);

					// Ungrouped snippets go straight into popUp after the folders, sorted by text.
					for (int j = 0; j < dt.Rows.Count; j++)
						if (popUp is ToolStripMenuItem)
							((ToolStripMenuItem) popUp).DropDownItems.Add(NewZagotovka((int) dt.Rows[j]["KeyMyZag"],
							                                                           (string) dt.Rows[j]["ZagText"], "", global, filtr));
						else
							((ContextMenuStrip)popUp).Items.Add((NewZagotovka((int)dt.Rows[j]["KeyMyZag"],
							                                                  (string) dt.Rows[j]["ZagText"], "", global, filtr)));
				}
			}
		}

		/// <summary>
		/// Clicking the item itself inserts the snippet, as its Insert child does. The Edit and
		/// Delete children carry the same key.
		/// </summary>
		ToolStripMenuItem NewZagotovka(int key, string text, string group, bool global, string filtr)
		{
			var main = new ToolStripMenuItem(text, Properties.Resources.kedit, ClickZagotovka) {Tag = JoinTag("Insert", key, group, global, filtr)};
            main.DropDownItems.Add(new ToolStripMenuItem("Вставить", Properties.Resources.kedit, ClickZagotovka) { Tag = JoinTag("Insert", key, group, global, filtr) });
			main.DropDownItems.Add("-");
			main.DropDownItems.Add(new ToolStripMenuItem("Редактировать", Properties.Resources.edit, ClickZagotovka) { Tag = JoinTag("Edit", key, group, global, filtr) });
			main.DropDownItems.Add(new ToolStripMenuItem("Удалить", Properties.Resources.deletered, ClickZagotovka) { Tag = JoinTag("Delete", key, group, global, filtr)});
			return main;
		}

		void ClickZagotovka(object sender, EventArgs e)
		{
			var senderControl = (ToolStripMenuItem) sender;
			string str = (string) (senderControl).Tag;

			// Expects exactly the five fields written by JoinTag, in the same order.
			var sp = str.Split(Sep);
			bool global;

			string tag = sp[0];
			string text = senderControl.Text;
			// Key 0 marks items with no stored snippet: add items and items from the extra
			// queries.
			int key = Convert.ToInt32(sp[1]);
			string group = sp[2];
			global = Convert.ToBoolean(sp[3]);
			string filtr = sp[4];

			// For a stored snippet, the text is reloaded from the table, so an insert uses the
			// saved text rather than the menu caption.
			if (key != 0) text = _connect.GetScalarStr("Select ZagText From MyZagotovka Where KeyMyZag = " + key);

			string newText;

			//вставить
			if (tag.IndexOf("Insert") != -1)
			{
				// Replaces the current selection with the snippet. For example, with Text "abcd",
				// start 1 and length 2, the result is "a" + text + "d".
				string before = _textBox.Text.Substring(0, _textBox.SelectionStart);
				string after = _textBox.Text.Substring(_textBox.SelectionStart + _textBox.SelectionLength);
				_textBox.Text = before + text + after;

				_textBox.Focus();
				// Puts the caret right after the inserted text, with nothing selected.
				_textBox.SelectionStart = (before + text).Length;
				_textBox.SelectionLength = 0;
			}

			//удалитть
			else if (tag.IndexOf("Delete") != -1)
			{
				if (MessageBox.Show("Вы действительно хотите удалить данную заготовку?",
				                    "Внимание !!!", System.Windows.Forms.MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					_connect.RunSql("DELETE FROM MyZagotovka WHERE KeyMyZag = " + key);
					// Rebuilds the menu only after a confirmed delete; choosing No leaves the menu
					// untouched.
					PopUpPrepare(null, new EventArgs());
				}
			}
			//редактировать
			else if (tag.IndexOf("Edit") != -1)
			{
                // Starts the editor from the stored text, and the update is written only when the
                // dialog returns OK.
                var texte = _connect.GetScalarStr("Select ZagText From MyZagotovka Where KeyMyZag = " + key);
			    if (MyInput.InputBox("Редактирование", "Отредактируйте текст заготовки",
			                         ref texte) == DialogResult.OK)
			    {
			        var param = new SqlParameter("@text", texte);
			        _connect.RunSql("UPDATE MyZagotovka SET ZagText = @text WHERE KeyMyZag = " + key, new[] {param});
			        PopUpPrepare(null, new EventArgs());
			    }
			    
			} //добавить
			else
			{
				// Pre-fills the new snippet with the selected text, or with the whole text when
				// nothing is selected.
				newText = _textBox.SelectionLength == 0 ? _textBox.Text : _textBox.SelectedText;

				if (tag.IndexOf("Add") != -1)
				{
					// This marker comes from a create-in-new-group item. The user names the group,
					// and cancelling stops the add.
					if (@group == "+NewGroup+")
					{
						@group = "Новая группа";
						if (MyInput.InputBox("Внимание !!!",
						                     "Введите наименование новой группы", ref @group) != DialogResult.OK)
							return;
					}

					if (MyInput.InputBox("Добавление заготовки", "Введите текст новой заготовки",
					                     ref newText) == DialogResult.OK)
					{
						// Nothing is saved for empty text, though a new group name that was typed
						// is then dropped too.
						if (newText != "")
						{
							var param = new SqlParameter[4];
							param[0] = new SqlParameter("@text", newText);
							param[1] = new SqlParameter("@group", group);
							param[2] = new SqlParameter("@global", global);
							param[3] = new SqlParameter("@Filtr", filtr);

							_connect.RunSql(
								"INSERT INTO MyZagotovka ( KeyVid , ZagText , ZagGroup , ForAll , Filtr ) VALUES  ( " +
								_keyVid + " , @text, @group, @global, @Filtr )", param);
							PopUpPrepare(null, new EventArgs());
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds "Name1 = v1 And Name2 = v2" from the filter controls in array order, passing "[]"
		/// to JalnetixControls.GetValue. This string is both saved with local snippets and used to
		/// match them. With no controls it is empty, the same value shared snippets use.
		/// </summary>
		private string GetCurrFiltr()
		{
			string str = "";
			if (_addFiltr != null)
				for (int i = 0; i < _addFiltr.Length; i++)
					str += (str == "" ? "" : " And ") + _addFiltr[i].Name + " = " + JalnetixControls.GetValue(_addFiltr[i], "[]");

			return str;
		}

		//возвращает true - если добавили
		public static bool Add(string newText, int keyVid, string zagGroup, bool forAll, string filtr, SqlConnect connect)
		{
			string text = newText;

			if (MyInput.InputBox("Добавление заготовки", "Откорректируйте текст заготовки", ref text) == DialogResult.OK)
			{
				var param = new SqlParameter[5];
				param[0] = new SqlParameter("@KeyVid", keyVid);
				param[1] = new SqlParameter("@ZagText", text);
				param[2] = new SqlParameter("@ZagGroup", zagGroup);
				param[3] = new SqlParameter("@ForAll", forAll);
				param[4] = new SqlParameter("@Filtr", filtr);

				return connect.RunSql(
					"Insert Into MyZagotovka (KeyVid, ZagText, ZagGroup, ForAll, Filtr) Values (@KeyVid, @ZagText, @ZagGroup, @ForAll, @Filtr); Select IDENT_CURRENT('MyZagotovka')",
				    param);
			}
			else return false;
		}
	}
}
