/*
 * Gives every window derived from MyForm a remembered size, position and window state, and saves
 * and restores chosen control values, through one shared MySetting object loaded from an XML file
 * on first use. Each MyForm adds itself to the static OpenFrm list when constructed and leaves it
 * on closing or disposal. ShowMy uses that list to refuse a second window with the same Name and
 * to choose between Show and ShowDialog. On Load, StoreFormPosition and the recursive
 * StoreObjectFrom walk restore state; on Closing the same calls run with store set to true and
 * write the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using TypeLib;

namespace Lesenka
{
	/// <summary>
	/// Base class for application windows; every derived form runs one of the protected
	/// constructors, which hook Load, Closing and Disposed and register the instance in OpenFrm.
	/// </summary>
	public class MyForm : Form
	{
		#region Event

		/// <summary>
		/// Window that opened this one; the constructor hides it unless it is modal, and closing
		/// this form shows it again and raises it.
		/// </summary>
		private readonly Form _oldForm;
		/// <summary>
		/// When true, the designed size replaces the remembered size each time the form loads, so
		/// only position and window state carry over.
		/// </summary>
		private readonly bool _noStoreSize;

		/// <summary>
		/// MyForm instances add themselves here on construction and are removed on closing or
		/// disposal; shared by all forms for the duplicate and modality checks.
		/// </summary>
		public static readonly List<Form> OpenFrm = new List<Form>();
		/// <summary>
		/// Registers extra controls of a form for persistence: the constructor restores their
		/// values at once, and the form's Closing event saves them again; the lambda captures the
		/// form and the array, and the object itself holds nothing.
		/// </summary>
		public class StoredControl
		{
			public StoredControl(Form frm, params Control[] ctrl)
			{
				// Runs at construction time, so the controls should already exist, and list
				// controls should already hold their items, because the restore selects among
				// existing items.
				StoreFormControls(frm, false, ctrl);
				frm.Closing += (sender, e) => { StoreFormControls(frm, true, ctrl); };
			}
		}

		//Процедура открытия формы поверх всех форм проекта
		//case true показ любой формы как модальный
		//case false показ основной формы не модальный, остальных как модальные
		public static void ShowMy(Form form, bool dialog)
		{
			//Если есть две формы, которые должны открыть перегружаем ShowDialog 
			if (OpenFrm.Count > 1)
			{
				// A second form with the same Name but a different instance means that window is
				// already open. The new instance is disposed and never shown, and the window it hid
				// is shown again.
				if (OpenFrm.Any(t => t.Name == form.Name & !t.Equals(form)))
				{
					MessageBox.Show("Данная форма уже открыта");
					if ((form as MyForm)?._oldForm != null) ((MyForm)form)._oldForm.Visible = true;
					form.Dispose();
					return;
				}

				// A MyForm is in OpenFrm from its constructor, so this block runs only when
				// another form is also open. A non-dialog request takes the modality of the most
				// recently added other form: if that window is modal, this one is shown with
				// ShowDialog too.
				if (!dialog)
				{
					Form tmpFrm = OpenFrm.FindLast(t => !t.Equals(form));
					dialog = tmpFrm.Modal;
				}
			}
			if (dialog)
				form.ShowDialog();
			else
				form.Show();
		}

		/// <summary>
		/// Settings shared by every form, created and loaded by the first Load or the first
		/// restoring StoreFormControls call; Data holds the two arrays below and Store writes them
		/// back to the file.
		/// </summary>
		public static MySetting<SettingValuesStoreFrm> _mySetting;

		/// <summary>
		/// XML shape of the settings file: one entry per form Name for window geometry, and one
		/// entry per pair of form Name and control Name for a control value.
		/// </summary>
		public class SettingValuesStoreFrm
		{
			/// <summary>
			/// XmlElement on an array makes XmlSerializer write each item as a repeated element
			/// with no wrapping element.
			/// </summary>
			[XmlElement]
			public StructStoreForm[] StoreForms;

			/// <summary>
			/// Window geometry for one form Name; forms that share a Name share this entry.
			/// </summary>
			public struct StructStoreForm
			{
				public string NameForm;
				public int SizeW;
				public int SizeH;
				public int X;
				public int Y;
				public FormWindowState WState;
			}

			[XmlElement]
			public StructStoreControls[] StoreControls;
			/// <summary>
			/// One saved control value, kept as text and converted back by control type on restore;
			/// its key is the pair NameForm and NameControl.
			/// </summary>
			public struct StructStoreControls
			{
				public string NameForm;
				public string NameControl;
				public string Value;
			}
		}

		protected MyForm()
		{
			_noStoreSize = false;

			ForAllConstruct();
		}

		protected MyForm(bool noStoreSize)
		{
			_noStoreSize = noStoreSize;

			ForAllConstruct();
		}

		/// <summary>
		/// oldFrm is the calling window, hidden here and shown again on close; noStoreSize is
		/// passed on to StoreFormPosition on every load.
		/// </summary>
		protected MyForm(Form oldFrm, bool noStoreSize = false)
		{
			_oldForm = oldFrm;
			_noStoreSize = noStoreSize;


			ForAllConstruct();
		}

		/// <summary>
		/// Shared constructor tail. Because it runs in the base constructor, OpenFrm already holds
		/// the form before ShowMy is called for it.
		/// </summary>
		void ForAllConstruct()
		{
			if (_oldForm != null && !_oldForm.Modal) _oldForm.Visible = false;

			// Handlers are attached in the base constructor, so they run before handlers the
			// derived form subscribes later to the same events.
			Closing += MyFormClosing;
			Disposed += MyFormDisposed;
			Load += MyFormLoad;
			OpenFrm.Add(this);
		}


		/// <summary>
		/// Also covers instances disposed without closing, such as a duplicate that ShowMy
		/// disposes; List.Remove returns false when the form is already gone.
		/// </summary>
		private void MyFormDisposed(object sender, EventArgs e)
		{
			
			OpenFrm.Remove(this);
		}

		/// <summary>
		/// Restoring happens in Load, after the derived constructor has built the controls, and is
		/// skipped in the designer so no settings file is read there.
		/// </summary>
		void MyFormLoad(object sender, EventArgs e)
		{
			if (DesignMode) return;

			if (_mySetting == null)
			{
				// Loaded once per process into the shared static field; later forms reuse the same
				// object.
				_mySetting = new MySetting<SettingValuesStoreFrm>(Application.StartupPath + "\\tmp\\StorePositionMyForm.xml");
				_mySetting.Load();
			}

			// Geometry first, then the splitter distances of SplitContainers nested anywhere in
			// the form.
			StoreFormPosition(this, false, _noStoreSize);
			StoreObjectFromForm(this, false);
		}

		/// <summary>
		/// Each step has its own try, so a failure in one still lets the later steps run; every
		/// exception is passed to dbg.SendLogExept and not rethrown.
		/// </summary>
		private void MyFormClosing(object sender, CancelEventArgs e)
		{
			Dbg dbg = new Dbg(sender, e);

			try
			{
				OpenFrm.Remove(this);
			}
			catch (Exception ex)
			{
				dbg.SendLogExept(ex);
			}

			try
			{
				// A minimized window is set to Normal first. The saved state is therefore never
				// Minimized, and StoreFormPosition, which saves size and location only in the
				// Normal state, records the window's real bounds.
				if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
				StoreFormPosition(this, true, _noStoreSize);
				StoreObjectFromForm(this, true);
			}
			catch (Exception ex)
			{
				dbg.SendLogExept(ex);
			}


			try
			{
				// Shows the parent hidden by the constructor and brings it to the front; switching
				// TopMost on and off raises it without leaving it topmost.
				if (_oldForm != null)
				{
					_oldForm.Visible = true;
					if (!_oldForm.TopMost)
					{
						_oldForm.TopMost = true;
						_oldForm.TopMost = false;
					}
				}
			}
			catch (Exception ex)
			{
				dbg.SendLogExept(ex);
			}


		}

		#region Fun

		/// <summary>
		/// Загрузка/сохранение состояния окна
		/// по имени формы
		/// </summary>
		/// <param name="frm"></param>
		/// <param name="store"></param>
		public static void StoreFormPosition(Form frm, bool store, bool noStoreSize)
		{
			// Exceptions below are logged through dbg and not rethrown, so an unreadable entry
			// never stops the form from opening or closing.
			Dbg dbg = new Dbg(frm, store, noStoreSize);

			try
			{
				// intNumFrm ends as the index of this form's entry; boolFormExist tells a found
				// entry from one created here.
				int intNumFrm = -1;
				bool boolFormExist = false;
				if (_mySetting.Data.StoreForms != null)
				{
					// Scratch array one slot longer than the current one. The loop copies entries
					// into it until the name matches, so it is complete only when no match is
					// found, the only case that uses it. Example: three entries and no match give
					// intNumFrm 3 and a four-slot array.
					SettingValuesStoreFrm.StructStoreForm[] tmpStoreForm = new SettingValuesStoreFrm.StructStoreForm[_mySetting.Data.StoreForms.Length + 1];
					for (int i = 0; i < _mySetting.Data.StoreForms.Length; i++)
					{
						if (_mySetting.Data.StoreForms[i].NameForm == frm.Name)
						{
							intNumFrm = i;
							boolFormExist = true;
							break;
						}
						tmpStoreForm[i] = _mySetting.Data.StoreForms[i];
					}
					if (intNumFrm == -1)
					{
						// No match: the grown array replaces the old one and the new last slot
						// gets the form Name, with zero size and position until filled below.
						intNumFrm = _mySetting.Data.StoreForms.Length;
						_mySetting.Data.StoreForms = tmpStoreForm;
						_mySetting.Data.StoreForms[intNumFrm].NameForm = frm.Name;
					}
				}
				else
				{
					// No entries yet: a one-slot array whose empty entry at index 0 is filled
					// below.
					intNumFrm = 0;
					_mySetting.Data.StoreForms = new SettingValuesStoreFrm.StructStoreForm[1];
				}

				// A new entry on load is seeded with the form's designed size and state and
				// centred on the primary screen. Example: an 800 by 600 form on a 1920 by 1080
				// screen gets X (1920-800)/2 = 560 and Y (1080-600)/2 = 240.
				if (!boolFormExist & !store)
				{
					_mySetting.Data.StoreForms[intNumFrm].NameForm = frm.Name;
					_mySetting.Data.StoreForms[intNumFrm].SizeW = frm.Size.Width;
					_mySetting.Data.StoreForms[intNumFrm].SizeH = frm.Size.Height;
					_mySetting.Data.StoreForms[intNumFrm].X = (Screen.PrimaryScreen.Bounds.Width - frm.Size.Width) / 2;
					_mySetting.Data.StoreForms[intNumFrm].Y = (Screen.PrimaryScreen.Bounds.Height - frm.Size.Height) / 2;
					_mySetting.Data.StoreForms[intNumFrm].WState = frm.WindowState;
					_mySetting.Store();
				}

				if (store)
				{
					// Size and location are saved only for a Normal window, so a maximized window
					// keeps the normal bounds of an earlier save and returns to them when
					// un-maximized.
					if (frm.WindowState == FormWindowState.Normal)
					{
						_mySetting.Data.StoreForms[intNumFrm].SizeW = frm.Size.Width;
						_mySetting.Data.StoreForms[intNumFrm].SizeH = frm.Size.Height;
						_mySetting.Data.StoreForms[intNumFrm].X = frm.Location.X;
						_mySetting.Data.StoreForms[intNumFrm].Y = frm.Location.Y;
					}
					_mySetting.Data.StoreForms[intNumFrm].WState = frm.WindowState;
					_mySetting.Store();
				}
				else
				{
					Rectangle frmRectangle = new Rectangle(
						new Point(_mySetting.Data.StoreForms[intNumFrm].X, _mySetting.Data.StoreForms[intNumFrm].Y),
						new Size(_mySetting.Data.StoreForms[intNumFrm].SizeW, _mySetting.Data.StoreForms[intNumFrm].SizeH));

					// Screen.FromRectangle picks the screen holding the largest part of the stored
					// rectangle, or the nearest one, so the clamping below keeps the window on
					// that screen.
					Screen frmScreen = Screen.FromRectangle(frmRectangle);

					// strForm is a copy of the struct; it is clamped and written back only if
					// something changed.
					SettingValuesStoreFrm.StructStoreForm strForm = _mySetting.Data.StoreForms[intNumFrm];
					bool clamped = false;

					// With noStoreSize the form's designed size replaces the stored one in the
					// settings and in the copy, so the clamping below measures the designed size.
					if (noStoreSize)
					{
						_mySetting.Data.StoreForms[intNumFrm].SizeW = strForm.SizeW = frm.Width;
						_mySetting.Data.StoreForms[intNumFrm].SizeH = strForm.SizeH = frm.Height;
					}

					// Size is clamped before position, so the right and bottom checks use the
					// clamped size, and the right-edge move cannot push X left of the screen
					// again. Example: screen at 0,0 sized 1920 by 1080, stored width 800 at X
					// 1500: 2300 exceeds 1920, so X becomes 1920-800 = 1120.
					if (strForm.SizeH > frmScreen.Bounds.Height)
					{
						clamped = true;
						strForm.SizeH = frmScreen.Bounds.Height;
					}
					if (strForm.SizeW > frmScreen.Bounds.Width)
					{
						clamped = true;
						strForm.SizeW = frmScreen.Bounds.Width;
					}
					if (strForm.X < frmScreen.Bounds.X)
					{
						clamped = true;
						strForm.X = frmScreen.Bounds.X;
					}
					if (strForm.X + strForm.SizeW > frmScreen.Bounds.X + frmScreen.Bounds.Width)
					{
						clamped = true;
						strForm.X = frmScreen.Bounds.X + frmScreen.Bounds.Width - strForm.SizeW;
					}
					if (strForm.Y < frmScreen.Bounds.Y)
					{
						clamped = true;
						strForm.Y = frmScreen.Bounds.Y;
					}
					if (strForm.Y + strForm.SizeH > frmScreen.Bounds.Y + frmScreen.Bounds.Height)
					{
						clamped = true;
						strForm.Y = frmScreen.Bounds.Y + frmScreen.Bounds.Height - strForm.SizeH;
					}

					// The file is rewritten here only when clamping changed the entry; a size set
					// in memory by noStoreSize alone is written by the next Store.
					if (clamped)
					{
						_mySetting.Data.StoreForms[intNumFrm] = strForm;
						_mySetting.Store();
					}

					frm.Size = new Size(
						_mySetting.Data.StoreForms[intNumFrm].SizeW,
						_mySetting.Data.StoreForms[intNumFrm].SizeH);

					// Manual is needed for the assigned Location to be kept when the form is
					// shown, instead of being replaced by the default placement.
					frm.StartPosition = FormStartPosition.Manual;

					frm.Location = new Point(_mySetting.Data.StoreForms[intNumFrm].X,
						_mySetting.Data.StoreForms[intNumFrm].Y);

					// Window state is applied last, after the normal bounds are set, so a
					// maximized form returns to the restored bounds when un-maximized.
					frm.WindowState = _mySetting.Data.StoreForms[intNumFrm].WState;
				}

			}
			catch (Exception ex)
			{
				dbg.SendLogExept(ex);
			}
		}

		#region Рекурсивная обработка загрузки/сохранения

		/// <summary>
		/// The four StoreObjectFrom methods recurse through containers by exact type, so subclasses
		/// of Panel or the other containers are not entered. Only SplitContainers are passed to
		/// StoreFormControls; other controls need StoredControl or a direct call.
		/// </summary>
		private void StoreObjectFromSplitContainer(object splControl, bool store)
		{
			foreach (Control c in ((SplitContainer)splControl).Panel1.Controls)
			{
				if (c.GetType() == typeof(Panel)) StoreObjectFromPanel(c, store);
				if (c.GetType() == typeof(TabControl)) StoreObjectFromTabControl(c, store);
				if (c.GetType() == typeof(SplitContainer))
				{
					// The SplitContainer itself is saved or restored before its own panels are
					// walked.
					StoreFormControls(this, store, c);
					StoreObjectFromSplitContainer(c, store);
				}
				if (c.GetType() == typeof(GroupBox)) StoreObjectFromGroupBox(c, store);
			}

			foreach (Control c in ((SplitContainer)splControl).Panel2.Controls)
			{
				if (c.GetType() == typeof(Panel)) StoreObjectFromPanel(c, store);
				if (c.GetType() == typeof(TabControl)) StoreObjectFromTabControl(c, store);
				if (c.GetType() == typeof(SplitContainer))
				{
					StoreFormControls(this, store, c);
					StoreObjectFromSplitContainer(c, store);
				}
				if (c.GetType() == typeof(GroupBox)) StoreObjectFromGroupBox(c, store);
			}
		}

		private void StoreObjectFromGroupBox(object gbControl, bool store)
		{
			foreach (Control c in ((GroupBox)gbControl).Controls)
			{
				if (c.GetType() == typeof(Panel)) StoreObjectFromPanel(c, store);
				if (c.GetType() == typeof(TabControl)) StoreObjectFromTabControl(c, store);
				if (c.GetType() == typeof(SplitContainer))
				{
					StoreFormControls(this, store, c);
					StoreObjectFromSplitContainer(c, store);
				}
				if (c.GetType() == typeof(GroupBox)) StoreObjectFromGroupBox(c, store);
			}
		}

		private void StoreObjectFromTabControl(object tabControl, bool store)
		{
			for (int i = 0; i < ((TabControl)tabControl).TabPages.Count; i++)
			{

				foreach (Control c in ((TabControl)tabControl).TabPages[i].Controls)
				{

					if (c.GetType() == typeof(Panel)) StoreObjectFromPanel(c, store);
					if (c.GetType() == typeof(TabControl)) StoreObjectFromTabControl(c, store);
					if (c.GetType() == typeof(SplitContainer))
					{
						StoreFormControls(this, store, c);
						StoreObjectFromSplitContainer(c, store);
					}
					if (c.GetType() == typeof(GroupBox)) StoreObjectFromGroupBox(c, store);
				}

			}
		}

		private void StoreObjectFromPanel(object panel, bool store)
		{
			foreach (Control c in ((Panel)panel).Controls)
			{
				if (c.GetType() == typeof(Panel)) StoreObjectFromPanel(c, store);
				if (c.GetType() == typeof(TabControl)) StoreObjectFromTabControl(c, store);
				if (c.GetType() == typeof(SplitContainer))
				{
					StoreFormControls(this, store, c);
					StoreObjectFromSplitContainer(c, store);
				}
				if (c.GetType() == typeof(GroupBox)) StoreObjectFromGroupBox(c, store);
			}
		}

		/// <summary>
		/// Entry point of the walk; passes this as the owning form, so entries are keyed by this
		/// form's Name.
		/// </summary>
		private void StoreObjectFromForm(Form form, bool store)
		{
			foreach (Control c in form.Controls)
			{
				if (c.GetType() == typeof(Panel)) StoreObjectFromPanel(c, store);
				if (c.GetType() == typeof(TabControl)) StoreObjectFromTabControl(c, store);
				if (c.GetType() == typeof(SplitContainer))
				{
					StoreFormControls(this, store, c);
					StoreObjectFromSplitContainer(c, store);
				}
				if (c.GetType() == typeof(GroupBox)) StoreObjectFromGroupBox(c, store);
			}
		}

		#endregion

		/// <summary>
		/// Saves (store true) or restores the value of each given control, keyed by form Name and
		/// control Name. CheckBox, DateTimePicker, SplitContainer, ListBox, ComboBox and TextBox
		/// carry a value; other types get an entry with a null Value when saved.
		/// </summary>
		public static void StoreFormControls(Form frm, bool store, params Control[] arrObject)
		{
			Dbg dbg = new Dbg(frm, store, arrObject);


			try
			{
				// Settings are created here only on restore, so a StoredControl built in a
				// constructor can run before the first Load.
				if (!store & _mySetting == null)
				{
					_mySetting = new MySetting<SettingValuesStoreFrm>(Application.StartupPath + "\\tmp\\StorePositionMyForm.xml");
					_mySetting.Load();
				}

				foreach (Control objControl in arrObject)
				{
					bool boolStoreControlFind = false;
					// Same copy-and-grow approach as StoreFormPosition, but this loop never
					// breaks: every entry is copied, and every entry matching the pair is updated
					// or applied.
					SettingValuesStoreFrm.StructStoreControls[] tmpStoreControls = new SettingValuesStoreFrm.StructStoreControls[_mySetting.Data.StoreControls == null ? 1 : _mySetting.Data.StoreControls.Length + 1];
					if (_mySetting.Data.StoreControls != null)
					{
						for (int i = 0; i < _mySetting.Data.StoreControls.Length; i++)
						{

							if (objControl.Name == _mySetting.Data.StoreControls[i].NameControl & frm.Name == _mySetting.Data.StoreControls[i].NameForm)
							{
								boolStoreControlFind = true;
								// Updating an existing entry: each control type writes its own
								// property as text. DateTime text uses the current culture, and so
								// does Convert.ToDateTime on restore.
								if (store)
								{
									if (objControl is CheckBox) _mySetting.Data.StoreControls[i].Value = ((CheckBox)objControl).Checked.ToString();
									if (objControl is DateTimePicker) _mySetting.Data.StoreControls[i].Value = ((DateTimePicker)objControl).Value.ToString();
									if (objControl is SplitContainer) _mySetting.Data.StoreControls[i].Value = ((SplitContainer)objControl).SplitterDistance.ToString();
									// A ListBox is saved only when it has items, preferring
									// SelectedValue and falling back to the selected item's text;
									// with nothing selected the Value becomes null.
									if (objControl is ListBox) if (((ListBox)objControl).Items.Count > 0) _mySetting.Data.StoreControls[i].Value = (((ListBox)objControl).SelectedValue ?? ((ListBox)objControl).SelectedItem)?.ToString();
									if (objControl is ComboBox)
									{
										// A ComboBox with items saves the item text when it is
										// tagged "SelectedItem" or has a selection, otherwise
										// SelectedValue if that is not null; when neither applies
										// the old Value stays.
										if (((ComboBox)objControl).Items.Count > 0)
											if ((objControl.Tag != null && objControl.Tag.ToString() == "SelectedItem") | ((ComboBox)objControl).SelectedItem != null)
												_mySetting.Data.StoreControls[i].Value = ((ComboBox)objControl).SelectedItem?.ToString();
											else if (((ComboBox)objControl).SelectedValue != null)
												_mySetting.Data.StoreControls[i].Value = ((ComboBox)objControl).SelectedValue.ToString();
									}
									if (objControl is TextBox) _mySetting.Data.StoreControls[i].Value = objControl.Text;
								}
								else
								{
									// Conversion or selection errors during restore are shown in a
									// message box, and the loop goes on with the next entry.
									try
									{
										if (objControl is CheckBox) ((CheckBox)objControl).Checked = Convert.ToBoolean(_mySetting.Data.StoreControls[i].Value);
										if (objControl is DateTimePicker) ((DateTimePicker)objControl).Value = Convert.ToDateTime(_mySetting.Data.StoreControls[i].Value);
										// A distance the container's current size cannot take
										// makes the SplitterDistance setter throw, which ends in
										// the message box handler.
										if (objControl is SplitContainer) ((SplitContainer)objControl).SplitterDistance = Convert.ToInt32(_mySetting.Data.StoreControls[i].Value);
										if (objControl is ListBox)
										{
											if ((objControl.Tag != null && objControl.Tag.ToString() == "SelectedItem") | ((ListBox)objControl).SelectedItem != null)
												((ListBox)objControl).SelectedItem = _mySetting.Data.StoreControls[i].Value;
											else
											{
												// A number is tried as the key, and text items are found by their text.
												if (int.TryParse(_mySetting.Data.StoreControls[i].Value, out int key)) ((ListBox)objControl).SelectedValue = key;
												if (((ListBox)objControl).SelectedIndex == -1) ((ListBox)objControl).SelectedItem = _mySetting.Data.StoreControls[i].Value;
											}

											// If nothing could be selected, a list with items
											// falls back to its first item, so it always ends with
											// a selection.
											if (((ListBox)objControl).SelectedIndex == -1 && ((ListBox)objControl).Items.Count > 0) ((ListBox)objControl).SelectedIndex = 0;
										}
										if (objControl is ComboBox)
										{
											// A control tagged "SelectedItem", or one that already
											// has a selected item, is restored by item text.
											// Otherwise it is restored by SelectedValue, tried as
											// an integer first and then as the raw string, and
											// then by item text.
											if ((objControl.Tag != null && objControl.Tag.ToString() == "SelectedItem") | ((ComboBox)objControl).SelectedItem != null)
												((ComboBox)objControl).SelectedItem = _mySetting.Data.StoreControls[i].Value;
											else
											{
												// Example: Value "42" sets SelectedValue 42; Value
												// "abc" fails Convert.ToInt32 and is set as the
												// string "abc".
												try
												{
													((ComboBox)objControl).SelectedValue = Convert.ToInt32(_mySetting.Data.StoreControls[i].Value);
												}
												catch (Exception)
												{
													((ComboBox)objControl).SelectedValue = _mySetting.Data.StoreControls[i].Value;
												}
												if (((ComboBox)objControl).SelectedIndex == -1) ((ComboBox)objControl).SelectedItem = _mySetting.Data.StoreControls[i].Value;
											}

											// Same first-item fallback as for ListBox.
											if (((ComboBox)objControl).SelectedIndex == -1 && ((ComboBox)objControl).Items.Count > 0) ((ComboBox)objControl).SelectedIndex = 0;
										}

										if (objControl is TextBox) objControl.Text = _mySetting.Data.StoreControls[i].Value;

									}
									catch (Exception ex)
									{
										MessageBox.Show(ex.Message);
									}

								}

							}

							tmpStoreControls[i] = _mySetting.Data.StoreControls[i];
						}
					}

					// A control with no entry is added only when saving; restoring an unknown
					// control leaves it unchanged.
					if (store & !boolStoreControlFind)
					{
						// tmpStoreControls now holds every old entry plus an empty last slot,
						// which the lines below fill.
						_mySetting.Data.StoreControls = tmpStoreControls;

						if (objControl is CheckBox) _mySetting.Data.StoreControls[_mySetting.Data.StoreControls.Length - 1].Value = ((CheckBox)objControl).Checked.ToString();
						if (objControl is DateTimePicker) _mySetting.Data.StoreControls[_mySetting.Data.StoreControls.Length - 1].Value = ((DateTimePicker)objControl).Value.ToString();
						if (objControl is ListBox)
						{
							// For a new ListBox entry the item text is saved when the control is
							// tagged or has a selection, otherwise SelectedValue; no item count is
							// checked here.
							if ((objControl.Tag != null && objControl.Tag.ToString() == "SelectedItem") | ((ListBox)objControl).SelectedItem != null)
								_mySetting.Data.StoreControls[_mySetting.Data.StoreControls.Length - 1].Value = ((ListBox)objControl).SelectedItem?.ToString();
							else
								_mySetting.Data.StoreControls[_mySetting.Data.StoreControls.Length - 1].Value = ((ListBox)objControl).SelectedValue?.ToString();
						}
						if (objControl is ComboBox)
							_mySetting.Data.StoreControls[_mySetting.Data.StoreControls.Length - 1].Value =
								(objControl.Tag != null && objControl.Tag.ToString() == "SelectedItem") | ((ComboBox)objControl).SelectedItem != null
									? ((ComboBox)objControl).SelectedItem?.ToString()
									: ((ComboBox)objControl).SelectedValue?.ToString();

						if (objControl is SplitContainer) _mySetting.Data.StoreControls[_mySetting.Data.StoreControls.Length - 1].Value = ((SplitContainer)objControl).SplitterDistance.ToString();
						if (objControl is TextBox) _mySetting.Data.StoreControls[_mySetting.Data.StoreControls.Length - 1].Value = objControl.Text;
						// The key is written after the value, in the same last slot.
						_mySetting.Data.StoreControls[_mySetting.Data.StoreControls.Length - 1].NameForm = frm.Name;
						_mySetting.Data.StoreControls[_mySetting.Data.StoreControls.Length - 1].NameControl = objControl.Name;
					}


				}
				// The file is written once, after all the given controls are processed.
				if (store) _mySetting.Store();
			}
			catch (Exception ex)
			{
				dbg.SendLogExept(ex);
			}
		}

		#region Поиск объекта формы по имени класса

		/// <summary>
		/// Depth-first search of a SplitContainer's two panels: each control's named property is
		/// read by reflection and compared as text with value, and the control is returned before
		/// its children are searched. InvokeMember throws for a property a control lacks, so the
		/// property must exist on every control visited.
		/// </summary>
		private static object GetObjectFromSplitContainer(object splControl, string property, string value)
		{
			object tmpControl;

			foreach (Control c in ((SplitContainer)splControl).Panel1.Controls)
			{
				object objResult = c.GetType().InvokeMember(property, BindingFlags.GetProperty, null, c, new object[] { });
				if (objResult != null && objResult.ToString() == value) return c;

				// Only exact Panel, TabControl, SplitContainer and GroupBox types are searched
				// further; a null result means nothing matched in that branch.
				if (c.GetType() == typeof(Panel)) tmpControl = GetObjectFromPanel(c, property, value);
				else if (c.GetType() == typeof(TabControl)) tmpControl = GetObjectFromTabControl(c, property, value);
				else if (c.GetType() == typeof(SplitContainer)) tmpControl = GetObjectFromSplitContainer(c, property, value);
				else if (c.GetType() == typeof(GroupBox)) tmpControl = GetObjectFromGroupBox(c, property, value);
				else tmpControl = null;
				if (tmpControl != null) return tmpControl;

			}


			foreach (Control c in ((SplitContainer)splControl).Panel2.Controls)
			{
				object objResult = c.GetType().InvokeMember(property, BindingFlags.GetProperty, null, c, new object[] { });
				if (objResult != null && objResult.ToString() == value) return c;

				if (c.GetType() == typeof(Panel)) tmpControl = GetObjectFromPanel(c, property, value);
				else if (c.GetType() == typeof(TabControl)) tmpControl = GetObjectFromTabControl(c, property, value);
				else if (c.GetType() == typeof(SplitContainer)) tmpControl = GetObjectFromSplitContainer(c, property, value);
				else if (c.GetType() == typeof(GroupBox)) tmpControl = GetObjectFromGroupBox(c, property, value);
				else tmpControl = null;
				if (tmpControl != null) return tmpControl;
			}

			return null;
		}

		private static object GetObjectFromGroupBox(object gbControl, string property, string value)
		{
			object tmpControl;

			foreach (Control c in ((GroupBox)gbControl).Controls)
			{
				object objResult = c.GetType().InvokeMember(property, BindingFlags.GetProperty, null, c, new object[] { });
				if (objResult != null && objResult.ToString() == value) return c;

				if (c.GetType() == typeof(Panel)) tmpControl = GetObjectFromPanel(c, property, value);
				else if (c.GetType() == typeof(TabControl)) tmpControl = GetObjectFromTabControl(c, property, value);
				else if (c.GetType() == typeof(SplitContainer)) tmpControl = GetObjectFromSplitContainer(c, property, value);
				else if (c.GetType() == typeof(GroupBox)) tmpControl = GetObjectFromGroupBox(c, property, value);
				else tmpControl = null;
				if (tmpControl != null) return tmpControl;
			}

			return null;
		}

		private static object GetObjectFromTabControl(object tabControl, string property, string value)
		{
			object tmpControl;

			// Pages are searched in index order, so a match on an earlier page wins.
			for (int i = 0; i < ((TabControl)tabControl).TabPages.Count; i++)
			{

				foreach (Control c in ((TabControl)tabControl).TabPages[i].Controls)
				{
					object objResult = c.GetType().InvokeMember(property, BindingFlags.GetProperty, null, c, new object[] { });
					if (objResult != null && objResult.ToString() == value) return c;

					if (c.GetType() == typeof(Panel)) tmpControl = GetObjectFromPanel(c, property, value);
					else if (c.GetType() == typeof(TabControl)) tmpControl = GetObjectFromTabControl(c, property, value);
					else if (c.GetType() == typeof(SplitContainer)) tmpControl = GetObjectFromSplitContainer(c, property, value);
					else if (c.GetType() == typeof(GroupBox)) tmpControl = GetObjectFromGroupBox(c, property, value);
					else tmpControl = null;
					if (tmpControl != null) return tmpControl;
				}

			}

			return null;
		}

		private static object GetObjectFromPanel(object panel, string property, string value)
		{
			object tmpControl;

			foreach (Control c in ((Panel)panel).Controls)
			{
				object objResult = c.GetType().InvokeMember(property, BindingFlags.GetProperty, null, c, new object[] { });
				if (objResult != null && objResult.ToString() == value) return c;

				if (c.GetType() == typeof(Panel)) tmpControl = GetObjectFromPanel(c, property, value);
				else if (c.GetType() == typeof(TabControl)) tmpControl = GetObjectFromTabControl(c, property, value);
				else if (c.GetType() == typeof(SplitContainer)) tmpControl = GetObjectFromSplitContainer(c, property, value);
				else if (c.GetType() == typeof(GroupBox)) tmpControl = GetObjectFromGroupBox(c, property, value);
				else tmpControl = null;
				if (tmpControl != null) return tmpControl;
			}

			return null;
		}

		//Претрашивает по имени
		public static object GetObjectForName(Form form, string name)
		{
			// Name exists on every Control, so this search never meets a missing property.
			return GetObjectForProperty(form, "Name", name);
		}

		//претрашивает все виды свойств
		public static object GetObjectForProperty(Form form, string property, string value)
		{
			object tmpControl;

			foreach (Control c in form.Controls)
			{
				// Example: property "Text" with value "OK" returns the first control in Controls
				// order whose Text is OK, before any deeper control is checked.
				var objResult = c.GetType().InvokeMember(property, BindingFlags.GetProperty, null, c, new object[] { });
				if (objResult != null && objResult.ToString() == value)
					return c;

				if (c.GetType() == typeof(Panel)) tmpControl = GetObjectFromPanel(c, property, value);
				else if (c.GetType() == typeof(TabControl)) tmpControl = GetObjectFromTabControl(c, property, value);
				else if (c.GetType() == typeof(SplitContainer)) tmpControl = GetObjectFromSplitContainer(c, property, value);
				else if (c.GetType() == typeof(GroupBox)) tmpControl = GetObjectFromGroupBox(c, property, value);
				else tmpControl = null;
				if (tmpControl != null) return tmpControl;
			}

			// null when no control in the form matches.
			return null;
		}

		#endregion

		/// <summary>
		/// True when another instance in OpenFrm has the same Name as frm; frm itself is skipped by
		/// the Equals check.
		/// </summary>
		public static bool FindOpenFrm(Form frm)
		{
			foreach (Form form in OpenFrm)
			{
				if (frm.Equals(form))
				{ }
				else
				if (form.Name == frm.Name) return true;
			}

			return false;
		}

		#endregion

		#endregion
	}
}
