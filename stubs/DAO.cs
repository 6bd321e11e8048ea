// Stand-in for DAO, the Access database engine, which can't be had here. It reads the database
// properties of a profile .mdb from the <property name="..." value="..."/> elements of the
// layout that the IDbRootLib stand-in keeps.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace DAO
{
	public class Property
	{
		public string Name { get; set; }
		public object Value { get; set; }
	}

	public class Database
	{
		public List<Property> Properties { get; } = new List<Property>();

		internal Database(string name)
		{
			using (FileStream stream = File.OpenRead(name))
				foreach (XElement p in XDocument.Load(stream).Root.Elements("property"))
					Properties.Add(new Property { Name = (string)p.Attribute("name"), Value = (string)p.Attribute("value") });
		}

		// The file was read whole when it was opened, so nothing is held open.
		public void Close()
		{
		}
	}

	public class DBEngineClass
	{
		public Database OpenDatabase(string name, object options, object readOnly, object connect)
		{
			return new Database(name);
		}
	}
}
