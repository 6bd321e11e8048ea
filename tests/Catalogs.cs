using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DbUpdate.Tests
{
	/// <summary>
	/// Catalog folders in a new temporary ApplicationData, and catalogs in the stand-in's layout.
	/// </summary>
	static class Catalogs
	{
		public static string Root;

		// Points ApplicationData (XDG_CONFIG_HOME under Mono) at a new, empty folder.
		public static void NewRoot()
		{
			Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
		}

		// The 2010 folder for version null, else the version's folder of the newer scheme.
		public static string Folder(string version)
		{
			string folder = version == null ? Path.Combine(Root, "Autodesk", "Common Data")
				: Path.Combine(Root, "Autodesk", "Structural", "Common Data", version);
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static string Write(string version, string fileName, params XElement[] content)
		{
			string path = Path.Combine(Folder(version), fileName);
			// Line breaks in values are kept as they are.
			using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { NewLineHandling = NewLineHandling.Entitize }))
				new XElement("database", content).Save(writer);
			return path;
		}

		// A table whose fields are E_TEXT, or E_MEMO when the name ends with '*'.
		public static XElement Table(string name, string fields, params string[] rows)
		{
			return new XElement("table", new XAttribute("name", name),
				fields.Split(',').Select(f => new XElement("field", new XAttribute("name", f.TrimEnd('*')),
					new XAttribute("type", f.EndsWith("*") ? "E_MEMO" : "E_TEXT"))),
				rows.Select(r => new XElement("row", r.Split(',').Select(v => new XElement("value", v)))));
		}

		public static XElement Property(string name, string value)
		{
			return new XElement("property", new XAttribute("name", name), new XAttribute("value", value));
		}

		public static string[] Rows(string path, string table)
		{
			return XDocument.Load(path).Root.Elements("table").Single(t => (string)t.Attribute("name") == table)
				.Elements("row").Select(r => string.Join(",", r.Elements("value").Select(v => v.Value))).ToArray();
		}
	}
}
