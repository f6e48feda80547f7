namespace FirmwareApp
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;

    using FirmwareApp.Properties;

    public partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.groupBox1 = new GroupBox();
            this.groupBox3 = new GroupBox();
            this.label9 = new Label();
            this.progress = new ProgressBar();
            this.pagesCount = new Label();
            this.pagesSize = new Label();
            this.checkBox1 = new CheckBox();
            this.label7 = new Label();
            this.label6 = new Label();
            this.groupBox2 = new GroupBox();
            this.panel1 = new Panel();
            this.label10 = new Label();
            this.protocolCombo = new ComboBox();
            this.device = new ComboBox();
            this.label1 = new Label();
            this.label5 = new Label();
            this.button3 = new Button();
            this.ports = new ComboBox();
            this.button4 = new Button();
            this.settings = new GroupBox();
            this.label4 = new Label();
            this.speed = new ComboBox();
            this.adress1 = new ComboBox();
            this.label2 = new Label();
            this.button2 = new Button();
            this.button1 = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.openFileDialog = new OpenFileDialog();
            this.data = new RichTextBox();
            this.label3 = new Label();
            this.label8 = new Label();
            this.adress2 = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.settings.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Right);
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.pagesCount);
            this.groupBox1.Controls.Add(this.pagesSize);
            this.groupBox1.Controls.Add(this.checkBox1);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.button4);
            this.groupBox1.Controls.Add(this.settings);
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.button1);
            this.groupBox1.Location = new Point(434, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(268, 505);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.progress);
            this.groupBox3.Location = new Point(4, 329);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(259, 68);
            this.groupBox3.TabIndex = 15;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Прогресс загрузки";
            this.groupBox3.Visible = false;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(5, 45);
            this.label9.Name = "label9";
            this.label9.Size = new Size(145, 13);
            this.label9.TabIndex = 3;
            this.label9.Text = "Загружено страниц 3 из 10";
            // 
            // progress
            // 
            this.progress.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.progress.Location = new Point(3, 19);
            this.progress.Name = "progress";
            this.progress.Size = new Size(253, 17);
            this.progress.TabIndex = 2;
            // 
            // pagesCount
            // 
            this.pagesCount.AutoSize = true;
            this.pagesCount.Location = new Point(125, 313);
            this.pagesCount.Name = "pagesCount";
            this.pagesCount.Size = new Size(0, 13);
            this.pagesCount.TabIndex = 13;
            // 
            // pagesSize
            // 
            this.pagesSize.AutoSize = true;
            this.pagesSize.Location = new Point(125, 295);
            this.pagesSize.Name = "pagesSize";
            this.pagesSize.Size = new Size(0, 13);
            this.pagesSize.TabIndex = 12;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(13, 481);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(153, 17);
            this.checkBox1.TabIndex = 5;
            this.checkBox1.Text = "Расширенные настройки";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Visible = false;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.CheckBox1CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(7, 294);
            this.label7.Name = "label7";
            this.label7.Size = new Size(101, 13);
            this.label7.TabIndex = 11;
            this.label7.Text = "Размер страницы:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(6, 312);
            this.label6.Name = "label6";
            this.label6.Size = new Size(113, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Количество страниц:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.panel1);
            this.groupBox2.Controls.Add(this.device);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.button3);
            this.groupBox2.Controls.Add(this.ports);
            this.groupBox2.Location = new Point(4, 65);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(259, 105);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Основные настройки";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label10);
            this.panel1.Controls.Add(this.protocolCombo);
            this.panel1.Location = new Point(5, 72);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(249, 27);
            this.panel1.TabIndex = 5;
            this.panel1.Visible = false;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(-2, 7);
            this.label10.Name = "label10";
            this.label10.Size = new Size(59, 13);
            this.label10.TabIndex = 7;
            this.label10.Text = "Протокол:";
            // 
            // protocolCombo
            // 
            this.protocolCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.protocolCombo.FormattingEnabled = true;
            this.protocolCombo.Location = new Point(67, 4);
            this.protocolCombo.Name = "protocolCombo";
            this.protocolCombo.Size = new Size(181, 21);
            this.protocolCombo.TabIndex = 6;
            // 
            // device
            // 
            this.device.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.device.DropDownStyle = ComboBoxStyle.DropDownList;
            this.device.FormattingEnabled = true;
            this.device.Location = new Point(72, 19);
            this.device.Name = "device";
            this.device.Size = new Size(181, 21);
            this.device.TabIndex = 3;
            this.device.SelectedIndexChanged += new System.EventHandler(this.DeviceSelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 22);
            this.label1.Name = "label1";
            this.label1.Size = new Size(70, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Устройство:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(3, 52);
            this.label5.Name = "label5";
            this.label5.Size = new Size(35, 13);
            this.label5.TabIndex = 7;
            this.label5.Text = "Порт:";
            // 
            // button3
            // 
            this.button3.Anchor = ((AnchorStyles.Top | AnchorStyles.Right));
            this.button3.BackgroundImage = Resources.refresh;
            this.button3.BackgroundImageLayout = ImageLayout.Zoom;
            this.button3.Location = new Point(229, 44);
            this.button3.Name = "button3";
            this.button3.Size = new Size(25, 25);
            this.button3.TabIndex = 4;
            this.toolTip1.SetToolTip(this.button3, "Обновить порты");
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.Button3Click);
            // 
            // ports
            // 
            this.ports.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ports.FormattingEnabled = true;
            this.ports.Location = new Point(72, 47);
            this.ports.Name = "ports";
            this.ports.Size = new Size(151, 21);
            this.ports.TabIndex = 6;
            // 
            // button4
            // 
            this.button4.Anchor = ((AnchorStyles.Top | AnchorStyles.Right));
            this.button4.BackgroundImage = Resources.app;
            this.button4.BackgroundImageLayout = ImageLayout.Zoom;
            this.button4.Enabled = false;
            this.button4.Location = new Point(154, 12);
            this.button4.Name = "button4";
            this.button4.Size = new Size(47, 47);
            this.button4.TabIndex = 8;
            this.toolTip1.SetToolTip(this.button4, "Перевести устройство в режим программирования");
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.SwitchClick);
            // 
            // settings
            // 
            this.settings.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            this.settings.Controls.Add(this.adress2);
            this.settings.Controls.Add(this.label11);
            this.settings.Controls.Add(this.label4);
            this.settings.Controls.Add(this.speed);
            this.settings.Controls.Add(this.adress1);
            this.settings.Controls.Add(this.label2);
            this.settings.Location = new Point(4, 176);
            this.settings.Name = "settings";
            this.settings.Size = new Size(259, 103);
            this.settings.TabIndex = 4;
            this.settings.TabStop = false;
            this.settings.Text = "Расширенные настройки";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(6, 22);
            this.label4.Name = "label4";
            this.label4.Size = new Size(97, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Скорость записи:";
            // 
            // speed
            // 
            this.speed.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.speed.DropDownStyle = ComboBoxStyle.DropDownList;
            this.speed.FormattingEnabled = true;
            this.speed.Location = new Point(113, 19);
            this.speed.Name = "speed";
            this.speed.Size = new Size(140, 21);
            this.speed.TabIndex = 1;
            // 
            // adress1
            // 
            this.adress1.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.adress1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.adress1.FormattingEnabled = true;
            this.adress1.Location = new Point(113, 46);
            this.adress1.Name = "adress1";
            this.adress1.Size = new Size(140, 21);
            this.adress1.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(6, 49);
            this.label2.Name = "label2";
            this.label2.Size = new Size(101, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Адрес устройства:";
            // 
            // button2
            // 
            this.button2.Anchor = ((AnchorStyles.Top | AnchorStyles.Right));
            this.button2.BackgroundImage = Resources.play_off;
            this.button2.BackgroundImageLayout = ImageLayout.Zoom;
            this.button2.Enabled = false;
            this.button2.Location = new Point(207, 12);
            this.button2.Name = "button2";
            this.button2.Size = new Size(47, 47);
            this.button2.TabIndex = 1;
            this.toolTip1.SetToolTip(this.button2, "Программировать устройство");
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.ProgramClick);
            // 
            // button1
            // 
            this.button1.Anchor = ((AnchorStyles.Top | AnchorStyles.Right));
            this.button1.BackgroundImage = Resources.file_import;
            this.button1.BackgroundImageLayout = ImageLayout.Zoom;
            this.button1.Location = new Point(101, 12);
            this.button1.Name = "button1";
            this.button1.Size = new Size(47, 47);
            this.button1.TabIndex = 0;
            this.toolTip1.SetToolTip(this.button1, "Открыть файл прошивки");
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.OpenClick);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Файлы прошивки (*.hex)|*.hex|Файлы прошивки (*.bin)|*.bin|Все поддерживаемые фор" +
                "маты |*.bin; *.hex";
            this.openFileDialog.ReadOnlyChecked = true;
            this.openFileDialog.RestoreDirectory = true;
            this.openFileDialog.ShowReadOnly = true;
            this.openFileDialog.Tag = "256";
            // 
            // data
            // 
            this.data.AcceptsTab = true;
            this.data.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right));
            this.data.DetectUrls = false;
            this.data.Location = new Point(1, 33);
            this.data.Name = "data";
            this.data.ReadOnly = true;
            this.data.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.data.Size = new Size(427, 474);
            this.data.TabIndex = 1;
            this.data.Text = "";
            this.data.WordWrap = false;
            this.data.ZoomFactor = 2F;
            // 
            // label3
            // 
            this.label3.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.label3.Location = new Point(98, 9);
            this.label3.Name = "label3";
            this.label3.Size = new Size(330, 21);
            this.label3.TabIndex = 3;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(3, 9);
            this.label8.Name = "label8";
            this.label8.Size = new Size(89, 13);
            this.label8.TabIndex = 4;
            this.label8.Text = "Файл прошивки";
            // 
            // adress2
            // 
            this.adress2.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.adress2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.adress2.FormattingEnabled = true;
            this.adress2.Location = new System.Drawing.Point(113, 73);
            this.adress2.Name = "adress2";
            this.adress2.Size = new System.Drawing.Size(140, 21);
            this.adress2.TabIndex = 5;
            this.adress2.Visible = false;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 76);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(96, 13);
            this.label11.TabIndex = 4;
            this.label11.Text = "Адрес пистолета:";
            this.label11.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(706, 511);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.data);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new Size(680, 550);
            this.Name = "MainForm";
            this.Text = "Загрузчик прошивки";
            this.FormClosing += new FormClosingEventHandler(this.MainFormFormClosing);
            this.Load += new System.EventHandler(this.MainFormLoad);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.settings.ResumeLayout(false);
            this.settings.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private GroupBox groupBox1;
        private Button button2;
        private Button button1;
        private CheckBox checkBox1;
        private GroupBox settings;
        private ComboBox device;
        private Label label1;
        private ToolTip toolTip1;
        private ComboBox ports;
        private Label label4;
        private ComboBox speed;
        private ComboBox adress1;
        private Label label2;
        private OpenFileDialog openFileDialog;
        private RichTextBox data;
        private ProgressBar progress;
        private Label label3;
        private Button button3;
        private Button button4;
        private Label label5;
        private GroupBox groupBox2;
        private Label pagesCount;
        private Label pagesSize;
        private Label label7;
        private Label label6;
        private GroupBox groupBox3;
        private Label label9;
        private Label label8;
        private Label label10;
        private ComboBox protocolCombo;
        private Panel panel1;
        private ComboBox adress2;
        private Label label11;
    }
}
