/*
 * Lets the user pick a source and a destination Location from Base.Versions, lists the source
 * folder's files filtered by database type, and starts the update dialog. The two location fields
 * and m_visibleItems are the shared state. Every combo, path or check box change edits one of them
 * and then calls UpdateUI, which reruns Base.InitializeUpdate and rebuilds the file list from
 * scratch. Setup waits for the Shown event, where Base.Initialize runs and the defaults are
 * chosen, so both combos stay empty until the form has been shown.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

namespace DbUpdate
{
	public class AdvancedUI : System.Windows.Forms.Form
	{
		/// <summary>
		/// Both location fields are passed by reference to Base.InitializeUpdate, so either may
		/// hold a different object after each UpdateUI call.
		/// </summary>
		protected Location m_srcLocation;
		protected Location m_dstLocation;
		/// <summary>
		/// Database types whose files appear in the list, each at most once, kept in step with the
		/// five check boxes.
		/// </summary>
		protected List<Base.DatabaseType> m_visibleItems = new List<Base.DatabaseType>();

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox srcCombo;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox dstCombo;
		private System.Windows.Forms.ListView srcFiles;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox srcPath;
		private System.Windows.Forms.CheckBox chkReinforcingBars;
		private System.Windows.Forms.CheckBox chkProfiles;
		private System.Windows.Forms.CheckBox chkMaterials;
		private System.Windows.Forms.CheckBox chkWiredFabrics;
		private System.Windows.Forms.CheckBox chkUnknown;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.TextBox dstPath;

		public AdvancedUI()
		{
			InitializeComponent();
			
			// Both buttons stay disabled until the first UpdateUI call.
			btnCancel.Enabled = btnUpdate.Enabled = false;
		}


		private void srcCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Only the Custom entry lets the user type a source path; for any other entry the box
			// just shows that location's path.
			if (srcCombo.Text == "Custom")
			{
				srcPath.ReadOnly = false;
			}
			else
			{
				srcPath.ReadOnly = true;
			}

			// A name that Base.GetLocation cannot resolve yields null and leaves the current
			// source untouched.
			Location location = Base.GetLocation(srcCombo.Text);

			// Reselecting the entry already in use does not rebuild the list. The same holds when
			// AdvancedUI_Shown sets srcCombo.Text to the location it has just assigned.
			if (location != null && m_srcLocation != location)
			{
				m_srcLocation = location;
				srcPath.Text = m_srcLocation.Path;

				UpdateUI();
			}
		}

		private void dstCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Location location = Base.GetLocation(dstCombo.Text);

			// As for the source, reselecting the destination already in use changes nothing.
			if (location != null && m_dstLocation != location)
			{
				m_dstLocation = location;
				dstPath.Text = m_dstLocation.Path;

				UpdateUI();
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void UpdateUI()
		{
			// The result of Base.InitializeUpdate alone decides whether Update can be pressed.
			btnUpdate.Enabled = Base.InitializeUpdate(ref m_srcLocation, ref m_dstLocation);
			btnCancel.Enabled = true;

			// Clear drops the columns as well as the items, so the four columns added below never
			// pile up across calls.
			srcFiles.Clear();
			srcFiles.Items.Clear();
			srcFiles.View = View.Details;
			srcFiles.CheckBoxes = true;
			srcFiles.FullRowSelect = true;
			srcFiles.GridLines = true;
			srcFiles.Sorting = System.Windows.Forms.SortOrder.Ascending;
			srcFiles.Columns.Add("File", 100, System.Windows.Forms.HorizontalAlignment.Left);
			srcFiles.Columns.Add("Type", 100, System.Windows.Forms.HorizontalAlignment.Left);
			// The two path columns split what the two 100-pixel columns leave: with the list 377
			// pixels wide each gets (377 - 200) / 2 = 88.
			srcFiles.Columns.Add("Template", (srcFiles.Width - 200) / 2, System.Windows.Forms.HorizontalAlignment.Left);
			srcFiles.Columns.Add("Target", (srcFiles.Width - 200) / 2, System.Windows.Forms.HorizontalAlignment.Left);

			if(m_srcLocation != null)
			{
				for (int i = 0; i < m_srcLocation.Files.Count; i++)
				{
					Location.File file = (Location.File) m_srcLocation.Files[i];

					if (m_visibleItems.Contains(file.Type))
					{
						ListViewItem item = new ListViewItem(file.Name, 0);
						// Files of unknown type are listed but start unchecked; all others start
						// checked.
						item.Checked = file.Type != Base.DatabaseType.E_UNKNOWN;
						item.SubItems.Add(Base.GetTypeName(file.Type));
						item.SubItems.Add(file.Template);
						item.SubItems.Add(file.Target);

						srcFiles.Items.Add(item);
					}
				}
			}
		}

		private void srcPath_TextChanged(object sender, System.EventArgs e)
		{
			// Typed text is applied only while the source is the Custom location and the text
			// names an existing directory, so partial input is ignored while typing.
			if(m_srcLocation != null && m_srcLocation.Name == "Custom" && System.IO.Directory.Exists(srcPath.Text))
			{
				string structPath = srcPath.Text;

				// A backslash is appended only when the text holds none at all.
				if (srcPath.Text.LastIndexOf('\\') == -1)
					structPath += '\\';

				// Assigning a different Path makes the Location rescan its folder before the list
				// is rebuilt.
				m_srcLocation.Path = structPath;

				UpdateUI();
			}
		}

		private void chkMaterials_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkMaterials.Checked)
			{
				// The guard keeps the list free of duplicates, because AdvancedUI_Shown fills
				// m_visibleItems before it sets the check boxes.
				if(!m_visibleItems.Contains(Base.DatabaseType.E_MATERIALS))
				{
					m_visibleItems.Add(Base.DatabaseType.E_MATERIALS);
				}
			}
			else
			{
				m_visibleItems.Remove(Base.DatabaseType.E_MATERIALS);
			}

			UpdateUI();
		}

		private void chkUnknown_CheckedChanged(object sender, System.EventArgs e)
		{
			// Remove does nothing if the type is already absent.
			if(chkUnknown.Checked)
			{
				if(!m_visibleItems.Contains(Base.DatabaseType.E_UNKNOWN))
				{
					m_visibleItems.Add(Base.DatabaseType.E_UNKNOWN);
				}
			}
			else
			{
				m_visibleItems.Remove(Base.DatabaseType.E_UNKNOWN);
			}

			UpdateUI();
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			// The form is hidden while the modal Update dialog runs; OK closes this form, and any
			// other result shows it again.
			this.Hide();

			Update dlgUpdate = new Update(m_srcLocation);

			if (dlgUpdate.ShowDialog() == DialogResult.OK)
			{
				this.Close();
			}
			else
			{
				this.Show();
			}

			// ShowDialog leaves its form undisposed, so it is released here once the result is
			// handled.
			dlgUpdate.Dispose();
		}

		private void AdvancedUI_Shown(object sender, System.EventArgs e)
		{
			// Refresh paints the form before Base.Initialize runs.
			this.Refresh();

			Base.Initialize();

			srcCombo.Items.Clear();
			dstCombo.Items.Clear();

			for (int i = 0; i < Base.Versions.Count; i++)
			{
				Location location = (Location) Base.Versions[i];

				srcCombo.Items.Add(location.Name);
				dstCombo.Items.Add(location.Name);
			}

			// Defaults are looked up by fixed names; if either is missing, its field stays null
			// and its combo stays unselected.
			m_srcLocation = Base.GetLocation("2010");
			m_dstLocation = Base.GetLocation("2011");

			if (m_srcLocation != null)
			{
				srcCombo.Text = m_srcLocation.Name;
				srcPath.Text = m_srcLocation.Path;
			}

			if (m_dstLocation != null)
			{
				dstCombo.Text = m_dstLocation.Name;
				dstPath.Text = m_dstLocation.Path;
			}

			// The list is filled before the check boxes are set, and each Checked assignment below
			// fires its handler and so calls UpdateUI, rebuilding the list several times during
			// startup.
			m_visibleItems.Add(Base.DatabaseType.E_MATERIALS);
			m_visibleItems.Add(Base.DatabaseType.E_PROFILES);
			m_visibleItems.Add(Base.DatabaseType.E_REINFORCING_BARS);
			m_visibleItems.Add(Base.DatabaseType.E_WIRE_FABRICS);
			m_visibleItems.Add(Base.DatabaseType.E_UNKNOWN);

			chkMaterials.Checked = true;
			chkProfiles.Checked = true;
			chkReinforcingBars.Checked = true;
			chkWiredFabrics.Checked = true;
			chkUnknown.Checked = true;

			UpdateUI();
		}

		private void chkProfiles_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkProfiles.Checked)
			{
				if(!m_visibleItems.Contains(Base.DatabaseType.E_PROFILES))
				{
					m_visibleItems.Add(Base.DatabaseType.E_PROFILES);
				}
			}
			else
			{
				m_visibleItems.Remove(Base.DatabaseType.E_PROFILES);
			}

			UpdateUI();
		}

		private void chkReinforcingBars_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkReinforcingBars.Checked)
			{
				if(!m_visibleItems.Contains(Base.DatabaseType.E_REINFORCING_BARS))
				{
					m_visibleItems.Add(Base.DatabaseType.E_REINFORCING_BARS);
				}
			}
			else
			{
				m_visibleItems.Remove(Base.DatabaseType.E_REINFORCING_BARS);
			}

			UpdateUI();
		}

		private void chkWiredFabrics_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkWiredFabrics.Checked)
			{
				if(!m_visibleItems.Contains(Base.DatabaseType.E_WIRE_FABRICS))
				{
					m_visibleItems.Add(Base.DatabaseType.E_WIRE_FABRICS);
				}
			}
			else
			{
				m_visibleItems.Remove(Base.DatabaseType.E_WIRE_FABRICS);
			}

			UpdateUI();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedUI));
			this.label1 = new System.Windows.Forms.Label();
			this.srcCombo = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.dstCombo = new System.Windows.Forms.ComboBox();
			this.srcFiles = new System.Windows.Forms.ListView();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.srcPath = new System.Windows.Forms.TextBox();
			this.chkUnknown = new System.Windows.Forms.CheckBox();
			this.chkWiredFabrics = new System.Windows.Forms.CheckBox();
			this.chkReinforcingBars = new System.Windows.Forms.CheckBox();
			this.chkProfiles = new System.Windows.Forms.CheckBox();
			this.chkMaterials = new System.Windows.Forms.CheckBox();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.dstPath = new System.Windows.Forms.TextBox();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(42, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Version";
			// 
			// srcCombo
			// 
			this.srcCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.srcCombo.FormattingEnabled = true;
			this.srcCombo.Location = new System.Drawing.Point(58, 19);
			this.srcCombo.Name = "srcCombo";
			this.srcCombo.Size = new System.Drawing.Size(89, 21);
			this.srcCombo.TabIndex = 2;
			this.srcCombo.SelectedIndexChanged += new System.EventHandler(this.srcCombo_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(10, 27);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(42, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Version";
			// 
			// dstCombo
			// 
			this.dstCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dstCombo.FormattingEnabled = true;
			this.dstCombo.Location = new System.Drawing.Point(58, 24);
			this.dstCombo.Name = "dstCombo";
			this.dstCombo.Size = new System.Drawing.Size(89, 21);
			this.dstCombo.TabIndex = 4;
			this.dstCombo.SelectedIndexChanged += new System.EventHandler(this.dstCombo_SelectedIndexChanged);
			// 
			// srcFiles
			// 
			this.srcFiles.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.srcFiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.srcFiles.Location = new System.Drawing.Point(13, 72);
			this.srcFiles.Name = "srcFiles";
			this.srcFiles.Size = new System.Drawing.Size(377, 302);
			this.srcFiles.TabIndex = 5;
			this.srcFiles.UseCompatibleStateImageBehavior = false;
			this.srcFiles.View = System.Windows.Forms.View.List;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(10, 49);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(29, 13);
			this.label4.TabIndex = 7;
			this.label4.Text = "Path";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(10, 53);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(29, 13);
			this.label3.TabIndex = 9;
			this.label3.Text = "Path";
			// 
			// srcPath
			// 
			this.srcPath.Location = new System.Drawing.Point(58, 46);
			this.srcPath.Name = "srcPath";
			this.srcPath.ReadOnly = true;
			this.srcPath.Size = new System.Drawing.Size(417, 20);
			this.srcPath.TabIndex = 10;
			this.srcPath.TextChanged += new System.EventHandler(this.srcPath_TextChanged);
			// 
			// chkUnknown
			// 
			this.chkUnknown.AutoSize = true;
			this.chkUnknown.Location = new System.Drawing.Point(396, 164);
			this.chkUnknown.Name = "chkUnknown";
			this.chkUnknown.Size = new System.Drawing.Size(72, 17);
			this.chkUnknown.TabIndex = 4;
			this.chkUnknown.Text = "Unknown";
			this.chkUnknown.UseVisualStyleBackColor = true;
			this.chkUnknown.CheckedChanged += new System.EventHandler(this.chkUnknown_CheckedChanged);
			// 
			// chkWiredFabrics
			// 
			this.chkWiredFabrics.AutoSize = true;
			this.chkWiredFabrics.Location = new System.Drawing.Point(396, 141);
			this.chkWiredFabrics.Name = "chkWiredFabrics";
			this.chkWiredFabrics.Size = new System.Drawing.Size(88, 17);
			this.chkWiredFabrics.TabIndex = 3;
			this.chkWiredFabrics.Text = "Wired fabrics";
			this.chkWiredFabrics.UseVisualStyleBackColor = true;
			this.chkWiredFabrics.CheckedChanged += new System.EventHandler(this.chkWiredFabrics_CheckedChanged);
			// 
			// chkReinforcingBars
			// 
			this.chkReinforcingBars.AutoSize = true;
			this.chkReinforcingBars.Location = new System.Drawing.Point(396, 118);
			this.chkReinforcingBars.Name = "chkReinforcingBars";
			this.chkReinforcingBars.Size = new System.Drawing.Size(77, 17);
			this.chkReinforcingBars.TabIndex = 2;
			this.chkReinforcingBars.Text = "Reinf. bars";
			this.chkReinforcingBars.UseVisualStyleBackColor = true;
			this.chkReinforcingBars.CheckedChanged += new System.EventHandler(this.chkReinforcingBars_CheckedChanged);
			// 
			// chkProfiles
			// 
			this.chkProfiles.AutoSize = true;
			this.chkProfiles.Location = new System.Drawing.Point(396, 95);
			this.chkProfiles.Name = "chkProfiles";
			this.chkProfiles.Size = new System.Drawing.Size(60, 17);
			this.chkProfiles.TabIndex = 1;
			this.chkProfiles.Text = "Profiles";
			this.chkProfiles.UseVisualStyleBackColor = true;
			this.chkProfiles.CheckedChanged += new System.EventHandler(this.chkProfiles_CheckedChanged);
			// 
			// chkMaterials
			// 
			this.chkMaterials.AutoSize = true;
			this.chkMaterials.Location = new System.Drawing.Point(396, 72);
			this.chkMaterials.Name = "chkMaterials";
			this.chkMaterials.Size = new System.Drawing.Size(68, 17);
			this.chkMaterials.TabIndex = 0;
			this.chkMaterials.Text = "Materials";
			this.chkMaterials.UseVisualStyleBackColor = true;
			this.chkMaterials.CheckedChanged += new System.EventHandler(this.chkMaterials_CheckedChanged);
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(427, 497);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(75, 23);
			this.btnUpdate.TabIndex = 12;
			this.btnUpdate.Text = "Update";
			this.btnUpdate.UseVisualStyleBackColor = true;
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(346, 497);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 13;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.chkUnknown);
			this.groupBox2.Controls.Add(this.srcCombo);
			this.groupBox2.Controls.Add(this.chkWiredFabrics);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.chkReinforcingBars);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.chkProfiles);
			this.groupBox2.Controls.Add(this.chkMaterials);
			this.groupBox2.Controls.Add(this.srcPath);
			this.groupBox2.Controls.Add(this.srcFiles);
			this.groupBox2.Location = new System.Drawing.Point(15, 12);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(487, 390);
			this.groupBox2.TabIndex = 14;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Source";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.dstPath);
			this.groupBox3.Controls.Add(this.dstCombo);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Location = new System.Drawing.Point(15, 408);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(487, 83);
			this.groupBox3.TabIndex = 15;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Destination";
			// 
			// dstPath
			// 
			this.dstPath.Location = new System.Drawing.Point(57, 50);
			this.dstPath.Name = "dstPath";
			this.dstPath.ReadOnly = true;
			this.dstPath.Size = new System.Drawing.Size(418, 20);
			this.dstPath.TabIndex = 10;
			// 
			// AdvancedUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(515, 532);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnUpdate);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdvancedUI";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Database update wizzard - advanced";
			this.Shown += new System.EventHandler(this.AdvancedUI_Shown);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
