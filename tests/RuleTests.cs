/*
 * Checks Base's rules directly: planning, building a new target, merging rows by key, refusing a
 * merge, and the session log. Each test starts in a fresh temporary root and writes its catalogs
 * with the Catalogs helpers. The Update helper plans 2010 onto 2011 afresh on every call and
 * updates one named file, so the files of one test are updated one after another against the same
 * folders. Results are read back from the written 2011 files, either as XML or as comma-joined
 * rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static DbUpdate.Tests.Catalogs;

namespace DbUpdate.Tests
{
	/// <summary>
	/// The rules that the update rests on: planning, new targets, merging, verification, the log.
	/// </summary>
	public class RuleTests
	{
		public RuleTests()
		{
			NewRoot();
		}

		// Plans the 2010 folder onto the 2011 folder and updates the named file.
		static bool Update(string name)
		{
			// Locations are built directly rather than detected, with an empty reference folder.
			// The planning result is ignored, so a file that was not planned fails in Single.
			Location src = new Location("2010", Folder(null), ""), dst = new Location("2011", Folder("2011"), "");
			Base.InitializeUpdate(ref src, ref dst);
			// Single throws when the name is missing or appears twice among the planned files.
			Location.File file = src.Files.Cast<Location.File>().Single(f => f.Name == name);
			return Base.Update(ref file);
		}

		static XElement Load(string name)
		{
			return XDocument.Load(Path.Combine(Folder("2011"), name)).Root;
		}

		[Fact]
		public void InitializeUpdatePlansTemplatesAndTargets()
		{
			// Three ways to find a template: ruserpro.xml in the destination for profiles, a
			// fabric file two folders deep under the reference folder, and none for materials.
			Write(null, "Shapes.mdb", Table("Shape", "name"));
			Write(null, "Nets.xml", Table("Reinforcing Net", "name"));
			Write(null, "Steel.xml", Table("Materials", "name"));
			Write("2011", "ruserpro.xml", Table("Shape", "name"));
			string reference = Path.Combine(Root, "reference", "deeper");
			Directory.CreateDirectory(reference);
			// The fabric template is only located here, never read, so an empty file is enough.
			File.WriteAllText(Path.Combine(reference, "fabric_CEDLER.xml"), "");

			Location src = new Location("2010", Folder(null), ""), dst = new Location("2011", Folder("2011"), Path.Combine(Root, "reference"));
			Assert.True(Base.InitializeUpdate(ref src, ref dst));
			Dictionary<string, Location.File> files = src.Files.Cast<Location.File>().ToDictionary(f => f.Name);
			Assert.Equal(Path.Combine(dst.Path, "ruserpro.xml"), files["Shapes.mdb"].Template);
			Assert.Equal(Path.Combine(reference, "fabric_CEDLER.xml"), files["Nets.xml"].Template);
			Assert.Equal("", files["Steel.xml"].Template);
			// The target is the destination path, a backslash and the source's base name with .mdb
			// turned into .xml.
			Assert.Equal(dst.Path + "\\Shapes.xml", files["Shapes.mdb"].Target);
			// The source carries the destination as its TargetPath, which the Update dialog uses
			// for the log.
			Assert.Equal(dst.Path, src.TargetPath);

			// Custom has no path until one is typed for the source.
			Location none = null, empty = new Location("2012", Folder("2012"), ""), custom = new Location("Custom", "", "");
			// Planning fails for a null destination, for Custom without a path, for a null source
			// and for a source folder holding no catalogs.
			Assert.False(Base.InitializeUpdate(ref src, ref none));
			Assert.False(Base.InitializeUpdate(ref src, ref custom));
			Assert.False(Base.InitializeUpdate(ref none, ref dst));
			Assert.False(Base.InitializeUpdate(ref empty, ref dst));
		}

		[Fact]
		public void NewTargetTakesTheTemplateElseTheSourceAndItsHeader()
		{
			// The .mdb's database properties, read through DAO, supply the new target's symbol,
			// title, material and units.
			Write(null, "Shapes.mdb", Table("Shape", "name,dim1,dim2,dim3", "W8X10,1,2,3"),
				Property("catalog_name", "AISC"), Property("catalog_comment", "Wide flanges"), Property("unit_long", "mm"),
				Property("unit_sect", "cm"), Property("unit_weight", "kg"), Property("material", "Steel"));
			// The template adds a weight field and a header category that the new target keeps.
			Write("2011", "ruserpro.xml", new XElement("header", new XAttribute("category", "Profiles")), Table("Shape", "name,dim1,dim2,dim3,weight"));
			Write(null, "Steel.xml", Table("Materials", "Name,E", "S235,210000"));
			Write(null, "Bars.xml", Table("BarDef", "steel,diameter", "A500,12"));

			Assert.True(Update("Shapes.mdb"));
			Assert.True(Update("Steel.xml"));
			Assert.True(Update("Bars.xml"));

			XElement shapes = Load("Shapes.xml");
			// The header is a user catalog of version 2011.0.0.0. The category comes from the
			// template, the symbol from catalog_name and the title from catalog_comment.
			Assert.Equal("user|AISC|2011.0.0.0|Profiles|Wide flanges", string.Join("|", new[] { "catalogtype", "symbol", "version", "category", "title" }
				.Select(a => (string)shapes.Element("header").Attribute(a))));
			Assert.Equal("Steel|mm|cm|kg", string.Join("|", new[] { "material", "unitlong", "unitsect", "unitweight" }
				.Select(a => (string)shapes.Element("properties").Attribute(a))));
			// The source row gets an empty value for the weight field that the template adds,
			// hence the trailing comma.
			Assert.Equal(new[] { "W8X10,1,2,3," }, Rows(Path.Combine(Folder("2011"), "Shapes.xml"), "Shape"));

			// With no template, the new targets are built from the source tables, and Base fills
			// in Steel's symbol and the Bars category ReinforcingBars.
			Assert.Equal("Steel", (string)Load("Steel.xml").Element("header").Attribute("symbol"));
			Assert.Equal(new[] { "S235,210000" }, Rows(Path.Combine(Folder("2011"), "Steel.xml"), "Materials"));
			Assert.Equal("ReinforcingBars", (string)Load("Bars.xml").Element("header").Attribute("category"));
		}

		[Fact]
		public void MergeAddsOnlyRowsWhoseKeyIsNew()
		{
			// The same Info table on both sides, so the HookLen and IsMetric checks for bars and
			// fabrics pass.
			XElement info = Table("Info", "name,value", "HookLen,10", "IsMetric,1");
			// Profiles by name and dim1..dim3; a table without a key by all fields, memo text across
			// line breaks. An empty target table takes the whole source table.
			Write(null, "Shapes.xml", Table("Shape", "name,dim1,dim2,dim3,weight", "W8X10,1,2,3,9", "W8X10,1,2,4,9"),
				Table("Notes", "name,text*", "n1,a\nb", "n2,c"));
			// The target stores the memo with \r\n and the source with \n; they count as the same
			// row, so n1 is not added again.
			Write("2011", "Shapes.xml", Table("Shape", "name,dim1,dim2,dim3,weight", "W8X10,1,2,3,5"),
				Table("Notes", "name,text*", "n1,a\r\nb"));
			// Materials are keyed by name: S235 keeps the target's E of 1, and only S355 is added.
			Write(null, "Steel.xml", Table("Materials", "name,E", "S235,2", "S355,2"));
			Write("2011", "Steel.xml", Table("Materials", "name,E", "S235,1"));
			Write(null, "Plates.xml", Table("Materials", "name,E", "S235,2", "S355,2"));
			Write("2011", "Plates.xml", Table("Materials", "name,E"));
			// Bars are keyed by steel and diameter, so a different note does not make A500,12 new;
			// only A500,16 is added.
			Write(null, "Bars.xml", info, Table("BarDef", "steel,diameter,note", "A500,12,y", "A500,16,y"));
			Write("2011", "Bars.xml", info, Table("BarDef", "steel,diameter,note", "A500,12,x"));
			// Fabrics are keyed by name: Q131 is kept as it was and Q188 is added.
			Write(null, "Nets.xml", info, Table("Reinforcing Net", "name,size", "Q131,2", "Q188,2"));
			Write("2011", "Nets.xml", info, Table("Reinforcing Net", "name,size", "Q131,1"));

			foreach (string name in new[] { "Shapes.xml", "Steel.xml", "Plates.xml", "Bars.xml", "Nets.xml" })
				Assert.True(Update(name));

			Func<string, string, string[]> rows = (file, table) => Rows(Path.Combine(Folder("2011"), file), table);
			// Target rows stay first with their own values, and new source rows follow.
			// W8X10,1,2,3 keeps weight 5, and W8X10,1,2,4 is new because dim3 differs.
			Assert.Equal(new[] { "W8X10,1,2,3,5", "W8X10,1,2,4,9" }, rows("Shapes.xml", "Shape"));
			Assert.Equal(new[] { "n1,a\r\nb", "n2,c" }, rows("Shapes.xml", "Notes"));
			Assert.Equal(new[] { "S235,1", "S355,2" }, rows("Steel.xml", "Materials"));
			Assert.Equal(new[] { "S235,2", "S355,2" }, rows("Plates.xml", "Materials"));
			Assert.Equal(new[] { "A500,12,x", "A500,16,y" }, rows("Bars.xml", "BarDef"));
			Assert.Equal(new[] { "Q131,1", "Q188,2" }, rows("Nets.xml", "Reinforcing Net"));
		}

		[Fact]
		public void TargetIsLeftAsItWasWhenNothingIsAdded()
		{
			// Without its key field, in the target or in the source, the table is skipped.
			Write(null, "Steel.xml", Table("Materials", "name", "S235"));
			// The target's Materials table lacks the name key. Steel2 below has the same gap in
			// the source instead.
			string target = Write("2011", "Steel.xml", Table("Materials", "code", "1"));
			Write(null, "Steel2.xml", Table("Materials", "code", "1"));
			Write("2011", "Steel2.xml", Table("Materials", "name", "S235"));
			// Bars need HookLen and IsMetric to match, fabrics IsMetric, and both an Info table.
			Write(null, "Bars1.xml", Table("Info", "name,value", "HookLen,10", "IsMetric,1"), Table("BarDef", "steel,diameter", "A500,16"));
			// HookLen differs: 12 against 10.
			Write("2011", "Bars1.xml", Table("Info", "name,value", "HookLen,12", "IsMetric,1"), Table("BarDef", "steel,diameter"));
			Write(null, "Bars2.xml", Table("Info", "name,value", "HookLen,10", "IsMetric,1"), Table("BarDef", "steel,diameter", "A500,16"));
			// IsMetric differs: 0 against 1.
			Write("2011", "Bars2.xml", Table("Info", "name,value", "HookLen,10", "IsMetric,0"), Table("BarDef", "steel,diameter"));
			// The source has no Info table.
			Write(null, "Bars3.xml", Table("BarDef", "steel,diameter", "A500,16"));
			Write("2011", "Bars3.xml", Table("Info", "name,value", "HookLen,10", "IsMetric,1"), Table("BarDef", "steel,diameter"));
			Write(null, "Bars4.xml", Table("Info", "name,value", "HookLen,10", "IsMetric,1"), Table("BarDef", "steel,diameter", "A500,16"));
			// The target's Info table has no HookLen row.
			Write("2011", "Bars4.xml", Table("Info", "name,value", "IsMetric,1"), Table("BarDef", "steel,diameter"));
			Write(null, "Nets1.xml", Table("Info", "name,value", "IsMetric,1"), Table("Reinforcing Net", "name", "Q131"));
			// The fabric IsMetric values differ.
			Write("2011", "Nets1.xml", Table("Info", "name,value", "IsMetric,0"), Table("Reinforcing Net", "name"));
			// The source fabrics have no Info table.
			Write(null, "Nets2.xml", Table("Reinforcing Net", "name", "Q131"));
			Write("2011", "Nets2.xml", Table("Info", "name,value", "IsMetric,1"), Table("Reinforcing Net", "name"));

			foreach (string name in new[] { "Steel.xml", "Steel2.xml", "Bars1.xml", "Bars2.xml", "Bars3.xml", "Bars4.xml", "Nets1.xml", "Nets2.xml" })
			{
				// Update returns false, and the target's text after the call is exactly the text
				// read before it.
				string before = File.ReadAllText(Path.Combine(Folder("2011"), name));
				Assert.False(Update(name));
				Assert.Equal(before, File.ReadAllText(Path.Combine(Folder("2011"), name)));
			}
		}

		[Fact]
		public void LogIndentsNestedBlocksAndStoresTheSessionFile()
		{
			string n = Environment.NewLine;
			// A fresh Log, so messages from earlier tests do not reach the session file.
			Base.log = new Log();
			Base.log.Begin("a");
			Base.log.StoreMsg("b");
			Base.log.Begin();
			Base.log.End();
			Base.log.End();
			Base.log.File = Path.Combine(Folder(null), "session.log");
			Assert.Equal(Base.log.File, Base.StoreSessionLog());
			// Begin with a title writes the title and then a brace, each nesting level indents by
			// three spaces, and End writes the closing brace. Traced: a, {, three spaces and b,
			// three spaces and {, three spaces and }, }.
			Assert.Equal("a" + n + "{" + n + "   b" + n + "   {" + n + "   }" + n + "}" + n, File.ReadAllText(Base.log.File));

			// Detection closes its block also when there is no newer version.
			Base.Initialize();
			// Stores Base.log again; the file must end with a closing brace on its own line.
			Base.StoreSessionLog();
			Assert.EndsWith(n + "}" + n, File.ReadAllText(Base.log.File));
		}
	}
}
