using System;
using System.Drawing;
using System.Windows.Forms;

using TypeLib;

namespace Lesenka
{
    /// <summary>
    /// The program's settings: the language (applied and written to Language.txt as soon as it is
    /// chosen) and the exchange secrets, which are kept encrypted in key.xml and saved by btn_Store.
    /// The API keys and the public key come from the key activation and are not shown here.
    /// </summary>
    public class FrmSetting : MyForm
    {
        readonly MySetting<SettingKey> _setting;
        readonly ComboBox cmbLanguage = new ComboBox { Name = "cmbLanguage", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 30), Width = 300 };
        readonly TextBox secretBinance = new TextBox { Name = "secretBinance", UseSystemPasswordChar = true, Location = new Point(12, 90), Width = 300 };
        readonly TextBox secretHitBtc = new TextBox { Name = "secretHitBtc", UseSystemPasswordChar = true, Location = new Point(12, 140), Width = 300 };
        readonly Button btn_Store = new Button { Name = "btn_Store", Text = "Сохранить", Location = new Point(212, 180), Size = new Size(100, 28) };

        public FrmSetting(Form owner, MySetting<SettingKey> setting) : base(owner, true)
        {
            _setting = setting;
            Name = "FrmSetting";
            Text = "Настройки";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(326, 222);

            Controls.Add(new Label { Text = "Язык программы", Location = new Point(12, 10), AutoSize = true });
            Controls.Add(cmbLanguage);
            Controls.Add(new Label { Text = "Секретный ключ Binance", Location = new Point(12, 70), AutoSize = true });
            Controls.Add(secretBinance);
            Controls.Add(new Label { Text = "Секретный ключ HitBtc", Location = new Point(12, 120), AutoSize = true });
            Controls.Add(secretHitBtc);
            Controls.Add(btn_Store);
            AcceptButton = btn_Store;

            // The combo is on the form before it is filled, so its first entry is selected without
            // being taken for the user's choice.
            new Language.SetComboBox(cmbLanguage, true);

            // A secret never written is an empty raw field, which Mono's TripleDES won't decrypt.
            if (_setting.Data.YOURSECRET_Binance != "") secretBinance.Text = _setting.Data.YOURSECRETCrypt_Binance;
            if (_setting.Data.YOURSECRET_HitBtc != "") secretHitBtc.Text = _setting.Data.YOURSECRETCrypt_HitBtc;

            btn_Store.Click += (snd, arg) =>
            {
                _setting.Data.YOURSECRETCrypt_Binance = secretBinance.Text.Trim();
                _setting.Data.YOURSECRETCrypt_HitBtc = secretHitBtc.Text.Trim();
                _setting.Store();
                Close();
            };
        }
    }
}
