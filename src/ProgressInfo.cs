using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GdsAttachments
{
	/// <summary>
	/// Dialog showing the progress of a long task with an estimate of the time left.
	/// </summary>
	public class ProgressInfo : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button Stop;
		private System.Windows.Forms.PictureBox Pic;
		private System.Windows.Forms.ProgressBar Progress;
		private System.Windows.Forms.Label Estimate;

		/// <summary>Constructor</summary>
		public ProgressInfo()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ProgressInfo));
			this.Stop = new System.Windows.Forms.Button();
			this.Pic = new System.Windows.Forms.PictureBox();
			this.Progress = new System.Windows.Forms.ProgressBar();
			this.Estimate = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Stop
			// 
			this.Stop.Location = new System.Drawing.Point(160, 96);
			this.Stop.Name = "Stop";
			this.Stop.Size = new System.Drawing.Size(104, 24);
			this.Stop.TabIndex = 0;
			this.Stop.Text = "Stop";
			this.Stop.Click += new System.EventHandler(this.Stop_Click);
			// 
			// Pic
			// 
			this.Pic.Image = ((System.Drawing.Image)(resources.GetObject("Pic.Image")));
			this.Pic.Location = new System.Drawing.Point(8, 16);
			this.Pic.Name = "Pic";
			this.Pic.Size = new System.Drawing.Size(75, 59);
			this.Pic.TabIndex = 1;
			this.Pic.TabStop = false;
			// 
			// Progress
			// 
			this.Progress.Location = new System.Drawing.Point(96, 16);
			this.Progress.Name = "Progress";
			this.Progress.Size = new System.Drawing.Size(312, 24);
			this.Progress.TabIndex = 2;
			// 
			// Estimate
			// 
			this.Estimate.Location = new System.Drawing.Point(104, 48);
			this.Estimate.Name = "Estimate";
			this.Estimate.Size = new System.Drawing.Size(304, 24);
			this.Estimate.TabIndex = 3;
			this.Estimate.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// ProgressInfo
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(414, 124);
			this.ControlBox = false;
			this.Controls.Add(this.Estimate);
			this.Controls.Add(this.Progress);
			this.Controls.Add(this.Pic);
			this.Controls.Add(this.Stop);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ProgressInfo";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Progress Status";
			this.ResumeLayout(false);

		}
		#endregion

		private void Stop_Click(object sender, System.EventArgs e)
		{
			// This only sets a flag. The running task must poll IsStopped to actually stop.
			m_stop = true;
		}

		/// <summary>Return true if the stop button has been pressed</summary>
		public bool IsStopped
		{
			get {return m_stop;}
		}

		/// <summary>Set the maximum value for the progress bar</summary>
		public int Max
		{
			set{ 
				// Value is lowered first so it never exceeds the new maximum.
				if( value < Progress.Value )  Progress.Value = value;
				// The +1 keeps the bar just short of full when Val equals Max. For example, Max 99
				// gives a Maximum of 100.
				Progress.Maximum = value + 1; 
				Progress.Refresh();
			}
		}

		/// <summary>Set the val of the Progress Bar</summary>
		public int Val
		{
			set{ 
					// Values above Maximum leave the bar where it was, but the estimate is still
					// refreshed.
					if( value <= Progress.Maximum )
						Progress.Value = value; 

					Progress.Refresh();

					// Update the Estimated Time left
					UpdateEstimates();
			}
		}

		/// <summary>Compute the left time from the start </summary>
		private void UpdateEstimates()
		{
			// Elapsed time is measured from when the form was created, not from the first Val.
			TimeSpan period = DateTime.Now - m_start;

			// Compute the number of millisecond
			int millisecPeriod = (int)period.TotalMilliseconds;

			double fraction = (double)Progress.Value / (double)Progress.Maximum;
	
			// No estimate is shown before 1% progress, so a few milliseconds are not extrapolated
			// into a huge figure.
			if( fraction > Epsilon )
			{
				// Compute the number of millisecond left
				int estimate = (int)( millisecPeriod * ((1 - fraction) / fraction )); 
				// The +1 rounds up, so the estimate never shows 0. Continuing the example, 90,000
				// ms gives 91 s, shown as 1 minute and 31 seconds.
				int estimatedSec = estimate / 1000 + 1;

				// Now compute the time left in MM:DD
				int estimatedMM = estimatedSec /60;
				int estimatedSS = estimatedSec % 60;

				// Build the string 
				if( estimatedMM > 0 )
				{
					Estimate.Text = "Estimate Time " + estimatedMM.ToString() + " minutes and "+ estimatedSS + " seconds ";
				}
				else
				{
					Estimate.Text = "Estimate Time " + estimatedSS + " seconds ";
				}
				// Draw the estimate
				Estimate.Refresh();
			}
		}

		/// <summary>Minimum value of fraction to compute estimated time</summary>
		private const double Epsilon = 0.01;

		/// <summary>Stop the process </summary>
		bool m_stop = false;

		/// <summary>Get time to compute estimated time</summary>
		private DateTime m_start = DateTime.Now;

		/// <summary> Required designer variable.</summary>
		private System.ComponentModel.Container components = null;
	}
}
