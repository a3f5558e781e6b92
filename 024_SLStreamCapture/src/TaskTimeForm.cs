/*
 * Shows a dialog for choosing when a task runs: once between two date-times, every day, on
 * weekdays and/or weekends, or on chosen days that each have their own times. The four radio
 * buttons switch which rows are visible and set the stored schedule type. Before the form is
 * shown, TaskTimeType and either StartDateTime/StopDateTime or the three day/start/stop lists can
 * be set. On Load the pickers get their formats and the stored schedule is copied onto the
 * controls. On Ok the single-window check runs first, then the periodic lists are rebuilt; any
 * failure shows a message box and keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SLStreamCapture.Properties;

namespace SLStreamCapture
{
    public class TaskTimeForm : Form
    {
        /// <summary>
        /// Parallel lists: index i of _dayOfWeeks, _startTimes and _stopTimes together describe one
        /// scheduled day, so all three must always be added to and cleared together.
        /// </summary>
        List<DayOfWeek> _dayOfWeeks = new List<DayOfWeek>();
        List<DateTime> _startTimes = new List<DateTime>();
        List<DateTime> _stopTimes = new List<DateTime>();

        #region Controls
        /// <summary>
        /// Each weekday has one row: a checkbox, a "From:" label (suffix 1), a start picker, a
        /// "To:" label (suffix 2) and a stop picker. The norm controls form the single row used by
        /// the "Once" option.
        /// </summary>
        private IContainer components;
        private Label labelNorm2;
        private Label labelNorm1;
        private DateTimePicker normStopTimePicker;
        private DateTimePicker normStartTimePicker;
        private Label labelSun2;
        private Label labelSat2;
        private Label labelFri2;
        private Label labelThu2;
        private Label labelWed2;
        private Label labelTue2;
        private Label labelMon2;
        private DateTimePicker sunStopTimePicker;
        private DateTimePicker satStopTimePicker;
        private DateTimePicker friStopTimePicker;
        private DateTimePicker thuStopTimePicker;
        private DateTimePicker wedStopTimePicker;
        private DateTimePicker tueStopTimePicker;
        private DateTimePicker monStopTimePicker;
        private Label labelSun1;
        private Label labelSat1;
        private Label labelFri1;
        private Label labelThu1;
        private Label labelWed1;
        private Label labelTue1;
        private Label labelMon1;
        private DateTimePicker sunStartTimePicker;
        private DateTimePicker satStartTimePicker;
        private DateTimePicker friStartTimePicker;
        private DateTimePicker thuStartTimePicker;
        private DateTimePicker wedStartTimePicker;
        private DateTimePicker tueStartTimePicker;
        private DateTimePicker monStartTimePicker;
        private CheckBox chckBoxSun;
        private CheckBox chckBoxSat;
        private CheckBox chckBoxFri;
        private CheckBox chckBoxThu;
        private CheckBox chckBoxWed;
        private CheckBox chckBoxTue;
        private CheckBox chckBoxMon;
        private RadioButton radioBtnDaily;
        private RadioButton radioBtnWeekly;
        private RadioButton radioBtnEveryDay;
        private RadioButton radioBtnNormal;
        private Button btnOk;
        private Button btnCancel;
        /// <summary>
        /// The Weekdays and Weekends boxes sit on the Thursday and Friday rows and reuse those
        /// rows' pickers in weekly mode.
        /// </summary>
        private CheckBox chckBoxWd;
        private CheckBox chckBoxWe;
        #endregion

        /// <summary>
        /// Defaults to Normal to match radioBtnNormal, which the designer code leaves checked.
        /// </summary>
        private TaskTimeType _taskTimeType = TaskTimeType.Normal;

        /// <summary>
        /// Only builds the controls; formats and values are applied later, in the Load handler.
        /// </summary>
        public TaskTimeForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the designer component container when disposing managed resources, then leaves
        /// the rest of the cleanup to Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( disposing && (components != null) )
            {
                components.Dispose ();
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// Lays out every control with fixed coordinates. Only the Once row starts visible; all day
        /// rows and the Weekdays/Weekends boxes start hidden, which fits radioBtnNormal being
        /// checked. Its Checked value is set before its CheckedChanged handler is attached, so no
        /// handler runs during construction.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelNorm2 = new System.Windows.Forms.Label();
            this.labelNorm1 = new System.Windows.Forms.Label();
            this.normStopTimePicker = new System.Windows.Forms.DateTimePicker();
            this.normStartTimePicker = new System.Windows.Forms.DateTimePicker();
            this.labelSun2 = new System.Windows.Forms.Label();
            this.labelSat2 = new System.Windows.Forms.Label();
            this.labelFri2 = new System.Windows.Forms.Label();
            this.labelThu2 = new System.Windows.Forms.Label();
            this.labelWed2 = new System.Windows.Forms.Label();
            this.labelTue2 = new System.Windows.Forms.Label();
            this.labelMon2 = new System.Windows.Forms.Label();
            this.sunStopTimePicker = new System.Windows.Forms.DateTimePicker();
            this.satStopTimePicker = new System.Windows.Forms.DateTimePicker();
            this.friStopTimePicker = new System.Windows.Forms.DateTimePicker();
            this.thuStopTimePicker = new System.Windows.Forms.DateTimePicker();
            this.wedStopTimePicker = new System.Windows.Forms.DateTimePicker();
            this.tueStopTimePicker = new System.Windows.Forms.DateTimePicker();
            this.monStopTimePicker = new System.Windows.Forms.DateTimePicker();
            this.labelSun1 = new System.Windows.Forms.Label();
            this.labelSat1 = new System.Windows.Forms.Label();
            this.labelFri1 = new System.Windows.Forms.Label();
            this.labelThu1 = new System.Windows.Forms.Label();
            this.labelWed1 = new System.Windows.Forms.Label();
            this.labelTue1 = new System.Windows.Forms.Label();
            this.labelMon1 = new System.Windows.Forms.Label();
            this.sunStartTimePicker = new System.Windows.Forms.DateTimePicker();
            this.satStartTimePicker = new System.Windows.Forms.DateTimePicker();
            this.friStartTimePicker = new System.Windows.Forms.DateTimePicker();
            this.thuStartTimePicker = new System.Windows.Forms.DateTimePicker();
            this.wedStartTimePicker = new System.Windows.Forms.DateTimePicker();
            this.tueStartTimePicker = new System.Windows.Forms.DateTimePicker();
            this.monStartTimePicker = new System.Windows.Forms.DateTimePicker();
            this.chckBoxSun = new System.Windows.Forms.CheckBox();
            this.chckBoxSat = new System.Windows.Forms.CheckBox();
            this.chckBoxFri = new System.Windows.Forms.CheckBox();
            this.chckBoxThu = new System.Windows.Forms.CheckBox();
            this.chckBoxWed = new System.Windows.Forms.CheckBox();
            this.chckBoxTue = new System.Windows.Forms.CheckBox();
            this.chckBoxMon = new System.Windows.Forms.CheckBox();
            this.radioBtnDaily = new System.Windows.Forms.RadioButton();
            this.radioBtnWeekly = new System.Windows.Forms.RadioButton();
            this.radioBtnEveryDay = new System.Windows.Forms.RadioButton();
            this.radioBtnNormal = new System.Windows.Forms.RadioButton();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chckBoxWd = new System.Windows.Forms.CheckBox();
            this.chckBoxWe = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // labelNorm2
            // 
            this.labelNorm2.AutoSize = true;
            this.labelNorm2.Location = new System.Drawing.Point(300, 15);
            this.labelNorm2.Name = "labelNorm2";
            this.labelNorm2.Size = new System.Drawing.Size(23, 13);
            this.labelNorm2.TabIndex = 85;
            this.labelNorm2.Text = "To:";
            // 
            // labelNorm1
            // 
            this.labelNorm1.AutoSize = true;
            this.labelNorm1.Location = new System.Drawing.Point(94, 15);
            this.labelNorm1.Name = "labelNorm1";
            this.labelNorm1.Size = new System.Drawing.Size(33, 13);
            this.labelNorm1.TabIndex = 84;
            this.labelNorm1.Text = "From:";
            // 
            // normStopTimePicker
            // 
            this.normStopTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.normStopTimePicker.Location = new System.Drawing.Point(330, 11);
            this.normStopTimePicker.Name = "normStopTimePicker";
            this.normStopTimePicker.Size = new System.Drawing.Size(158, 20);
            this.normStopTimePicker.TabIndex = 83;
            // 
            // normStartTimePicker
            // 
            this.normStartTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.normStartTimePicker.Location = new System.Drawing.Point(133, 11);
            this.normStartTimePicker.Name = "normStartTimePicker";
            this.normStartTimePicker.Size = new System.Drawing.Size(159, 20);
            this.normStartTimePicker.TabIndex = 82;
            // 
            // labelSun2
            // 
            this.labelSun2.AutoSize = true;
            this.labelSun2.Location = new System.Drawing.Point(367, 209);
            this.labelSun2.Name = "labelSun2";
            this.labelSun2.Size = new System.Drawing.Size(23, 13);
            this.labelSun2.TabIndex = 81;
            this.labelSun2.Text = "To:";
            this.labelSun2.Visible = false;
            // 
            // labelSat2
            // 
            this.labelSat2.AutoSize = true;
            this.labelSat2.Location = new System.Drawing.Point(367, 183);
            this.labelSat2.Name = "labelSat2";
            this.labelSat2.Size = new System.Drawing.Size(23, 13);
            this.labelSat2.TabIndex = 80;
            this.labelSat2.Text = "To:";
            this.labelSat2.Visible = false;
            // 
            // labelFri2
            // 
            this.labelFri2.AutoSize = true;
            this.labelFri2.Location = new System.Drawing.Point(367, 157);
            this.labelFri2.Name = "labelFri2";
            this.labelFri2.Size = new System.Drawing.Size(23, 13);
            this.labelFri2.TabIndex = 79;
            this.labelFri2.Text = "To:";
            this.labelFri2.Visible = false;
            // 
            // labelThu2
            // 
            this.labelThu2.AutoSize = true;
            this.labelThu2.Location = new System.Drawing.Point(367, 131);
            this.labelThu2.Name = "labelThu2";
            this.labelThu2.Size = new System.Drawing.Size(23, 13);
            this.labelThu2.TabIndex = 78;
            this.labelThu2.Text = "To:";
            this.labelThu2.Visible = false;
            // 
            // labelWed2
            // 
            this.labelWed2.AutoSize = true;
            this.labelWed2.Location = new System.Drawing.Point(367, 105);
            this.labelWed2.Name = "labelWed2";
            this.labelWed2.Size = new System.Drawing.Size(23, 13);
            this.labelWed2.TabIndex = 77;
            this.labelWed2.Text = "To:";
            this.labelWed2.Visible = false;
            // 
            // labelTue2
            // 
            this.labelTue2.AutoSize = true;
            this.labelTue2.Location = new System.Drawing.Point(367, 79);
            this.labelTue2.Name = "labelTue2";
            this.labelTue2.Size = new System.Drawing.Size(23, 13);
            this.labelTue2.TabIndex = 76;
            this.labelTue2.Text = "To:";
            this.labelTue2.Visible = false;
            // 
            // labelMon2
            // 
            this.labelMon2.AutoSize = true;
            this.labelMon2.Location = new System.Drawing.Point(367, 51);
            this.labelMon2.Name = "labelMon2";
            this.labelMon2.Size = new System.Drawing.Size(23, 13);
            this.labelMon2.TabIndex = 75;
            this.labelMon2.Text = "To:";
            this.labelMon2.Visible = false;
            // 
            // sunStopTimePicker
            // 
            this.sunStopTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.sunStopTimePicker.Location = new System.Drawing.Point(408, 203);
            this.sunStopTimePicker.Name = "sunStopTimePicker";
            this.sunStopTimePicker.ShowUpDown = true;
            this.sunStopTimePicker.Size = new System.Drawing.Size(81, 20);
            this.sunStopTimePicker.TabIndex = 74;
            this.sunStopTimePicker.Visible = false;
            // 
            // satStopTimePicker
            // 
            this.satStopTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.satStopTimePicker.Location = new System.Drawing.Point(408, 177);
            this.satStopTimePicker.Name = "satStopTimePicker";
            this.satStopTimePicker.ShowUpDown = true;
            this.satStopTimePicker.Size = new System.Drawing.Size(81, 20);
            this.satStopTimePicker.TabIndex = 73;
            this.satStopTimePicker.Visible = false;
            // 
            // friStopTimePicker
            // 
            this.friStopTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.friStopTimePicker.Location = new System.Drawing.Point(408, 151);
            this.friStopTimePicker.Name = "friStopTimePicker";
            this.friStopTimePicker.ShowUpDown = true;
            this.friStopTimePicker.Size = new System.Drawing.Size(81, 20);
            this.friStopTimePicker.TabIndex = 72;
            this.friStopTimePicker.Visible = false;
            // 
            // thuStopTimePicker
            // 
            this.thuStopTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.thuStopTimePicker.Location = new System.Drawing.Point(408, 125);
            this.thuStopTimePicker.Name = "thuStopTimePicker";
            this.thuStopTimePicker.ShowUpDown = true;
            this.thuStopTimePicker.Size = new System.Drawing.Size(81, 20);
            this.thuStopTimePicker.TabIndex = 71;
            this.thuStopTimePicker.Visible = false;
            // 
            // wedStopTimePicker
            // 
            this.wedStopTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.wedStopTimePicker.Location = new System.Drawing.Point(408, 99);
            this.wedStopTimePicker.Name = "wedStopTimePicker";
            this.wedStopTimePicker.ShowUpDown = true;
            this.wedStopTimePicker.Size = new System.Drawing.Size(81, 20);
            this.wedStopTimePicker.TabIndex = 70;
            this.wedStopTimePicker.Visible = false;
            // 
            // tueStopTimePicker
            // 
            this.tueStopTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.tueStopTimePicker.Location = new System.Drawing.Point(408, 73);
            this.tueStopTimePicker.Name = "tueStopTimePicker";
            this.tueStopTimePicker.ShowUpDown = true;
            this.tueStopTimePicker.Size = new System.Drawing.Size(81, 20);
            this.tueStopTimePicker.TabIndex = 69;
            this.tueStopTimePicker.Visible = false;
            // 
            // monStopTimePicker
            // 
            this.monStopTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.monStopTimePicker.Location = new System.Drawing.Point(408, 47);
            this.monStopTimePicker.Name = "monStopTimePicker";
            this.monStopTimePicker.ShowUpDown = true;
            this.monStopTimePicker.Size = new System.Drawing.Size(81, 20);
            this.monStopTimePicker.TabIndex = 68;
            this.monStopTimePicker.Visible = false;
            // 
            // labelSun1
            // 
            this.labelSun1.AutoSize = true;
            this.labelSun1.Location = new System.Drawing.Point(234, 209);
            this.labelSun1.Name = "labelSun1";
            this.labelSun1.Size = new System.Drawing.Size(33, 13);
            this.labelSun1.TabIndex = 67;
            this.labelSun1.Text = "From:";
            this.labelSun1.Visible = false;
            // 
            // labelSat1
            // 
            this.labelSat1.AutoSize = true;
            this.labelSat1.Location = new System.Drawing.Point(234, 183);
            this.labelSat1.Name = "labelSat1";
            this.labelSat1.Size = new System.Drawing.Size(33, 13);
            this.labelSat1.TabIndex = 66;
            this.labelSat1.Text = "From:";
            this.labelSat1.Visible = false;
            // 
            // labelFri1
            // 
            this.labelFri1.AutoSize = true;
            this.labelFri1.Location = new System.Drawing.Point(234, 157);
            this.labelFri1.Name = "labelFri1";
            this.labelFri1.Size = new System.Drawing.Size(33, 13);
            this.labelFri1.TabIndex = 65;
            this.labelFri1.Text = "From:";
            this.labelFri1.Visible = false;
            // 
            // labelThu1
            // 
            this.labelThu1.AutoSize = true;
            this.labelThu1.Location = new System.Drawing.Point(234, 131);
            this.labelThu1.Name = "labelThu1";
            this.labelThu1.Size = new System.Drawing.Size(33, 13);
            this.labelThu1.TabIndex = 64;
            this.labelThu1.Text = "From:";
            this.labelThu1.Visible = false;
            // 
            // labelWed1
            // 
            this.labelWed1.AutoSize = true;
            this.labelWed1.Location = new System.Drawing.Point(234, 105);
            this.labelWed1.Name = "labelWed1";
            this.labelWed1.Size = new System.Drawing.Size(33, 13);
            this.labelWed1.TabIndex = 63;
            this.labelWed1.Text = "From:";
            this.labelWed1.Visible = false;
            // 
            // labelTue1
            // 
            this.labelTue1.AutoSize = true;
            this.labelTue1.Location = new System.Drawing.Point(234, 79);
            this.labelTue1.Name = "labelTue1";
            this.labelTue1.Size = new System.Drawing.Size(33, 13);
            this.labelTue1.TabIndex = 62;
            this.labelTue1.Text = "From:";
            this.labelTue1.Visible = false;
            // 
            // labelMon1
            // 
            this.labelMon1.AutoSize = true;
            this.labelMon1.Location = new System.Drawing.Point(234, 51);
            this.labelMon1.Name = "labelMon1";
            this.labelMon1.Size = new System.Drawing.Size(33, 13);
            this.labelMon1.TabIndex = 61;
            this.labelMon1.Text = "From:";
            this.labelMon1.Visible = false;
            // 
            // sunStartTimePicker
            // 
            this.sunStartTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.sunStartTimePicker.Location = new System.Drawing.Point(275, 203);
            this.sunStartTimePicker.Name = "sunStartTimePicker";
            this.sunStartTimePicker.ShowUpDown = true;
            this.sunStartTimePicker.Size = new System.Drawing.Size(81, 20);
            this.sunStartTimePicker.TabIndex = 60;
            this.sunStartTimePicker.Visible = false;
            // 
            // satStartTimePicker
            // 
            this.satStartTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.satStartTimePicker.Location = new System.Drawing.Point(275, 177);
            this.satStartTimePicker.Name = "satStartTimePicker";
            this.satStartTimePicker.ShowUpDown = true;
            this.satStartTimePicker.Size = new System.Drawing.Size(81, 20);
            this.satStartTimePicker.TabIndex = 59;
            this.satStartTimePicker.Visible = false;
            // 
            // friStartTimePicker
            // 
            this.friStartTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.friStartTimePicker.Location = new System.Drawing.Point(275, 151);
            this.friStartTimePicker.Name = "friStartTimePicker";
            this.friStartTimePicker.ShowUpDown = true;
            this.friStartTimePicker.Size = new System.Drawing.Size(81, 20);
            this.friStartTimePicker.TabIndex = 58;
            this.friStartTimePicker.Visible = false;
            // 
            // thuStartTimePicker
            // 
            this.thuStartTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.thuStartTimePicker.Location = new System.Drawing.Point(275, 125);
            this.thuStartTimePicker.Name = "thuStartTimePicker";
            this.thuStartTimePicker.ShowUpDown = true;
            this.thuStartTimePicker.Size = new System.Drawing.Size(81, 20);
            this.thuStartTimePicker.TabIndex = 57;
            this.thuStartTimePicker.Visible = false;
            // 
            // wedStartTimePicker
            // 
            this.wedStartTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.wedStartTimePicker.Location = new System.Drawing.Point(275, 99);
            this.wedStartTimePicker.Name = "wedStartTimePicker";
            this.wedStartTimePicker.ShowUpDown = true;
            this.wedStartTimePicker.Size = new System.Drawing.Size(81, 20);
            this.wedStartTimePicker.TabIndex = 56;
            this.wedStartTimePicker.Visible = false;
            // 
            // tueStartTimePicker
            // 
            this.tueStartTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.tueStartTimePicker.Location = new System.Drawing.Point(275, 73);
            this.tueStartTimePicker.Name = "tueStartTimePicker";
            this.tueStartTimePicker.ShowUpDown = true;
            this.tueStartTimePicker.Size = new System.Drawing.Size(81, 20);
            this.tueStartTimePicker.TabIndex = 55;
            this.tueStartTimePicker.Visible = false;
            // 
            // monStartTimePicker
            // 
            this.monStartTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.monStartTimePicker.Location = new System.Drawing.Point(275, 47);
            this.monStartTimePicker.Name = "monStartTimePicker";
            this.monStartTimePicker.ShowUpDown = true;
            this.monStartTimePicker.Size = new System.Drawing.Size(81, 20);
            this.monStartTimePicker.TabIndex = 54;
            this.monStartTimePicker.Visible = false;
            // 
            // chckBoxSun
            // 
            this.chckBoxSun.AutoSize = true;
            this.chckBoxSun.Location = new System.Drawing.Point(174, 208);
            this.chckBoxSun.Name = "chckBoxSun";
            this.chckBoxSun.Size = new System.Drawing.Size(45, 17);
            this.chckBoxSun.TabIndex = 53;
            this.chckBoxSun.Text = "Sun";
            this.chckBoxSun.UseVisualStyleBackColor = true;
            this.chckBoxSun.Visible = false;
            // 
            // chckBoxSat
            // 
            this.chckBoxSat.AutoSize = true;
            this.chckBoxSat.Location = new System.Drawing.Point(174, 182);
            this.chckBoxSat.Name = "chckBoxSat";
            this.chckBoxSat.Size = new System.Drawing.Size(42, 17);
            this.chckBoxSat.TabIndex = 52;
            this.chckBoxSat.Text = "Sat";
            this.chckBoxSat.UseVisualStyleBackColor = true;
            this.chckBoxSat.Visible = false;
            // 
            // chckBoxFri
            // 
            this.chckBoxFri.AutoSize = true;
            this.chckBoxFri.Location = new System.Drawing.Point(174, 156);
            this.chckBoxFri.Name = "chckBoxFri";
            this.chckBoxFri.Size = new System.Drawing.Size(37, 17);
            this.chckBoxFri.TabIndex = 51;
            this.chckBoxFri.Text = "Fri";
            this.chckBoxFri.UseVisualStyleBackColor = true;
            this.chckBoxFri.Visible = false;
            // 
            // chckBoxThu
            // 
            this.chckBoxThu.AutoSize = true;
            this.chckBoxThu.Location = new System.Drawing.Point(174, 130);
            this.chckBoxThu.Name = "chckBoxThu";
            this.chckBoxThu.Size = new System.Drawing.Size(45, 17);
            this.chckBoxThu.TabIndex = 50;
            this.chckBoxThu.Text = "Thu";
            this.chckBoxThu.UseVisualStyleBackColor = true;
            this.chckBoxThu.Visible = false;
            // 
            // chckBoxWed
            // 
            this.chckBoxWed.AutoSize = true;
            this.chckBoxWed.Location = new System.Drawing.Point(174, 104);
            this.chckBoxWed.Name = "chckBoxWed";
            this.chckBoxWed.Size = new System.Drawing.Size(49, 17);
            this.chckBoxWed.TabIndex = 49;
            this.chckBoxWed.Text = "Wed";
            this.chckBoxWed.UseVisualStyleBackColor = true;
            this.chckBoxWed.Visible = false;
            // 
            // chckBoxTue
            // 
            this.chckBoxTue.AutoSize = true;
            this.chckBoxTue.Location = new System.Drawing.Point(174, 78);
            this.chckBoxTue.Name = "chckBoxTue";
            this.chckBoxTue.Size = new System.Drawing.Size(45, 17);
            this.chckBoxTue.TabIndex = 48;
            this.chckBoxTue.Text = "Tue";
            this.chckBoxTue.UseVisualStyleBackColor = true;
            this.chckBoxTue.Visible = false;
            // 
            // chckBoxMon
            // 
            this.chckBoxMon.AutoSize = true;
            this.chckBoxMon.Location = new System.Drawing.Point(174, 52);
            this.chckBoxMon.Name = "chckBoxMon";
            this.chckBoxMon.Size = new System.Drawing.Size(47, 17);
            this.chckBoxMon.TabIndex = 47;
            this.chckBoxMon.Text = "Mon";
            this.chckBoxMon.UseVisualStyleBackColor = true;
            this.chckBoxMon.Visible = false;
            // 
            // radioBtnDaily
            // 
            this.radioBtnDaily.AutoSize = true;
            this.radioBtnDaily.Location = new System.Drawing.Point(6, 203);
            this.radioBtnDaily.Name = "radioBtnDaily";
            this.radioBtnDaily.Size = new System.Drawing.Size(93, 17);
            this.radioBtnDaily.TabIndex = 46;
            this.radioBtnDaily.Text = "Daily selection";
            this.radioBtnDaily.UseVisualStyleBackColor = true;
            this.radioBtnDaily.CheckedChanged += new System.EventHandler(this.radioBtnDaily_CheckedChanged);
            // 
            // radioBtnWeekly
            // 
            this.radioBtnWeekly.AutoSize = true;
            this.radioBtnWeekly.Location = new System.Drawing.Point(6, 129);
            this.radioBtnWeekly.Name = "radioBtnWeekly";
            this.radioBtnWeekly.Size = new System.Drawing.Size(106, 17);
            this.radioBtnWeekly.TabIndex = 45;
            this.radioBtnWeekly.Text = "Weekly selection";
            this.radioBtnWeekly.UseVisualStyleBackColor = true;
            this.radioBtnWeekly.CheckedChanged += new System.EventHandler(this.radioBtnWeekly_CheckedChanged);
            // 
            // radioBtnEveryDay
            // 
            this.radioBtnEveryDay.AutoSize = true;
            this.radioBtnEveryDay.Location = new System.Drawing.Point(6, 55);
            this.radioBtnEveryDay.Name = "radioBtnEveryDay";
            this.radioBtnEveryDay.Size = new System.Drawing.Size(72, 17);
            this.radioBtnEveryDay.TabIndex = 44;
            this.radioBtnEveryDay.Text = "Every day";
            this.radioBtnEveryDay.UseVisualStyleBackColor = true;
            this.radioBtnEveryDay.CheckedChanged += new System.EventHandler(this.radioBtnEveryDay_CheckedChanged);
            // 
            // radioBtnNormal
            // 
            this.radioBtnNormal.AutoSize = true;
            this.radioBtnNormal.Checked = true;
            this.radioBtnNormal.Location = new System.Drawing.Point(6, 11);
            this.radioBtnNormal.Name = "radioBtnNormal";
            this.radioBtnNormal.Size = new System.Drawing.Size(51, 17);
            this.radioBtnNormal.TabIndex = 43;
            this.radioBtnNormal.TabStop = true;
            this.radioBtnNormal.Text = "Once";
            this.radioBtnNormal.UseVisualStyleBackColor = true;
            this.radioBtnNormal.CheckedChanged += new System.EventHandler(this.radioBtnNormal_CheckedChanged);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(315, 236);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 86;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(413, 236);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 87;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // chckBoxWd
            // 
            this.chckBoxWd.AutoSize = true;
            this.chckBoxWd.Location = new System.Drawing.Point(148, 130);
            this.chckBoxWd.Name = "chckBoxWd";
            this.chckBoxWd.Size = new System.Drawing.Size(77, 17);
            this.chckBoxWd.TabIndex = 88;
            this.chckBoxWd.Text = "Weekdays";
            this.chckBoxWd.UseVisualStyleBackColor = true;
            this.chckBoxWd.Visible = false;
            // 
            // chckBoxWe
            // 
            this.chckBoxWe.AutoSize = true;
            this.chckBoxWe.Location = new System.Drawing.Point(148, 156);
            this.chckBoxWe.Name = "chckBoxWe";
            this.chckBoxWe.Size = new System.Drawing.Size(78, 17);
            this.chckBoxWe.TabIndex = 89;
            this.chckBoxWe.Text = "Weekends";
            this.chckBoxWe.UseVisualStyleBackColor = true;
            this.chckBoxWe.Visible = false;
            // 
            // TaskTimeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 271);
            this.Controls.Add(this.chckBoxWe);
            this.Controls.Add(this.chckBoxWd);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.labelNorm2);
            this.Controls.Add(this.labelNorm1);
            this.Controls.Add(this.normStopTimePicker);
            this.Controls.Add(this.normStartTimePicker);
            this.Controls.Add(this.labelSun2);
            this.Controls.Add(this.labelSat2);
            this.Controls.Add(this.labelFri2);
            this.Controls.Add(this.labelThu2);
            this.Controls.Add(this.labelWed2);
            this.Controls.Add(this.labelTue2);
            this.Controls.Add(this.labelMon2);
            this.Controls.Add(this.sunStopTimePicker);
            this.Controls.Add(this.satStopTimePicker);
            this.Controls.Add(this.friStopTimePicker);
            this.Controls.Add(this.thuStopTimePicker);
            this.Controls.Add(this.wedStopTimePicker);
            this.Controls.Add(this.tueStopTimePicker);
            this.Controls.Add(this.monStopTimePicker);
            this.Controls.Add(this.labelSun1);
            this.Controls.Add(this.labelSat1);
            this.Controls.Add(this.labelFri1);
            this.Controls.Add(this.labelThu1);
            this.Controls.Add(this.labelWed1);
            this.Controls.Add(this.labelTue1);
            this.Controls.Add(this.labelMon1);
            this.Controls.Add(this.sunStartTimePicker);
            this.Controls.Add(this.satStartTimePicker);
            this.Controls.Add(this.friStartTimePicker);
            this.Controls.Add(this.thuStartTimePicker);
            this.Controls.Add(this.wedStartTimePicker);
            this.Controls.Add(this.tueStartTimePicker);
            this.Controls.Add(this.monStartTimePicker);
            this.Controls.Add(this.chckBoxSun);
            this.Controls.Add(this.chckBoxSat);
            this.Controls.Add(this.chckBoxFri);
            this.Controls.Add(this.chckBoxThu);
            this.Controls.Add(this.chckBoxWed);
            this.Controls.Add(this.chckBoxTue);
            this.Controls.Add(this.chckBoxMon);
            this.Controls.Add(this.radioBtnDaily);
            this.Controls.Add(this.radioBtnWeekly);
            this.Controls.Add(this.radioBtnEveryDay);
            this.Controls.Add(this.radioBtnNormal);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TaskTimeForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Task time";
            this.Load += new System.EventHandler(this.TaskTimeForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Setting this only changes the stored mode; the radio buttons follow it in SetCtrlsValue
        /// on Load. Set it before StartDateTime/StopDateTime, because those route by the current
        /// mode.
        /// </summary>
        public TaskTimeType TaskTimeType { get { return _taskTimeType; } set { _taskTimeType = value; } }

        /// <summary>
        /// In Normal mode this reads and writes the Once start picker; in every other mode it uses
        /// the Monday start picker, which is the visible row in every-day mode.
        /// </summary>
        public DateTime StartDateTime
        {
            get
            {
                if ( _taskTimeType == TaskTimeType.Normal )
                {
                    return normStartTimePicker.Value;
                }
                else
                {
                    return monStartTimePicker.Value;
                }
            }
            set
            {
                if ( _taskTimeType == TaskTimeType.Normal )
                {
                    normStartTimePicker.Value = value;
                }
                else
                {
                    monStartTimePicker.Value = value;
                }
            }
        }

        /// <summary>
        /// Same routing as StartDateTime, applied to the stop pickers.
        /// </summary>
        public DateTime StopDateTime
        {
            get
            {
                if ( _taskTimeType == TaskTimeType.Normal )
                {
                    return normStopTimePicker.Value;
                }
                else
                {
                    return monStopTimePicker.Value;
                }
            }
            set
            {
                if ( _taskTimeType == TaskTimeType.Normal )
                {
                    normStopTimePicker.Value = value;
                }
                else
                {
                    monStopTimePicker.Value = value;
                }
            }
        }

        /// <summary>
        /// These return the form's own list instances, so entries added through them before showing
        /// are what SetCtrlsValue reads, and after Ok they hold the rebuilt schedule.
        /// </summary>
        public List<DayOfWeek> DayOfWeeks { get { return _dayOfWeeks; } }
        public List<DateTime> StartTimes { get { return _startTimes; } }
        public List<DateTime> StopTimes { get { return _stopTimes; } }

        /// <summary>
        /// Rebuilds the three lists from the weekly or daily controls and returns false after
        /// showing an error. Normal and EveryDay skip everything and return true with the lists
        /// untouched.
        /// </summary>
        private bool GetPeriodicCtrlsValue()
        {
            if ( (_taskTimeType == TaskTimeType.Weekly) || (_taskTimeType == TaskTimeType.Daily) )
            {
                // The lists are emptied before validation, so a rejected Ok leaves them cleared or
                // partly refilled; Cancel afterwards does not restore the earlier content.
                _dayOfWeeks.Clear ();
                _startTimes.Clear ();
                _stopTimes.Clear ();

                if ( _taskTimeType == TaskTimeType.Weekly )
                {
                    // In weekly mode at least one of Weekdays/Weekends must be ticked; otherwise
                    // the method returns before the empty-list check further down.
                    if ( !chckBoxWe.Checked && !chckBoxWd.Checked )
                    {
                        MessageBox.Show (Resources.Err_Weekly_Select, Text,
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // Weekdays expands to five entries, Monday to Friday, all taking the Thursday
                    // row's times, because that row holds the weekday pickers in weekly mode.
                    // These times get no start/stop check here.
                    if ( chckBoxWd.Checked )
                    {
                        _dayOfWeeks.Add (DayOfWeek.Monday);
                        _startTimes.Add (thuStartTimePicker.Value);
                        _stopTimes.Add (thuStopTimePicker.Value);

                        _dayOfWeeks.Add (DayOfWeek.Tuesday);
                        _startTimes.Add (thuStartTimePicker.Value);
                        _stopTimes.Add (thuStopTimePicker.Value);

                        _dayOfWeeks.Add (DayOfWeek.Wednesday);
                        _startTimes.Add (thuStartTimePicker.Value);
                        _stopTimes.Add (thuStopTimePicker.Value);

                        _dayOfWeeks.Add (DayOfWeek.Thursday);
                        _startTimes.Add (thuStartTimePicker.Value);
                        _stopTimes.Add (thuStopTimePicker.Value);

                        _dayOfWeeks.Add (DayOfWeek.Friday);
                        _startTimes.Add (thuStartTimePicker.Value);
                        _stopTimes.Add (thuStopTimePicker.Value);
                    }

                    // Weekends expands to Saturday and Sunday, both using the Friday row's
                    // pickers.
                    if ( chckBoxWe.Checked )
                    {
                        _dayOfWeeks.Add (DayOfWeek.Saturday);
                        _startTimes.Add (friStartTimePicker.Value);
                        _stopTimes.Add (friStopTimePicker.Value);

                        _dayOfWeeks.Add (DayOfWeek.Sunday);
                        _startTimes.Add (friStartTimePicker.Value);
                        _stopTimes.Add (friStopTimePicker.Value);
                    }
                }
                else //Daily
                {
                    // Each ticked day must end at least 10 seconds after it starts. For example,
                    // start 08:00:00 and stop 08:00:05 gives a delta of 5 s, which is rejected,
                    // while a stop of 08:00:10 passes. The comparison uses the full DateTime
                    // values, date part included.
                    if ( chckBoxMon.Checked )
                    {
                        TimeSpan delta = (monStopTimePicker.Value - monStartTimePicker.Value);
                        // Returning here stops before the later days are read, leaving only the
                        // days already added in the lists.
                        if ( (monStartTimePicker.Value >= monStopTimePicker.Value) || (delta.TotalSeconds < 10) )
                        {
                            MessageBox.Show (Resources.Err_StartTimeGreater, Text,
                                             MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }

                        _dayOfWeeks.Add (DayOfWeek.Monday);
                        _startTimes.Add (monStartTimePicker.Value);
                        _stopTimes.Add (monStopTimePicker.Value);
                    }

                    // Same rule and same list order as Monday, using the Tuesday row.
                    if ( chckBoxTue.Checked )
                    {
                        TimeSpan delta = (tueStopTimePicker.Value - tueStartTimePicker.Value);
                        if ( (tueStartTimePicker.Value >= tueStopTimePicker.Value) || (delta.TotalSeconds < 10) )
                        {
                            MessageBox.Show (Resources.Err_StartTimeGreater, Text,
                                             MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }

                        _dayOfWeeks.Add (DayOfWeek.Tuesday);
                        _startTimes.Add (tueStartTimePicker.Value);
                        _stopTimes.Add (tueStopTimePicker.Value);
                    }

                    // Same rule as Monday, using the Wednesday row.
                    if ( chckBoxWed.Checked )
                    {
                        TimeSpan delta = (wedStopTimePicker.Value - wedStartTimePicker.Value);
                        if ( (wedStartTimePicker.Value >= wedStopTimePicker.Value) || (delta.TotalSeconds < 10) )
                        {
                            MessageBox.Show (Resources.Err_StartTimeGreater, Text,
                                             MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }

                        _dayOfWeeks.Add (DayOfWeek.Wednesday);
                        _startTimes.Add (wedStartTimePicker.Value);
                        _stopTimes.Add (wedStopTimePicker.Value);
                    }

                    // In daily mode the Thursday row is Thursday's own; only weekly mode reuses it
                    // for all weekdays.
                    if ( chckBoxThu.Checked )
                    {
                        TimeSpan delta = (thuStopTimePicker.Value - thuStartTimePicker.Value);
                        if ( (thuStartTimePicker.Value >= thuStopTimePicker.Value) || (delta.TotalSeconds < 10) )
                        {
                            MessageBox.Show (Resources.Err_StartTimeGreater, Text,
                                             MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }

                        _dayOfWeeks.Add (DayOfWeek.Thursday);
                        _startTimes.Add (thuStartTimePicker.Value);
                        _stopTimes.Add (thuStopTimePicker.Value);
                    }

                    // In daily mode the Friday row is Friday's own; weekly mode reuses it for
                    // weekends.
                    if ( chckBoxFri.Checked )
                    {
                        TimeSpan delta = (friStopTimePicker.Value - friStartTimePicker.Value);
                        if ( (friStartTimePicker.Value >= friStopTimePicker.Value) || (delta.TotalSeconds < 10) )
                        {
                            MessageBox.Show (Resources.Err_StartTimeGreater, Text,
                                             MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }

                        _dayOfWeeks.Add (DayOfWeek.Friday);
                        _startTimes.Add (friStartTimePicker.Value);
                        _stopTimes.Add (friStopTimePicker.Value);
                    }

                    // Same rule as Monday, using the Saturday row.
                    if ( chckBoxSat.Checked )
                    {
                        TimeSpan delta = (satStopTimePicker.Value - satStartTimePicker.Value);
                        if ( (satStartTimePicker.Value >= satStopTimePicker.Value) || (delta.TotalSeconds < 10) )
                        {
                            MessageBox.Show (Resources.Err_StartTimeGreater, Text,
                                             MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }

                        _dayOfWeeks.Add (DayOfWeek.Saturday);
                        _startTimes.Add (satStartTimePicker.Value);
                        _stopTimes.Add (satStopTimePicker.Value);
                    }

                    // Same rule as Monday, using the Sunday row.
                    if ( chckBoxSun.Checked )
                    {
                        TimeSpan delta = (sunStopTimePicker.Value - sunStartTimePicker.Value);
                        if ( (sunStartTimePicker.Value >= sunStopTimePicker.Value) || (delta.TotalSeconds < 10) )
                        {
                            MessageBox.Show (Resources.Err_StartTimeGreater, Text,
                                             MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }

                        _dayOfWeeks.Add (DayOfWeek.Sunday);
                        _startTimes.Add (sunStartTimePicker.Value);
                        _stopTimes.Add (sunStopTimePicker.Value);
                    }
                }

                // Only reachable with nothing added in daily mode, that is, with no day ticked,
                // because weekly mode already returned when neither box was ticked.
                if ( _dayOfWeeks.Count == 0 )
                {
                    MessageBox.Show (Resources.Err_NoDaySelected, Text,
                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the Once window: the start may not be earlier than the current clock time, and
        /// the stop must be at least 10 seconds after the start. Every-day, weekly and daily modes
        /// pass here; weekly and daily are checked in GetPeriodicCtrlsValue.
        /// </summary>
        private bool GetSimpleCtrlsValue()
        {
            DateTimePicker startDateTimePicker;
            DateTimePicker stopDateTimePicker;

            if ( _taskTimeType == TaskTimeType.Normal )
            {
                startDateTimePicker = normStartTimePicker;
                stopDateTimePicker = normStopTimePicker;

                TimeSpan delta = (stopDateTimePicker.Value - startDateTimePicker.Value);
                // DateTime.Now is read at the moment Ok is clicked, so a start that was in the
                // future when it was entered fails once that moment has passed.
                if ( (startDateTimePicker.Value < DateTime.Now) && (_taskTimeType == TaskTimeType.Normal) )
                {
                    MessageBox.Show (Resources.Err_StartTime_Today, Text,
                                     MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }

                // Example: start 10:00:00 and stop 10:00:09 on the same date gives 9 s and is
                // rejected; any stop at or before the start gives a delta of zero or less and is
                // rejected too.
                if ( (startDateTimePicker.Value >= stopDateTimePicker.Value) || (delta.TotalSeconds < 10) )
                {
                    MessageBox.Show (Resources.Err_StartTimeGreater, Text,
                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            } else if ( _taskTimeType == TaskTimeType.EveryDay )
            {
                startDateTimePicker = monStartTimePicker;
                stopDateTimePicker = monStopTimePicker;
            }

            return true;
        }

        /// <summary>
        /// Replaces the designer's Time format with custom formats read from resources: the short
        /// format for every day-row picker and the full format for the two Once pickers. Every
        /// picker's MaxDate is capped at the end of 2099.
        /// </summary>
        private void InitCtrls()
        {
            // Monday
            monStartTimePicker.MaxDate = new DateTime (2099, 12, 31);
            monStartTimePicker.Format = DateTimePickerFormat.Custom;
            monStartTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            monStopTimePicker.MaxDate = new DateTime (2099, 12, 31);
            monStopTimePicker.Format = DateTimePickerFormat.Custom;
            monStopTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            // Tuesday
            tueStartTimePicker.MaxDate = new DateTime (2099, 12, 31);
            tueStartTimePicker.Format = DateTimePickerFormat.Custom;
            tueStartTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            tueStopTimePicker.MaxDate = new DateTime (2099, 12, 31);
            tueStopTimePicker.Format = DateTimePickerFormat.Custom;
            tueStopTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            // Wed
            wedStartTimePicker.MaxDate = new DateTime (2099, 12, 31);
            wedStartTimePicker.Format = DateTimePickerFormat.Custom;
            wedStartTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            wedStopTimePicker.MaxDate = new DateTime (2099, 12, 31);
            wedStopTimePicker.Format = DateTimePickerFormat.Custom;
            wedStopTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            // Thu
            thuStartTimePicker.MaxDate = new DateTime (2099, 12, 31);
            thuStartTimePicker.Format = DateTimePickerFormat.Custom;
            thuStartTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            thuStopTimePicker.MaxDate = new DateTime (2099, 12, 31);
            thuStopTimePicker.Format = DateTimePickerFormat.Custom;
            thuStopTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            // Fri
            friStartTimePicker.MaxDate = new DateTime (2099, 12, 31);
            friStartTimePicker.Format = DateTimePickerFormat.Custom;
            friStartTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            friStopTimePicker.MaxDate = new DateTime (2099, 12, 31);
            friStopTimePicker.Format = DateTimePickerFormat.Custom;
            friStopTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            // Sat
            satStartTimePicker.MaxDate = new DateTime (2099, 12, 31);
            satStartTimePicker.Format = DateTimePickerFormat.Custom;
            satStartTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            satStopTimePicker.MaxDate = new DateTime (2099, 12, 31);
            satStopTimePicker.Format = DateTimePickerFormat.Custom;
            satStopTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            // Sun
            sunStartTimePicker.MaxDate = new DateTime (2099, 12, 31);
            sunStartTimePicker.Format = DateTimePickerFormat.Custom;
            sunStartTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");

            sunStopTimePicker.MaxDate = new DateTime (2099, 12, 31);
            sunStopTimePicker.Format = DateTimePickerFormat.Custom;
            sunStopTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker_Short");


            normStartTimePicker.MaxDate = new DateTime (2099, 12, 31);
            normStartTimePicker.Format = DateTimePickerFormat.Custom;
            normStartTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker");

            normStopTimePicker.MaxDate = new DateTime (2099, 12, 31);
            normStopTimePicker.Format = DateTimePickerFormat.Custom;
            normStopTimePicker.CustomFormat = Resources.ResourceManager.GetString ("Format_DateTimePicker");
        }

        /// <summary>
        /// Copies the stored mode and lists onto the controls. Checking a radio button raises its
        /// CheckedChanged handler, which shows the matching rows and sets _taskTimeType again.
        /// </summary>
        private void SetCtrlsValue()
        {
            // With no stored days, only Normal and EveryDay pick a radio button; any other mode
            // leaves the buttons as the designer set them.
            if ( _dayOfWeeks.Count == 0 )
            {
                if ( _taskTimeType == TaskTimeType.Normal )
                {
                    // This button is already checked by the designer, so setting it raises no
                    // event; the designer's visibility already matches Once.
                    radioBtnNormal.Checked = true;
                }
                else if ( _taskTimeType == TaskTimeType.EveryDay )
                {
                    radioBtnEveryDay.Checked = true;
                }
            } else
            {
                bool bIsWe;
                bool bIsWd;
                DateTime thuStartTime;
                DateTime thuStopTime;
                DateTime friStartTime;
                DateTime friStopTime;
                // TaskTimeHelper.IsWeekly decides whether the lists can be shown as the
                // Weekdays/Weekends pattern and supplies the times for those two rows through the
                // out values.
                if ( TaskTimeHelper.IsWeekly (_dayOfWeeks, _startTimes, _stopTimes,
                                              out bIsWd, out bIsWe,
                                              out thuStartTime, out thuStopTime,
                                              out friStartTime, out friStopTime) )
                {
                    // Checking this runs radioBtnWeekly_CheckedChanged, which sets _taskTimeType
                    // to Weekly and shows the Thursday and Friday rows.
                    radioBtnWeekly.Checked = true;
                    chckBoxWd.Checked = bIsWd;
                    chckBoxWe.Checked = bIsWe;
                    if ( bIsWd )
                    {
                        thuStartTimePicker.Value = thuStartTime;
                        thuStopTimePicker.Value = thuStopTime;
                    }
                    if ( bIsWe )
                    {
                        friStartTimePicker.Value = friStartTime;
                        friStopTimePicker.Value = friStopTime;
                    }
                } else
                {
                    // Any stored days that are not in the weekly pattern are shown as daily
                    // selections; the mode is set here and again by the radio handler.
                    _taskTimeType = TaskTimeType.Daily;

                    radioBtnDaily.Checked = true;
                    // Each entry is routed to its own day's row. If a day appears twice, the later
                    // entry overwrites the pickers of the earlier one.
                    for ( int i = 0; i < _dayOfWeeks.Count; i++ )
                    {
                        if ( _dayOfWeeks[i] == DayOfWeek.Monday )
                        {
                            monStartTimePicker.Value = _startTimes[i];
                            monStopTimePicker.Value = _stopTimes[i];
                            chckBoxMon.Checked = true;
                        } else if ( _dayOfWeeks[i] == DayOfWeek.Tuesday )
                        {
                            tueStartTimePicker.Value = _startTimes[i];
                            tueStopTimePicker.Value = _stopTimes[i];
                            chckBoxTue.Checked = true;
                        } else if ( _dayOfWeeks[i] == DayOfWeek.Wednesday )
                        {
                            wedStartTimePicker.Value = _startTimes[i];
                            wedStopTimePicker.Value = _stopTimes[i];
                            chckBoxWed.Checked = true;
                        } else if ( _dayOfWeeks[i] == DayOfWeek.Thursday )
                        {
                            thuStartTimePicker.Value = _startTimes[i];
                            thuStopTimePicker.Value = _stopTimes[i];
                            chckBoxThu.Checked = true;
                        } else if ( _dayOfWeeks[i] == DayOfWeek.Friday )
                        {
                            friStartTimePicker.Value = _startTimes[i];
                            friStopTimePicker.Value = _stopTimes[i];
                            chckBoxFri.Checked = true;
                        } else if ( _dayOfWeeks[i] == DayOfWeek.Saturday )
                        {
                            satStartTimePicker.Value = _startTimes[i];
                            satStopTimePicker.Value = _stopTimes[i];
                            chckBoxSat.Checked = true;
                        } else if ( _dayOfWeeks[i] == DayOfWeek.Sunday )
                        {
                            sunStartTimePicker.Value = _startTimes[i];
                            sunStopTimePicker.Value = _stopTimes[i];
                            chckBoxSun.Checked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each flag sets the visibility of one whole day row; the Thursday flag also governs the
        /// Weekdays box and the Friday flag the Weekends box, because they share those rows.
        /// Callers hide single checkboxes after this call, so that order matters.
        /// </summary>
        private void ShowCtrls (bool bMon, bool bTue, bool bWed, bool bThu, bool bFri, bool bSat, bool bSun,
                                bool bNorm)
        {
            chckBoxMon.Visible = labelMon1.Visible = labelMon2.Visible = monStartTimePicker.Visible = monStopTimePicker.Visible = bMon;
            chckBoxTue.Visible = labelTue1.Visible = labelTue2.Visible = tueStartTimePicker.Visible = tueStopTimePicker.Visible = bTue;
            chckBoxWed.Visible = labelWed1.Visible = labelWed2.Visible = wedStartTimePicker.Visible = wedStopTimePicker.Visible = bWed;
            chckBoxWd.Visible = chckBoxThu.Visible = labelThu1.Visible = labelThu2.Visible = thuStartTimePicker.Visible = thuStopTimePicker.Visible = bThu;
            chckBoxWe.Visible = chckBoxFri.Visible = labelFri1.Visible = labelFri2.Visible = friStartTimePicker.Visible = friStopTimePicker.Visible = bFri;
            chckBoxSat.Visible = labelSat1.Visible = labelSat2.Visible = satStartTimePicker.Visible = satStopTimePicker.Visible = bSat;
            chckBoxSun.Visible = labelSun1.Visible = labelSun2.Visible = sunStartTimePicker.Visible = sunStopTimePicker.Visible = bSun;
            labelNorm1.Visible = labelNorm2.Visible = normStartTimePicker.Visible = normStopTimePicker.Visible = bNorm;
        }

        /// <summary>
        /// Shows only the Once row. The handler runs for both the button being checked and
        /// unchecked, so the Checked test keeps the unchecked button from changing anything.
        /// </summary>
        private void radioBtnNormal_CheckedChanged (object sender, EventArgs e)
        {
            if ( radioBtnNormal.Checked )
            {
                ShowCtrls (false, false, false, false, false, false, false, true);

                _taskTimeType = TaskTimeType.Normal;
            }
        }

        /// <summary>
        /// Shows the Monday row without its checkbox, so the Monday pickers act as the every-day
        /// times that StartDateTime/StopDateTime read in this mode.
        /// </summary>
        private void radioBtnEveryDay_CheckedChanged (object sender, EventArgs e)
        {
            if ( radioBtnEveryDay.Checked )
            {
                ShowCtrls (true, false, false, false, false, false, false, false);
                chckBoxMon.Visible = false;

                _taskTimeType = TaskTimeType.EveryDay;
            }
        }

        /// <summary>
        /// Shows the Thursday and Friday rows but hides their day checkboxes, leaving the
        /// Weekdays/Weekends boxes beside those pickers.
        /// </summary>
        private void radioBtnWeekly_CheckedChanged (object sender, EventArgs e)
        {
            if ( radioBtnWeekly.Checked )
            {
                ShowCtrls (false, false, false, true, true, false, false, false);

                chckBoxThu.Visible = false;
                chckBoxFri.Visible = false;
                _taskTimeType = TaskTimeType.Weekly;
            }
        }

        /// <summary>
        /// Shows all seven day rows and hides the Weekdays/Weekends boxes that share the Thursday
        /// and Friday rows.
        /// </summary>
        private void radioBtnDaily_CheckedChanged (object sender, EventArgs e)
        {
            if ( radioBtnDaily.Checked )
            {
                ShowCtrls (true, true, true, true, true, true, true, false);

                chckBoxWe.Visible = chckBoxWd.Visible = false;
                _taskTimeType = TaskTimeType.Daily;
            }
        }

        private void btnOk_Click (object sender, EventArgs e)
        {
            // The && means the periodic lists are rebuilt only after the Once check passes; on any
            // failure the form stays open with its message already shown.
            if ( GetSimpleCtrlsValue () && GetPeriodicCtrlsValue () )
            {
                DialogResult = DialogResult.OK;
                Close ();
            }
        }

        /// <summary>
        /// Closes without any validation; the lists keep whatever an earlier rejected Ok left in
        /// them.
        /// </summary>
        private void btnCancel_Click (object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close ();
        }

        private void TaskTimeForm_Load (object sender, EventArgs e)
        {
            // Formats must be set before values are loaded, and both run after the constructor so
            // that properties set before showing are already in place.
            InitCtrls ();
            SetCtrlsValue ();
        }
    }
}
