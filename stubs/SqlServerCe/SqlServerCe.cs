// Stand-in for SQL Server Compact (System.Data.SqlServerCe): only the members that LanveNia calls.
// The database file is an SQLite file, read and written through Mono.Data.Sqlite.
using System.Collections.ObjectModel;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public class SqlCeConnection : IDisposable
	{
		private readonly string file;
		internal SqliteConnection Sqlite;

		public SqlCeConnection(string connectionString)
		{
			file = SqlCeEngine.DataSource(connectionString);
		}

		// Like SQL Server Compact, Open makes no file: a missing database is an error.
		public void Open()
		{
			if (!File.Exists(file))
			{
				throw new SqlCeException("The database file cannot be found. [ Data Source = " + file + " ]");
			}
			Sqlite = new SqliteConnection("Data Source=" + file);
			Sqlite.Open();
		}

		public void Close()
		{
			if (Sqlite != null) Sqlite.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}

	public class SqlCeCommand : IDisposable
	{
		private readonly SqliteCommand command;

		public SqlCeCommand(string sql, SqlCeConnection connection)
		{
			command = new SqliteCommand(sql, connection.Sqlite);
			Parameters = new SqlCeParameterCollection(command);
		}

		public CommandType CommandType
		{
			get { return command.CommandType; }
			set { command.CommandType = value; }
		}

		public SqlCeParameterCollection Parameters { get; private set; }

		public SqlCeDataReader ExecuteReader()
		{
			try { return new SqlCeDataReader(command.ExecuteReader()); }
			catch (SqliteException e) { throw new SqlCeException(e.Message); }
		}

		public int ExecuteNonQuery()
		{
			try { return command.ExecuteNonQuery(); }
			catch (SqliteException e) { throw new SqlCeException(e.Message); }
		}

		public void Dispose()
		{
			command.Dispose();
		}
	}

	public class SqlCeParameterCollection
	{
		private readonly SqliteCommand command;

		internal SqlCeParameterCollection(SqliteCommand command)
		{
			this.command = command;
		}

		public void AddWithValue(string parameterName, object value)
		{
			command.Parameters.AddWithValue(parameterName, value);
		}
	}

	// Columns are looked up by name whatever their case, as SQL Server Compact does.
	public class SqlCeDataReader : IDisposable
	{
		private readonly SqliteDataReader reader;

		internal SqlCeDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public object this[string name]
		{
			get { return reader[name]; }
		}

		public bool Read()
		{
			return reader.Read();
		}

		public void Close()
		{
			reader.Close();
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}

	public class SqlCeEngine : IDisposable
	{
		private readonly string file;

		public SqlCeEngine(string connectionString)
		{
			file = DataSource(connectionString);
		}

		// The program joins its paths with "\\"; the file is named here with the local separator.
		internal static string DataSource(string connectionString)
		{
			foreach (string part in connectionString.Split(';'))
			{
				string[] pair = part.Split(new char[] { '=' }, 2);
				if (pair.Length == 2 && pair[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
				{
					return pair[1].Trim().Replace('\\', Path.DirectorySeparatorChar);
				}
			}
			throw new ArgumentException("No Data Source in the connection string.");
		}

		// An empty file is an empty SQLite database. Like SQL Server Compact, an existing file is an error.
		public void CreateDatabase()
		{
			if (File.Exists(file))
			{
				throw new SqlCeException("The database file already exists. [ Data Source = " + file + " ]");
			}
			File.Create(file).Close();
		}

		public void Dispose()
		{
		}
	}

	public class SqlCeException : Exception
	{
		public SqlCeException(string message) : base(message)
		{
			Errors = new ReadOnlyCollection<SqlCeError>(new SqlCeError[] { new SqlCeError(message) });
		}

		public ReadOnlyCollection<SqlCeError> Errors { get; private set; }
	}

	public class SqlCeError
	{
		private readonly string message;

		internal SqlCeError(string message)
		{
			this.message = message;
		}

		public override string ToString()
		{
			return message;
		}
	}
}
