namespace Lesenka
{
    partial class Frm_main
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Frm_main));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.dataGridView_Orders = new System.Windows.Forms.DataGridView();
            this.label3 = new System.Windows.Forms.Label();
            this.panel15 = new System.Windows.Forms.Panel();
            this.checkBox_onlyCurrent = new System.Windows.Forms.CheckBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label33 = new System.Windows.Forms.Label();
            this.btn_delData = new System.Windows.Forms.Button();
            this.CompressDBExit = new System.Windows.Forms.CheckBox();
            this.label32 = new System.Windows.Forms.Label();
            this.btn_clearExchangeInfo = new System.Windows.Forms.Button();
            this.label31 = new System.Windows.Forms.Label();
            this.btn_Reset = new System.Windows.Forms.Button();
            this.userBuySellCalc = new System.Windows.Forms.Button();
            this.label28 = new System.Windows.Forms.Label();
            this.userBuySell = new System.Windows.Forms.Button();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.panel11 = new System.Windows.Forms.Panel();
            this.label26 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.cmbTime = new System.Windows.Forms.ComboBox();
            this.label15 = new System.Windows.Forms.Label();
            this.panelInfo = new System.Windows.Forms.Panel();
            this.panel_AllContent = new System.Windows.Forms.Panel();
            this.panelBotInfo = new System.Windows.Forms.Panel();
            this.panelDataBotInfo = new System.Windows.Forms.Panel();
            this.panel14 = new System.Windows.Forms.Panel();
            this.panel_setPara = new System.Windows.Forms.Panel();
            this.label_set = new System.Windows.Forms.Label();
            this.btn_Reload = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label_ALL004V = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.label_ALL003V = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.label_ALL002V = new System.Windows.Forms.Label();
            this.label_ALL002 = new System.Windows.Forms.Label();
            this.label_ALL001V = new System.Windows.Forms.Label();
            this.label_ALL001 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label27 = new System.Windows.Forms.Label();
            this.label_005V = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label_004 = new System.Windows.Forms.Label();
            this.label_000V = new System.Windows.Forms.Label();
            this.label_004V = new System.Windows.Forms.Label();
            this.label_003 = new System.Windows.Forms.Label();
            this.label_003V = new System.Windows.Forms.Label();
            this.label_002 = new System.Windows.Forms.Label();
            this.label_002V = new System.Windows.Forms.Label();
            this.label_001V = new System.Windows.Forms.Label();
            this.label_001 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label_02B = new System.Windows.Forms.Label();
            this.label_02VB = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label_05 = new System.Windows.Forms.Label();
            this.label_05V = new System.Windows.Forms.Label();
            this.lPingPrice = new System.Windows.Forms.Label();
            this.label_00V = new System.Windows.Forms.Label();
            this.label_04 = new System.Windows.Forms.Label();
            this.label_04V = new System.Windows.Forms.Label();
            this.label_03 = new System.Windows.Forms.Label();
            this.label_03V = new System.Windows.Forms.Label();
            this.label_02 = new System.Windows.Forms.Label();
            this.label_02V = new System.Windows.Forms.Label();
            this.label_01V = new System.Windows.Forms.Label();
            this.label_01 = new System.Windows.Forms.Label();
            this.strNamePara = new System.Windows.Forms.Label();
            this.TimeOrderUpdate = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel_Logger = new System.Windows.Forms.Panel();
            this.dataGridView_logger = new System.Windows.Forms.DataGridView();
            this.panel12 = new System.Windows.Forms.Panel();
            this.textBox_message = new System.Windows.Forms.TextBox();
            this.panel9 = new System.Windows.Forms.Panel();
            this.panel8 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.panelTorgSing = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.demoRegim = new System.Windows.Forms.CheckBox();
            this.labelWait = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.swcLeverage = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.listBoxHTTPEvent = new System.Windows.Forms.ListBox();
            this.label11 = new System.Windows.Forms.Label();
            this.swcEndSell01 = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.swcEndBy01 = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.swcSum01 = new System.Windows.Forms.TextBox();
            this.swcVal01 = new System.Windows.Forms.TextBox();
            this.labelMyIp = new System.Windows.Forms.Label();
            this.listBoxEvent = new System.Windows.Forms.ListBox();
            this.btn_Start = new System.Windows.Forms.Button();
            this.btn_Stop = new System.Windows.Forms.Button();
            this.btn_Sell = new System.Windows.Forms.Button();
            this.btn_By = new System.Windows.Forms.Button();
            this.panel7 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btn_VisSWC = new System.Windows.Forms.Button();
            this.btn_VisLog = new System.Windows.Forms.Button();
            this.btn_VisBot = new System.Windows.Forms.Button();
            this.panel10 = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.btnSettingJobRunning = new System.Windows.Forms.Button();
            this.btn_BotCancelStop = new System.Windows.Forms.Button();
            this.listBox_Running = new Box_Work();
            this.btn_BotRunStop = new System.Windows.Forms.Button();
            this.btnSettingJobUnRunning = new System.Windows.Forms.Button();
            this.btnNewJob = new System.Windows.Forms.Button();
            this.btnRunUnRunning = new System.Windows.Forms.Button();
            this.btn_revision = new System.Windows.Forms.Button();
            this.listBox_UnRunning = new Box_Work();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnSetting = new System.Windows.Forms.Button();
            this.lDateStart = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btn_Down = new System.Windows.Forms.Button();
            this.btn_Close = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.lTimeJob = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Orders)).BeginInit();
            this.panel15.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            this.panel11.SuspendLayout();
            this.panelInfo.SuspendLayout();
            this.panel_AllContent.SuspendLayout();
            this.panelBotInfo.SuspendLayout();
            this.panelDataBotInfo.SuspendLayout();
            this.panel_setPara.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel_Logger.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_logger)).BeginInit();
            this.panel12.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panelTorgSing.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel10.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.Controls.Add(this.tabControl1);
            // 
            // splitContainer1.Panel2
            // 
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            this.splitContainer1.Panel2.Controls.Add(this.chart1);
            this.splitContainer1.Panel2.Controls.Add(this.panel11);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Controls.Add(this.dataGridView_Orders);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.panel15);
            this.tabPage1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // dataGridView_Orders
            // 
            resources.ApplyResources(this.dataGridView_Orders, "dataGridView_Orders");
            this.dataGridView_Orders.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_Orders.Name = "dataGridView_Orders";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.FromArgb(0, 64, 0);
            this.label3.ForeColor = System.Drawing.Color.Yellow;
            this.label3.Name = "label3";
            // 
            // panel15
            // 
            resources.ApplyResources(this.panel15, "panel15");
            this.panel15.Controls.Add(this.checkBox_onlyCurrent);
            this.panel15.Name = "panel15";
            // 
            // checkBox_onlyCurrent
            // 
            resources.ApplyResources(this.checkBox_onlyCurrent, "checkBox_onlyCurrent");
            this.checkBox_onlyCurrent.Name = "checkBox_onlyCurrent";
            this.checkBox_onlyCurrent.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Controls.Add(this.label33);
            this.tabPage2.Controls.Add(this.btn_delData);
            this.tabPage2.Controls.Add(this.CompressDBExit);
            this.tabPage2.Controls.Add(this.label32);
            this.tabPage2.Controls.Add(this.btn_clearExchangeInfo);
            this.tabPage2.Controls.Add(this.label31);
            this.tabPage2.Controls.Add(this.btn_Reset);
            this.tabPage2.Controls.Add(this.userBuySellCalc);
            this.tabPage2.Controls.Add(this.label28);
            this.tabPage2.Controls.Add(this.userBuySell);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // label33
            // 
            resources.ApplyResources(this.label33, "label33");
            this.label33.ForeColor = System.Drawing.Color.Blue;
            this.label33.Name = "label33";
            // 
            // btn_delData
            // 
            resources.ApplyResources(this.btn_delData, "btn_delData");
            this.btn_delData.Name = "btn_delData";
            this.btn_delData.UseVisualStyleBackColor = true;
            this.btn_delData.Click += new System.EventHandler(this.btn_delData_Click);
            // 
            // CompressDBExit
            // 
            resources.ApplyResources(this.CompressDBExit, "CompressDBExit");
            this.CompressDBExit.Name = "CompressDBExit";
            this.CompressDBExit.UseVisualStyleBackColor = true;
            // 
            // label32
            // 
            resources.ApplyResources(this.label32, "label32");
            this.label32.ForeColor = System.Drawing.Color.Blue;
            this.label32.Name = "label32";
            // 
            // btn_clearExchangeInfo
            // 
            resources.ApplyResources(this.btn_clearExchangeInfo, "btn_clearExchangeInfo");
            this.btn_clearExchangeInfo.Name = "btn_clearExchangeInfo";
            this.btn_clearExchangeInfo.UseVisualStyleBackColor = true;
            // 
            // label31
            // 
            resources.ApplyResources(this.label31, "label31");
            this.label31.ForeColor = System.Drawing.Color.Red;
            this.label31.Name = "label31";
            // 
            // btn_Reset
            // 
            resources.ApplyResources(this.btn_Reset, "btn_Reset");
            this.btn_Reset.Name = "btn_Reset";
            this.btn_Reset.UseVisualStyleBackColor = true;
            // 
            // userBuySellCalc
            // 
            resources.ApplyResources(this.userBuySellCalc, "userBuySellCalc");
            this.userBuySellCalc.Name = "userBuySellCalc";
            this.userBuySellCalc.UseVisualStyleBackColor = true;
            // 
            // label28
            // 
            resources.ApplyResources(this.label28, "label28");
            this.label28.ForeColor = System.Drawing.Color.Blue;
            this.label28.Name = "label28";
            // 
            // userBuySell
            // 
            resources.ApplyResources(this.userBuySell, "userBuySell");
            this.userBuySell.Name = "userBuySell";
            this.userBuySell.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            resources.ApplyResources(this.tabPage3, "tabPage3");
            this.tabPage3.Controls.Add(this.textBox2);
            this.tabPage3.Controls.Add(this.textBox1);
            this.tabPage3.Controls.Add(this.button1);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // textBox2
            // 
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.Name = "textBox2";
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // chart1
            // 
            resources.ApplyResources(this.chart1, "chart1");
            this.chart1.BackColor = System.Drawing.SystemColors.Control;
            this.chart1.Name = "chart1";
            // 
            // panel11
            // 
            resources.ApplyResources(this.panel11, "panel11");
            this.panel11.Controls.Add(this.label26);
            this.panel11.Controls.Add(this.label25);
            this.panel11.Controls.Add(this.label24);
            this.panel11.Controls.Add(this.label23);
            this.panel11.Controls.Add(this.label22);
            this.panel11.Controls.Add(this.label21);
            this.panel11.Controls.Add(this.label20);
            this.panel11.Controls.Add(this.label19);
            this.panel11.Controls.Add(this.label18);
            this.panel11.Controls.Add(this.label17);
            this.panel11.Controls.Add(this.label16);
            this.panel11.Controls.Add(this.cmbTime);
            this.panel11.Controls.Add(this.label15);
            this.panel11.Name = "panel11";
            // 
            // label26
            // 
            resources.ApplyResources(this.label26, "label26");
            this.label26.ForeColor = System.Drawing.Color.Blue;
            this.label26.Name = "label26";
            // 
            // label25
            // 
            resources.ApplyResources(this.label25, "label25");
            this.label25.ForeColor = System.Drawing.Color.Blue;
            this.label25.Name = "label25";
            // 
            // label24
            // 
            resources.ApplyResources(this.label24, "label24");
            this.label24.ForeColor = System.Drawing.Color.Red;
            this.label24.Name = "label24";
            // 
            // label23
            // 
            resources.ApplyResources(this.label23, "label23");
            this.label23.ForeColor = System.Drawing.Color.Red;
            this.label23.Name = "label23";
            // 
            // label22
            // 
            resources.ApplyResources(this.label22, "label22");
            this.label22.ForeColor = System.Drawing.Color.Red;
            this.label22.Name = "label22";
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.ForeColor = System.Drawing.Color.Red;
            this.label21.Name = "label21";
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.ForeColor = System.Drawing.Color.Red;
            this.label20.Name = "label20";
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.ForeColor = System.Drawing.Color.Blue;
            this.label19.Name = "label19";
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.ForeColor = System.Drawing.Color.Blue;
            this.label18.Name = "label18";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.ForeColor = System.Drawing.Color.Blue;
            this.label17.Name = "label17";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.ForeColor = System.Drawing.Color.Blue;
            this.label16.Name = "label16";
            // 
            // cmbTime
            // 
            resources.ApplyResources(this.cmbTime, "cmbTime");
            this.cmbTime.FormattingEnabled = true;
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Tag = "SelectedItem";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.BackColor = System.Drawing.Color.FromArgb(0, 64, 0);
            this.label15.ForeColor = System.Drawing.Color.Yellow;
            this.label15.Name = "label15";
            // 
            // panelInfo
            // 
            resources.ApplyResources(this.panelInfo, "panelInfo");
            this.panelInfo.Controls.Add(this.panel_AllContent);
            this.panelInfo.Controls.Add(this.panel7);
            this.panelInfo.Controls.Add(this.panel6);
            this.panelInfo.Controls.Add(this.panel1);
            this.panelInfo.Name = "panelInfo";
            // 
            // panel_AllContent
            // 
            resources.ApplyResources(this.panel_AllContent, "panel_AllContent");
            this.panel_AllContent.Controls.Add(this.panelBotInfo);
            this.panel_AllContent.Controls.Add(this.panel_Logger);
            this.panel_AllContent.Controls.Add(this.panelTorgSing);
            this.panel_AllContent.Name = "panel_AllContent";
            // 
            // panelBotInfo
            // 
            resources.ApplyResources(this.panelBotInfo, "panelBotInfo");
            this.panelBotInfo.Controls.Add(this.panelDataBotInfo);
            this.panelBotInfo.Name = "panelBotInfo";
            // 
            // panelDataBotInfo
            // 
            resources.ApplyResources(this.panelDataBotInfo, "panelDataBotInfo");
            this.panelDataBotInfo.Controls.Add(this.splitContainer1);
            this.panelDataBotInfo.Controls.Add(this.panel14);
            this.panelDataBotInfo.Controls.Add(this.panel_setPara);
            this.panelDataBotInfo.Name = "panelDataBotInfo";
            // 
            // panel14
            // 
            resources.ApplyResources(this.panel14, "panel14");
            this.panel14.Name = "panel14";
            // 
            // panel_setPara
            // 
            resources.ApplyResources(this.panel_setPara, "panel_setPara");
            this.panel_setPara.Controls.Add(this.label_set);
            this.panel_setPara.Controls.Add(this.btn_Reload);
            this.panel_setPara.Controls.Add(this.groupBox3);
            this.panel_setPara.Controls.Add(this.groupBox2);
            this.panel_setPara.Controls.Add(this.groupBox1);
            this.panel_setPara.Controls.Add(this.strNamePara);
            this.panel_setPara.Controls.Add(this.TimeOrderUpdate);
            this.panel_setPara.Controls.Add(this.label2);
            this.panel_setPara.Name = "panel_setPara";
            // 
            // label_set
            // 
            resources.ApplyResources(this.label_set, "label_set");
            this.label_set.ForeColor = System.Drawing.Color.Maroon;
            this.label_set.Name = "label_set";
            // 
            // btn_Reload
            // 
            resources.ApplyResources(this.btn_Reload, "btn_Reload");
            this.btn_Reload.Name = "btn_Reload";
            this.btn_Reload.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.label_ALL004V);
            this.groupBox3.Controls.Add(this.label30);
            this.groupBox3.Controls.Add(this.label_ALL003V);
            this.groupBox3.Controls.Add(this.label29);
            this.groupBox3.Controls.Add(this.label_ALL002V);
            this.groupBox3.Controls.Add(this.label_ALL002);
            this.groupBox3.Controls.Add(this.label_ALL001V);
            this.groupBox3.Controls.Add(this.label_ALL001);
            this.groupBox3.ForeColor = System.Drawing.Color.Blue;
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // label_ALL004V
            // 
            resources.ApplyResources(this.label_ALL004V, "label_ALL004V");
            this.label_ALL004V.ForeColor = System.Drawing.Color.Blue;
            this.label_ALL004V.Name = "label_ALL004V";
            // 
            // label30
            // 
            resources.ApplyResources(this.label30, "label30");
            this.label30.ForeColor = System.Drawing.Color.Black;
            this.label30.Name = "label30";
            // 
            // label_ALL003V
            // 
            resources.ApplyResources(this.label_ALL003V, "label_ALL003V");
            this.label_ALL003V.ForeColor = System.Drawing.Color.Blue;
            this.label_ALL003V.Name = "label_ALL003V";
            // 
            // label29
            // 
            resources.ApplyResources(this.label29, "label29");
            this.label29.ForeColor = System.Drawing.Color.Black;
            this.label29.Name = "label29";
            // 
            // label_ALL002V
            // 
            resources.ApplyResources(this.label_ALL002V, "label_ALL002V");
            this.label_ALL002V.ForeColor = System.Drawing.Color.Blue;
            this.label_ALL002V.Name = "label_ALL002V";
            // 
            // label_ALL002
            // 
            resources.ApplyResources(this.label_ALL002, "label_ALL002");
            this.label_ALL002.ForeColor = System.Drawing.Color.Black;
            this.label_ALL002.Name = "label_ALL002";
            // 
            // label_ALL001V
            // 
            resources.ApplyResources(this.label_ALL001V, "label_ALL001V");
            this.label_ALL001V.ForeColor = System.Drawing.Color.Blue;
            this.label_ALL001V.Name = "label_ALL001V";
            // 
            // label_ALL001
            // 
            resources.ApplyResources(this.label_ALL001, "label_ALL001");
            this.label_ALL001.ForeColor = System.Drawing.Color.Black;
            this.label_ALL001.Name = "label_ALL001";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.label27);
            this.groupBox2.Controls.Add(this.label_005V);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.label_004);
            this.groupBox2.Controls.Add(this.label_000V);
            this.groupBox2.Controls.Add(this.label_004V);
            this.groupBox2.Controls.Add(this.label_003);
            this.groupBox2.Controls.Add(this.label_003V);
            this.groupBox2.Controls.Add(this.label_002);
            this.groupBox2.Controls.Add(this.label_002V);
            this.groupBox2.Controls.Add(this.label_001V);
            this.groupBox2.Controls.Add(this.label_001);
            this.groupBox2.ForeColor = System.Drawing.Color.Blue;
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label27
            // 
            resources.ApplyResources(this.label27, "label27");
            this.label27.ForeColor = System.Drawing.Color.Black;
            this.label27.Name = "label27";
            // 
            // label_005V
            // 
            resources.ApplyResources(this.label_005V, "label_005V");
            this.label_005V.ForeColor = System.Drawing.Color.Blue;
            this.label_005V.Name = "label_005V";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.ForeColor = System.Drawing.Color.Black;
            this.label5.Name = "label5";
            // 
            // label_004
            // 
            resources.ApplyResources(this.label_004, "label_004");
            this.label_004.ForeColor = System.Drawing.Color.Black;
            this.label_004.Name = "label_004";
            // 
            // label_000V
            // 
            resources.ApplyResources(this.label_000V, "label_000V");
            this.label_000V.ForeColor = System.Drawing.Color.Blue;
            this.label_000V.Name = "label_000V";
            // 
            // label_004V
            // 
            resources.ApplyResources(this.label_004V, "label_004V");
            this.label_004V.ForeColor = System.Drawing.Color.Blue;
            this.label_004V.Name = "label_004V";
            // 
            // label_003
            // 
            resources.ApplyResources(this.label_003, "label_003");
            this.label_003.ForeColor = System.Drawing.Color.Black;
            this.label_003.Name = "label_003";
            // 
            // label_003V
            // 
            resources.ApplyResources(this.label_003V, "label_003V");
            this.label_003V.ForeColor = System.Drawing.Color.Blue;
            this.label_003V.Name = "label_003V";
            // 
            // label_002
            // 
            resources.ApplyResources(this.label_002, "label_002");
            this.label_002.ForeColor = System.Drawing.Color.Black;
            this.label_002.Name = "label_002";
            // 
            // label_002V
            // 
            resources.ApplyResources(this.label_002V, "label_002V");
            this.label_002V.ForeColor = System.Drawing.Color.Blue;
            this.label_002V.Name = "label_002V";
            // 
            // label_001V
            // 
            resources.ApplyResources(this.label_001V, "label_001V");
            this.label_001V.ForeColor = System.Drawing.Color.Blue;
            this.label_001V.Name = "label_001V";
            // 
            // label_001
            // 
            resources.ApplyResources(this.label_001, "label_001");
            this.label_001.ForeColor = System.Drawing.Color.Black;
            this.label_001.Name = "label_001";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.label_02B);
            this.groupBox1.Controls.Add(this.label_02VB);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.label_05);
            this.groupBox1.Controls.Add(this.label_05V);
            this.groupBox1.Controls.Add(this.lPingPrice);
            this.groupBox1.Controls.Add(this.label_00V);
            this.groupBox1.Controls.Add(this.label_04);
            this.groupBox1.Controls.Add(this.label_04V);
            this.groupBox1.Controls.Add(this.label_03);
            this.groupBox1.Controls.Add(this.label_03V);
            this.groupBox1.Controls.Add(this.label_02);
            this.groupBox1.Controls.Add(this.label_02V);
            this.groupBox1.Controls.Add(this.label_01V);
            this.groupBox1.Controls.Add(this.label_01);
            this.groupBox1.ForeColor = System.Drawing.Color.Blue;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label_02B
            // 
            resources.ApplyResources(this.label_02B, "label_02B");
            this.label_02B.ForeColor = System.Drawing.Color.Black;
            this.label_02B.Name = "label_02B";
            // 
            // label_02VB
            // 
            resources.ApplyResources(this.label_02VB, "label_02VB");
            this.label_02VB.ForeColor = System.Drawing.Color.Blue;
            this.label_02VB.Name = "label_02VB";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.ForeColor = System.Drawing.Color.Black;
            this.label12.Name = "label12";
            // 
            // label_05
            // 
            resources.ApplyResources(this.label_05, "label_05");
            this.label_05.ForeColor = System.Drawing.Color.Black;
            this.label_05.Name = "label_05";
            // 
            // label_05V
            // 
            resources.ApplyResources(this.label_05V, "label_05V");
            this.label_05V.ForeColor = System.Drawing.Color.Blue;
            this.label_05V.Name = "label_05V";
            // 
            // lPingPrice
            // 
            resources.ApplyResources(this.lPingPrice, "lPingPrice");
            this.lPingPrice.Name = "lPingPrice";
            // 
            // label_00V
            // 
            resources.ApplyResources(this.label_00V, "label_00V");
            this.label_00V.ForeColor = System.Drawing.Color.Blue;
            this.label_00V.Name = "label_00V";
            // 
            // label_04
            // 
            resources.ApplyResources(this.label_04, "label_04");
            this.label_04.ForeColor = System.Drawing.Color.Black;
            this.label_04.Name = "label_04";
            // 
            // label_04V
            // 
            resources.ApplyResources(this.label_04V, "label_04V");
            this.label_04V.ForeColor = System.Drawing.Color.Blue;
            this.label_04V.Name = "label_04V";
            // 
            // label_03
            // 
            resources.ApplyResources(this.label_03, "label_03");
            this.label_03.ForeColor = System.Drawing.Color.Black;
            this.label_03.Name = "label_03";
            // 
            // label_03V
            // 
            resources.ApplyResources(this.label_03V, "label_03V");
            this.label_03V.ForeColor = System.Drawing.Color.Blue;
            this.label_03V.Name = "label_03V";
            // 
            // label_02
            // 
            resources.ApplyResources(this.label_02, "label_02");
            this.label_02.ForeColor = System.Drawing.Color.Black;
            this.label_02.Name = "label_02";
            // 
            // label_02V
            // 
            resources.ApplyResources(this.label_02V, "label_02V");
            this.label_02V.ForeColor = System.Drawing.Color.Blue;
            this.label_02V.Name = "label_02V";
            // 
            // label_01V
            // 
            resources.ApplyResources(this.label_01V, "label_01V");
            this.label_01V.ForeColor = System.Drawing.Color.Blue;
            this.label_01V.Name = "label_01V";
            // 
            // label_01
            // 
            resources.ApplyResources(this.label_01, "label_01");
            this.label_01.ForeColor = System.Drawing.Color.Black;
            this.label_01.Name = "label_01";
            // 
            // strNamePara
            // 
            resources.ApplyResources(this.strNamePara, "strNamePara");
            this.strNamePara.ForeColor = System.Drawing.Color.Red;
            this.strNamePara.Name = "strNamePara";
            // 
            // TimeOrderUpdate
            // 
            resources.ApplyResources(this.TimeOrderUpdate, "TimeOrderUpdate");
            this.TimeOrderUpdate.ForeColor = System.Drawing.Color.Blue;
            this.TimeOrderUpdate.Name = "TimeOrderUpdate";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // panel_Logger
            // 
            resources.ApplyResources(this.panel_Logger, "panel_Logger");
            this.panel_Logger.Controls.Add(this.dataGridView_logger);
            this.panel_Logger.Controls.Add(this.panel12);
            this.panel_Logger.Name = "panel_Logger";
            // 
            // dataGridView_logger
            // 
            resources.ApplyResources(this.dataGridView_logger, "dataGridView_logger");
            this.dataGridView_logger.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_logger.Name = "dataGridView_logger";
            // 
            // panel12
            // 
            resources.ApplyResources(this.panel12, "panel12");
            this.panel12.Controls.Add(this.textBox_message);
            this.panel12.Controls.Add(this.panel9);
            this.panel12.Controls.Add(this.panel8);
            this.panel12.Controls.Add(this.panel5);
            this.panel12.Controls.Add(this.panel4);
            this.panel12.Name = "panel12";
            // 
            // textBox_message
            // 
            resources.ApplyResources(this.textBox_message, "textBox_message");
            this.textBox_message.Name = "textBox_message";
            // 
            // panel9
            // 
            resources.ApplyResources(this.panel9, "panel9");
            this.panel9.Name = "panel9";
            // 
            // panel8
            // 
            resources.ApplyResources(this.panel8, "panel8");
            this.panel8.Name = "panel8";
            // 
            // panel5
            // 
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Name = "panel5";
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.checkBox1);
            this.panel4.Name = "panel4";
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // panelTorgSing
            // 
            resources.ApplyResources(this.panelTorgSing, "panelTorgSing");
            this.panelTorgSing.Controls.Add(this.label1);
            this.panelTorgSing.Controls.Add(this.listBox1);
            this.panelTorgSing.Controls.Add(this.demoRegim);
            this.panelTorgSing.Controls.Add(this.labelWait);
            this.panelTorgSing.Controls.Add(this.label14);
            this.panelTorgSing.Controls.Add(this.swcLeverage);
            this.panelTorgSing.Controls.Add(this.label13);
            this.panelTorgSing.Controls.Add(this.listBoxHTTPEvent);
            this.panelTorgSing.Controls.Add(this.label11);
            this.panelTorgSing.Controls.Add(this.swcEndSell01);
            this.panelTorgSing.Controls.Add(this.label10);
            this.panelTorgSing.Controls.Add(this.swcEndBy01);
            this.panelTorgSing.Controls.Add(this.label9);
            this.panelTorgSing.Controls.Add(this.label8);
            this.panelTorgSing.Controls.Add(this.swcSum01);
            this.panelTorgSing.Controls.Add(this.swcVal01);
            this.panelTorgSing.Controls.Add(this.labelMyIp);
            this.panelTorgSing.Controls.Add(this.listBoxEvent);
            this.panelTorgSing.Controls.Add(this.btn_Start);
            this.panelTorgSing.Controls.Add(this.btn_Stop);
            this.panelTorgSing.Controls.Add(this.btn_Sell);
            this.panelTorgSing.Controls.Add(this.btn_By);
            this.panelTorgSing.Name = "panelTorgSing";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // listBox1
            // 
            resources.ApplyResources(this.listBox1, "listBox1");
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Name = "listBox1";
            // 
            // demoRegim
            // 
            resources.ApplyResources(this.demoRegim, "demoRegim");
            this.demoRegim.Name = "demoRegim";
            this.demoRegim.UseVisualStyleBackColor = true;
            // 
            // labelWait
            // 
            resources.ApplyResources(this.labelWait, "labelWait");
            this.labelWait.ForeColor = System.Drawing.Color.Red;
            this.labelWait.Name = "labelWait";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // swcLeverage
            // 
            resources.ApplyResources(this.swcLeverage, "swcLeverage");
            this.swcLeverage.Name = "swcLeverage";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // listBoxHTTPEvent
            // 
            resources.ApplyResources(this.listBoxHTTPEvent, "listBoxHTTPEvent");
            this.listBoxHTTPEvent.FormattingEnabled = true;
            this.listBoxHTTPEvent.Name = "listBoxHTTPEvent";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // swcEndSell01
            // 
            resources.ApplyResources(this.swcEndSell01, "swcEndSell01");
            this.swcEndSell01.Name = "swcEndSell01";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // swcEndBy01
            // 
            resources.ApplyResources(this.swcEndBy01, "swcEndBy01");
            this.swcEndBy01.Name = "swcEndBy01";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // swcSum01
            // 
            resources.ApplyResources(this.swcSum01, "swcSum01");
            this.swcSum01.Name = "swcSum01";
            // 
            // swcVal01
            // 
            resources.ApplyResources(this.swcVal01, "swcVal01");
            this.swcVal01.Name = "swcVal01";
            // 
            // labelMyIp
            // 
            resources.ApplyResources(this.labelMyIp, "labelMyIp");
            this.labelMyIp.Name = "labelMyIp";
            // 
            // listBoxEvent
            // 
            resources.ApplyResources(this.listBoxEvent, "listBoxEvent");
            this.listBoxEvent.FormattingEnabled = true;
            this.listBoxEvent.Name = "listBoxEvent";
            // 
            // btn_Start
            // 
            resources.ApplyResources(this.btn_Start, "btn_Start");
            this.btn_Start.Name = "btn_Start";
            this.btn_Start.UseVisualStyleBackColor = true;
            // 
            // btn_Stop
            // 
            resources.ApplyResources(this.btn_Stop, "btn_Stop");
            this.btn_Stop.Name = "btn_Stop";
            this.btn_Stop.UseVisualStyleBackColor = true;
            // 
            // btn_Sell
            // 
            resources.ApplyResources(this.btn_Sell, "btn_Sell");
            this.btn_Sell.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Sell.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btn_Sell.Name = "btn_Sell";
            this.btn_Sell.UseVisualStyleBackColor = true;
            // 
            // btn_By
            // 
            resources.ApplyResources(this.btn_By, "btn_By");
            this.btn_By.BackColor = System.Drawing.SystemColors.Control;
            this.btn_By.Name = "btn_By";
            this.btn_By.UseVisualStyleBackColor = true;
            // 
            // panel7
            // 
            resources.ApplyResources(this.panel7, "panel7");
            this.panel7.Name = "panel7";
            // 
            // panel6
            // 
            resources.ApplyResources(this.panel6, "panel6");
            this.panel6.Name = "panel6";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.btn_VisSWC);
            this.panel1.Controls.Add(this.btn_VisLog);
            this.panel1.Controls.Add(this.btn_VisBot);
            this.panel1.Controls.Add(this.panel10);
            this.panel1.Controls.Add(this.btnSettingJobUnRunning);
            this.panel1.Controls.Add(this.btnNewJob);
            this.panel1.Controls.Add(this.btnRunUnRunning);
            this.panel1.Controls.Add(this.btn_revision);
            this.panel1.Controls.Add(this.listBox_UnRunning);
            this.panel1.Name = "panel1";
            // 
            // btn_VisSWC
            // 
            resources.ApplyResources(this.btn_VisSWC, "btn_VisSWC");
            this.btn_VisSWC.Name = "btn_VisSWC";
            this.btn_VisSWC.UseVisualStyleBackColor = true;
            // 
            // btn_VisLog
            // 
            resources.ApplyResources(this.btn_VisLog, "btn_VisLog");
            this.btn_VisLog.Name = "btn_VisLog";
            this.btn_VisLog.UseVisualStyleBackColor = true;
            // 
            // btn_VisBot
            // 
            resources.ApplyResources(this.btn_VisBot, "btn_VisBot");
            this.btn_VisBot.Name = "btn_VisBot";
            this.btn_VisBot.UseVisualStyleBackColor = true;
            // 
            // panel10
            // 
            resources.ApplyResources(this.panel10, "panel10");
            this.panel10.Controls.Add(this.label7);
            this.panel10.Controls.Add(this.btnSettingJobRunning);
            this.panel10.Controls.Add(this.btn_BotCancelStop);
            this.panel10.Controls.Add(this.listBox_Running);
            this.panel10.Controls.Add(this.btn_BotRunStop);
            this.panel10.Name = "panel10";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.ForeColor = System.Drawing.Color.Blue;
            this.label7.Name = "label7";
            // 
            // btnSettingJobRunning
            // 
            resources.ApplyResources(this.btnSettingJobRunning, "btnSettingJobRunning");
            this.btnSettingJobRunning.BackgroundImage = global::Lesenka.Properties.Resources.settings;
            this.btnSettingJobRunning.ForeColor = System.Drawing.Color.Blue;
            this.btnSettingJobRunning.Name = "btnSettingJobRunning";
            this.btnSettingJobRunning.UseVisualStyleBackColor = true;
            // 
            // btn_BotCancelStop
            // 
            resources.ApplyResources(this.btn_BotCancelStop, "btn_BotCancelStop");
            this.btn_BotCancelStop.Name = "btn_BotCancelStop";
            this.btn_BotCancelStop.UseVisualStyleBackColor = true;
            // 
            // listBox_Running
            // 
            resources.ApplyResources(this.listBox_Running, "listBox_Running");
            this.listBox_Running.FormattingEnabled = true;
            this.listBox_Running.Name = "listBox_Running";
            // 
            // btn_BotRunStop
            // 
            resources.ApplyResources(this.btn_BotRunStop, "btn_BotRunStop");
            this.btn_BotRunStop.Name = "btn_BotRunStop";
            this.btn_BotRunStop.UseVisualStyleBackColor = true;
            // 
            // btnSettingJobUnRunning
            // 
            resources.ApplyResources(this.btnSettingJobUnRunning, "btnSettingJobUnRunning");
            this.btnSettingJobUnRunning.BackgroundImage = global::Lesenka.Properties.Resources.settings;
            this.btnSettingJobUnRunning.ForeColor = System.Drawing.Color.Blue;
            this.btnSettingJobUnRunning.Name = "btnSettingJobUnRunning";
            this.btnSettingJobUnRunning.UseVisualStyleBackColor = true;
            // 
            // btnNewJob
            // 
            resources.ApplyResources(this.btnNewJob, "btnNewJob");
            this.btnNewJob.Name = "btnNewJob";
            this.btnNewJob.UseVisualStyleBackColor = true;
            // 
            // btnRunUnRunning
            // 
            resources.ApplyResources(this.btnRunUnRunning, "btnRunUnRunning");
            this.btnRunUnRunning.Name = "btnRunUnRunning";
            this.btnRunUnRunning.UseVisualStyleBackColor = true;
            // 
            // btn_revision
            // 
            resources.ApplyResources(this.btn_revision, "btn_revision");
            this.btn_revision.Name = "btn_revision";
            this.btn_revision.UseVisualStyleBackColor = true;
            this.btn_revision.Click += new System.EventHandler(this.btn_revision_Click);
            // 
            // listBox_UnRunning
            // 
            resources.ApplyResources(this.listBox_UnRunning, "listBox_UnRunning");
            this.listBox_UnRunning.FormattingEnabled = true;
            this.listBox_UnRunning.Name = "listBox_UnRunning";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.btnSetting);
            this.panel2.Controls.Add(this.lDateStart);
            this.panel2.Controls.Add(this.label6);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.lTimeJob);
            this.panel2.Name = "panel2";
            // 
            // btnSetting
            // 
            resources.ApplyResources(this.btnSetting, "btnSetting");
            this.btnSetting.Name = "btnSetting";
            this.btnSetting.UseVisualStyleBackColor = true;
            this.btnSetting.Click += new System.EventHandler(this.btnSetting_Click);
            // 
            // lDateStart
            // 
            resources.ApplyResources(this.lDateStart, "lDateStart");
            this.lDateStart.ForeColor = System.Drawing.Color.Blue;
            this.lDateStart.Name = "lDateStart";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.btn_Down);
            this.panel3.Controls.Add(this.btn_Close);
            this.panel3.Name = "panel3";
            // 
            // btn_Down
            // 
            resources.ApplyResources(this.btn_Down, "btn_Down");
            this.btn_Down.Name = "btn_Down";
            this.btn_Down.UseVisualStyleBackColor = true;
            this.btn_Down.Click += new System.EventHandler(this.btn_Down_Click);
            // 
            // btn_Close
            // 
            resources.ApplyResources(this.btn_Close, "btn_Close");
            this.btn_Close.Name = "btn_Close";
            this.btn_Close.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // lTimeJob
            // 
            resources.ApplyResources(this.lTimeJob, "lTimeJob");
            this.lTimeJob.ForeColor = System.Drawing.Color.Blue;
            this.lTimeJob.Name = "lTimeJob";
            // 
            // Frm_main
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelInfo);
            this.Controls.Add(this.panel2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_main";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Orders)).EndInit();
            this.panel15.ResumeLayout(false);
            this.panel15.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            this.panel11.ResumeLayout(false);
            this.panel11.PerformLayout();
            this.panelInfo.ResumeLayout(false);
            this.panel_AllContent.ResumeLayout(false);
            this.panelBotInfo.ResumeLayout(false);
            this.panelDataBotInfo.ResumeLayout(false);
            this.panel_setPara.ResumeLayout(false);
            this.panel_setPara.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel_Logger.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_logger)).EndInit();
            this.panel12.ResumeLayout(false);
            this.panel12.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panelTorgSing.ResumeLayout(false);
            this.panelTorgSing.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panelInfo;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Button btn_Close;
        private System.Windows.Forms.Button btnSetting;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DataGridView dataGridView_logger;
        private System.Windows.Forms.Panel panel12;
        private System.Windows.Forms.Button btn_BotCancelStop;
        private System.Windows.Forms.Button btn_BotRunStop;
        private Box_Work listBox_Running;
        private System.Windows.Forms.Button btnSettingJobUnRunning;
        private Box_Work listBox_UnRunning;
        private System.Windows.Forms.Button btnRunUnRunning;
        private System.Windows.Forms.Button btnNewJob;
        private System.Windows.Forms.Label lTimeJob;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lDateStart;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBox_message;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Panel panel_Logger;
        private System.Windows.Forms.Panel panel_AllContent;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.Panel panelBotInfo;
        private System.Windows.Forms.Button btn_VisBot;
        private System.Windows.Forms.Button btn_VisLog;
        private System.Windows.Forms.Button btnSettingJobRunning;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Panel panelDataBotInfo;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panel14;
        private System.Windows.Forms.Panel panel_setPara;
        private System.Windows.Forms.Button btn_Reload;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label_ALL002V;
        private System.Windows.Forms.Label label_ALL002;
        private System.Windows.Forms.Label label_ALL001V;
        private System.Windows.Forms.Label label_ALL001;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label_004;
        private System.Windows.Forms.Label label_000V;
        private System.Windows.Forms.Label label_004V;
        private System.Windows.Forms.Label label_003;
        private System.Windows.Forms.Label label_003V;
        private System.Windows.Forms.Label label_002;
        private System.Windows.Forms.Label label_002V;
        private System.Windows.Forms.Label label_001V;
        private System.Windows.Forms.Label label_001;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label_02B;
        private System.Windows.Forms.Label label_02VB;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label_05;
        private System.Windows.Forms.Label label_05V;
        private System.Windows.Forms.Label lPingPrice;
        private System.Windows.Forms.Label label_00V;
        private System.Windows.Forms.Label label_04;
        private System.Windows.Forms.Label label_04V;
        private System.Windows.Forms.Label label_03;
        private System.Windows.Forms.Label label_03V;
        private System.Windows.Forms.Label label_02;
        private System.Windows.Forms.Label label_02V;
        private System.Windows.Forms.Label label_01V;
        private System.Windows.Forms.Label label_01;
        private System.Windows.Forms.Label strNamePara;
        private System.Windows.Forms.Label TimeOrderUpdate;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panelTorgSing;
        private System.Windows.Forms.Button btn_VisSWC;
        private System.Windows.Forms.Button btn_Start;
        private System.Windows.Forms.Button btn_Stop;
        private System.Windows.Forms.Button btn_Sell;
        private System.Windows.Forms.Button btn_By;
        private System.Windows.Forms.ListBox listBoxEvent;
        private System.Windows.Forms.Label labelMyIp;
        private System.Windows.Forms.TextBox swcVal01;
        private System.Windows.Forms.TextBox swcSum01;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox swcEndBy01;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox swcEndSell01;
        private System.Windows.Forms.ListBox listBoxHTTPEvent;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox swcLeverage;
        private System.Windows.Forms.Label labelWait;
        private System.Windows.Forms.CheckBox demoRegim;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        private System.Windows.Forms.ComboBox cmbTime;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Label label_set;
        private System.Windows.Forms.Button btn_revision;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label_005V;
        private System.Windows.Forms.Label label_ALL003V;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Label label_ALL004V;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.DataGridView dataGridView_Orders;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel15;
        private System.Windows.Forms.CheckBox checkBox_onlyCurrent;
        private System.Windows.Forms.Button userBuySell;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Button userBuySellCalc;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Button btn_Reset;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Button btn_clearExchangeInfo;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Button btn_Down;
        private System.Windows.Forms.CheckBox CompressDBExit;
        private System.Windows.Forms.Button btn_delData;
        private System.Windows.Forms.Label label33;
    }
}
