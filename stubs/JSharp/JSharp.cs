// Stand-in for J#'s class library: only the members the program calls, on plain .NET.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace java.util
{
	/// <summary>
	/// Unlike Java's Vector, these methods are not synchronized.
	/// </summary>
	public class Vector
	{
		private List<object> list = new List<object>();
		public int size() { return list.Count; }
		public object elementAt(int index) { return list[index]; }
		public void addElement(object obj) { list.Add(obj); }
		public void insertElementAt(object obj, int index) { list.Insert(index, obj); }
	}
}

namespace java.lang
{
	public class Thread
	{
		private static List<Thread> live = new List<Thread>();
		/// <summary>
		/// Without setName the name stays empty here, while Java gives a generated name such as
		/// Thread-0.
		/// </summary>
		private string strName = "";
		public void setName(string strName) { this.strName = strName; }
		public string getName() { return strName; }
		public virtual void run() { }

		/// <summary>Runs run() on a new thread; the thread counts as live until run() returns.</summary>
		public void start()
		{
			lock (live) live.Add(this);
			new global::System.Threading.Thread(delegate()
			{
				try { run(); }
				finally { lock (live) live.Remove(this); }
			}).Start();
		}

		/// <summary>
		/// Counts only threads begun through start() that are still running, not the calling
		/// thread, unlike Java, whose count includes every live thread in the caller's group.
		/// </summary>
		public static int activeCount() { lock (live) return live.Count; }

		public static int enumerate(Thread[] threads)
		{
			lock (live)
			{
				int n = global::System.Math.Min(threads.Length, live.Count);
				live.CopyTo(0, threads, 0, n);
				return n;
			}
		}
	}

	public class PrintStream
	{
		public void println(string str) { global::System.Console.WriteLine(str); }
	}

	public class System
	{
		public static PrintStream @out = new PrintStream();
	}
}

namespace java.io
{
	public class File
	{
		private string strPath;
		public File(string strPath) { this.strPath = strPath; }

		/// <summary>The names of the entries in the folder, or null when it is missing.</summary>
		public string[] list()
		{
			if (!global::System.IO.Directory.Exists(strPath)) return null;
			string[] names = global::System.IO.Directory.GetFileSystemEntries(strPath);
			for (int i = 0; i < names.Length; i++) names[i] = global::System.IO.Path.GetFileName(names[i]);
			return names;
		}

		public bool delete()
		{
			// A folder gives false and stays here, while Java's delete also removes an empty
			// folder.
			if (!global::System.IO.File.Exists(strPath)) return false;
			global::System.IO.File.Delete(strPath);
			return true;
		}
	}
}

namespace com.ms.vjsharp.cor
{
	public class JavaFlagsAttribute : global::System.Attribute
	{
		public JavaFlagsAttribute(int nFlags) { }
	}
}

namespace com.ms.wfc.data
{
	/// <summary>A database connection opened through an ADO.NET provider by its invariant name.</summary>
	public class Connection
	{
		internal DbConnection conn;
		public void open(string strDriver, string strUrl)
		{
			conn = DbProviderFactories.GetFactory(strDriver).CreateConnection();
			conn.ConnectionString = strUrl;
			conn.Open();
		}
	}

	/// <summary>SQL text with ? parameters, run on the active connection.</summary>
	public class Command
	{
		private Connection connection;
		private string strText = "";
		private List<object> parameters = new List<object>();
		public void setActiveConnection(Connection connection) { this.connection = connection; }
		public void setCommandText(string strText) { this.strText = strText; parameters.Clear(); }
		public void addParameter(object value) { parameters.Add(value); }

		private DbCommand create()
		{
			DbCommand cmd = connection.conn.CreateCommand();
			cmd.CommandText = strText;
			foreach (object value in parameters)
			{
				DbParameter p = cmd.CreateParameter();
				p.Value = value;
				cmd.Parameters.Add(p);
			}
			return cmd;
		}

		public Recordset execute()
		{
			lock (connection)
			using (DbCommand cmd = create())
			using (DbDataReader reader = cmd.ExecuteReader())
			{
				DataTable table = new DataTable();
				table.Load(reader);
				return new Recordset(table);
			}
		}

		public int executeUpdate()
		{
			lock (connection)
			using (DbCommand cmd = create()) return cmd.ExecuteNonQuery();
		}
	}

	/// <summary>The rows a query gave, read one after the other.</summary>
	public class Recordset
	{
		private DataTable table;
		private int nRow = 0;
		public Recordset(DataTable table) { this.table = table; }
		public bool getEOF() { return nRow >= table.Rows.Count; }
		public void moveNext() { nRow++; }
		public string getString(string strField) { return global::System.Convert.ToString(table.Rows[nRow][strField]); }
		public int getInt(string strField) { return global::System.Convert.ToInt32(table.Rows[nRow][strField]); }
	}
}
