/*
 * Shows a modal message dialog with a caption, an icon chosen by StatusWarning, a collapsible
 * technical-details panel and a row of buttons built from the caller's captions. The constructor
 * sizes the message area, collapses the details, then builds and lays out the buttons. GetObject
 * or GetInt then shows the dialog and turns the clicked button's 1-based index into a result.
 * Escape and the optional countdown both end in the same button-click handler. Window placement
 * lives in a settings file shared by all instances: it is restored when the form is built and
 * saved when it closes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using TypeLib.Properties;
using JalnetixControls;

// ReSharper disable InconsistentNaming

namespace TypeLib
{
  public partial class MyMessage : Form
  {
    /// <summary>
    /// Static, so it is loaded once per process and shared by every dialog instance.
    /// </summary>
    private static MySetting<SettingValues> _mySetting;
    /// <summary>
    /// 1-based index of the clicked button; it stays 0 until a button click is handled.
    /// </summary>
    private int _pressCurrent;
    private readonly Size _startSize;
    private readonly int _buttonCancel;
    private readonly int _defaultButton;
    private readonly LabelTimer _labelTimer;
    private readonly ButtonTimer _buttonTimer;
    private object[] _returnValue;

    /// <summary>
    /// returnValue is matched to buttons by position; defaultButton and buttonCancel are 1-based;
    /// timeAutoclose is in seconds, and 0 or less means no countdown.
    /// </summary>
    public MyMessage(string message, StatusWarning warning, object ex, string[] buttonCaption, object[] returnValue, int defaultButton, int buttonCancel, int timeAutoclose = 0)
    {
      StartAll();
      textBox_UpMessage.Text = message;
      textBox_UpMessage.Multiline = true;
      textBox_UpMessage.AutoSize = false;

      var designHeight = textBox_UpMessage.Height;
      var preferredHeight = textBox_UpMessage.GetPreferredSize(textBox_UpMessage.Size).Height;
      // The message box never shrinks below its designed height and grows to fit longer text.
      textBox_UpMessage.Height = designHeight > preferredHeight ? designHeight : preferredHeight;
      // Stacks the details panel, the button row and the message box from its top edge. With the
      // designed heights (161, 44, top 57, box 118) this gives 380.
      ClientSize = new Size(Width, panel1.Height + panel_button.Height + textBox_UpMessage.Location.Y + textBox_UpMessage.Height);

      // The expanded size; PictureTelvoRaMouseDoubleClick treats equality with it as "expanded".
      _startSize = ClientSize;
      // Called directly with null arguments to start collapsed: ClientSize still equals
      // _startSize, so the details panel is hidden.
      PictureTelvoRaMouseDoubleClick(null, null);
      _labelTimer = new LabelTimer(label_result);
      _buttonCancel = buttonCancel;

      switch (warning)
      {
        case StatusWarning.Message :
          Text = @"Message";
          picture_telvoRa.BackgroundImage = Resources.Logo_TelvoRa_128;
          label_CaptionMessage1.Text = @"Внимание";
          break;
        case StatusWarning.Exception :
          Text = @"Error message";
          picture_telvoRa.BackgroundImage = Resources.symbol_error;
          if ( ex != null ) {
            // Each SqlError is written as its own block of fields, so every server error stays
            // visible rather than only the combined message.
            if (ex.GetType() == typeof(SqlException)) {
              var sb = new StringBuilder();
              var se = (SqlException)ex;
              for (var i = 0; i < se.Errors.Count; i++) {
                sb.AppendLine("Index #" + i +
                              "\nSource: " + se.Errors[i].Source +
                              "\nNumber: " + se.Errors[i].Number +
                              "\nState: " + se.Errors[i].State +
                              "\nClass: " + se.Errors[i].Class +
                              "\nServer: " + se.Errors[i].Server +
                              "\nMessage: " + se.Errors[i].Message +
                              "\nProcedure: " + se.Errors[i].Procedure +
                              "\nLineNumber: " + se.Errors[i].LineNumber);
              }
              textBox_DownTechInf.Text = sb.ToString();
            } else {
              textBox_DownTechInf.Text = ex.ToString();
            }
          }
          label_CaptionMessage1.Text = @"Message Error:";
          break;
        case StatusWarning.Error :
          Text = @"Error message";
          picture_telvoRa.BackgroundImage = Resources.symbol_error;
          label_CaptionMessage1.Text = @"Message Error:";
          break;
        case StatusWarning.Question :
          Text = @"Attention to the question";
          picture_telvoRa.BackgroundImage = Resources.symbol_question;
          label_CaptionMessage1.Text = @"Внимание вопрос !!!";
          break;
        case StatusWarning.Hide :
          Text = @"Show hide text";
          picture_telvoRa.BackgroundImage = Resources.symbol_information;
          label_CaptionMessage1.Text = @"Для информации !!!";
          break;
        case StatusWarning.Warning :
          Text = @"Warning message";
          picture_telvoRa.BackgroundImage = Resources.symbol_stop;
          label_CaptionMessage1.Text = @"Для информации !!!";
          break;
      }

      // Covers the statuses that do not fill the details themselves, and an Exception whose text
      // came out empty. The Message property is read by reflection, so ex can be any object that
      // has one.
      if ( ex != null && textBox_DownTechInf.Text == "" ) {
        object resultEx = ex.GetType().InvokeMember("Message", BindingFlags.GetProperty, null, ex, new object[] { });
        textBox_DownTechInf.Text = resultEx.ToString();
      }
      // The details can only be expanded by double-clicking the icon when there is text to show;
      // otherwise the form stays collapsed.
      if ( textBox_DownTechInf.Text != "" ) picture_telvoRa.MouseDoubleClick += PictureTelvoRaMouseDoubleClick;

      // Without return values, button i gets i + 1, so three captions yield 1, 2 and 3.
      if ( buttonCaption == null ) buttonCaption = new[] { "Ok" };
      if ( returnValue == null ) {
        returnValue = new object[buttonCaption.Length];
        for ( var i = 0 ; i < buttonCaption.Length ; i++ ) {
          returnValue[i] = i + 1;
        }
      }
      _returnValue = returnValue;

      for ( var i = 0 ; i < buttonCaption.Length ; i++ ) {
        // Every button carries DialogResult.OK, so any click ends ShowDialog; Tag holds the
        // 1-based position that GetObject falls back to.
        var bt = new Button {
                              Text = buttonCaption[i],
                              DialogResult = DialogResult.OK,
                              Tag = (i + 1)
                            };
        bt.Click += ButtonClick;
        panel_button.Controls.Add(bt);
      }

      // The panel width is split evenly with 2-pixel gaps. For a 600-pixel panel and two buttons,
      // each is 598 / 2 - 2 = 297 wide, placed at x = 2 and x = 301, and 40 high.
      var sz = new Size((panel_button.ClientSize.Width - 2 )/ panel_button.Controls.Count - 2, panel_button.ClientSize.Height - 4);
      for ( var i = 0 ; i < panel_button.Controls.Count ; i++ ) {
        panel_button.Controls[i].Size = sz;
        panel_button.Controls[i].Location = new Point(2 + ( sz.Width + 2 ) * i, 2);
      }

      // An out-of-range default button becomes the last button.
      if ( defaultButton < 1 | defaultButton > panel_button.Controls.Count ) defaultButton = panel_button.Controls.Count;
      _defaultButton = defaultButton;
      // Gives the default button focus, so Enter activates it.
      panel_button.Controls[defaultButton - 1].Select();

      // 0 or an out-of-range index turns Escape handling off; otherwise the key handler clicks
      // that button.
      if ( buttonCancel < 0 | buttonCancel > panel_button.Controls.Count ) _buttonCancel = 0;
      if (_buttonCancel != 0 ) KeyDown += MyMessageKeyDown;

      // The default button counts down in its caption and clicks itself when the count reaches
      // zero.
      if ( timeAutoclose > 0 ) _buttonTimer = new ButtonTimer((Button)(panel_button.Controls[_defaultButton - 1]), string.Format("{0} XXX", panel_button.Controls[_defaultButton - 1].Text), timeAutoclose);

    }

    private void StartAll()
    {
      // The designer controls must exist before any text, tooltip or position is applied to them.
      InitializeComponent();
      ControlBox = false;
      label_messErr.Text = @"Technical Information";
      toolTip1.SetToolTip(button_CopyMess, @"Copy to Clipboard");
      toolTip1.SetToolTip(button_CopyTextError, @"Copy to Clipboard");

      if (_mySetting == null) {
        // Only the first instance creates and loads the settings; later instances reuse them.
        _mySetting = new MySetting<SettingValues>(Application.StartupPath + @"\tmp\StorePositionError.xml", false);
        _mySetting.Load();
      }

      // Restores the saved placement before the dialog is shown. This runs before the constructor
      // resizes the client area, so the size taken here is the designed one.
      StoreFormPosition(this, false, true);
      Closed += MyErrorClosed;
    }

    /// <summary>
    /// Finds the sender's position among the panel's buttons. Escape passes the cancel button here
    /// directly, so the result is the same as a real click.
    /// </summary>
    private void ButtonClick(object sender, EventArgs e)
    {
      _pressCurrent = 0;
      for ( int i = 0 ; i < panel_button.Controls.Count ; i++ ) {
        if ( sender.Equals( panel_button.Controls[i] )) {
          _pressCurrent = i + 1;
          break;
        }
      }
      DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// The return value of the button pressed; a button without one falls back to its 1-based Tag.
    /// </summary>
    public object GetObject()
    {
      // Blocks until a button closes the dialog; the index is then mapped through the return
      // values.
      ShowDialog();
      try {
        return _returnValue[_pressCurrent - 1];
      }
      catch (Exception) {
        return panel_button.Controls[_pressCurrent - 1].Tag;
        }
    }

    /// <summary>
    /// Returns the 1-based index of the clicked button, or 0 if the dialog closed without a button
    /// click.
    /// </summary>
    public int GetInt()
    {
      ShowDialog();
      return _pressCurrent;
    }

    private void ButtonCopyMessClick(object sender, EventArgs e)
    {
      Clipboard.SetText(textBox_UpMessage.Text);
    }

    private void ButtonCopyTextErrorClick(object sender, EventArgs e)
    {
      Clipboard.SetText(textBox_DownTechInf.Text);
    }

    /// <summary>
    /// Attached only when a valid cancel button exists.
    /// </summary>
    private void MyMessageKeyDown(object sender, KeyEventArgs e)
    {
      // KeyPreview lets the form see Escape before the focused button.
      if (e.KeyValue == (int)Keys.Escape) ButtonClick(panel_button.Controls[_buttonCancel - 1], new EventArgs());
    }


    /// <summary>
    /// Toggles between the expanded size and a height that ends at the top of the details panel
    /// plus the button row. With the designed heights, 380 collapses to 175 + 44 = 219.
    /// </summary>
    private void PictureTelvoRaMouseDoubleClick(object sender, MouseEventArgs e)
    {
      if (_startSize.Height == ClientSize.Height) {
        ClientSize = new Size(ClientSize.Width, (panel1.Location.Y + panel_button.Height));
        panel1.Visible = false;
      }
      else {
        panel1.Visible = true;
        ClientSize = _startSize;
      }
    }

    #region Хранить размер и положениео окна
    /// <summary>
    /// Saves the final size and position, then stops both timers.
    /// </summary>
    private void MyErrorClosed(object sender, EventArgs e)
    {
      StoreFormPosition(this, true, true);
      if (_buttonTimer != null) _buttonTimer.Dispose();
      if (_labelTimer != null) _labelTimer.Dispose();
    }

    /// <summary>
    /// Entries are matched on the form's Name, so every MyMessage dialog shares one stored entry.
    /// store saves the current bounds; otherwise the stored bounds are applied, and noStoreSize
    /// replaces the stored size with the form's own.
    /// </summary>
    private void StoreFormPosition(Form frm, bool store, bool noStoreSize)
    {
      var dbg = new Dbg(frm, store, noStoreSize);
      try {
        int index = -1;
        bool fl = false;
        if (_mySetting.Data.StoreForms != null) {
          // Copies the existing entries into an array one slot larger. If the name is found the
          // loop stops early, and this copy is not used.
          var structStore = new SettingValues.StructStoreForm[_mySetting.Data.StoreForms.Length + 1];
          for (int i = 0; i < _mySetting.Data.StoreForms.Length; i++) {
            if (_mySetting.Data.StoreForms[i].NameForm == frm.Name) {
              index = i;
              fl = true;
              break;
            }
            structStore[i] = _mySetting.Data.StoreForms[i];
          }
          if (index == -1) {
            // Not found: the new entry takes the extra last slot.
            index = _mySetting.Data.StoreForms.Length;
            _mySetting.Data.StoreForms = structStore;
            _mySetting.Data.StoreForms[index].NameForm = frm.Name;
          }
        }
        else {
          index = 0;
          _mySetting.Data.StoreForms = new SettingValues.StructStoreForm[1];
        }
        // A new entry starts centred on the primary screen and is saved at once.
        if (!fl & !store) {
          _mySetting.Data.StoreForms[index].NameForm = frm.Name;
          _mySetting.Data.StoreForms[index].SizeW = frm.Size.Width;
          _mySetting.Data.StoreForms[index].SizeH = frm.Size.Height;
          _mySetting.Data.StoreForms[index].X = (Screen.PrimaryScreen.Bounds.Width - frm.Size.Width) / 2;
          _mySetting.Data.StoreForms[index].Y = (Screen.PrimaryScreen.Bounds.Height - frm.Size.Height) / 2;               
          _mySetting.Store("");
        }
        if (store) {
          _mySetting.Data.StoreForms[index].SizeW = frm.Size.Width;
          _mySetting.Data.StoreForms[index].SizeH = frm.Size.Height;
          _mySetting.Data.StoreForms[index].X = frm.Location.X;
          _mySetting.Data.StoreForms[index].Y = frm.Location.Y;
          _mySetting.Store("");
        }
        else {
          var itRect = new Rectangle(new Point(_mySetting.Data.StoreForms[index].X, _mySetting.Data.StoreForms[index].Y), new Size(_mySetting.Data.StoreForms[index].SizeW, _mySetting.Data.StoreForms[index].SizeH));
          // The clamping below uses the screen that holds most of the stored rectangle, not always
          // the primary one.
          var currentScreen = Screen.FromRectangle(itRect);
          // With noStoreSize the form's designed size replaces the stored one in the settings
          // and in this copy, so the clamping below measures the designed size.
          SettingValues.StructStoreForm itStrFrm = _mySetting.Data.StoreForms[index];
          bool izmFl = false;
          if (noStoreSize) {
            _mySetting.Data.StoreForms[index].SizeW = itStrFrm.SizeW = frm.Width;
            _mySetting.Data.StoreForms[index].SizeH = itStrFrm.SizeH = frm.Height;
          }

          // A size larger than the screen is cut to the screen size first, so the position checks
          // below can fit the whole window.
          if ( itStrFrm.SizeH > currentScreen.Bounds.Height ) {
            izmFl = true;
            itStrFrm.SizeH = currentScreen.Bounds.Height;
          }
          if (itStrFrm.SizeW > currentScreen.Bounds.Width) {
            izmFl = true;
            itStrFrm.SizeW = currentScreen.Bounds.Width;
          }

          if (itStrFrm.X < currentScreen.Bounds.X) {
            izmFl = true;
            itStrFrm.X = currentScreen.Bounds.X;
          }
          // A window overhanging the right edge is pulled left. On a 1920-wide screen at x = 0, X
          // = 1800 with width 600 becomes 1920 - 600 = 1320.
          if (itStrFrm.X + itStrFrm.SizeW > currentScreen.Bounds.X + currentScreen.Bounds.Width) {
          izmFl = true;
          itStrFrm.X = currentScreen.Bounds.X + currentScreen.Bounds.Width - itStrFrm.SizeW;
          }

          if (itStrFrm.Y < currentScreen.Bounds.Y) {
            izmFl = true;
            itStrFrm.Y = currentScreen.Bounds.Y;
          }
          if (itStrFrm.Y + itStrFrm.SizeH > currentScreen.Bounds.Y + currentScreen.Bounds.Height) {
            izmFl = true;
            itStrFrm.Y = currentScreen.Bounds.Y + currentScreen.Bounds.Height - itStrFrm.SizeH;
          }
          // The settings file is rewritten only when clamping changed something.
          if (izmFl) {
            _mySetting.Data.StoreForms[index] = itStrFrm;
            _mySetting.Store("");
          }
          frm.Size = new Size(_mySetting.Data.StoreForms[index].SizeW, _mySetting.Data.StoreForms[index].SizeH);
          // Manual placement, so the Location set next is used instead of the default start
          // position.
          frm.StartPosition = FormStartPosition.Manual;
          frm.Location = new Point(_mySetting.Data.StoreForms[index].X, _mySetting.Data.StoreForms[index].Y);
        }
      }
      catch (Exception ex) {
        // Any failure is only logged, so problems with the settings never stop the dialog from
        // opening or closing.
        dbg.SendLogExept(ex);
      }
    }

    #endregion

    /// <summary>
    /// Holds one placement record per form name, kept in the settings file.
    /// </summary>
    [Serializable]
    public class SettingValues
    {
      [System.Xml.Serialization.XmlElement]
      public StructStoreForm[] StoreForms;

      [Serializable]
      public struct StructStoreForm
      {
        public string NameForm;
        public int SizeW;
        public int SizeH;
        public int X;
        public int Y;
      }
    }

    // Для таймера
    public class ButtonTimer : IDisposable
    {
      private readonly Button _button;
      private readonly string _text;
      private int _timeShow;
      private readonly Timer _timer;

      /// <summary>
      /// text must contain "XXX"; each tick replaces it with the seconds remaining.
      /// </summary>
      public ButtonTimer(Button button, string text, int timeShow)
      {
        _button = button;
        _text = text;
        // One extra second because the constructor ticks once straight away. With timeShow = 5 the
        // button first shows 5, then clicks itself five ticks later at 0.
        _timeShow = timeShow + 1;
        // Ticks once a second.
        _timer = new Timer { Interval = 1000, Enabled = true };
        _timer.Tick += TimerTick;
        TimerTick(null, null);
      }

      private void TimerTick(object sender, EventArgs e)
      {
        _timeShow--;
        _button.Text = _text.Replace("XXX", _timeShow.ToString(CultureInfo.InvariantCulture));
        if (_timeShow == 0) {
          _timer.Enabled = false;
          // PerformClick goes through the normal Click handler, so the dialog closes as if the
          // user had pressed the button.
          _button.PerformClick();
        }
      }

      public void Dispose()
      {
        if(_timer != null) _timer.Dispose();
      }
    }
  }
}
