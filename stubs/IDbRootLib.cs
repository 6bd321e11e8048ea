// Stand-in for IDbRootLib, the host program's catalog database library (a COM library that
// can't be had here). Written from what Base.cs calls, it keeps a database in one plain XML
// layout, the same for .xml and .mdb files:
// <database><header symbol="..." .../><properties unitlong="..." .../>
//   <table name="Shape"><field name="name" type="E_TEXT"/>...<row><value>W8X10</value>...</row></table>
// </database>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace IDbRootLib
{
	public enum FieldType
	{
		E_TEXT,
		E_MEMO
	};

	public interface IDbFieldDescr
	{
		string Name { get; }
		FieldType Type { get; }
		int Index { get; }
	}

	class DbFieldDescr : IDbFieldDescr
	{
		public string Name { get; set; }
		public FieldType Type { get; set; }
		public int Index { get; set; }
	}

	public class DbFieldValue
	{
		public object Value { get; set; } = "";
	}

	public class DbTableRow
	{
		protected DbTableDescr m_descr;
		internal List<DbFieldValue> m_values = new List<DbFieldValue>();

		internal DbTableRow(DbTableDescr descr)
		{
			m_descr = descr;
			for (int i = 0; i < descr.FieldsCount; i++)
				m_values.Add(new DbFieldValue());
		}

		public int FieldsCount
		{
			get { return m_values.Count; }
		}

		public DbFieldValue FieldByIndex(int index)
		{
			return m_values[index];
		}

		public DbFieldValue FieldByName(string name)
		{
			IDbFieldDescr field = m_descr.FieldByName(name);
			return field == null ? null : m_values[field.Index];
		}
	}

	public class DbTableData
	{
		protected DbTableDescr m_descr;
		internal List<DbTableRow> m_rows = new List<DbTableRow>();

		internal DbTableData(DbTableDescr descr)
		{
			m_descr = descr;
		}

		public int RowsCount
		{
			get { return m_rows.Count; }
		}

		public DbTableRow Row(int index)
		{
			return index < m_rows.Count ? m_rows[index] : null;
		}

		public DbTableRow AddRow()
		{
			DbTableRow row = new DbTableRow(m_descr);
			m_rows.Add(row);
			return row;
		}
	}

	public class DbTableDescr
	{
		internal string m_name;
		internal List<DbFieldDescr> m_fields = new List<DbFieldDescr>();
		internal DbTableData m_data;

		internal DbTableDescr(string name)
		{
			m_name = name;
			m_data = new DbTableData(this);
		}

		public int FieldsCount
		{
			get { return m_fields.Count; }
		}

		public IDbFieldDescr FieldByIndex(int index)
		{
			return m_fields[index];
		}

		public IDbFieldDescr FieldByName(string name)
		{
			return m_fields.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		// Rows already in the table get an empty value for the new field.
		public void CreateField(string name, FieldType type)
		{
			m_fields.Add(new DbFieldDescr { Name = name, Type = type, Index = m_fields.Count });
			foreach (DbTableRow row in m_data.m_rows)
				row.m_values.Add(new DbFieldValue());
		}
	}

	public class DbHeader
	{
		public string CatalogType { get; set; } = "";
		public string Symbol { get; set; } = "";
		public string Version { get; set; } = "";
		public string Category { get; set; } = "";
		public string Title { get; set; } = "";
		public string UnitsType { get; set; } = "";
	}

	public class DbProperties
	{
		public string Material { get; set; } = "";
		public string Units { get; set; } = "";
		public string UnitLong { get; set; } = "";
		public string UnitSect { get; set; } = "";
		public string UnitWeight { get; set; } = "";
	}

	public class DbSource
	{
		protected DbDatabase m_database;
		internal string m_filePath;

		internal DbSource(DbDatabase database)
		{
			m_database = database;
		}

		public bool ForceXML { get; set; }
		public bool SequentialAccess { get; set; }

		// Setting the path reads that file into the database.
		public string FilePath
		{
			set
			{
				m_filePath = value;
				m_database.Read(value);
			}
			get { return m_filePath; }
		}
	}

	public class DbDatabase
	{
		protected List<DbTableDescr> m_tables = new List<DbTableDescr>();
		protected int m_queries;

		public DbDatabase()
		{
			Source = new DbSource(this);
			Header = new DbHeader();
			Properties = new DbProperties();
		}

		public DbSource Source { get; }
		public DbHeader Header { get; }
		public DbProperties Properties { get; }

		public int TablesCount
		{
			get { return m_tables.Count; }
		}

		public string TableName(int index)
		{
			return m_tables[index].m_name;
		}

		public DbTableDescr TableDescr(string name)
		{
			return m_tables.Find(t => string.Equals(t.m_name, name, StringComparison.OrdinalIgnoreCase));
		}

		public DbTableDescr TableDescrByName(string name)
		{
			return TableDescr(name);
		}

		public DbTableData TableData(string name)
		{
			DbTableDescr table = TableDescr(name);
			return table == null ? null : table.m_data;
		}

		public DbTableData TableDataByName(string name)
		{
			return TableData(name);
		}

		public void CreateTable(string name)
		{
			m_tables.Add(new DbTableDescr(name));
		}

		public void DeleteTable(string name)
		{
			m_tables.Remove(TableDescr(name));
		}

		// Runs SELECT * FROM <table> WHERE <field> == "<value>" into a new table of the matching
		// rows, named in tableName. False when the query has another form or names no table or
		// field.
		public bool Query(string query, ref string tableName)
		{
			Match m = Regex.Match(query, "^SELECT \\* FROM (.+) WHERE (.+) == \"(.*)\"$", RegexOptions.IgnoreCase);
			DbTableDescr table = m.Success ? TableDescr(m.Groups[1].Value) : null;
			IDbFieldDescr field = table == null ? null : table.FieldByName(m.Groups[2].Value);
			if (field == null)
				return false;

			DbTableDescr result = new DbTableDescr("Query" + ++m_queries);
			result.m_fields.AddRange(table.m_fields);
			foreach (DbTableRow row in table.m_data.m_rows)
				if (string.Equals(row.FieldByIndex(field.Index).Value.ToString(), m.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
					result.m_data.AddRow().m_values = new List<DbFieldValue>(row.m_values);
			m_tables.Add(result);
			tableName = result.m_name;
			return true;
		}

		// A new, empty database that Save writes to the path.
		public void Create(string path)
		{
			m_tables.Clear();
			Source.m_filePath = path;
		}

		// A file that can't be read as the layout holds no tables.
		internal void Read(string path)
		{
			m_tables.Clear();
			XElement root;
			try
			{
				using (FileStream stream = File.OpenRead(path))
					root = XDocument.Load(stream).Root;
			}
			catch (Exception)
			{
				return;
			}

			ReadAttributes(Header, root.Element("header"));
			ReadAttributes(Properties, root.Element("properties"));
			foreach (XElement t in root.Elements("table"))
			{
				DbTableDescr table = new DbTableDescr((string)t.Attribute("name"));
				m_tables.Add(table);
				foreach (XElement f in t.Elements("field"))
					table.CreateField((string)f.Attribute("name"),
						(string)f.Attribute("type") == "E_MEMO" ? FieldType.E_MEMO : FieldType.E_TEXT);
				foreach (XElement r in t.Elements("row"))
				{
					DbTableRow row = table.m_data.AddRow();
					List<XElement> values = r.Elements("value").ToList();
					for (int i = 0; i < values.Count && i < row.FieldsCount; i++)
						row.FieldByIndex(i).Value = values[i].Value;
				}
			}
		}

		public void Save(string path)
		{
			XElement root = new XElement("database", WriteAttributes("header", Header), WriteAttributes("properties", Properties),
				m_tables.Select(t => new XElement("table", new XAttribute("name", t.m_name),
					t.m_fields.Select(f => new XElement("field", new XAttribute("name", f.Name), new XAttribute("type", f.Type))),
					t.m_data.m_rows.Select(r => new XElement("row", r.m_values.Select(v => new XElement("value", v.Value)))))));

			// Line breaks in values are kept as they are.
			using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize }))
				root.Save(writer);
		}

		// Each string property of the header or properties is an attribute of its lower-case name.
		static void ReadAttributes(object target, XElement element)
		{
			foreach (PropertyInfo p in target.GetType().GetProperties())
				p.SetValue(target, (string)element?.Attribute(p.Name.ToLower()) ?? "");
		}

		static XElement WriteAttributes(string name, object source)
		{
			return new XElement(name, source.GetType().GetProperties().Select(p => new XAttribute(p.Name.ToLower(), p.GetValue(source))));
		}
	}

	// The coclass that the program creates.
	public class DbDatabaseClass : DbDatabase
	{
	}
}
