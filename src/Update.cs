/*
 * Does the whole update in the dialog's Shown handler, on the UI thread. It first installs a
 * ProgressEvents on the static Base.events, so Base reports into this bar and lets the window
 * repaint between steps. It then runs Base.Update once per planned file, points Base.log at the
 * target folder and shows the path that StoreSessionLog returns. Base.events is cleared again when
 * the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DbUpdate
{
	/// <summary>
	/// Runs Base.Update on every file of the location, one progress step a file, then writes the
	/// session log into the destination folder and shows its path. OK is enabled only then.
	/// </summary>
	public class Update : System.Windows.Forms.Form
	{
		protected Location m_location;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox logPath;
		private System.Windows.Forms.Button btnOK;

		public Update(Location location)
		{
			InitializeComponent();

			m_location = location;
			// btnOK carries DialogResult.OK, so keeping it disabled until the run ends keeps
			// ShowDialog from returning OK early.
			btnOK.Enabled = false;
		}

		private void Update_Shown(object sender, System.EventArgs e)
		{
			this.Refresh();

			// SetMaximum also sets the bar back to 0; with Step 1 the bar ends at the file count,
			// for example 2 for two files.
			Base.events = new ProgressEvents(progressBar);
			Base.events.SetMaximum(m_location.Files.Count);

			for (int i = 0; i < m_location.Files.Count; i++)
			{
				Location.File file = (Location.File) m_location.Files[i];

				// The result is not checked, so every file gets its step whether or not anything
				// was added.
				Base.Update(ref file);
				Base.events.IncreaseProgress();
			}

			// Joined with a backslash, not Path.Combine, so the path is dst.Path +
			// "\\DbUpdate.log" on every platform.
			Base.log.File = m_location.TargetPath + "\\DbUpdate.log";
			logPath.Text = Base.StoreSessionLog();

			btnOK.Enabled = true;
		}

		private void Update_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// Base.events is shared static state; clearing it stops later Base calls from stepping
			// the bar of a closed form.
			Base.events = null;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.logPath = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 12);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(410, 23);
			this.progressBar.Step = 1;
			this.progressBar.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 47);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(25, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Log";
			// 
			// logPath
			// 
			this.logPath.Location = new System.Drawing.Point(12, 63);
			this.logPath.Name = "logPath";
			this.logPath.ReadOnly = true;
			this.logPath.Size = new System.Drawing.Size(410, 20);
			this.logPath.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(347, 95);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// Update
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(434, 130);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.logPath);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Update";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Database update";
			this.Shown += new System.EventHandler(this.Update_Shown);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Update_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
