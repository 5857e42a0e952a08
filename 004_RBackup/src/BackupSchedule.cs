/*
 * Dialog that loads the stored backup schedule, lets the user edit its time, frequency and days,
 * and saves it. Schedule_Load reads the schedule and site settings from db. The site's
 * FolderLayout decides the mode: layout 0 ticks and locks all seven days, while other layouts use
 * the Daily/Weekly list and per-day boxes. On OK the input is checked, the RBackSrv service is
 * checked or restarted, a ScheduleItem is written, and schStatus is raised before the form closes.
 * site and isFirstRun are shared across handlers, and the handlers that read site rely on
 * Schedule_Load having set it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Resources;
using CommonLib;
using RBackup.Classes;
using RBackup.DataAccess;

namespace RBackup
{
	/// <summary>
	/// Summary description for Schedule.
	/// </summary>
	public class Schedule : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.DateTimePicker SchedulePicker;
		private System.Windows.Forms.Button btnOK;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Raised once from btnOK_Click, just before the form closes.
		/// </summary>
		public event ScheduleStatus schStatus;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.CheckBox chkEnable;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ComboBox cmbFrequency;
		private System.Windows.Forms.CheckBox chkFri;
		private System.Windows.Forms.CheckBox chkThu;
		private System.Windows.Forms.CheckBox chkWed;
		private System.Windows.Forms.CheckBox chkTue;
		private System.Windows.Forms.CheckBox chkMon;
		private System.Windows.Forms.CheckBox chkSun;
		private System.Windows.Forms.CheckBox chkSat;
		private System.Windows.Forms.Label lblCaption;
		private System.Windows.Forms.Label lblSchTime;
		/// <summary>
		/// Reads and writes the schedule and site settings throughout the form's life.
		/// </summary>
		private RBackup.DataAccess.DBAccess              db;
		
		/// <summary>
		/// Set in Schedule_Load before chkEnable.Checked is assigned there, so
		/// chkEnable_CheckedChanged can read FolderLayout when that assignment fires it.
		/// </summary>
		private SiteSettingsItem site;
		private System.Windows.Forms.CheckBox chkMonthly;

		/// <summary>
		/// Built in the constructor so IsServiceRunning can call Close on it even when ShowStatus
		/// never ran. ShowStatus replaces it.
		/// </summary>
		private frmStatus statusForm;
		/// <summary>
		/// Becomes true only when IsServiceRunning started the service itself, and is then passed
		/// to schStatus.
		/// </summary>
		private bool isFirstRun;
		
		/// <summary>
		/// status is the Enable box, serviceStatus says whether the service is running or was
		/// restarted, and firstRun is isFirstRun.
		/// </summary>
		public delegate void ScheduleStatus(bool status, bool serviceStatus, bool firstRun, System.EventArgs e);
		public Schedule()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			db = new RBackup.DataAccess.DBAccess(Application.StartupPath,1);
			statusForm = new frmStatus();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Schedule));
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.chkMonthly = new System.Windows.Forms.CheckBox();
			this.lblCaption = new System.Windows.Forms.Label();
			this.cmbFrequency = new System.Windows.Forms.ComboBox();
			this.chkFri = new System.Windows.Forms.CheckBox();
			this.chkThu = new System.Windows.Forms.CheckBox();
			this.chkWed = new System.Windows.Forms.CheckBox();
			this.chkTue = new System.Windows.Forms.CheckBox();
			this.chkMon = new System.Windows.Forms.CheckBox();
			this.chkSun = new System.Windows.Forms.CheckBox();
			this.chkSat = new System.Windows.Forms.CheckBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lblSchTime = new System.Windows.Forms.Label();
			this.chkEnable = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SchedulePicker = new System.Windows.Forms.DateTimePicker();
			this.btnOK = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(297, 285);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.panel1);
			this.groupBox1.Controls.Add(this.pictureBox1);
			this.groupBox1.Controls.Add(this.lblSchTime);
			this.groupBox1.Controls.Add(this.chkEnable);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.SchedulePicker);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(372, 276);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Backup Schedule";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.groupBox2);
			this.panel1.Location = new System.Drawing.Point(3, 96);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(366, 177);
			this.panel1.TabIndex = 5;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.chkMonthly);
			this.groupBox2.Controls.Add(this.lblCaption);
			this.groupBox2.Controls.Add(this.cmbFrequency);
			this.groupBox2.Controls.Add(this.chkFri);
			this.groupBox2.Controls.Add(this.chkThu);
			this.groupBox2.Controls.Add(this.chkWed);
			this.groupBox2.Controls.Add(this.chkTue);
			this.groupBox2.Controls.Add(this.chkMon);
			this.groupBox2.Controls.Add(this.chkSun);
			this.groupBox2.Controls.Add(this.chkSat);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox2.Location = new System.Drawing.Point(3, 12);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(360, 159);
			this.groupBox2.TabIndex = 6;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Backup Frequency";
			// 
			// chkMonthly
			// 
			this.chkMonthly.Enabled = false;
			this.chkMonthly.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkMonthly.Location = new System.Drawing.Point(27, 75);
			this.chkMonthly.Name = "chkMonthly";
			this.chkMonthly.Size = new System.Drawing.Size(91, 24);
			this.chkMonthly.TabIndex = 22;
			this.chkMonthly.Text = "Monthly";
			// 
			// lblCaption
			// 
			this.lblCaption.Enabled = false;
			this.lblCaption.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblCaption.Location = new System.Drawing.Point(9, 21);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(345, 15);
			this.lblCaption.TabIndex = 21;
			// 
			// cmbFrequency
			// 
			this.cmbFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFrequency.Enabled = false;
			this.cmbFrequency.Location = new System.Drawing.Point(27, 48);
			this.cmbFrequency.Name = "cmbFrequency";
			this.cmbFrequency.Size = new System.Drawing.Size(87, 21);
			this.cmbFrequency.TabIndex = 20;
			this.cmbFrequency.SelectedIndexChanged += new System.EventHandler(this.cmbFrequency_SelectedIndexChanged);
			// 
			// chkFri
			// 
			this.chkFri.Enabled = false;
			this.chkFri.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkFri.Location = new System.Drawing.Point(243, 69);
			this.chkFri.Name = "chkFri";
			this.chkFri.Size = new System.Drawing.Size(91, 24);
			this.chkFri.TabIndex = 19;
			this.chkFri.Text = "Friday";
			this.chkFri.CheckedChanged += new System.EventHandler(this.chkFri_CheckedChanged);
			// 
			// chkThu
			// 
			this.chkThu.Enabled = false;
			this.chkThu.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkThu.Location = new System.Drawing.Point(243, 45);
			this.chkThu.Name = "chkThu";
			this.chkThu.Size = new System.Drawing.Size(91, 24);
			this.chkThu.TabIndex = 17;
			this.chkThu.Text = "Thursday";
			this.chkThu.CheckedChanged += new System.EventHandler(this.chkThu_CheckedChanged);
			// 
			// chkWed
			// 
			this.chkWed.Enabled = false;
			this.chkWed.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkWed.Location = new System.Drawing.Point(150, 117);
			this.chkWed.Name = "chkWed";
			this.chkWed.Size = new System.Drawing.Size(91, 24);
			this.chkWed.TabIndex = 16;
			this.chkWed.Text = "Wednesday";
			this.chkWed.CheckedChanged += new System.EventHandler(this.chkWed_CheckedChanged);
			// 
			// chkTue
			// 
			this.chkTue.Enabled = false;
			this.chkTue.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkTue.Location = new System.Drawing.Point(150, 93);
			this.chkTue.Name = "chkTue";
			this.chkTue.Size = new System.Drawing.Size(91, 24);
			this.chkTue.TabIndex = 15;
			this.chkTue.Text = "Tuesday";
			this.chkTue.CheckedChanged += new System.EventHandler(this.chkTue_CheckedChanged);
			// 
			// chkMon
			// 
			this.chkMon.Enabled = false;
			this.chkMon.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkMon.Location = new System.Drawing.Point(150, 69);
			this.chkMon.Name = "chkMon";
			this.chkMon.Size = new System.Drawing.Size(91, 24);
			this.chkMon.TabIndex = 14;
			this.chkMon.Text = "Monday";
			this.chkMon.CheckedChanged += new System.EventHandler(this.chkMon_CheckedChanged);
			// 
			// chkSun
			// 
			this.chkSun.Enabled = false;
			this.chkSun.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkSun.Location = new System.Drawing.Point(150, 45);
			this.chkSun.Name = "chkSun";
			this.chkSun.Size = new System.Drawing.Size(91, 24);
			this.chkSun.TabIndex = 13;
			this.chkSun.Text = "Sunday";
			this.chkSun.CheckedChanged += new System.EventHandler(this.chkSun_CheckedChanged);
			// 
			// chkSat
			// 
			this.chkSat.Enabled = false;
			this.chkSat.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkSat.Location = new System.Drawing.Point(243, 93);
			this.chkSat.Name = "chkSat";
			this.chkSat.Size = new System.Drawing.Size(91, 24);
			this.chkSat.TabIndex = 18;
			this.chkSat.Text = "Saturday";
			this.chkSat.CheckedChanged += new System.EventHandler(this.chkSat_CheckedChanged);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(12, 48);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(48, 48);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			// 
			// lblSchTime
			// 
			this.lblSchTime.Enabled = false;
			this.lblSchTime.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblSchTime.Location = new System.Drawing.Point(144, 60);
			this.lblSchTime.Name = "lblSchTime";
			this.lblSchTime.Size = new System.Drawing.Size(93, 15);
			this.lblSchTime.TabIndex = 3;
			this.lblSchTime.Text = "Schedule Time";
			this.lblSchTime.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// chkEnable
			// 
			this.chkEnable.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkEnable.Location = new System.Drawing.Point(63, 57);
			this.chkEnable.Name = "chkEnable";
			this.chkEnable.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.chkEnable.Size = new System.Drawing.Size(69, 18);
			this.chkEnable.TabIndex = 2;
			this.chkEnable.Text = "Enable";
			this.toolTip1.SetToolTip(this.chkEnable, "Enable daily backup");
			this.chkEnable.CheckedChanged += new System.EventHandler(this.chkEnable_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(9, 21);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(357, 15);
			this.label1.TabIndex = 1;
			this.label1.Text = "Select the time that you would like to schedule your backup for:";
			// 
			// SchedulePicker
			// 
			this.SchedulePicker.CustomFormat = "HH:mm";
			this.SchedulePicker.Enabled = false;
			this.SchedulePicker.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.SchedulePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.SchedulePicker.Location = new System.Drawing.Point(240, 54);
			this.SchedulePicker.Name = "SchedulePicker";
			this.SchedulePicker.ShowUpDown = true;
			this.SchedulePicker.Size = new System.Drawing.Size(75, 21);
			this.SchedulePicker.TabIndex = 0;
			this.toolTip1.SetToolTip(this.SchedulePicker, "Scheduled backup time");
			this.SchedulePicker.Value = new System.DateTime(2004, 4, 19, 0, 0, 0, 0);
			// 
			// btnOK
			// 
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(216, 285);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// Schedule
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(379, 314);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Schedule";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Schedule";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.Schedule_Load);
			this.groupBox1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void Schedule_Load(object sender, System.EventArgs e)
		{
			ScheduleItem curSchedule = db.GetSchedule();
			site = db.SiteSettings();
			
			try
			{
				// If the stored text cannot be parsed, the picker keeps its designer value instead
				// of failing the load.
				SchedulePicker.Text = curSchedule.ScheduleTime;
			}
			catch
			{}
			
			// Assigning Checked fires chkEnable_CheckedChanged when the value changes, which sets
			// up the controls a first time.
			chkEnable.Checked = curSchedule.Enabled;
			
			if (site.FolderLayout == 0)
			{
				chkMonthly.Checked  = curSchedule.Monthly;
				chkMonthly.Enabled  = true;
				lblCaption.Enabled  = false;
				lblSchTime.Enabled  = false;

                // Layout 0 has no day choice: every day is ticked, and DailyScheduleEnabled(false)
                // then locks the boxes.
                chkSun.Checked		= true;
                chkMon.Checked		= true;
                chkTue.Checked		= true;
                chkWed.Checked		= true;
                chkThu.Checked		= true;
                chkFri.Checked		= true;
                chkSat.Checked		= true;

				DailyScheduleEnabled(false);

				SchedulePicker.Enabled = true;

				// The list is never filled on this path, so an index is reset only when one
				// already exists.
				if (cmbFrequency.SelectedIndex != -1)
				{
					cmbFrequency.SelectedIndex = 0;
				}

				cmbFrequency.Enabled = false;
			}
			else
			{
				GetScheduleFreqSettings();
			}
		}

		private void GetScheduleFreqSettings()
		{
			// With the schedule disabled the list stays empty. cmbFrequency.Text is then "", so
			// btnOK_Click saves Daily and Weekly as false.
			if (chkEnable.Checked == false)
			{
				return;
			}

			// Clearing before AddRange keeps repeated calls from load and chkEnable_CheckedChanged
			// from adding duplicate items. It also resets the index to -1, so the selection below
			// always fires SelectedIndexChanged.
			cmbFrequency.Items.Clear();

			string[] cmbFrequencyItems = {"Daily","Weekly"};
			cmbFrequency.Items.AddRange(cmbFrequencyItems);

			ArrayList lst;

			lst = db.GetScheduleSettings();

			// lst holds Daily, Weekly, Monthly, then Mon to Sun at 3 to 9. When both flags are
			// set, the check at 431 makes Daily win. When neither is set, nothing is selected.
			if ((bool)lst[0])
			{
				cmbFrequency.SelectedIndex = 0;
			}

			if ((bool)lst[1])
			{
				cmbFrequency.SelectedIndex = 1;
			}

			if (((bool)lst[0] == true) && ((bool)lst[1] == true))
			{
				cmbFrequency.SelectedIndex = 0;
			}

			// The boxes must be set after the selection, because SelectedIndexChanged clears every
			// day and Monthly through DailyScheduleUnChecked.
			chkMonthly.Checked = (bool)lst[2];
			chkMon.Checked	= (bool)lst[3];
			chkTue.Checked	= (bool)lst[4];
			chkWed.Checked	= (bool)lst[5];
			chkThu.Checked	= (bool)lst[6];
			chkFri.Checked	= (bool)lst[7];
			chkSat.Checked	= (bool)lst[8];
			chkSun.Checked	= (bool)lst[9];			
		}
		
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			ScheduleItem item = new ScheduleItem();

			bool serviceRunning = false;
			
			//error checking
			if (site.FolderLayout > 0 && chkEnable.Checked)
			{
				// Only an enabled schedule on a layout other than 0 needs this check. A save is
				// refused when Monthly is off, the frequency is not Daily (index 1, or -1 when
				// nothing is selected) and no weekday is ticked.
				if (chkMonthly.Checked == false && cmbFrequency.SelectedIndex != 0 && chkMon.Checked == false && 
					chkTue.Checked == false && chkWed.Checked == false && chkThu.Checked == false && 
					chkFri.Checked == false && chkSat.Checked == false && chkSun.Checked == false)
				{
					MessageBox.Show("Sorry, you must first select a day that you want to backup on!", "Schedule Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}
			}
			
			// Even when disabling, IsServiceRunning may ask to start a stopped service. A running
			// service is restarted instead.
			if(chkEnable.Checked == true)
			{
				if (IsServiceRunning())
				{
					serviceRunning = true;
				}
			}
			else
			{
				
				if (IsServiceRunning())
				{
					ServiceInformation.RestartService("RBackSrv");
					serviceRunning = true;
				}
			}	
			
			// The picker's "HH:mm" format gives five characters, for example "07:30".
			item.ScheduleTime	= this.SchedulePicker.Text.Substring(0,5);
			item.Enabled		= chkEnable.Checked;
			item.Daily			= false;
			item.Weekly			= false;

			// Matching is by item text, so a layout 0 save, whose list is empty, stores neither
			// Daily nor Weekly.
			if (cmbFrequency.Text.Equals("Daily")) item.Daily = true;
			if (cmbFrequency.Text.Equals("Weekly")) item.Weekly = true;
		    item.Mon			= this.chkMon.Checked;
		    item.Tue			= this.chkTue.Checked;
		    item.Wed			= this.chkWed.Checked;
		    item.Thu			= this.chkThu.Checked;
		    item.Fri			= this.chkFri.Checked;
		    item.Sat			= this.chkSat.Checked;
		    item.Sun			= this.chkSun.Checked;
			item.Monthly		= this.chkMonthly.Checked;

			db.SetSchedule(item);

			// Lets pending UI messages run before the subscriber is notified.
			Application.DoEvents();

			schStatus(chkEnable.Checked, serviceRunning, isFirstRun, e);
			Close();
		}
		
		#region Service Status

		private bool IsServiceRunning()
		{
			// Returns true when the service runs already, or when the user agrees to start it and
			// it reaches Running within the 30 second wait.
			ServiceControl sc = new ServiceControl("RBackSrv");

			bool result = false;

			try
			{
				if (sc.Status == ServiceControllerStatus.Running)
				{
					result = true;
				}
				else
				{
					// Declining leaves result false, so btnOK_Click reports the service as not
					// running but still saves the schedule.
					DialogResult dlg = MessageBox.Show("The RBack Service is not running, Would you like to start it now ?", "RBack Service Controller", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					
					if (dlg == DialogResult.Yes)
					{
						ShowStatus("Starting RBack service, please wait...", "Service");

						sc.StartService();
						sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

						if (sc.Status == ServiceControllerStatus.Running)
						{
							result = true;
							isFirstRun = true;
						}
						else
						{
							MessageBox.Show("There was a problem running the RBack Service.", "RBack Service Controller Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				}

				// Closes either the status window from ShowStatus or the unshown one from the
				// constructor.
				statusForm.Close();
				sc.Dispose();
				sc = null;
				return result;
			}
			catch
			{
				// The status window is closed on this path too. The controller is left to its
				// finalizer, since its Dispose may be what failed.
				statusForm.Close();
				MessageBox.Show("There was a problem finding the RBack Service.", "RBack Service Controller Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return result;
			}

		}
		

		private void ShowStatus(string message, string iconType)
		{
			// Each call makes a fresh window. DoEvents then lets it paint before the blocking
			// start call.
			statusForm = new frmStatus();

			statusForm.statusCaption(message);
			statusForm.showIconStatus(iconType);

			statusForm.TopMost	=	true;
			statusForm.Show();

			Application.DoEvents();
		}
		
		#endregion

		#region Controls

		private void chkEnable_CheckedChanged(object sender, System.EventArgs e)
		{
			// The layout 0 branch repeats the setup in Schedule_Load.
			if (chkEnable.Checked)
			{
				if (site.FolderLayout == 0)
				{					
					chkMonthly.Enabled  = true;
					lblCaption.Enabled  = false;
					lblSchTime.Enabled  = false;

                    chkSun.Checked		= true;
                    chkMon.Checked		= true;
                    chkTue.Checked		= true;
                    chkWed.Checked		= true;
                    chkThu.Checked		= true;
                    chkFri.Checked		= true;
                    chkSat.Checked		= true;

					DailyScheduleEnabled(false);
					SchedulePicker.Enabled = true;

					if (cmbFrequency.SelectedIndex != -1)
					{
						cmbFrequency.SelectedIndex = 0;
					}

					cmbFrequency.Enabled = false;
				}
				else
				{
					// This branch unlocks the frequency controls and reloads the saved frequency
					// and days. Day boxes are unlocked later, by a Weekly selection.
					SchedulePicker.Enabled	= true;
					cmbFrequency.Enabled	= true;
					lblCaption.Enabled		= true;
					lblSchTime.Enabled		= true;
					chkMonthly.Enabled      = true;
				
					GetScheduleFreqSettings();
				}
			}
			else
			{
				// Disabling only locks the controls. The ticks stay, and btnOK_Click saves them as
				// shown.
				SchedulePicker.Enabled	= false;
				DailyScheduleEnabled(false);
				cmbFrequency.Enabled	= false;
				lblCaption.Enabled		= false;
				chkMonthly.Enabled      = false;
				lblSchTime.Enabled		= false;
				
			}
		}

		private void cmbFrequency_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Both choices clear all ticks, Monthly included. Only Weekly unlocks the day boxes.
			// Empty text matches neither branch.
			string selected = cmbFrequency.Text;
			if( selected.Equals("Daily"))
			{
				DailyScheduleUnChecked();
				DailyScheduleEnabled(false);
				lblCaption.Text			= "Perform backups everyday of the week.";
				lblSchTime.Enabled		= true;
				SchedulePicker.Enabled	= true;
				chkMonthly.Enabled      = true;
			}
			else if( selected.Equals("Weekly"))
			{
				DailyScheduleUnChecked();
				DailyScheduleEnabled(true);
				lblCaption.Text			= "Perform backups on days you have selected during the week.";
				lblSchTime.Enabled		= true;
				SchedulePicker.Enabled	= true;
				chkMonthly.Enabled      = true;
			}
			
		}

		private void DailyScheduleEnabled(bool state)
		{
			chkSun.Enabled = state;
			chkMon.Enabled = state;
			chkTue.Enabled = state;
			chkWed.Enabled = state;
			chkThu.Enabled = state;
			chkFri.Enabled = state;
			chkSat.Enabled = state;
		}
		/// <summary>
		/// Monthly is cleared together with the days.
		/// </summary>
		private void DailyScheduleUnChecked()
		{
            chkMonthly.Checked  = false;
            chkSun.Checked		= false;
            chkMon.Checked		= false;
            chkTue.Checked		= false;
            chkWed.Checked		= false;
            chkThu.Checked		= false;
            chkFri.Checked		= false;
            chkSat.Checked		= false;		
		
		}

		private void chkSun_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}
		private void chkMon_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}
		private void chkTue_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}
		private void chkWed_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}
		private void chkThu_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}
		private void chkFri_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}
		private void chkSat_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}
		#endregion



	}

	#region Helper Classes

	public class ServiceInformation
	{
		/// <summary>
		/// Shared static window, replaced on each restart and closed in the finally block.
		/// </summary>
		private static frmStatus statusForm;
		
		/// <summary>
		/// Acts only on a running service, and returns false for any other state. It stops the
		/// service, waits up to 30 seconds, starts it, and waits again. An exception is logged to
		/// the system event log and ends in false.
		/// </summary>
		public static bool RestartService(string serviceName) 
		{	
			ServiceControl sc1;

			sc1 = new ServiceControl(serviceName);
			
			if (sc1.Status == ServiceControllerStatus.Running)
			{
				try 
				{
					statusForm = new frmStatus();

					statusForm.statusCaption(RBackStrings.Service_Restart);
					statusForm.showIconStatus("Service");
			
					statusForm.TopMost	=	true;
					statusForm.Show();
					statusForm.Update();

					// A failed stop returns before any start, which leaves the service stopped.
					if (!sc1.StopService())
					{
						return false;
					}

					sc1.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
					
					if (!sc1.StartService()) 
					{
						return false;
					}
					else 
					{
						sc1.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
					}

					return true; 
				}
				catch (Exception e)
				{
					SystemEventLog.SystemEventLogEntry("RBack", e.Source + ": " + e.Message);
				}
				finally
				{
					// Every path out of the restart closes the status window and releases the
					// controller.
					statusForm.Close();
					sc1.Dispose();
				}
			}

			return false;
		}

	}
	#endregion

}
