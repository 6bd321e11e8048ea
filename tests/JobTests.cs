/*
 * Drives Program, Base detection and both windows end to end against catalogs in a fresh temporary
 * ApplicationData, which the constructor creates anew for each test. Private fields and controls
 * are reached by reflection through Control and ListRows. The windows are shown in-process, so
 * their Shown handlers really run detection, planning and the update. The assertions fix the
 * detected versions and file types, the advanced window's rows and filters, when the simple window
 * enables Update, and what the update dialog writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static DbUpdate.Tests.Catalogs;

namespace DbUpdate.Tests
{
	/// <summary>
	/// One test a job, through the program's own classes.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own empty root. The
		/// assembly runs tests serially because the environment variable is process-wide.
		/// </summary>
		public JobTests()
		{
			NewRoot();
		}

		/// <summary>
		/// Reads a private instance field by name; a misspelled name makes GetField return null and
		/// fails here with a NullReferenceException.
		/// </summary>
		static T Control<T>(Form form, string name)
		{
			return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		/// <summary>
		/// Each row's subitem texts joined by '|': file name, type, template and target, in the
		/// order the assertions below expect.
		/// </summary>
		static string[] ListRows(AdvancedUI window)
		{
			return Control<ListView>(window, "srcFiles").Items.Cast<ListViewItem>().Select(i =>
				string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
		}

		[Fact]
		public void StartChoosesTheAdvancedWindowOnlyForAdv()
		{
			// Program's members are private, so the flag and InitializeApp are reached by
			// reflection, and the flag is reset before each call so each result stands on its own.
			Type program = typeof(Base).Assembly.GetType("DbUpdate.Program");
			FieldInfo advanced = program.GetField("launchAdvancedUI", BindingFlags.NonPublic | BindingFlags.Static);
			Func<string[], bool> start = args =>
			{
				advanced.SetValue(null, false);
				program.GetMethod("InitializeApp", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
				return (bool)advanced.GetValue(null);
			};

			// /adv sets the flag, as does -ADV given as the second argument; a bare adv and
			// /advanced do not.
			Assert.True(start(new[] { "/adv" }));
			Assert.True(start(new[] { "x", "-ADV" }));
			Assert.False(start(new[] { "adv", "/advanced" }));
		}

		[Fact]
		public void DetectionFindsVersionsAndTypesFiles()
		{
			// The type comes from the table each file holds: Shape is E_PROFILES, Materials
			// E_MATERIALS, BarDef E_REINFORCING_BARS, Reinforcing Net E_WIRE_FABRICS and Sections
			// E_UNKNOWN. notes.txt is not listed.
			Write(null, "Shapes.mdb", Table("Shape", "name"));
			Write(null, "Steel.xml", Table("Materials", "name"));
			Write(null, "Bars.xml", Table("BarDef", "steel"));
			Write(null, "Nets.xml", Table("Reinforcing Net", "name"));
			Write(null, "Other.xml", Table("Sections", "name"));
			Write(null, "notes.txt");
			// Empty folders are enough for 2011 and 2012 to be found; Custom is listed without any
			// folder.
			Folder("2011");
			Folder("2012");

			Base.Initialize();

			Assert.Equal(new[] { "2010", "2011", "2012", "Custom" }, Base.Versions.Cast<Location>().Select(l => l.Name).OrderBy(n => n));
			Assert.Equal(new[] { "Bars.xml:E_REINFORCING_BARS", "Nets.xml:E_WIRE_FABRICS", "Other.xml:E_UNKNOWN", "Shapes.mdb:E_PROFILES", "Steel.xml:E_MATERIALS" },
				Base.GetLocation("2010").Files.Cast<Location.File>().Select(f => f.Name + ":" + f.Type).OrderBy(n => n));
		}

		[Fact]
		public void AdvancedWindowListsFilesFiltersTypesAndFollowsTheDestination()
		{
			Write(null, "Steel.xml", Table("Materials", "name"));
			Write(null, "Shapes.mdb", Table("Shape", "name"));
			Write("2011", "ruserpro.xml", Table("Shape", "name"));
			Folder("2012");

			using (AdvancedUI window = new AdvancedUI())
			{
				window.Show();
				string dst = Base.GetLocation("2011").Path;
				// Shapes.mdb takes ruserpro.xml in the destination as its template and a .xml
				// target of the same base name; Steel.xml has no template, so its third column is
				// empty.
				Assert.Equal(new[] { "Shapes.mdb|E_PROFILES|" + Path.Combine(dst, "ruserpro.xml") + "|" + dst + "\\Shapes.xml",
					"Steel.xml|E_MATERIALS||" + dst + "\\Steel.xml" }, ListRows(window));

				// Unchecking the materials filter leaves only the profile row.
				Control<CheckBox>(window, "chkMaterials").Checked = false;
				Assert.Single(ListRows(window));

				// Choosing 2012 replans: the destination path box and the target column follow the
				// new folder.
				Control<ComboBox>(window, "dstCombo").SelectedItem = "2012";
				Assert.Equal(Base.GetLocation("2012").Path, Control<TextBox>(window, "dstPath").Text);
				Assert.EndsWith("|" + Base.GetLocation("2012").Path + "\\Shapes.xml", ListRows(window)[0]);

				// Closing a form shown with Show disposes it.
				Control<Button>(window, "btnCancel").PerformClick();
				Assert.True(window.IsDisposed);
			}
		}

		[Fact]
		public void SimpleWindowEnablesUpdateOnlyWith2010And2011()
		{
			// A 2010 catalog and a 2011 folder are enough to enable Update. The second window runs
			// in a fresh root with no 2010 folder, so Update stays off.
			Write(null, "Steel.xml", Table("Materials", "name"));
			Folder("2011");
			using (SimpleUI window = new SimpleUI())
			{
				window.Show();
				Assert.True(Control<Button>(window, "btnUpdate").Enabled);
			}

			NewRoot();
			Folder("2011");
			using (SimpleUI window = new SimpleUI())
			{
				window.Show();
				Assert.False(Control<Button>(window, "btnUpdate").Enabled);
			}
		}

		[Fact]
		public void UpdateDialogRunsEveryFileAndWritesTheLog()
		{
			Write(null, "Steel.xml", Table("Materials", "name", "S235"));
			Write(null, "Shapes.mdb", Table("Shape", "name", "W8X10"));
			Folder("2011");
			Base.Initialize();
			Location src = Base.GetLocation("2010"), dst = Base.GetLocation("2011");
			Base.InitializeUpdate(ref src, ref dst);

			using (Update dialog = new Update(src))
			{
				// Clicks OK once the update has run, or closes the dialog when OK is not enabled.
				dialog.Shown += delegate
				{
					// BeginInvoke defers the click until every Shown handler has returned,
					// Update_Shown among them, so OK is enabled by then. Closing in the other case
					// keeps ShowDialog from hanging, and the OK assertion then fails.
					dialog.BeginInvoke((MethodInvoker)delegate
					{
						Button ok = Control<Button>(dialog, "btnOK");
						if (ok.Enabled)
							ok.PerformClick();
						else
							dialog.Close();
					});
				};

				Assert.Equal(DialogResult.OK, dialog.ShowDialog());
				Assert.Equal(dst.Path + "\\DbUpdate.log", Control<TextBox>(dialog, "logPath").Text);
				// Two files at Step 1 leave the bar at 2.
				Assert.Equal(2, Control<ProgressBar>(dialog, "progressBar").Value);
				// Update_FormClosed has already cleared the shared hook.
				Assert.Null(Base.events);
			}
			// The log names each updated file, and Shapes.mdb arrives in 2011 as Shapes.xml.
			Assert.Contains("Updating database: Shapes.mdb", File.ReadAllText(Path.Combine(Folder("2011"), "DbUpdate.log")));
			Assert.True(File.Exists(Path.Combine(Folder("2011"), "Shapes.xml")));
			Assert.True(File.Exists(Path.Combine(Folder("2011"), "Steel.xml")));
		}

		[Fact]
		public void UpdateWritesMaterialsIntoAnEmptyNewerVersion()
		{
			// No Materials.xml exists in 2011, so the update creates it and copies both rows in
			// order.
			Write(null, "Materials.xml", Table("Materials", "Name,E", "S235,210000", "S355,210000"));
			Folder("2011");

			Base.Initialize();
			Location src = Base.GetLocation("2010"), dst = Base.GetLocation("2011");
			Assert.True(Base.InitializeUpdate(ref src, ref dst));
			Location.File file = (Location.File)src.Files[0];
			Base.Update(ref file);

			Assert.Equal(new[] { "S235,210000", "S355,210000" }, Rows(Path.Combine(Folder("2011"), "Materials.xml"), "Materials"));
		}
	}
}
