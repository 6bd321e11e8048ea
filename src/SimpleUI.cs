/*
 * Shows the 2010 and 2011 catalog folders and, once the window is on screen, has Base detect the
 * locations and plan the update. The Update button is enabled only when Base.InitializeUpdate
 * returns true. Clicking it hides this window and runs the Update dialog modally on the planned
 * source location. On OK this window closes; otherwise it comes back so the user can try again or
 * cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DbUpdate
{
	/// <summary>
	/// Updates the 2010 catalogs into the 2011 version's folder, with no choices to make.
	/// </summary>
	public class SimpleUI : System.Windows.Forms.Form
	{
		/// <summary>
		/// Filled in SimpleUI_Shown and then handed by ref to InitializeUpdate, so each holds
		/// whatever that call leaves in it.
		/// </summary>
		protected Location m_srcLocation;
		protected Location m_dstLocation;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox srcPath;
		private System.Windows.Forms.TextBox dstPath;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Button btnCancel;

		public SimpleUI()
		{
			InitializeComponent();

			// Update stays disabled until Base.InitializeUpdate has planned the files.
			btnUpdate.Enabled = false;
		}

		private void SimpleUI_Shown(object sender, System.EventArgs e)
		{
			// Paints the window before detection, which runs on this UI thread, so the form is not
			// left blank while it works.
			this.Refresh();

			Base.Initialize();

			m_srcLocation = Base.GetLocation("2010");
			m_dstLocation = Base.GetLocation("2011");

			// A version that was not detected leaves its path box empty.
			if (m_srcLocation != null)
				srcPath.Text = m_srcLocation.Path;

			if (m_dstLocation != null)
				dstPath.Text = m_dstLocation.Path;

			// Per the tests, planning fails when either location is null, so a missing 2010 folder
			// leaves Update disabled.
			btnUpdate.Enabled = Base.InitializeUpdate(ref m_srcLocation, ref m_dstLocation);
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			this.Hide();

			// Only the source is passed; its planned files and TargetPath carry what
			// InitializeUpdate worked out for the destination.
			Update dlgUpdate = new Update(m_srcLocation);

			if (dlgUpdate.ShowDialog() == DialogResult.OK)
			{
				this.Close();
			}
			else
			{
				this.Show();
			}

			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here
			// in both branches.
			dlgUpdate.Dispose();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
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
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.srcPath = new System.Windows.Forms.TextBox();
			this.dstPath = new System.Windows.Forms.TextBox();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(98, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Source (2010)";
			// 
			// srcPath
			// 
			this.srcPath.Location = new System.Drawing.Point(12, 31);
			this.srcPath.Name = "srcPath";
			this.srcPath.ReadOnly = true;
			this.srcPath.Size = new System.Drawing.Size(410, 20);
			this.srcPath.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 63);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(98, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Destination (2011)";
			// 
			// dstPath
			// 
			this.dstPath.Location = new System.Drawing.Point(12, 79);
			this.dstPath.Name = "dstPath";
			this.dstPath.ReadOnly = true;
			this.dstPath.Size = new System.Drawing.Size(410, 20);
			this.dstPath.TabIndex = 3;
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(347, 115);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(75, 23);
			this.btnUpdate.TabIndex = 4;
			this.btnUpdate.Text = "Update";
			this.btnUpdate.UseVisualStyleBackColor = true;
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(266, 115);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// SimpleUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(434, 150);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.srcPath);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.dstPath);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnUpdate);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SimpleUI";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Database update wizzard";
			this.Shown += new System.EventHandler(this.SimpleUI_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
