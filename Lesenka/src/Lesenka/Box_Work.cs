using System;
using System.Windows.Forms;
using Lesenka.Bot;

namespace Lesenka
{
    /// <summary>
    /// A list of bots (their Workers), each shown by its pair; GetKeyWork gives the selected bot's
    /// key and KeyWorkChanged tells when that key changes.
    /// </summary>
    public class Box_Work : ListBox
    {
        private int _lastKey = -1;

        public event EventHandler KeyWorkChanged;

        /// <summary>
        /// The keyWork of the selected bot, -1 when none is selected.
        /// </summary>
        public int GetKeyWork()
        {
            return SelectedItem is Worker work ? work.KeyWork : -1;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (GetKeyWork() == _lastKey) return;
            _lastKey = GetKeyWork();
            KeyWorkChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnFormat(ListControlConvertEventArgs e)
        {
            if (e.ListItem is Worker work)
                e.Value = $"{work.KeyWork}. {work.CurrentSetting.Description} ({(KeyBirga)work.CurrentSetting.Birga})" +
                          (work.Status == Worker.BotStatus.StopWait ? " - стоп после цикла" : "");
            base.OnFormat(e);
        }
    }
}
