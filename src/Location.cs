/*
 * Models a named folder of database files. On construction, and whenever Path changes, it rescans
 * the folder and keeps only .xml and .mdb files as File entries, reporting progress through
 * Base.events when that is set. FindFile resolves a name against those entries first, then against
 * every file under the reference folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace DbUpdate
{
	public class Location
	{
		#region File
		public class File
		{
			protected string m_target;
			protected string m_template;
			protected string m_name;
			protected string m_path;
			protected string m_targetVersion;
			protected string m_targetCatalogType;
			/// <summary>
			/// Fixed at construction from the file path by Base.GetType.
			/// </summary>
			protected Base.DatabaseType m_type;
			
			public File(string filePath)
			{
				m_template = "";
				m_path = filePath;
				m_name = System.IO.Path.GetFileName(m_path);
				m_type = Base.GetType(m_path);
			}

			#region Properties
			public string Name
			{
				get { return m_name; }
			}

			public Base.DatabaseType Type
			{
				get { return m_type; }
			}

			public string Template
			{
				set { m_template = value; }
				get { return m_template; }
			}

			public string Target
			{
				set { m_target = value; }
				get { return m_target; }
			}

			public string TargetVersion
			{
				set { m_targetVersion = value; }
				get { return m_targetVersion; }
			}

			public string TargetCatalogType
			{
				set { m_targetCatalogType = value; }
				get { return m_targetCatalogType; }
			}

			public string Path
			{
				get { return m_path; }
			}

			public bool IsSource
			{
				// A file counts as a source only once both Template and Target hold text; Template
				// starts empty, not null.
				get { return (m_template.Length > 0 && !string.IsNullOrEmpty(m_target)); }
			}
			#endregion
		}
		#endregion

		#region Other variables
		protected string m_targetPath;
		protected string m_name;
		protected string m_path;
		protected string m_refPath;
		/// <summary>
		/// Holds File objects; callers cast items back to File.
		/// </summary>
		protected ArrayList m_files = new ArrayList();
		#endregion

		#region
		protected void UpdateFiles()
		{
			// Cleared first, so a missing folder leaves the list empty rather than stale.
			m_files.Clear();

			if (Directory.Exists(m_path))
			{
				string[] files = Directory.GetFiles(m_path);
				List<string> validFiles = new List<string>();

				for (int i = 0; i < files.Count(); i++)
				{
					// The extension is compared lowercased, so "DATA.XML" qualifies.
					string ext = System.IO.Path.GetExtension(files[i].ToLower());

					if(ext == ".xml" || ext == ".mdb")
					{
						validFiles.Add(files[i]);
					}
				}

				// The maximum is the filtered count, so each IncreaseProgress below matches one
				// added file.
				if (Base.events != null)
					Base.events.SetMaximum(validFiles.Count);

				for (int i = 0; i < validFiles.Count; i++)
				{
					m_files.Add(new File(validFiles[i]));

					if (Base.events != null)
						Base.events.IncreaseProgress();
				}
			}
		}

		public string FindFile(string fileName)
		{
			// Matching ignores case and extension: "Steel.XML" becomes "steel" and would match a
			// listed "steel.mdb".
			fileName = fileName.ToLower();
			fileName = System.IO.Path.GetFileNameWithoutExtension(fileName);

			// search local directory
			for (int i = 0; i < m_files.Count; i++)
			{
				if (System.IO.Path.GetFileNameWithoutExtension(((File)m_files[i]).Name.ToLower()) == fileName)
				{
					return ((File)m_files[i]).Path;
				}
			}
			
			// search recursively
			List<string> files = FileHelper.GetFilesRecursive(m_refPath);

			for (int i = 0; i < files.Count; i++)
			{
				if (System.IO.Path.GetFileNameWithoutExtension(files[i].ToLower()) == fileName)
				{
					return files[i];
				}
			}

			return null;
		}
		#endregion

		#region Constructor
		public Location(string name, string path, string refPath)
		{
			m_refPath = refPath;
			m_name = name;
			m_path = path;

			UpdateFiles();
		}
		#endregion
		
		#region Properties
		public string Name
		{
			get { return m_name; }
		}

		public string Path
		{
			set
			{
				// An unchanged path skips the rescan.
				if (value != m_path)
				{
					m_path = value;
					UpdateFiles();
				}
			}
			get { return m_path; }
		}

		public string TargetPath
		{
			set { m_targetPath = value; }
			get { return m_targetPath; }	
		}

		public ArrayList Files
		{
			get { return m_files; }
		}
		#endregion
	}
}
