namespace Lesenka
{
    partial class Frm_SettingJob
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.btn_symbolCfg = new System.Windows.Forms.Button();
            this.label_Info = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btn_Store = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btn_Paste = new System.Windows.Forms.Button();
            this.btn_Copy = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.calcStartCena = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.textBox_Info = new System.Windows.Forms.TextBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.Primechanie = new System.Windows.Forms.TextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.btn_Lesenka = new System.Windows.Forms.Button();
            this.label_name2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.trailingProcUp = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.trailingProc = new System.Windows.Forms.TextBox();
            this.btn_InsertDepo = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.reload = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.KolOrder = new System.Windows.Forms.TextBox();
            this.firstStep = new System.Windows.Forms.TextBox();
            this.depositOrderVal = new System.Windows.Forms.ComboBox();
            this.orderStep = new System.Windows.Forms.TextBox();
            this.profit = new System.Windows.Forms.TextBox();
            this.plusStep = new System.Windows.Forms.TextBox();
            this.depositOrder = new System.Windows.Forms.TextBox();
            this.label_profit = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.martingale = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label_depOrders = new System.Windows.Forms.Label();
            this.limitDeposit = new System.Windows.Forms.TextBox();
            this.trailing = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label_LimDepozit = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label_navar = new System.Windows.Forms.Label();
            this.textBox_navar = new System.Windows.Forms.TextBox();
            this.LDeystOtkup = new System.Windows.Forms.Label();
            this.LSumComsa1Otkup = new System.Windows.Forms.Label();
            this.Comission2 = new System.Windows.Forms.TextBox();
            this.quantity2 = new System.Windows.Forms.TextBox();
            this.LKursFirstOrderOtkup = new System.Windows.Forms.Label();
            this.LSumOrderOtkup = new System.Windows.Forms.Label();
            this.price2 = new System.Windows.Forms.TextBox();
            this.quantityVal2_2 = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.LDeyst = new System.Windows.Forms.Label();
            this.LSumComsa1 = new System.Windows.Forms.Label();
            this.Comission1 = new System.Windows.Forms.TextBox();
            this.quantity1 = new System.Windows.Forms.TextBox();
            this.textBoxBTC = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxUSDT = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.LKursFirstOrder = new System.Windows.Forms.Label();
            this.LSumOrder = new System.Windows.Forms.Label();
            this.price1 = new System.Windows.Forms.TextBox();
            this.quantityVal2_1 = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.textBoxPriceCur = new System.Windows.Forms.TextBox();
            this.LKurs = new System.Windows.Forms.Label();
            this.label_name1 = new System.Windows.Forms.Label();
            this.Btn_RefreshPrice = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel4);
            this.panel1.Controls.Add(this.label_Info);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 540);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(560, 38);
            this.panel1.TabIndex = 19;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.btn_symbolCfg);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(67, 38);
            this.panel4.TabIndex = 36;
            // 
            // btn_symbolCfg
            // 
            this.btn_symbolCfg.Location = new System.Drawing.Point(3, 3);
            this.btn_symbolCfg.Name = "btn_symbolCfg";
            this.btn_symbolCfg.Size = new System.Drawing.Size(61, 32);
            this.btn_symbolCfg.TabIndex = 44;
            this.btn_symbolCfg.Text = "Symbol";
            this.btn_symbolCfg.UseVisualStyleBackColor = true;
            this.btn_symbolCfg.Click += new System.EventHandler(this.btn_symbolCfg_Click);
            // 
            // label_Info
            // 
            this.label_Info.AutoSize = true;
            this.label_Info.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_Info.ForeColor = System.Drawing.Color.Red;
            this.label_Info.Location = new System.Drawing.Point(73, 13);
            this.label_Info.Name = "label_Info";
            this.label_Info.Size = new System.Drawing.Size(39, 13);
            this.label_Info.TabIndex = 35;
            this.label_Info.Text = "Name";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btn_Store);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(381, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(179, 38);
            this.panel2.TabIndex = 1;
            // 
            // btn_Store
            // 
            this.btn_Store.Location = new System.Drawing.Point(3, 3);
            this.btn_Store.Name = "btn_Store";
            this.btn_Store.Size = new System.Drawing.Size(172, 32);
            this.btn_Store.TabIndex = 0;
            this.btn_Store.Text = "Применить";
            this.btn_Store.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btn_Paste);
            this.panel3.Controls.Add(this.btn_Copy);
            this.panel3.Controls.Add(this.label6);
            this.panel3.Controls.Add(this.calcStartCena);
            this.panel3.Controls.Add(this.button1);
            this.panel3.Controls.Add(this.tabControl1);
            this.panel3.Controls.Add(this.checkBox1);
            this.panel3.Controls.Add(this.btn_Lesenka);
            this.panel3.Controls.Add(this.label_name2);
            this.panel3.Controls.Add(this.groupBox1);
            this.panel3.Controls.Add(this.groupBox3);
            this.panel3.Controls.Add(this.groupBox2);
            this.panel3.Controls.Add(this.textBoxPriceCur);
            this.panel3.Controls.Add(this.LKurs);
            this.panel3.Controls.Add(this.label_name1);
            this.panel3.Controls.Add(this.Btn_RefreshPrice);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(560, 534);
            this.panel3.TabIndex = 43;
            // 
            // btn_Paste
            // 
            this.btn_Paste.Location = new System.Drawing.Point(106, 504);
            this.btn_Paste.Name = "btn_Paste";
            this.btn_Paste.Size = new System.Drawing.Size(84, 23);
            this.btn_Paste.TabIndex = 55;
            this.btn_Paste.Text = "Paste";
            this.btn_Paste.UseVisualStyleBackColor = true;
            this.btn_Paste.Click += new System.EventHandler(this.btn_Paste_Click);
            // 
            // btn_Copy
            // 
            this.btn_Copy.Location = new System.Drawing.Point(7, 504);
            this.btn_Copy.Name = "btn_Copy";
            this.btn_Copy.Size = new System.Drawing.Size(84, 23);
            this.btn_Copy.TabIndex = 54;
            this.btn_Copy.Text = "Copy";
            this.btn_Copy.UseVisualStyleBackColor = true;
            this.btn_Copy.Click += new System.EventHandler(this.btn_Copy_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(294, 55);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(141, 13);
            this.label6.TabIndex = 53;
            this.label6.Text = "Пересчитать от этой цены";
            // 
            // calcStartCena
            // 
            this.calcStartCena.Location = new System.Drawing.Point(197, 52);
            this.calcStartCena.Name = "calcStartCena";
            this.calcStartCena.Size = new System.Drawing.Size(91, 20);
            this.calcStartCena.TabIndex = 52;
            this.calcStartCena.Text = "0";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(7, 477);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(183, 23);
            this.button1.TabIndex = 46;
            this.button1.Text = "ScreeShot in Clipboard";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(197, 356);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(358, 175);
            this.tabControl1.TabIndex = 44;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage1.Controls.Add(this.textBox_Info);
            this.tabPage1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(350, 149);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Расчеты";
            // 
            // textBox_Info
            // 
            this.textBox_Info.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox_Info.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox_Info.Location = new System.Drawing.Point(3, 3);
            this.textBox_Info.Multiline = true;
            this.textBox_Info.Name = "textBox_Info";
            this.textBox_Info.Size = new System.Drawing.Size(344, 143);
            this.textBox_Info.TabIndex = 30;
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage2.Controls.Add(this.Primechanie);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(350, 149);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Примечание";
            // 
            // Primechanie
            // 
            this.Primechanie.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Primechanie.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Primechanie.Location = new System.Drawing.Point(3, 3);
            this.Primechanie.Multiline = true;
            this.Primechanie.Name = "Primechanie";
            this.Primechanie.Size = new System.Drawing.Size(344, 143);
            this.Primechanie.TabIndex = 31;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(12, 454);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(159, 17);
            this.checkBox1.TabIndex = 43;
            this.checkBox1.Text = "Первый ордер из задания";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // btn_Lesenka
            // 
            this.btn_Lesenka.Location = new System.Drawing.Point(408, 16);
            this.btn_Lesenka.Name = "btn_Lesenka";
            this.btn_Lesenka.Size = new System.Drawing.Size(142, 23);
            this.btn_Lesenka.TabIndex = 42;
            this.btn_Lesenka.Text = "Сетка ордеров";
            this.btn_Lesenka.UseVisualStyleBackColor = true;
            this.btn_Lesenka.Click += new System.EventHandler(this.btn_Lesenka_Click);
            // 
            // label_name2
            // 
            this.label_name2.AutoSize = true;
            this.label_name2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_name2.ForeColor = System.Drawing.Color.Red;
            this.label_name2.Location = new System.Drawing.Point(12, 21);
            this.label_name2.Name = "label_name2";
            this.label_name2.Size = new System.Drawing.Size(39, 13);
            this.label_name2.TabIndex = 34;
            this.label_name2.Text = "Name";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.trailingProcUp);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.trailingProc);
            this.groupBox1.Controls.Add(this.btn_InsertDepo);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.reload);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.KolOrder);
            this.groupBox1.Controls.Add(this.firstStep);
            this.groupBox1.Controls.Add(this.depositOrderVal);
            this.groupBox1.Controls.Add(this.orderStep);
            this.groupBox1.Controls.Add(this.profit);
            this.groupBox1.Controls.Add(this.plusStep);
            this.groupBox1.Controls.Add(this.depositOrder);
            this.groupBox1.Controls.Add(this.label_profit);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.martingale);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.label_depOrders);
            this.groupBox1.Controls.Add(this.limitDeposit);
            this.groupBox1.Controls.Add(this.trailing);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label_LimDepozit);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(7, 37);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(184, 411);
            this.groupBox1.TabIndex = 21;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Настройки задания";
            // 
            // label14
            // 
            this.label14.ForeColor = System.Drawing.Color.Red;
            this.label14.Location = new System.Drawing.Point(2, 282);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(172, 60);
            this.label14.TabIndex = 51;
            this.label14.Text = "Внимание!!! При работе в режиме трейлинга  продажа идет по маркету.";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.ForeColor = System.Drawing.Color.Maroon;
            this.label15.Location = new System.Drawing.Point(2, 386);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(111, 13);
            this.label15.TabIndex = 50;
            this.label15.Text = "Увеличение стопа %";
            // 
            // trailingProcUp
            // 
            this.trailingProcUp.Location = new System.Drawing.Point(115, 383);
            this.trailingProcUp.Name = "trailingProcUp";
            this.trailingProcUp.Size = new System.Drawing.Size(51, 20);
            this.trailingProcUp.TabIndex = 49;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.ForeColor = System.Drawing.Color.Maroon;
            this.label13.Location = new System.Drawing.Point(30, 360);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(81, 13);
            this.label13.TabIndex = 47;
            this.label13.Text = "Трейлинг стоп";
            // 
            // trailingProc
            // 
            this.trailingProc.Location = new System.Drawing.Point(115, 357);
            this.trailingProc.Name = "trailingProc";
            this.trailingProc.Size = new System.Drawing.Size(51, 20);
            this.trailingProc.TabIndex = 46;
            // 
            // btn_InsertDepo
            // 
            this.btn_InsertDepo.Location = new System.Drawing.Point(0, 166);
            this.btn_InsertDepo.Name = "btn_InsertDepo";
            this.btn_InsertDepo.Size = new System.Drawing.Size(25, 24);
            this.btn_InsertDepo.TabIndex = 45;
            this.btn_InsertDepo.UseVisualStyleBackColor = true;
            this.btn_InsertDepo.Click += new System.EventHandler(this.btn_InsertDepo_Click);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.ForeColor = System.Drawing.Color.Maroon;
            this.label11.Location = new System.Drawing.Point(29, 262);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(80, 13);
            this.label11.TabIndex = 24;
            this.label11.Text = "Перестановка";
            // 
            // reload
            // 
            this.reload.Location = new System.Drawing.Point(115, 259);
            this.reload.Name = "reload";
            this.reload.Size = new System.Drawing.Size(51, 20);
            this.reload.TabIndex = 23;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.ForeColor = System.Drawing.Color.Maroon;
            this.label12.Location = new System.Drawing.Point(23, 236);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(86, 13);
            this.label12.TabIndex = 22;
            this.label12.Text = "Кол-во ордеров";
            // 
            // KolOrder
            // 
            this.KolOrder.Location = new System.Drawing.Point(115, 233);
            this.KolOrder.Name = "KolOrder";
            this.KolOrder.Size = new System.Drawing.Size(51, 20);
            this.KolOrder.TabIndex = 21;
            // 
            // firstStep
            // 
            this.firstStep.Location = new System.Drawing.Point(30, 19);
            this.firstStep.Name = "firstStep";
            this.firstStep.Size = new System.Drawing.Size(51, 20);
            this.firstStep.TabIndex = 3;
            // 
            // depositOrderVal
            // 
            this.depositOrderVal.FormattingEnabled = true;
            this.depositOrderVal.Location = new System.Drawing.Point(87, 142);
            this.depositOrderVal.Name = "depositOrderVal";
            this.depositOrderVal.Size = new System.Drawing.Size(78, 21);
            this.depositOrderVal.TabIndex = 20;
            // 
            // orderStep
            // 
            this.orderStep.Location = new System.Drawing.Point(30, 45);
            this.orderStep.Name = "orderStep";
            this.orderStep.Size = new System.Drawing.Size(51, 20);
            this.orderStep.TabIndex = 5;
            // 
            // profit
            // 
            this.profit.Location = new System.Drawing.Point(30, 207);
            this.profit.Name = "profit";
            this.profit.Size = new System.Drawing.Size(51, 20);
            this.profit.TabIndex = 13;
            // 
            // plusStep
            // 
            this.plusStep.Location = new System.Drawing.Point(30, 71);
            this.plusStep.Name = "plusStep";
            this.plusStep.Size = new System.Drawing.Size(51, 20);
            this.plusStep.TabIndex = 7;
            // 
            // depositOrder
            // 
            this.depositOrder.Location = new System.Drawing.Point(30, 142);
            this.depositOrder.Name = "depositOrder";
            this.depositOrder.Size = new System.Drawing.Size(51, 20);
            this.depositOrder.TabIndex = 9;
            // 
            // label_profit
            // 
            this.label_profit.AutoSize = true;
            this.label_profit.ForeColor = System.Drawing.Color.Maroon;
            this.label_profit.Location = new System.Drawing.Point(30, 191);
            this.label_profit.Name = "label_profit";
            this.label_profit.Size = new System.Drawing.Size(53, 13);
            this.label_profit.TabIndex = 15;
            this.label_profit.Text = "Прибыль";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.ForeColor = System.Drawing.Color.Maroon;
            this.label8.Location = new System.Drawing.Point(87, 100);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(68, 13);
            this.label8.TabIndex = 18;
            this.label8.Text = "Мартингейл";
            // 
            // martingale
            // 
            this.martingale.Location = new System.Drawing.Point(30, 97);
            this.martingale.Name = "martingale";
            this.martingale.Size = new System.Drawing.Size(51, 20);
            this.martingale.TabIndex = 17;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.ForeColor = System.Drawing.Color.Maroon;
            this.label7.Location = new System.Drawing.Point(115, 191);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(58, 13);
            this.label7.TabIndex = 16;
            this.label7.Text = "Комиссия";
            // 
            // label_depOrders
            // 
            this.label_depOrders.AutoSize = true;
            this.label_depOrders.Location = new System.Drawing.Point(53, 126);
            this.label_depOrders.Name = "label_depOrders";
            this.label_depOrders.Size = new System.Drawing.Size(80, 13);
            this.label_depOrders.TabIndex = 10;
            this.label_depOrders.Text = "Первый ордер";
            // 
            // limitDeposit
            // 
            this.limitDeposit.Location = new System.Drawing.Point(30, 168);
            this.limitDeposit.Name = "limitDeposit";
            this.limitDeposit.Size = new System.Drawing.Size(51, 20);
            this.limitDeposit.TabIndex = 11;
            // 
            // trailing
            // 
            this.trailing.Location = new System.Drawing.Point(115, 207);
            this.trailing.Name = "trailing";
            this.trailing.Size = new System.Drawing.Size(51, 20);
            this.trailing.TabIndex = 14;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Maroon;
            this.label3.Location = new System.Drawing.Point(87, 74);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(96, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Увеличение шага";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Maroon;
            this.label1.Location = new System.Drawing.Point(87, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Первый шаг";
            // 
            // label_LimDepozit
            // 
            this.label_LimDepozit.AutoSize = true;
            this.label_LimDepozit.Location = new System.Drawing.Point(87, 171);
            this.label_LimDepozit.Name = "label_LimDepozit";
            this.label_LimDepozit.Size = new System.Drawing.Size(51, 13);
            this.label_LimDepozit.TabIndex = 12;
            this.label_LimDepozit.Text = "Депозит";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Maroon;
            this.label2.Location = new System.Drawing.Point(87, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(94, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Следующие шаги";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label_navar);
            this.groupBox3.Controls.Add(this.textBox_navar);
            this.groupBox3.Controls.Add(this.LDeystOtkup);
            this.groupBox3.Controls.Add(this.LSumComsa1Otkup);
            this.groupBox3.Controls.Add(this.Comission2);
            this.groupBox3.Controls.Add(this.quantity2);
            this.groupBox3.Controls.Add(this.LKursFirstOrderOtkup);
            this.groupBox3.Controls.Add(this.LSumOrderOtkup);
            this.groupBox3.Controls.Add(this.price2);
            this.groupBox3.Controls.Add(this.quantityVal2_2);
            this.groupBox3.Controls.Add(this.label16);
            this.groupBox3.Controls.Add(this.label17);
            this.groupBox3.ForeColor = System.Drawing.Color.Blue;
            this.groupBox3.Location = new System.Drawing.Point(197, 235);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(353, 118);
            this.groupBox3.TabIndex = 41;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Расчетные параметры первого откупного ордера";
            // 
            // label_navar
            // 
            this.label_navar.AutoSize = true;
            this.label_navar.ForeColor = System.Drawing.Color.Black;
            this.label_navar.Location = new System.Drawing.Point(13, 69);
            this.label_navar.Name = "label_navar";
            this.label_navar.Size = new System.Drawing.Size(53, 13);
            this.label_navar.TabIndex = 45;
            this.label_navar.Text = "Прибыль";
            // 
            // textBox_navar
            // 
            this.textBox_navar.Location = new System.Drawing.Point(16, 85);
            this.textBox_navar.Name = "textBox_navar";
            this.textBox_navar.ReadOnly = true;
            this.textBox_navar.Size = new System.Drawing.Size(91, 20);
            this.textBox_navar.TabIndex = 44;
            // 
            // LDeystOtkup
            // 
            this.LDeystOtkup.AutoSize = true;
            this.LDeystOtkup.ForeColor = System.Drawing.Color.Black;
            this.LDeystOtkup.Location = new System.Drawing.Point(242, 22);
            this.LDeystOtkup.Name = "LDeystOtkup";
            this.LDeystOtkup.Size = new System.Drawing.Size(88, 13);
            this.LDeystOtkup.TabIndex = 43;
            this.LDeystOtkup.Text = "Продадим VAL2";
            // 
            // LSumComsa1Otkup
            // 
            this.LSumComsa1Otkup.AutoSize = true;
            this.LSumComsa1Otkup.ForeColor = System.Drawing.Color.Black;
            this.LSumComsa1Otkup.Location = new System.Drawing.Point(196, 69);
            this.LSumComsa1Otkup.Name = "LSumComsa1Otkup";
            this.LSumComsa1Otkup.Size = new System.Drawing.Size(57, 13);
            this.LSumComsa1Otkup.TabIndex = 43;
            this.LSumComsa1Otkup.Text = "комиссия";
            // 
            // Comission2
            // 
            this.Comission2.Location = new System.Drawing.Point(199, 85);
            this.Comission2.Name = "Comission2";
            this.Comission2.ReadOnly = true;
            this.Comission2.Size = new System.Drawing.Size(137, 20);
            this.Comission2.TabIndex = 42;
            // 
            // quantity2
            // 
            this.quantity2.Location = new System.Drawing.Point(16, 38);
            this.quantity2.Name = "quantity2";
            this.quantity2.ReadOnly = true;
            this.quantity2.Size = new System.Drawing.Size(91, 20);
            this.quantity2.TabIndex = 22;
            // 
            // LKursFirstOrderOtkup
            // 
            this.LKursFirstOrderOtkup.AutoSize = true;
            this.LKursFirstOrderOtkup.ForeColor = System.Drawing.Color.Black;
            this.LKursFirstOrderOtkup.Location = new System.Drawing.Point(121, 23);
            this.LKursFirstOrderOtkup.Name = "LKursFirstOrderOtkup";
            this.LKursFirstOrderOtkup.Size = new System.Drawing.Size(62, 13);
            this.LKursFirstOrderOtkup.TabIndex = 39;
            this.LKursFirstOrderOtkup.Text = "Цена VAL2";
            // 
            // LSumOrderOtkup
            // 
            this.LSumOrderOtkup.AutoSize = true;
            this.LSumOrderOtkup.ForeColor = System.Drawing.Color.Black;
            this.LSumOrderOtkup.Location = new System.Drawing.Point(16, 22);
            this.LSumOrderOtkup.Name = "LSumOrderOtkup";
            this.LSumOrderOtkup.Size = new System.Drawing.Size(68, 13);
            this.LSumOrderOtkup.TabIndex = 23;
            this.LSumOrderOtkup.Text = "Кол-во в Val";
            // 
            // price2
            // 
            this.price2.Location = new System.Drawing.Point(124, 38);
            this.price2.Name = "price2";
            this.price2.ReadOnly = true;
            this.price2.Size = new System.Drawing.Size(91, 20);
            this.price2.TabIndex = 38;
            // 
            // quantityVal2_2
            // 
            this.quantityVal2_2.Location = new System.Drawing.Point(245, 38);
            this.quantityVal2_2.Name = "quantityVal2_2";
            this.quantityVal2_2.ReadOnly = true;
            this.quantityVal2_2.Size = new System.Drawing.Size(91, 20);
            this.quantityVal2_2.TabIndex = 35;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(111, 41);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(12, 13);
            this.label16.TabIndex = 37;
            this.label16.Text = "x";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(226, 41);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(13, 13);
            this.label17.TabIndex = 36;
            this.label17.Text = "=";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.LDeyst);
            this.groupBox2.Controls.Add(this.LSumComsa1);
            this.groupBox2.Controls.Add(this.Comission1);
            this.groupBox2.Controls.Add(this.quantity1);
            this.groupBox2.Controls.Add(this.textBoxBTC);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.textBoxUSDT);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.LKursFirstOrder);
            this.groupBox2.Controls.Add(this.LSumOrder);
            this.groupBox2.Controls.Add(this.price1);
            this.groupBox2.Controls.Add(this.quantityVal2_1);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.ForeColor = System.Drawing.Color.Blue;
            this.groupBox2.Location = new System.Drawing.Point(197, 111);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(353, 118);
            this.groupBox2.TabIndex = 40;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Параметры первого ордера";
            // 
            // LDeyst
            // 
            this.LDeyst.AutoSize = true;
            this.LDeyst.ForeColor = System.Drawing.Color.Black;
            this.LDeyst.Location = new System.Drawing.Point(242, 23);
            this.LDeyst.Name = "LDeyst";
            this.LDeyst.Size = new System.Drawing.Size(88, 13);
            this.LDeyst.TabIndex = 42;
            this.LDeyst.Text = "Продадим VAL2";
            // 
            // LSumComsa1
            // 
            this.LSumComsa1.AutoSize = true;
            this.LSumComsa1.ForeColor = System.Drawing.Color.Black;
            this.LSumComsa1.Location = new System.Drawing.Point(196, 74);
            this.LSumComsa1.Name = "LSumComsa1";
            this.LSumComsa1.Size = new System.Drawing.Size(57, 13);
            this.LSumComsa1.TabIndex = 41;
            this.LSumComsa1.Text = "комиссия";
            // 
            // Comission1
            // 
            this.Comission1.Location = new System.Drawing.Point(199, 90);
            this.Comission1.Name = "Comission1";
            this.Comission1.ReadOnly = true;
            this.Comission1.Size = new System.Drawing.Size(137, 20);
            this.Comission1.TabIndex = 40;
            // 
            // quantity1
            // 
            this.quantity1.Location = new System.Drawing.Point(16, 38);
            this.quantity1.Name = "quantity1";
            this.quantity1.ReadOnly = true;
            this.quantity1.Size = new System.Drawing.Size(91, 20);
            this.quantity1.TabIndex = 22;
            // 
            // textBoxBTC
            // 
            this.textBoxBTC.Location = new System.Drawing.Point(16, 90);
            this.textBoxBTC.Name = "textBoxBTC";
            this.textBoxBTC.ReadOnly = true;
            this.textBoxBTC.Size = new System.Drawing.Size(91, 20);
            this.textBoxBTC.TabIndex = 26;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ForeColor = System.Drawing.Color.Black;
            this.label5.Location = new System.Drawing.Point(113, 93);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(37, 13);
            this.label5.TabIndex = 27;
            this.label5.Text = "в BTC";
            // 
            // textBoxUSDT
            // 
            this.textBoxUSDT.Location = new System.Drawing.Point(16, 64);
            this.textBoxUSDT.Name = "textBoxUSDT";
            this.textBoxUSDT.ReadOnly = true;
            this.textBoxUSDT.Size = new System.Drawing.Size(91, 20);
            this.textBoxUSDT.TabIndex = 24;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.label4.Location = new System.Drawing.Point(113, 67);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(46, 13);
            this.label4.TabIndex = 25;
            this.label4.Text = "в USDT";
            // 
            // LKursFirstOrder
            // 
            this.LKursFirstOrder.AutoSize = true;
            this.LKursFirstOrder.ForeColor = System.Drawing.Color.Black;
            this.LKursFirstOrder.Location = new System.Drawing.Point(121, 23);
            this.LKursFirstOrder.Name = "LKursFirstOrder";
            this.LKursFirstOrder.Size = new System.Drawing.Size(62, 13);
            this.LKursFirstOrder.TabIndex = 39;
            this.LKursFirstOrder.Text = "Цена VAL2";
            // 
            // LSumOrder
            // 
            this.LSumOrder.AutoSize = true;
            this.LSumOrder.ForeColor = System.Drawing.Color.Black;
            this.LSumOrder.Location = new System.Drawing.Point(16, 22);
            this.LSumOrder.Name = "LSumOrder";
            this.LSumOrder.Size = new System.Drawing.Size(68, 13);
            this.LSumOrder.TabIndex = 23;
            this.LSumOrder.Text = "Кол-во в Val";
            // 
            // price1
            // 
            this.price1.Location = new System.Drawing.Point(124, 38);
            this.price1.Name = "price1";
            this.price1.ReadOnly = true;
            this.price1.Size = new System.Drawing.Size(91, 20);
            this.price1.TabIndex = 38;
            // 
            // quantityVal2_1
            // 
            this.quantityVal2_1.Location = new System.Drawing.Point(245, 38);
            this.quantityVal2_1.Name = "quantityVal2_1";
            this.quantityVal2_1.ReadOnly = true;
            this.quantityVal2_1.Size = new System.Drawing.Size(91, 20);
            this.quantityVal2_1.TabIndex = 35;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(111, 41);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(12, 13);
            this.label10.TabIndex = 37;
            this.label10.Text = "x";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(226, 41);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(13, 13);
            this.label9.TabIndex = 36;
            this.label9.Text = "=";
            // 
            // textBoxPriceCur
            // 
            this.textBoxPriceCur.Location = new System.Drawing.Point(197, 78);
            this.textBoxPriceCur.Name = "textBoxPriceCur";
            this.textBoxPriceCur.ReadOnly = true;
            this.textBoxPriceCur.Size = new System.Drawing.Size(91, 20);
            this.textBoxPriceCur.TabIndex = 30;
            // 
            // LKurs
            // 
            this.LKurs.AutoSize = true;
            this.LKurs.Location = new System.Drawing.Point(294, 81);
            this.LKurs.Name = "LKurs";
            this.LKurs.Size = new System.Drawing.Size(108, 13);
            this.LKurs.TabIndex = 31;
            this.LKurs.Text = "Цена VAL2 текущая";
            // 
            // label_name1
            // 
            this.label_name1.AutoSize = true;
            this.label_name1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_name1.ForeColor = System.Drawing.Color.Blue;
            this.label_name1.Location = new System.Drawing.Point(12, 8);
            this.label_name1.Name = "label_name1";
            this.label_name1.Size = new System.Drawing.Size(39, 13);
            this.label_name1.TabIndex = 33;
            this.label_name1.Text = "Name";
            // 
            // Btn_RefreshPrice
            // 
            this.Btn_RefreshPrice.Location = new System.Drawing.Point(197, 16);
            this.Btn_RefreshPrice.Name = "Btn_RefreshPrice";
            this.Btn_RefreshPrice.Size = new System.Drawing.Size(205, 23);
            this.Btn_RefreshPrice.TabIndex = 32;
            this.Btn_RefreshPrice.Text = "Обновить";
            this.Btn_RefreshPrice.UseVisualStyleBackColor = true;
            // 
            // Frm_SettingJob
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 578);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_SettingJob";
            this.Text = "Настройки";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox plusStep;
        private System.Windows.Forms.Label label_profit;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox trailing;
        private System.Windows.Forms.TextBox martingale;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox depositOrder;
        private System.Windows.Forms.TextBox orderStep;
        private System.Windows.Forms.TextBox profit;
        private System.Windows.Forms.Label label_depOrders;
        private System.Windows.Forms.TextBox firstStep;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label_LimDepozit;
        private System.Windows.Forms.TextBox limitDeposit;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btn_Store;
        private System.Windows.Forms.ComboBox depositOrderVal;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TextBox quantity1;
        private System.Windows.Forms.Label LSumOrder;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxUSDT;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBoxBTC;
        private System.Windows.Forms.Label LKurs;
        private System.Windows.Forms.TextBox textBoxPriceCur;
        private System.Windows.Forms.Button Btn_RefreshPrice;
        private System.Windows.Forms.Label label_name2;
        private System.Windows.Forms.Label label_name1;
        private System.Windows.Forms.TextBox quantityVal2_1;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox price1;
        private System.Windows.Forms.Label LKursFirstOrder;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox KolOrder;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox quantity2;
        private System.Windows.Forms.Label LKursFirstOrderOtkup;
        private System.Windows.Forms.Label LSumOrderOtkup;
        private System.Windows.Forms.TextBox price2;
        private System.Windows.Forms.TextBox quantityVal2_2;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox Comission1;
        private System.Windows.Forms.Label LSumComsa1;
        private System.Windows.Forms.Label LSumComsa1Otkup;
        private System.Windows.Forms.TextBox Comission2;
        private System.Windows.Forms.Label label_Info;
        private System.Windows.Forms.Label LDeyst;
        private System.Windows.Forms.Label LDeystOtkup;
        private System.Windows.Forms.Label label_navar;
        private System.Windows.Forms.TextBox textBox_navar;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btn_Lesenka;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox reload;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Button btn_symbolCfg;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button btn_InsertDepo;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox trailingProc;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox trailingProcUp;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TextBox textBox_Info;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TextBox Primechanie;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox calcStartCena;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btn_Copy;
        private System.Windows.Forms.Button btn_Paste;
    }
}
