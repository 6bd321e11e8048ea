/*
 * Builds an indented text log in memory, where Begin and End open and close brace blocks, and
 * Store writes the whole text to File, replacing any existing content.
 */
using System;
using System.IO;

namespace DbUpdate
{
	public class Log
	{
		protected string m_indent;
		protected string m_file;
		protected string m_log;

		#region Public methods
		public void StoreMsg(string message)
		{
			m_log += m_indent;
			m_log += message;
			m_log += Environment.NewLine;
		}
		#endregion

		#region Properties
		public string File
		{
			set { m_file = value; }
			get { return m_file; }
		}
		#endregion

		#region Public methods
		public void Store()
		{
			if (m_file != "" && m_file != null)
			{
				StreamWriter writer = new StreamWriter(m_file);

				writer.Write(m_log);
				writer.Close();
			}
		}

		public void Begin()
		{
			m_log += m_indent;
			m_log += "{";
			m_log += Environment.NewLine;

			m_indent += "   ";
		}

		public void Begin(string message)
		{
			StoreMsg(message);
			Begin();
		}

		public void End()
		{
			// Each End must follow a matching Begin, since it drops the three spaces that Begin
			// added.
			m_indent = m_indent.Remove(m_indent.Length - 3);

			m_log += m_indent;
			m_log += "}";
			m_log += Environment.NewLine;
		}
		#endregion
	}
}
