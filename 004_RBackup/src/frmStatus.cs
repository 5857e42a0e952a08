/*
 * Shows backup progress in a small tool window, either as a caption panel with an icon or as a
 * progress panel with file name, size text and two progress bars. The constructor binds each
 * public delegate field to a private handler. Callers invoke those fields to set the caption,
 * icon, bar maximums and values, file labels and Cancel button visibility. A handler called off
 * the UI thread re-posts itself and returns. The Cancel button raises cancelOperation, and
 * closeStatusForm closes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace RBackup
{
	/// <summary>
	/// Status window that worker threads drive through the public delegate fields below. Every
	/// target called from another thread posts itself to the UI thread with BeginInvoke, so the
	/// call returns before the control has changed.
	/// </summary>
	public class frmStatus : System.Windows.Forms.Form
	{
		/// <summary>
		/// Owns the components created with it, such as imageList1, so Dispose can release them
		/// together.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panelLabel;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Panel panelProgress;
		private System.Windows.Forms.Label lblTwo;
		private System.Windows.Forms.Label lblOne;
		private System.Windows.Forms.ProgressBar statusTotal;
		private System.Windows.Forms.ProgressBar StatusLevel;
		private System.Windows.Forms.Label lblStatusProgress;
		private System.Windows.Forms.Label lblFile;
		private System.Windows.Forms.Label lblSize;
		public delegate void StatusCaption(string sender);
		public delegate void ShowIconStatus(string sender);
		public delegate void ProgressLevel(int level);
		public delegate void EnableProgressLevel(bool enable);
		public delegate void TotalLevel(int level);
		public delegate void SetMaxProgressSize(int maxSize);
		public delegate void SetMaxTotalSize(int maxSize);
		public delegate void FileLengthCopied(string fileLength);
		public delegate void FileBeingCopied(string fileName);
		public delegate void CancelButtonShow(bool show);

		/// <summary>
		/// Raised only from the Cancel button's click handler.
		/// </summary>
		public event CancelRequest cancelOperation;
		public delegate void CancelRequest(object sender, EventArgs e);
		
		/// <summary>
		/// Public so a worker can invoke these fields directly; each is bound in the constructor to
		/// the private handler with the matching signature.
		/// </summary>
		public StatusCaption statusCaption;
		public ProgressLevel progressLevel;
		public TotalLevel totalLevel;
		public EnableProgressLevel enableProgressLevel;
		public ShowIconStatus showIconStatus;
		public SetMaxProgressSize SetMaximum;
		public SetMaxTotalSize SetTotalMax;
		public FileLengthCopied fileSizeCopied;
		public FileBeingCopied fileNameCopying;
		public CancelButtonShow cancelButton;
		private System.Windows.Forms.Button btnCancel;
		public delegate void CloseStatusForm();
		public CloseStatusForm closeStatusForm;
		
		public frmStatus()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
									
			statusCaption = new StatusCaption(ShowStatusText);
			progressLevel = new ProgressLevel(UpdateProgressLevel);
			enableProgressLevel = new EnableProgressLevel(EnableProgressControl);
			showIconStatus = new ShowIconStatus(ShowIcon);
			SetMaximum = new SetMaxProgressSize(SetMaxValue);
			SetTotalMax = new SetMaxTotalSize(SetTotalFiles);
			totalLevel = new TotalLevel(UpdateTotalLevel);
			fileSizeCopied = new FileLengthCopied(UpdateFileCopyProgress);
			fileNameCopying = new FileBeingCopied(UpdateFileCopying);
			cancelButton = new CancelButtonShow(ShowCancelButton);
			closeStatusForm = new CloseStatusForm(CloseForm);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer-owned components are released only on explicit disposal, while base.Dispose
			// runs in both cases.
			if( disposing )
			{
				if(components != null)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmStatus));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panelLabel = new System.Windows.Forms.Panel();
			this.lblStatus = new System.Windows.Forms.Label();
			this.panelProgress = new System.Windows.Forms.Panel();
			this.lblSize = new System.Windows.Forms.Label();
			this.lblFile = new System.Windows.Forms.Label();
			this.lblStatusProgress = new System.Windows.Forms.Label();
			this.lblTwo = new System.Windows.Forms.Label();
			this.lblOne = new System.Windows.Forms.Label();
			this.statusTotal = new System.Windows.Forms.ProgressBar();
			this.StatusLevel = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.panelLabel.SuspendLayout();
			this.panelProgress.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(32, 32);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(18, 21);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			// 
			// panelLabel
			// 
			this.panelLabel.Controls.Add(this.lblStatus);
			this.panelLabel.Location = new System.Drawing.Point(57, 12);
			this.panelLabel.Name = "panelLabel";
			this.panelLabel.Size = new System.Drawing.Size(261, 48);
			this.panelLabel.TabIndex = 8;
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(9, 18);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(249, 15);
			this.lblStatus.TabIndex = 2;
			this.lblStatus.Text = "#1";
			// 
			// panelProgress
			// 
			this.panelProgress.Controls.Add(this.lblSize);
			this.panelProgress.Controls.Add(this.lblFile);
			this.panelProgress.Controls.Add(this.lblStatusProgress);
			this.panelProgress.Controls.Add(this.lblTwo);
			this.panelProgress.Controls.Add(this.lblOne);
			this.panelProgress.Controls.Add(this.statusTotal);
			this.panelProgress.Controls.Add(this.StatusLevel);
			this.panelProgress.Location = new System.Drawing.Point(60, 9);
			this.panelProgress.Name = "panelProgress";
			this.panelProgress.Size = new System.Drawing.Size(267, 111);
			this.panelProgress.TabIndex = 9;
			this.panelProgress.Visible = false;
			// 
			// lblSize
			// 
			this.lblSize.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblSize.Location = new System.Drawing.Point(6, 48);
			this.lblSize.Name = "lblSize";
			this.lblSize.Size = new System.Drawing.Size(252, 15);
			this.lblSize.TabIndex = 14;
			// 
			// lblFile
			// 
			this.lblFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblFile.Location = new System.Drawing.Point(6, 30);
			this.lblFile.Name = "lblFile";
			this.lblFile.Size = new System.Drawing.Size(252, 15);
			this.lblFile.TabIndex = 13;
			// 
			// lblStatusProgress
			// 
			this.lblStatusProgress.Location = new System.Drawing.Point(9, 6);
			this.lblStatusProgress.Name = "lblStatusProgress";
			this.lblStatusProgress.Size = new System.Drawing.Size(249, 15);
			this.lblStatusProgress.TabIndex = 12;
			// 
			// lblTwo
			// 
			this.lblTwo.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTwo.Location = new System.Drawing.Point(135, 72);
			this.lblTwo.Name = "lblTwo";
			this.lblTwo.Size = new System.Drawing.Size(123, 12);
			this.lblTwo.TabIndex = 11;
			this.lblTwo.Text = "Transfer Progress:";
			this.lblTwo.Visible = false;
			// 
			// lblOne
			// 
			this.lblOne.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblOne.Location = new System.Drawing.Point(6, 72);
			this.lblOne.Name = "lblOne";
			this.lblOne.Size = new System.Drawing.Size(123, 12);
			this.lblOne.TabIndex = 10;
			this.lblOne.Text = "File Progress:";
			this.lblOne.Visible = false;
			// 
			// statusTotal
			// 
			this.statusTotal.Location = new System.Drawing.Point(135, 87);
			this.statusTotal.Name = "statusTotal";
			this.statusTotal.Size = new System.Drawing.Size(123, 15);
			this.statusTotal.TabIndex = 9;
			this.statusTotal.Visible = false;
			// 
			// StatusLevel
			// 
			this.StatusLevel.Location = new System.Drawing.Point(6, 87);
			this.StatusLevel.Name = "StatusLevel";
			this.StatusLevel.Size = new System.Drawing.Size(123, 15);
			this.StatusLevel.TabIndex = 8;
			this.StatusLevel.Visible = false;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(131, 129);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// frmStatus
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(336, 159);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.panelProgress);
			this.Controls.Add(this.panelLabel);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmStatus";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "RBack - Remote Backup";
			this.Load += new System.EventHandler(this.frmStatus_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmStatus_Paint);
			this.panelLabel.ResumeLayout(false);
			this.panelProgress.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void frmStatus_Load(object sender, System.EventArgs e)
		{
			// Both bars start with a 0 to 10 range until SetMaximum or SetTotalMax replaces their
			// Maximum.
			StatusLevel.Minimum = 0;
			StatusLevel.Maximum = 10;
			statusTotal.Minimum = 0;
			statusTotal.Maximum = 10;
		}

		private void CloseForm()
		{
			// A call from a worker re-posts this method with no arguments and returns at once, so
			// the close itself runs on the UI thread.
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				CloseStatusForm cBox = new CloseStatusForm(CloseForm);
				this.BeginInvoke(cBox);
				return;
			}			
			Close();
		}

		private void ShowStatusText(string value)
		{
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				StatusCaption sc = new StatusCaption(ShowStatusText);
				object[] pList = { value };
				this.BeginInvoke(sc, pList);
				return;
			}			

			// Both labels get the same text, so the caption stays current whichever panel
			// EnableProgressControl has made visible.
			lblStatus.Text = value;
			lblStatusProgress.Text = value;
		}

		private void UpdateProgressLevel(int level)
		{
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				ProgressLevel ld = new ProgressLevel(UpdateProgressLevel);
				object[] pList = { level };
				this.BeginInvoke(ld, pList);
				return;
			}			
			
			// A value above Maximum is pinned to it: with Maximum 10, a level of 14 shows 10.
			if (level <= StatusLevel.Maximum)
			{
				StatusLevel.Value = level;
			}
			else
			{
				StatusLevel.Value = StatusLevel.Maximum;
			}

			// Pumps pending messages so the bar can repaint while this handler runs on the UI
			// thread.
			System.Windows.Forms.Application.DoEvents();
		}

		private void UpdateFileCopyProgress(string fileSizeCopied)
		{
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				FileLengthCopied ld = new FileLengthCopied(UpdateFileCopyProgress);
				object[] pList = { fileSizeCopied };
				this.BeginInvoke(ld, pList);
				return;
			}			

			// A null or empty value clears the label rather than leaving the previous size shown.
			if (!string.IsNullOrEmpty(fileSizeCopied))
			{
				lblSize.Text = fileSizeCopied;
			}
			else
			{
				lblSize.Text = "";
			}
		}
		
		private void UpdateFileCopying(string fileBeingCopied)
		{
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				FileBeingCopied ld = new FileBeingCopied(UpdateFileCopying);
				object[] pList = { fileBeingCopied };
				this.BeginInvoke(ld, pList);
				return;
			}			
			
			// A null or empty name clears the label, the same as the size label.
			if (!string.IsNullOrEmpty(fileBeingCopied))
			{
				lblFile.Text = fileBeingCopied;
			}
			else
			{
				lblFile.Text = "";
			}
		}

		private void UpdateTotalLevel(int level)
		{
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				TotalLevel ld = new TotalLevel(UpdateTotalLevel);
				object[] pList = { level };
				this.BeginInvoke(ld, pList);
				return;
			}			
			
			// Uses the same pinning as the file bar: after SetTotalMax(5), a level of 7 sets Value
			// to 5.
			if (level <= statusTotal.Maximum)
			{
				statusTotal.Value = level;
			}
			else
			{
				statusTotal.Value = statusTotal.Maximum;
			}
		}

		private void EnableProgressControl(bool enable)
		{
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				EnableProgressLevel ep = new EnableProgressLevel(EnableProgressControl);
				object[] pList = { enable };
				this.BeginInvoke(ep, pList);
				return;
			}			

			// A value of true hides the caption panel and shows the progress panel with both bars
			// and their captions; false restores the caption panel and hides them all again.
			if (enable == true)
			{
				panelLabel.Visible = false;
				panelProgress.Visible = true;

				StatusLevel.Visible = true;
				statusTotal.Visible = true;
				lblOne.Visible = true;
				lblTwo.Visible = true;
			}
			else
			{
				panelLabel.Visible = true;
				panelProgress.Visible = false;

				StatusLevel.Visible = false;
				statusTotal.Visible = false;
				lblOne.Visible = false;
				lblTwo.Visible = false;
			}
		}
		
		private void SetMaxValue(int iMaxSize)
		{
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				SetMaxProgressSize ld = new SetMaxProgressSize(SetMaxValue);
				object[] pList = { iMaxSize };
				this.BeginInvoke(ld, pList);
				return;
			}			
			
			// Only the maximum changes here; the bar's current value is set separately through
			// progressLevel.
			StatusLevel.Maximum = iMaxSize;
		}

		private void SetTotalFiles(int iMaxSize)
		{
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				SetMaxTotalSize ld = new SetMaxTotalSize(SetTotalFiles);
				object[] pList = { iMaxSize };
				this.BeginInvoke(ld, pList);
				return;
			}			
			
			statusTotal.Maximum = iMaxSize;
		}

		private void ShowIcon(string iconType)
		{
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				ShowIconStatus sc = new ShowIconStatus(ShowIcon);
				object[] pList = { iconType };
				this.BeginInvoke(sc, pList);
				return;
			}			
			
			// Each name selects a fixed index in imageList1, from Normal at 0 through Service at
			// 6, so the image list order must match these names. Any other string leaves the
			// current image in place.
			if (iconType == "Normal")
			{
				pictureBox1.Image = imageList1.Images[0];
			}
			else if (iconType == "Search")
			{
				pictureBox1.Image = imageList1.Images[1];
			}
			else if (iconType == "Upload")
			{
				pictureBox1.Image = imageList1.Images[2];
			}
			else if (iconType == "Download")
			{
				pictureBox1.Image = imageList1.Images[3];
			}
			else if (iconType == "AddFiles")
			{
				pictureBox1.Image = imageList1.Images[4];
			}
			else if (iconType == "RemoveFiles")
			{
				pictureBox1.Image = imageList1.Images[5];
			}
			else if (iconType == "Service")
			{
				pictureBox1.Image = imageList1.Images[6];
			}
		}

		private void frmStatus_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Painting runs no other messages: callbacks posted by workers wait for the message
			// loop.
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// Passes the boxed value true as sender and null as event data to the handlers of
			// cancelOperation.
			cancelOperation(true, null);
		}
		
		private void ShowCancelButton(bool show)
		{
			if (this.InvokeRequired == true)
			{
				// this called by other thread
				CancelButtonShow cb = new CancelButtonShow(ShowCancelButton);
				object[] pList = { show };
				this.BeginInvoke(cb, pList);
				return;
			}			

			// Only visibility changes; the click handler stays wired, so the button works again as
			// soon as it is shown.
			btnCancel.Visible = show;
		}
	}
}
