/*
 * Lets the user pick a date-time interval with two pickers and an on/off checkbox, and gives it to
 * callers as text or as an SQL BETWEEN condition. Start must run once the control sits on a form.
 * It loads settings from an XML file named after that form, builds the context menu and subscribes
 * the handlers, and the settings are stored again when the form closes. Menu presets go through
 * MenuClick and SetSost, which fill both pickers at once. Edits by hand go through ValueChanged,
 * which keeps the start no later than the end and, when the interval is frozen, moves the other
 * end by the same amount.
 */
using MyNewDataGrid;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using TypeLib;

namespace MyLib
{
    /// <summary>
    /// Выбор интервала дат с контекстным меню быстрых интервалов и сохранением настроек.
    /// </summary>
    public class MyIntDat : UserControl

    {
        /// <summary>
        /// State kept in the settings file: the last interval, the freeze and shift-correction
        /// flags, the preset applied at start (0 keeps the last interval, 1 to 3 pick day, week or
        /// month) and whether the interval is enabled.
        /// </summary>
        public class SetMyIntDat
        {
            public DateTime LastDat1;
            public DateTime LastDat2;
            public bool Lastfrosen;
            public bool Lastkorr;
            public int StartVid;
            public bool EnableIntDat;
        }
        /// <summary>
        /// Picker that reports changes through MyEventValueChanged instead of the standard event.
        /// While the calendar drop-down is open, changes are held back and one notice is raised on
        /// close-up, only if the value differs from the one it had when the calendar opened. The
        /// override never calls the base method, so the standard ValueChanged event is raised only
        /// through MyValueChanged.
        /// </summary>
        public class MyDateTimePicker : DateTimePicker
        {
            private bool _openCalendar;
            private DateTime _oldValue; //предыдущее значение
            public MyDateTimePicker()
            {
                DropDown += MyDateTimePickerDropDown;
                CloseUp += OnCloseUp;
            }
            private void OnCloseUp(object sender, EventArgs eventArgs)
            {
                _openCalendar = false;
                if (_oldValue == Value) return;
                MyEventValueChanged?.Invoke(this, new EventArgs());
            }
            private void MyDateTimePickerDropDown(object sender, EventArgs e)
            {
                _openCalendar = true;
                _oldValue = Value;
            }
            public event EventHandler<EventArgs> MyEventValueChanged;
            protected override void OnValueChanged(EventArgs e)
            {
                // Moving through the open calendar changes Value many times; these changes are
                // ignored here and reported once by OnCloseUp.
                if (_openCalendar) return;
                MyEventValueChanged?.Invoke(this, new EventArgs());
            }

            /// <summary>
            /// Raises the standard ValueChanged event without MyEventValueChanged, so outside
            /// subscribers learn of a change after the control has finished adjusting both ends.
            /// </summary>
            public void MyValueChanged()
            {
                base.OnValueChanged(new EventArgs());
            }
        }
        private readonly MyDateTimePicker _dateTimePicker1;
        private readonly MyDateTimePicker _dateTimePicker2;
        readonly CheckBox _checkBox;
        private ContextMenuStrip _popUp;
        private ToolStripMenuItem _setting;
        private ToolStripMenuItem _moroz;
        private ToolStripMenuItem _korr;
        private ToolStripMenuItem _enbl;
        /// <summary>
        /// Shift start time given to Start; only its hour, minute and second are used.
        /// </summary>
        private DateTime _korrTime ;
        /// <summary>
        /// Offset added to every preset: the shift start when correction is on, otherwise midnight,
        /// which adds nothing.
        /// </summary>
        private DateTime _curkorrTime;
        private MySetting<SetMyIntDat> _mySetting;
        /// <summary>
        /// Shared by every instance; the public Start overloads pass it as the shift start, so it
        /// must be set before they are called.
        /// </summary>
        public static DateTime NormaStart;

        public override string ToString()
        {
            // Gives "с start по end" when the interval is enabled, otherwise only the start.
            return _checkBox.Checked ?  "с " + _dateTimePicker1.Value.ToString("dd.MM.yyyy HH:mm:ss") + " по " +
                _dateTimePicker2.Value.ToString("dd.MM.yyyy HH:mm:ss") : _dateTimePicker1.Value.ToString("dd.MM.yyyy HH:mm:ss");
        }
        public MyIntDat() 
        {
            // A height of 43 fits the two 20-pixel pickers placed at y 0 and y 23.
            Size = new Size(137, 43);
            _dateTimePicker1 = new MyDateTimePicker
            {
                Size = new Size(137, 20),
                Location = new Point(0,0),
                CustomFormat = "dd.MM.yyyy HH:mm:ss",
                Format = DateTimePickerFormat.Custom
            };
            _dateTimePicker2 = new MyDateTimePicker
            {
                Size = new Size(137, 20),
                Location = new Point(0,23),
                CustomFormat = "dd.MM.yyyy HH:mm:ss",
                Format = DateTimePickerFormat.Custom
            };
            _checkBox = new CheckBox();
            Controls.AddRange(new Control[] { _dateTimePicker1, _dateTimePicker2, _checkBox });
        }

        /// <summary>
        /// Defaults handed to Load: today 00:00 to tomorrow 00:00, no freeze, preset 0 and interval
        /// enabled. Lastkorr is not set here.
        /// </summary>
        private void DefSetting()
        {
            _mySetting.Data.LastDat1 = DateTime.Today;
            _mySetting.Data.LastDat2 = DateTime.Today.AddDays(1);
            _mySetting.Data.StartVid = 0;
            _mySetting.Data.Lastfrosen = false;
            _mySetting.Data.EnableIntDat = true;
        }

        /// <summary>
        /// старт
        /// </summary>
        public void Start()
        {
            Start(NormaStart, false);
        }
        public void Start(bool onOff)
        {
            Start(NormaStart, onOff);
        }
        private void Start(DateTime korTime, bool onOff)
        {
           // ParentForm and FindForm must be non-null, so this runs only after the control is on a
           // form. For a form named Form1 the file is Tmp\MyIntDatSettingForm1.xml under the
           // startup folder.
           _mySetting = new MySetting<SetMyIntDat>(Application.StartupPath + "\\Tmp\\" +
                string.Format("MyIntDatSetting{0}.xml", ParentForm.Name), false);
            _mySetting.Load(DefSetting);
            // Settings are written back only when the form closes.
            FindForm().Closing += MyIntDatClosing;
           
            _korrTime = korTime;
            _dateTimePicker1.Value = _mySetting.Data.LastDat1;
            _dateTimePicker1.Name = "dateTimePicker1";
            _dateTimePicker2.Value = _mySetting.Data.LastDat2;
            _dateTimePicker2.Name = "dateTimePicker2";
            _checkBox.Checked = _mySetting.Data.EnableIntDat;
            _popUp = new ContextMenuStrip();
            _setting = new ToolStripMenuItem("Настройка загрузки");
            _enbl = new ToolStripMenuItem("Включить/отключить интервал дат", null, MenuClick);

            // The on/off item appears only when the caller asks for it, at the top of the menu.
            if (onOff)
            {
                _popUp.Items.Add(_enbl);
                _popUp.Items.Add("-");
            }
            _enbl.CheckOnClick = true;
            _enbl.Checked = _mySetting.Data.EnableIntDat;

            _popUp.Items.Add("Показать вчерашний день", null, MenuClick);
            _popUp.Items.Add("-");
            _popUp.Items.Add("Показать текущий день", null, MenuClick);
            _popUp.Items.Add("Показать текущую неделю", null, MenuClick);
            _popUp.Items.Add("Показать текущий месяц", null, MenuClick);
            _popUp.Items.Add("Показать текущий год", null, MenuClick);
            _popUp.Items.Add("-");
            _popUp.Items.Add("Показать прошлый месяц", null, MenuClick);
            _popUp.Items.Add("Показать этот месяц прошлого года", null, MenuClick);
            _popUp.Items.Add("Показать прошлый год", null, MenuClick);
            _popUp.Items.Add("-");
            _moroz = new ToolStripMenuItem("Заморозить / разморозить интервал");
            _moroz.Click += MenuClick;
            _moroz.Checked = _mySetting.Data.Lastfrosen;
            _moroz.CheckOnClick = true;
            _korr = new ToolStripMenuItem("Корректировать на начало смены");
            _korr.Click += MenuClick;
            _korr.Checked = _mySetting.Data.Lastkorr;
            _korr.CheckOnClick = true;
            // Restores the correction chosen last time, so presets picked in this session start at
            // the shift time at once.
            _curkorrTime = _korr.Checked ? _korrTime : DateTime.Parse("00:00:00");
            _popUp.Items.Add(_moroz);
            _popUp.Items.Add(_korr);
            _popUp.Items.Add("-");
            _popUp.Items.Add(_setting);
            _setting.DropDownItems.Add("Последнее введенное", null, MenuClick);
            _setting.DropDownItems.Add("Текущий день", null, MenuClick);
            _setting.DropDownItems.Add("Текущая неделя", null, MenuClick);
            _setting.DropDownItems.Add("Текущий месяц", null, MenuClick);

            ContextMenuStrip = _popUp;
            // Handlers are attached after the pickers got their stored values, so loading does not
            // run ValueChanged.
            _dateTimePicker1.MyEventValueChanged += ValueChanged;
            _dateTimePicker2.MyEventValueChanged += ValueChanged;
            _checkBox.CheckedChanged += ValueChanged;

            // The startup preset is applied by passing a temporary item whose text matches a menu
            // case. A value above 3 leaves the text empty, no case matches, and the stored
            // interval stays.
            if (_mySetting.Data.StartVid > 0)
            {
                ToolStripMenuItem tmp = new ToolStripMenuItem();
                switch (_mySetting.Data.StartVid)
                {
                    case 1: tmp.Text = "Показать текущий день"; break;
                    case 2: tmp.Text = "Показать текущую неделю"; break;
                    case 3: tmp.Text = "Показать текущий месяц"; break;
                }
                MenuClick(tmp, new EventArgs());
            }
            SettingFlag();
        }

        private void MyIntDatClosing(object sender, CancelEventArgs e)
        {
            _mySetting.Store("");
        }

        /// <summary>
        /// Ticks the start-preset item that matches StartVid. Matching is by text, so these strings
        /// must stay equal to the ones added in Start.
        /// </summary>
        private void SettingFlag()
        {
            foreach (ToolStripMenuItem t in _setting.DropDownItems)
            {
                switch (t.Text)
                {
                    case "Последнее введенное": t.Checked = _mySetting.Data.StartVid == 0; break;
                    case "Текущий день": t.Checked = _mySetting.Data.StartVid == 1; break;
                    case "Текущая неделя": t.Checked = _mySetting.Data.StartVid == 2; break;
                    case "Текущий месяц": t.Checked = _mySetting.Data.StartVid == 3; break;
                }
            }
        }
        /// <summary>
        /// Sets both ends in one step. ValueChanged is detached while the pickers are assigned, so
        /// freezing or ordering does not move the other end. The settings are then updated and one
        /// standard ValueChanged is raised from the first picker. Before Start has built the menu
        /// it does nothing.
        /// </summary>
        private void SetSost(bool moroz, bool enableInterval, DateTime dat1,DateTime dat2)
        {
            if (_moroz == null) return;
            _dateTimePicker1.MyEventValueChanged -= ValueChanged;
            _dateTimePicker2.MyEventValueChanged -= ValueChanged;
            _dateTimePicker1.Value = dat1;
            _dateTimePicker2.Value = dat2;
            _dateTimePicker1.MyEventValueChanged += ValueChanged;
            _dateTimePicker2.MyEventValueChanged += ValueChanged;
            _moroz.Checked = moroz;
            _mySetting.Data.Lastfrosen = moroz;
            // Changing the checkbox also raises CheckedChanged, which runs ValueChanged with the
            // checkbox as sender and records the current values.
            _checkBox.Checked = enableInterval;
            _enbl.Checked = _mySetting.Data.EnableIntDat;
            _mySetting.Data.EnableIntDat = enableInterval;
            _mySetting.Data.LastDat1 = _dateTimePicker1.Value;
            _mySetting.Data.LastDat2 = _dateTimePicker2.Value;
            _mySetting.Data.EnableIntDat = enableInterval;
            _dateTimePicker1.MyValueChanged();
        }

        /// <summary>
        /// Every item shares this handler, and items are told apart by their text. Presets pass
        /// false for the freeze flag, so choosing one unfreezes the interval. Each preset adds the
        /// _curkorrTime offset to both ends: with an 08:00 offset the current day runs from today
        /// 08:00 to tomorrow 07:59:59.
        /// </summary>
        private void MenuClick(object sender, EventArgs e)
        {
            DateTime start;
            DateTime end;
            int dayOfWeek;
            switch (((ToolStripMenuItem)sender).Text)
            {
                case "Включить/отключить интервал дат": _checkBox.Checked = !_checkBox.Checked; break;
                case "Показать вчерашний день":
                    // TimeSpan(-1, h, m, s) is one day back plus the offset. With 08:00 it is
                    // minus 16 hours, giving yesterday 08:00 to today 07:59:59.
                    SetSost(false, true, DateTime.Today.Add(new TimeSpan(-1, _curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)),
    new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59).Add(new TimeSpan(-1, _curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)));
                    break;
                case "Показать текущий день":
                    start = DateTime.Today.Add(new TimeSpan( _curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second));
                    end = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second));
                    SetSost(false, true, start,end);
                    break;
                case "Показать текущую неделю":
                    // The week runs Monday to Sunday. On Wednesday (3) the start is 3 days back
                    // plus 1, which is two days ago. On Sunday (0) it is 6 days back, so Sunday
                    // ends the week and does not start the next one.
                    dayOfWeek = (int) DateTime.Today.DayOfWeek;
                    SetSost(false, true, DateTime.Today.AddDays(-dayOfWeek + ((dayOfWeek == 0) ? -6 : 1)).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)),
                        new DateTime(DateTime.Today.AddDays(-dayOfWeek + 6 + ((dayOfWeek == 0) ? -6 : 1)).Year, DateTime.Today.AddDays(-dayOfWeek + 6 + ((dayOfWeek == 0) ? -6 : 1)).Month,
                        DateTime.Today.AddDays(-dayOfWeek + 6 + ((dayOfWeek == 0) ? -6 : 1)).Day, 23, 59, 59).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)));
                   break;
                case "Показать текущий месяц":
                    SetSost(false, true, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)), 
                        new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month), 23, 59, 59).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)));
                    break;
                case "Показать текущий год":
                    SetSost(false, true, new DateTime(DateTime.Today.Year, 1, 1).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)),
                        new DateTime(DateTime.Today.Year, 12, 31, 23, 59, 59).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)));
                    break;
                case "Показать прошлый месяц":
                    // In January the previous month is December of the year before, since Month-1
                    // would be 0.
                    if (DateTime.Today.Month == 1)
                        SetSost(false, true, new DateTime(DateTime.Today.Year-1, 12, 1).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)),
                                                new DateTime(DateTime.Today.Year - 1, 12, 31, 23, 59, 59).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)));
                    else
                    SetSost(false, true, new DateTime(DateTime.Today.Year, DateTime.Today.Month-1, 1).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)),
                        new DateTime(DateTime.Today.Year, DateTime.Today.Month-1, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month-1), 23, 59, 59).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)));
                    break;
                case "Показать этот месяц прошлого года":
                    // DaysInMonth of the previous year gives 28 or 29 for February, as that year
                    // requires.
                    SetSost(false, true, new DateTime(DateTime.Today.Year - 1, DateTime.Today.Month, 1).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)),
                        new DateTime(DateTime.Today.Year - 1, DateTime.Today.Month, DateTime.DaysInMonth(DateTime.Today.Year - 1, DateTime.Today.Month), 23, 59, 59).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)));
                    break;
                case "Показать прошлый год":
                    SetSost(false, true, new DateTime(DateTime.Today.Year - 1, 1, 1).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)),
                        new DateTime(DateTime.Today.Year - 1, 12, 31, 23, 59, 59).Add(new TimeSpan(_curkorrTime.Hour, _curkorrTime.Minute, _curkorrTime.Second)));
                    break;
                // Choosing the last-entered start also clears the freeze, both in the menu and in
                // the settings.
                case "Последнее введенное": _moroz.Checked=false;
                    _mySetting.Data.Lastfrosen = false; _mySetting.Data.StartVid = 0; SettingFlag();
                    break;
                case "Текущий день": _mySetting.Data.StartVid = 1; SettingFlag(); break;
                case "Текущая неделя": _mySetting.Data.StartVid = 2; SettingFlag(); break;
                case "Текущий месяц": _mySetting.Data.StartVid = 3; SettingFlag(); break;
                // CheckOnClick has already flipped Checked when Click is raised, so the stored
                // flag takes the new state.
                case "Заморозить / разморозить интервал":
                    _mySetting.Data.Lastfrosen = ((ToolStripMenuItem)sender).Checked;
                    break;
                case "Корректировать на начало смены":
                    _mySetting.Data.Lastkorr = ((ToolStripMenuItem)sender).Checked;
                    // The start moves to the shift time on its own date and the end keeps the
                    // range's length. Unchecking moves no dates; only later presets lose the shift.
                    if (_mySetting.Data.Lastkorr)
                    {
                        DateTime d4 = _dateTimePicker2.Value;
                        TimeSpan ts = d4.Subtract(_dateTimePicker1.Value);
                        // Example: 10.03 00:00 to 11.03 00:00 with an 08:00 shift becomes 10.03
                        // 08:00 to 11.03 08:00. SetSost also clears the freeze.
                        SetSost(false, true, GetMyDt(_dateTimePicker1.Value, _korrTime), GetMyDt(_dateTimePicker1.Value, _korrTime).Add(ts));
                    }
                    _curkorrTime = _korr.Checked ? _korrTime : DateTime.Parse("00:00:00");
                    break;

            }
        }

        public bool EnabledInterval
        {
            get { return _checkBox.Checked; }
            // Keeps both dates but goes through SetSost, so it also clears the freeze and does
            // nothing before Start.
            set { SetSost(false,value,_dateTimePicker1.Value,_dateTimePicker2.Value); }
        }

        private DateTime GetMyDt(DateTime date,DateTime time)
        {
            // Joins the date part of date with the time part of time as text and parses the result
            // back; fractions of a second are dropped.
            return GetDateTime(date.ToString("dd.MM.yyyy") + " " + time.ToString("HH:mm:ss"), "dd.MM.yyyy HH:mm:ss");
        }
        /// <summary>
        /// Убираем копеечную проблему с различными региональными настройками
        /// </summary>
        public static DateTime GetDateTime(string data, string format="dd.MM.yyyy HH:mm:ss")
        {
            // ParseExact throws FormatException when data does not match format.
            return DateTime.ParseExact(data, format, new CultureInfo("ru-RU"));
        }

        /// <summary>
        /// Handles user edits from either picker and from the checkbox. When frozen, the other end
        /// moves by the same amount the edited end moved from its stored value: for 10.03–12.03,
        /// moving the start to 11.03 is a one-day shift and gives an end of 13.03. The stored
        /// LastDat values are updated last because they are the base for the next shift.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                if (sender.Equals(_dateTimePicker1))
                {
                    if (_mySetting.Data.Lastfrosen)
                    {
                        try
                        {
                            TimeSpan ts = _dateTimePicker1.Value.Subtract(_mySetting.Data.LastDat1);
                            _dateTimePicker2.MyEventValueChanged -= ValueChanged;
                            _dateTimePicker2.Value = _dateTimePicker2.Value.Add(ts);
                            _dateTimePicker2.MyEventValueChanged += ValueChanged;
                        }
                        catch (Exception ex)
                        {
                            // Errors from the shift, such as a result beyond the picker's allowed
                            // range, are only shown; the other end keeps its value.
                            MessageBox.Show(ex.Message);

                        }
                    }
                    // Keeps the start no later than the end by pulling the end up to the new
                    // start.
                    if (_dateTimePicker1.Value > _dateTimePicker2.Value)
                    {
                        _dateTimePicker2.MyEventValueChanged -= ValueChanged;
                        _dateTimePicker2.Value = _dateTimePicker1.Value;
                        _dateTimePicker2.MyEventValueChanged += ValueChanged;
                    }
                    // Detached around MyValueChanged so the raised notice cannot re-enter this
                    // handler.
                    _dateTimePicker1.MyEventValueChanged -= ValueChanged;
                    _dateTimePicker1.MyValueChanged();
                    _dateTimePicker1.MyEventValueChanged += ValueChanged;
                }
                if (sender.Equals(_dateTimePicker2))
                {
                    if (_mySetting.Data.Lastfrosen)
                    {
                        try
                        {
                            TimeSpan ts = _dateTimePicker2.Value.Subtract(_mySetting.Data.LastDat2);
                            _dateTimePicker1.MyEventValueChanged -= ValueChanged;
                            _dateTimePicker1.Value = _dateTimePicker1.Value.Add(ts);
                            _dateTimePicker1.MyEventValueChanged += ValueChanged;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);

                        }
                    }
                    // Pulls the start down to a new end that lies before it.
                    if (_dateTimePicker1.Value > _dateTimePicker2.Value)
                    {
                        _dateTimePicker1.MyEventValueChanged -= ValueChanged;
                        _dateTimePicker1.Value = _dateTimePicker2.Value;
                        _dateTimePicker1.MyEventValueChanged += ValueChanged;
                    }
                    _dateTimePicker2.MyEventValueChanged -= ValueChanged;
                    _dateTimePicker2.MyValueChanged();
                    _dateTimePicker2.MyEventValueChanged += ValueChanged;
                   
                }
            }
            _mySetting.Data.LastDat1 = _dateTimePicker1.Value;
            _mySetting.Data.LastDat2 = _dateTimePicker2.Value;
            _mySetting.Data.EnableIntDat = _checkBox.Checked;
        }
        /// <summary>
        /// 1 and 2 give the start and end pickers, 3 gives the checkbox, and any other number gives
        /// a new empty object.
        /// </summary>
        public object GetCtrl(int num)
        {
            switch (num)
            {
                case 1: return _dateTimePicker1; 
                case 2: return _dateTimePicker2; 
                case 3: return _checkBox; 
                default: return new object();
            }
        }

        /// <summary>
        /// Widens the interval to hold date by moving only the bound it lies outside. The
        /// assignment goes through OnValueChanged and ValueChanged, so with freezing on the other
        /// end moves as well.
        /// </summary>
        public void DateSetVisible(DateTime date)
        {
            if (date < _dateTimePicker1.Value) _dateTimePicker1.Value = date;
            else if (date > _dateTimePicker2.Value) _dateTimePicker2.Value = date;
        }
        /// <summary>
        /// Returns "(1=1)" when the interval is disabled. That condition holds for every row, so
        /// callers can always join the result into a WHERE clause. Otherwise both ends are written
        /// month first for Convert style 101.
        /// </summary>
        public string CreateBetween(string fild)
        {
            if (!_checkBox.Checked) return "(1=1)";
            return string.Format("({0} BETWEEN Convert(Datetime,'{1}',101) AND Convert(Datetime,'{2}',101))", fild,
                _dateTimePicker1.Value.ToString("MM/dd/yyyy HH:mm:ss"),
                _dateTimePicker2.Value.ToString("MM/dd/yyyy HH:mm:ss"));
        }
    }
}
