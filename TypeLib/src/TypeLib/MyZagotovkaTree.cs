/*
 * Builds and maintains a WinForms tree of stored text phrases from the MyZagotovka table and lets
 * the user insert, add, edit, delete and regroup them. Rows are scoped by a fixed KeyVid, a
 * shared-for-all flag and a filter string made from the values of optional filter controls.
 * PopUpPrepare rebuilds the whole tree: rows from optional extra queries first, then a shared root
 * of global phrases, then the current filter's phrases at top level. Every actionable node and
 * menu item carries a Sep-joined tag of action, key, group, global flag and filter, which the
 * click handlers split to decide what to do. Phrase nodes are named "Z" plus their key and group
 * nodes "G" plus their first phrase's key, so FindNode can relocate them after an edit or a
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace TypeLib
{
    public class MyZagotovkaTree
    {
        /// <summary>
        /// Raised whenever a hooked filter control changes, just before the tree is rebuilt for the
        /// new filter; it carries plain EventArgs.
        /// </summary>
        public event EventHandler<EventArgs> ChangeFiltr;

        public class MyZagotovkaArgs : EventArgs
        {
            private readonly string _text;
            public MyZagotovkaArgs(string text)
            {
                _text = text;
            }
        }

        /// <summary>
        /// Main text box. It receives context-menu Insert text and extra-query rows, and it
        /// supplies the default text for a new phrase. Its colour tracks focus.
        /// </summary>
        private readonly TextBox _textBox;
        /// <summary>
        /// Second text box. Double-clicking a phrase inserts into it at the caret, and the store
        /// button writes its text over the selected phrase.
        /// </summary>
        private readonly TextBox _textBoxZagat;
        /// <summary>
        /// Scope key concatenated into every query on MyZagotovka: only rows with this KeyVid are
        /// shown or renamed, and new phrases are stored with it.
        /// </summary>
        private readonly int _keyVid;
        private readonly TreeView _treeView;
        private readonly ToolTip _tt;
        private readonly ImageList _image;
        private Button _btnStore;
        private readonly SqlConnect _connect;
        private readonly Control[] _addFiltr;
        /// <summary>
        /// Extra queries whose first column becomes insertable rows under a caption; null until
        /// AddSqlValues is called.
        /// </summary>
        private MyAddSql[] _addSql;

        //==========================================
        //параметры из запроса сортировки
        public struct MyAddSql
        {
            public string Sql;
            /// <summary>
            /// Heading node text; the heading is left out when the query returns no rows.
            /// </summary>
            public string Caption;
        }
        //==========================================

        private const char Sep = (char)160;

        /// <summary>
        /// Builds the image list in the index order the nodes rely on (0 add entry, 1 new group, 2
        /// phrase, 3 folder). It fills the tree once and only then hooks the filter controls, so
        /// construction itself never raises ChangeFiltr.
        /// </summary>
        public MyZagotovkaTree(TextBox textBox, int keyVid, Control[] addFiltr, TreeView treeView, TextBox textBoxZagat, SqlConnect connect)
        {
            _connect = connect;
            _textBox = textBox;
            _keyVid = keyVid;
            _addFiltr = addFiltr;
            _treeView = treeView;
            _textBoxZagat = textBoxZagat;

            _image = new ImageList();
            _image.Images.Add(Properties.Resources.list_add);
            _image.Images.Add(Properties.Resources.add_dir);
            _image.Images.Add(Properties.Resources.kedit);
            _image.Images.Add(Properties.Resources.folder);
            _treeView.ImageList = _image;

            // First build: _addSql is still null here, so only stored phrases appear.
            PopUpPrepare(null, new EventArgs());
            if (addFiltr != null)
            {
                // Each supported control kind is hooked on its own change event. Other kinds still
                // feed the filter string and parameters but do not trigger a rebuild.
                foreach (Control t in addFiltr)
                {
                    if (t is TextBox) (t as TextBox).TextChanged += ChangeCtrl;
                    if (t is ComboBox | t is MultiColumnComboBox) (t as ComboBox).SelectedValueChanged += ChangeCtrl;
                    if (t is DateTimePicker) (t as DateTimePicker).ValueChanged += ChangeCtrl;
                    if (t is CheckBox) (t as CheckBox).CheckedChanged += ChangeCtrl;
                    if (t is RadioButton) (t as RadioButton).CheckedChanged += ChangeCtrl;
                }
            }
            _tt = new ToolTip();
            _tt.SetToolTip(_textBox, "По нажатию клавиши PageDown \r\n вызывается меню заготовок");
            _textBox.BackColor = Color.LightYellow;
            _textBox.GotFocus += TextBoxGotFocus;
            _textBox.LostFocus += TextBoxLostFocus;
            _treeView.NodeMouseDoubleClick += _treeView_MouseDoubleClick;
            _treeView.NodeMouseClick += _treeView_NodeMouseClick;
            // Keeps the selected node highlighted while focus is in a text box, since Store and
            // Add act on the selection.
            _treeView.HideSelection = false;
        }

        /// <summary>
        /// The button starts disabled and is enabled only by a single click on a real phrase node.
        /// </summary>
        public void SetButtonStore(Button btn)
        {
            _btnStore = btn;
            _btnStore.Enabled = false;
            _btnStore.Click += _btnStore_Click;
        }

        private void _btnStore_Click(object sender, EventArgs e)
        {
            TreeNode tn = _treeView.SelectedNode;
            // A rebuilt tree has no selection
            if (tn == null || tn.Tag == null) return;
            string tag = (string)tn.Tag;
            string[] tags = tag.Split(Sep);
            // The keyboard can move the selection off the phrase clicked, onto a group or an entry
            if (tags[0] != "InIsert") return;
            int key = Convert.ToInt32(tags[1]);

            SqlParameter par = new SqlParameter("@text", _textBoxZagat.Text);
            // On success only the node caption changes. The tree is not rebuilt, so the order by
            // text may be stale until the next rebuild.
            if (_connect.RunSql("UPDATE MyZagotovka SET ZagText = @text WHERE KeyMyZag = " + key, par))
            {
                _treeView.SelectedNode.Text = _textBoxZagat.Text;
            }
        }

        /// <summary>
        /// Clicking a node without a tag, such as a caption node or the shared root, leaves the
        /// button as it was. Any parse failure is swallowed.
        /// </summary>
        private void _treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                TreeNode tn = e.Node;
                if (tn.Tag == null) return;
                string tag = (string)tn.Tag;
                string[] tags = tag.Split(Sep);
                int key = Convert.ToInt32(tags[1]);

                // Saving is possible only for a real phrase. "Add" entries and rows from the extra
                // queries have key 0; a group node borrows its first phrase's key, so its action
                // tells it apart.
                if (key != 0 & tags[0] == "InIsert")
                {
                    if (_btnStore != null) _btnStore.Enabled = true;
                }
                else
                {
                    if (_btnStore != null) _btnStore.Enabled = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Double-click either inserts a phrase into the second box or hands the node to
        /// ClickZagotovka. There, by tag, a group opens rename, an add entry adds a phrase, and an
        /// extra-query row is inserted into the main box. Exceptions are swallowed, including when
        /// no node is selected.
        /// </summary>
        private void _treeView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                TreeNode tn = _treeView.SelectedNode;
                if (tn.Tag == null) return;
                string tag = (string)tn.Tag;
                string[] tags = tag.Split(Sep);
                int key = Convert.ToInt32(tags[1]);

                // A group node carries its first phrase's key but is handled by its own action
                if (key != 0 & tags[0] == "InIsert")
                {
                    string zag = _connect.GetScalarStr("Select ZagText From MyZagotovka Where KeyMyZag = " + key, null, "");
                    // Replaces the current selection with the phrase. Example: text "abcdef" with
                    // SelectionStart 2 and SelectionLength 2, phrase "XY": before "ab", after
                    // "ef", result "abXYef", caret at 4.
                    string before = _textBoxZagat.Text.Substring(0, _textBoxZagat.SelectionStart);
                    string after = _textBoxZagat.Text.Substring(_textBoxZagat.SelectionStart + _textBoxZagat.SelectionLength);
                    _textBoxZagat.Text = before + zag + after;
                    _textBoxZagat.Focus();
                    _textBoxZagat.SelectionStart = (before + zag).Length;
                    _textBoxZagat.SelectionLength = 0;
                }
                else ClickZagotovka(_treeView.SelectedNode, new EventArgs());
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Light yellow marks the main box while it is unfocused; TextBoxGotFocus switches it to
        /// green-yellow.
        /// </summary>
        void TextBoxLostFocus(object sender, EventArgs e)
        {
            _textBox.BackColor = Color.LightYellow;
        }

        void TextBoxGotFocus(object sender, EventArgs e)
        {
            _textBox.BackColor = Color.GreenYellow;
        }

        //==================================================
        //установить параметры
        public void AddSqlValues(MyAddSql[] sqlAdd)
        {
            // Replaces any previous set of extra queries (null clears them) and rebuilds at once
            // so their rows appear.
            _addSql = sqlAdd;
            PopUpPrepare(null, new EventArgs());
        }

        /// <summary>
        /// Joins the five tag fields with Sep, char 160, so ordinary spaces inside the filter
        /// string survive the split. No field may itself contain Sep, or the later fields shift.
        /// Example: JoinTag("Add", 0, "", true, "") splits back into Add, 0, empty, True, empty. A
        /// bool prints as True or False, which Convert.ToBoolean reads back.
        /// </summary>
        private string JoinTag(string tag, int key, string group, bool global, string filtr)
        {
            return tag + Sep + key + Sep + group + Sep + global + Sep + filtr;
        }

        /// <summary>
        /// Raises ChangeFiltr first, then rebuilds with the new control values.
        /// </summary>
        private void ChangeCtrl(object sender, EventArgs e)
        {
            if (ChangeFiltr != null) ChangeFiltr(this, new EventArgs());
            PopUpPrepare(sender, e);
        }
        //==================================================
        //считать данные
        private void PopUpPrepare(object sender, EventArgs e)
        {
            // Full rebuild: every node, and so every selection and expansion, is discarded.
            _treeView.Nodes.Clear();


            //дополнительные параметры запроса сортировки
            //=============================================
            if (_addSql != null)
            {
                for (int j = 0; j < _addSql.Length; j++)
                {
                    // Checks @values1 to @values8. If the query names @valuesN but fewer than N
                    // controls exist, the rebuild stops with a message. The tree then keeps only
                    // the caption groups already added. Example: a query using @values3 with two
                    // controls aborts.
                    for (int i = 0; i < 8; i++)
                    {
                        if (_addSql[j].Sql.IndexOf("@values" + (i + 1)) != -1 && (_addFiltr == null || _addFiltr.Length < i + 1))
                        {
                            MessageBox.Show("Неправильное соответствие параметров запроса и элементов управления");
                            return;
                        }
                    }
                    SqlParameter[] param = null;

                    // Every control becomes a parameter in order, whether the query uses it or
                    // not, and a null value becomes 0. With no controls, param stays null.
                    if (_addFiltr != null)
                    {
                        param = new SqlParameter[_addFiltr.Length];

                        for (int i = 0; i < _addFiltr.Length; i++)
                        {
                            object zn = JalnetixControls.GetValue(_addFiltr[i], 0) ?? 0;
                            param[i] = new SqlParameter("@values" + (i + 1), zn);
                        }
                    }
                    DataTable tbl = _connect.GetDataTable(_addSql[j].Sql, param);
                    if (tbl.Rows.Count > 0)
                    {
                        TreeNode captionNode = new TreeNode(_addSql[j].Caption);
                        _treeView.Nodes.Add(captionNode);
                        for (int i = 0; i < tbl.Rows.Count; i++)
                        {
                            // Tagged Insert with key 0, so ClickZagotovka inserts the node's own
                            // text instead of reading the table.
                            captionNode.Nodes.Add(new TreeNode(tbl.Rows[i][0].ToString()) { Tag = JoinTag("Insert", 0, "", false, "") });
                        }
                    }
                }
            }
            //==========================================
            TreeNode sharedRoot = new TreeNode("Общие заготовки", 3, 3);

            // Global phrases ignore the filter and sit under the shared root; the current filter's
            // phrases follow at top level.
            AddKatalog(sharedRoot, true, "");

            _treeView.Nodes.Add(sharedRoot);

            AddKatalog(_treeView, false, GetCurrFiltr());
        }


        //каталоги
        private void AddKatalog(object parent, bool global, string filtr)
        {
            // parent is either the TreeView (filtered phrases) or the shared root node. Global
            // phrases are always stored and queried with an empty filter, whatever the controls
            // show.
            if (global) filtr = "";

            // Lists the distinct non-empty groups in this scope. The filter must equal the stored
            // Filtr exactly.
            SqlParameter[] groupsParams = { new SqlParameter("@ForAll", global), new SqlParameter("@Filtr", filtr) };
            DataTable tblGroup = _connect.GetDataTable("SELECT DISTINCT ZagGroup FROM MyZagotovka WHERE ZagGroup <> '' AND ForAll = @ForAll AND KeyVid = " + _keyVid + " AND @Filtr = Filtr ORDER BY ZagGroup", groupsParams);

            if (tblGroup.Rows.Count > 0)
            {
                for (int i = 0; i < tblGroup.Rows.Count; i++)
                {
                    SqlParameter[] firstKeyParams = { new SqlParameter("@ForAll", global), new SqlParameter("@Filtr", filtr), new SqlParameter("@Group", tblGroup.Rows[i]["ZagGroup"]) };
                    // The group's key is its first phrase by text. It names the group node and
                    // lets Rename read the group's scope back from that row.
                    int key = _connect.GetScalarInt("Select Top 1 KeyMyZag From MyZagotovka Where KeyVid = " + _keyVid + " AND ZagGroup = @Group AND ForAll = @ForAll AND @Filtr = Filtr Order By ZagText", firstKeyParams);

                    TreeNode node = NewGroup(key, (string)tblGroup.Rows[i]["ZagGroup"], (string)tblGroup.Rows[i]["ZagGroup"], global, filtr);

                    if (parent is TreeView)
                        (parent as TreeView).Nodes.Add(node);
                    else
                        (parent as TreeNode).Nodes.Add(node);

                    SqlParameter[] phrasesParams = { new SqlParameter("@ForAll", global), new SqlParameter("@Filtr", filtr), new SqlParameter("@Group", tblGroup.Rows[i]["ZagGroup"]) };
                    DataTable tblZag = _connect.GetDataTable("Select * From MyZagotovka Where KeyVid = " + _keyVid + " AND ZagGroup = @Group AND ForAll = @ForAll AND @Filtr = Filtr Order By ZagText", phrasesParams);
                    //insert
                    node.Nodes.Add(new TreeNode("Добавить новую", 0, 0) { Tag = JoinTag("Add", 0, (string)tblGroup.Rows[i]["ZagGroup"], global, filtr) });

                    // Each group gets its own add entry first, then its phrases in text order.
                    for (int j = 0; j < tblZag.Rows.Count; j++)
                    {
                        node.Nodes.Add(NewZagotovka((int)tblZag.Rows[j]["KeyMyZag"], (string)tblZag.Rows[j]["ZagText"], (string)tblGroup.Rows[i]["ZagGroup"], global, filtr));
                    }
                }
            }

            // After the groups come this level's two add entries. An empty group means ungrouped,
            // and "+NewGroup+" makes ClickZagotovka ask for a group name first.
            if (parent is TreeView)
            {
                (parent as TreeView).Nodes.Add(new TreeNode("Добавить новую", 0, 0) { Tag = JoinTag("Add", 0, "", global, filtr) });
                (parent as TreeView).Nodes.Add(new TreeNode("Создать в новую группу", 1, 1) { Tag = JoinTag("Add", 0, "+NewGroup+", global, filtr) });
            }
            else
            {
                (parent as TreeNode).Nodes.Add(new TreeNode("Добавить новую", 0, 0) { Tag = JoinTag("Add", 0, "", global, filtr) });
                (parent as TreeNode).Nodes.Add(new TreeNode("Создать в новую группу", 1, 1) { Tag = JoinTag("Add", 0, "+NewGroup+", global, filtr) });
            }

            SqlParameter[] looseGroupParams = { new SqlParameter("@ForAll", global), new SqlParameter("@Filtr", filtr), new SqlParameter("@Group", "") };
            // Ungrouped phrases. DISTINCT with ZagGroup = '' yields at most one row, so the loop
            // below loads them at most once and places them at this level after the add entries.
            tblGroup = _connect.GetDataTable("SELECT DISTINCT ZagGroup FROM MyZagotovka WHERE ZagGroup = @Group AND ForAll = @ForAll AND KeyVid = " + _keyVid + " AND @Filtr = Filtr ORDER BY ZagGroup", looseGroupParams);

            if (tblGroup.Rows.Count > 0)
            {
                for (int i = 0; i < tblGroup.Rows.Count; i++)
                {
                    SqlParameter[] phrasesParams = { new SqlParameter("@ForAll", global), new SqlParameter("@Filtr", filtr), new SqlParameter("@Group", "") };
                    DataTable tblZag = _connect.GetDataTable("Select * From MyZagotovka Where KeyVid = " + _keyVid + " AND ZagGroup = @Group AND ForAll = @ForAll AND @Filtr = Filtr Order By ZagText", phrasesParams);

                    for (int j = 0; j < tblZag.Rows.Count; j++)
                    {
                        if (parent is TreeView)
                            (parent as TreeView).Nodes.Add(NewZagotovka((int)tblZag.Rows[j]["KeyMyZag"], (string)tblZag.Rows[j]["ZagText"], "", global, filtr));
                        else
                            (parent as TreeNode).Nodes.Add(NewZagotovka((int)tblZag.Rows[j]["KeyMyZag"], (string)tblZag.Rows[j]["ZagText"], "", global, filtr));
                    }
                }
            }
        }

        //создание заготовки
        private TreeNode NewZagotovka(int key, string text, string group, bool global, string filtr)
        {
            // The InIsert tag contains no "Insert" substring, so a double-click handles the phrase
            // itself instead of ClickZagotovka. Its menu items carry Insert, Edit and Delete tags
            // with the same key.
            TreeNode node = new TreeNode(text, 2, 2) { Tag = JoinTag("InIsert", key, group, global, filtr), Name = "Z" + key };
            ContextMenuStrip mySubMenu = new ContextMenuStrip();
            mySubMenu.Items.Add(new ToolStripMenuItem("Вставить", Properties.Resources.kedit, ClickZagotovka) { Tag = JoinTag("Insert", key, group, global, filtr) });
            mySubMenu.Items.Add("-");
            mySubMenu.Items.Add(new ToolStripMenuItem("Редактировать", Properties.Resources.edit, ClickZagotovka) { Tag = JoinTag("Edit", key, group, global, filtr) });
            mySubMenu.Items.Add(new ToolStripMenuItem("Удалить", Properties.Resources.deletered, ClickZagotovka) { Tag = JoinTag("Delete", key, group, global, filtr) });
            node.ContextMenuStrip = mySubMenu;
            return node;
        }

        //создание группы
        private TreeNode NewGroup(int keyUp, string text, string group, bool global, string filtr)
        {
            // Image 3 is the folder. Both the node and its only menu item use the Rename tag, so a
            // double-click and the menu both open the rename dialog.
            TreeNode node = new TreeNode(text, 3, 3) { Tag = JoinTag("Rename", keyUp, group, global, filtr), Name = "G" + keyUp };
            ContextMenuStrip mySubMenu = new ContextMenuStrip();
            mySubMenu.Items.Add(new ToolStripMenuItem("Редактировать", Properties.Resources.edit, ClickZagotovka) { Tag = JoinTag("Rename", keyUp, group, global, filtr) });
            node.ContextMenuStrip = mySubMenu;
            return node;
        }

        /// <summary>
        /// Same replace-selection logic as the double-click, but on the main text box; the caret
        /// ends just after the inserted text.
        /// </summary>
        public void InsertText(string text)
        {
            string before = _textBox.Text.Substring(0, _textBox.SelectionStart);
            string after = _textBox.Text.Substring(_textBox.SelectionStart + _textBox.SelectionLength);
            _textBox.Text = before + text + after;
            _textBox.Focus();
            _textBox.SelectionStart = (before + text).Length;
            _textBox.SelectionLength = 0;
        }

        //работа с заготовкой
        private void ClickZagotovka(object sender, EventArgs e)
        {
            // Captured before any rebuild so a renamed group is re-expanded only if the node
            // selected at click time was expanded.
            bool expand = false;
            if (_treeView.SelectedNode != null) expand = _treeView.SelectedNode.IsExpanded;

            string tag = "";
            string text = "";
            // The sender is a node from a double-click or an item from a context menu. Either one
            // carries the tag; the text is the node caption or the menu caption.
            if (sender.GetType() == typeof(TreeNode))
            {
                TreeNode tn = (TreeNode)sender;
                tag = (string)tn.Tag;
                text = tn.Text;
            }
            if (sender.GetType() == typeof(ToolStripMenuItem))
            {
                ToolStripMenuItem tsm = (ToolStripMenuItem)sender;
                tag = (string)tsm.Tag;
                text = tsm.Text;
            }

            string[] tags = tag.Split(Sep);
            string func = tags[0];
            int key = Convert.ToInt32(tags[1]);
            string group = tags[2];
            bool global = Convert.ToBoolean(tags[3]);
            string filtr = tags[4];

            // A nonzero key re-reads the phrase text from the table, replacing a menu caption. Key
            // 0 keeps the node text (extra-query rows and add entries).
            if (key != 0) text = _connect.GetScalarStr("Select ZagText From MyZagotovka Where KeyMyZag = " + key, null, "");

            // Actions are matched by substring in this order; InIsert matches none of them and
            // also fails the Add check below.
            if (func.IndexOf("Insert") != -1)
            {
                InsertText(text);
            }
            else if (func.IndexOf("Delete") != -1)
            {
                if (MessageBox.Show("Вы действительно хотите удалить данную заготовку?", "Внимание !!!", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    _connect.RunSql("DELETE FROM MyZagotovka WHERE KeyMyZag = " + key);

                    try
                    {
                        // Only the phrase's node is removed (the menu's node, which need not be the
                        // selected one). The tree is not reloaded, so a group whose last phrase is
                        // deleted stays until the next rebuild.
                        TreeNode node = FindNode("Z" + key, _treeView);
                        if (node.Parent == null) _treeView.Nodes.Remove(node);
                        else node.Parent.Nodes.Remove(node);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            else if (func.IndexOf("Edit") != -1)
            {
                // The dialog starts from the stored text, not from the node caption.
                string newZag = _connect.GetScalarStr("Select ZagText From MyZagotovka Where KeyMyZag = " + key, null, "");
                if (MyInput.InputBox("Редактирование", "Отредактируйте текст заготовки", ref newZag) == DialogResult.OK)
                {
                    SqlParameter param = new SqlParameter("@text", newZag);
                    if (_connect.RunSql("UPDATE MyZagotovka SET ZagText = @text WHERE KeyMyZag = " + key, param))
                    {
                        // The phrase's node, not the selected one: a context menu leaves the selection
                        FindNode("Z" + key, _treeView).Text = newZag;
                    }
                }
            }
            else if (func.IndexOf("Rename") != -1)
            {
                // Reads the group's scope from the phrase whose key the group node carries. Every
                // row sharing that group, ForAll, Filtr and KeyVid is renamed together.
                DataTable tbl = _connect.GetDataTable("Select ZagGroup, ForAll, Filtr, KeyVid From MyZagotovka Where KeyMyZag = " + key);
                string newZag = tbl.Rows[0]["ZagGroup"].ToString();
                if (MyInput.InputBox("Редактирование", "Отредактируйте текст группы", ref newZag) == DialogResult.OK)
                {
                    try
                    {
                        SqlParameter[] param = { new SqlParameter("@ForAll", (bool)tbl.Rows[0]["ForAll"]), new SqlParameter("@Filtr", tbl.Rows[0]["Filtr"].ToString()), new SqlParameter("@Group", tbl.Rows[0]["ZagGroup"].ToString()), new SqlParameter("@KeyVid", (int)tbl.Rows[0]["KeyVid"]), new SqlParameter("@newGroup", newZag) };
                        if (_connect.RunSql("UPDATE MyZagotovka SET ZagGroup = @newGroup WHERE KeyVid = @KeyVid AND ZagGroup = @Group AND ForAll = @ForAll AND @Filtr = Filtr", param))
                        {
                            // Rebuild, because the group can move in sort order or merge into an
                            // existing group of the same name. Its node then carries the key of
                            // the new first phrase, which the next query finds.
                            PopUpPrepare(null, new EventArgs());

                            //нахождение и раскрытие группы
                            param = new[] { new SqlParameter("@ForAll", global), new SqlParameter("@Filtr", filtr), new SqlParameter("@Group", newZag) };
                            int key1 = _connect.GetScalarInt("Select Top 1 KeyMyZag From MyZagotovka Where KeyVid = " + _keyVid + " AND ZagGroup = @Group AND ForAll = @ForAll AND @Filtr = Filtr Order By ZagText", param);
                            TreeNode node = FindNode("G" + key1, _treeView);

                            if (node != null)
                            {
                                _treeView.SelectedNode = node;
                                if (!node.IsVisible) node.EnsureVisible();
                                if (expand) node.Expand();
                            }                            
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            else
            {
                // Default text for a new phrase: the main box's selection, or its whole text when
                // nothing is selected.
                string zag = _textBox.SelectionLength == 0 ? _textBox.Text : _textBox.SelectedText;

                if (func.IndexOf("Add") != -1)
                {
                    if (group == "+NewGroup+")
                    {
                        group = @"Новая группа";
                        // Cancelling the group name dialog abandons the add.
                        if (MyInput.InputBox("Внимание !!!", "Введите наименование новой группы", ref group) != DialogResult.OK) return;
                    }

                    if (MyInput.InputBox("Добавление заготовки", "Введите текст новой заготовки", ref zag) == DialogResult.OK)
                    {
                        // An empty text is ignored without a message.
                        if (zag != "")
                        {
                            SqlParameter[] param = { new SqlParameter("@text", zag), new SqlParameter("@group", group), new SqlParameter("@global", global), new SqlParameter("@Filtr", filtr) };
                            if (_connect.RunSql("INSERT INTO MyZagotovka ( KeyVid , ZagText , ZagGroup , ForAll , Filtr ) VALUES  ( " + _keyVid + " , @text, @group, @global, @Filtr )", param))
                            {
                                // Key of the inserted row, used to name the new node and to find
                                // it after a rebuild.
                                int newKey = _connect.GetIdentCurrent("MyZagotovka");
                                try
                                {
                                    TreeNode node;
                                    // A plain add entry gets the new node appended to its own
                                    // level without a rebuild. The new-group entry has another
                                    // caption and takes the rebuild branch, because its group node
                                    // does not exist yet.
                                    if (_treeView.SelectedNode.Text == "Добавить новую")
                                    {
                                        node = NewZagotovka(newKey, zag, group, global, filtr);
                                        if (_treeView.SelectedNode.Parent == null) _treeView.Nodes.Add(node);
                                        else _treeView.SelectedNode.Parent.Nodes.Add(node);
                                    }
                                    else
                                    {
                                        PopUpPrepare(null, new EventArgs());
                                        node = FindNode("Z" + newKey, _treeView);
                                    }

                                    // Selects and scrolls to the new phrase; a failed lookup
                                    // leaves the selection as it was.
                                    if (node != null)
                                    {
                                        _treeView.SelectedNode = node;
                                        if (!node.IsVisible) node.EnsureVisible();
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        //найти вершину по имени
        private TreeNode FindNode(string findName, object tn)
        {
            // Depth-first, pre-order search by Name that returns the first match, or null when
            // none matches. The "Z" and "G" prefixes keep a group's name apart from its first
            // phrase's name, though they share the key.
            TreeNode findNode = null;

            // The exact type test picks which Nodes collection to walk; anything that is not
            // exactly a TreeNode is cast to TreeView.
            if (tn.GetType() == typeof(TreeNode))
            {
                foreach (TreeNode node in ((TreeNode)tn).Nodes)
                {
                    if (node.Name == findName)
                    {
                        findNode = node;
                        break;
                    }
                    if (node.Nodes.Count > 0)
                    {
                        findNode = FindNode(findName, node);
                        if (findNode != null)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (TreeNode node in ((TreeView)tn).Nodes)
                {
                    if (node.Name == findName)
                    {
                        findNode = node;
                        break;
                    }
                    if (node.Nodes.Count > 0)
                    {
                        findNode = FindNode(findName, node);
                        if (findNode != null)
                        {
                            break;
                        }
                    }
                }
            }

            return findNode;
        }

        private string GetCurrFiltr()
        {
            // Builds the filter string that filtered phrases are stored with and matched against:
            // control name, " = ", value, joined by " And ". Example: cmbA with 5 and txtB with
            // abc give "cmbA = 5 And txtB = abc". Renaming or reordering the controls changes the
            // string, so older phrases stop matching. With no controls the result is empty, the
            // same filter as global phrases.
            string res = "";
            if (_addFiltr != null)
            {
                for (int i = 0; i < _addFiltr.Length; i++)
                {
                    res += (res == "" ? "" : " And ") + _addFiltr[i].Name + " = " + JalnetixControls.GetValue(_addFiltr[i], "[]");
                }
            }
            return res;
        }
    }
}
