/*
 * Runs SQL through the provider factory stored in App.ConnectionString, so App.Load must have run
 * before any of these calls. Database opens one connection per call and builds commands on it.
 * DbBag collects formatted statements and runs them together inside a single transaction. DataTags
 * executes a query and turns each row into a DataTag, reading the Name, DataType and Value
 * columns, which is the list AutoTag.GetSelectList builds. Variant keeps each value as text and
 * parses it only when asked.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using ETS.Core.DataObjects;
using ETS.Core.Db;
using ETS.Core.Enums;
using ETS.Core.Strings;

namespace ETS.Core.Db
{
	public class Database
	{
		public static DbConnection Open()
		{
			DbConnection connection = App.ConnectionString.Factory.CreateConnection();
			connection.ConnectionString = App.ConnectionString.Text;
			connection.Open();
			return connection;
		}

		public static DbCommand CreateCommand( DbConnection connection, string sql )
		{
			DbCommand command = App.ConnectionString.Factory.CreateCommand();
			command.Connection = connection;
			command.CommandText = sql;
			return command;
		}

		public static int Execute( string format, params object[] args )
		{
			using( DbConnection connection = Open() )
			{
				// SQL is built with string.Format, not parameters. The returned row count is read
				// before the using block closes the connection.
				return CreateCommand( connection, string.Format( format, args ) ).ExecuteNonQuery();
			}
		}
	}

	public class DbBag
	{
		private ArrayList statements = new ArrayList();

		public void Add( string format, params object[] args )
		{
			this.statements.Add( string.Format( format, args ) );
		}

		public void ExecuteTransactional()
		{
			using( DbConnection connection = Database.Open() )
			using( DbTransaction transaction = connection.BeginTransaction() )
			{
				// Every statement runs on the same connection, and each command is attached to the
				// transaction one at a time.
				foreach( string sql in this.statements )
				{
					DbCommand command = Database.CreateCommand( connection, sql );
					command.Transaction = transaction;
					command.ExecuteNonQuery();
				}
				// Commit is reached only after every statement succeeds. An exception skips it,
				// and disposing an uncommitted transaction rolls back all earlier statements.
				transaction.Commit();
			}
		}
	}
}

namespace ETS.Core.AutoDataObjects
{
	public class AutoTag
	{
		public static string GetSelectList( string alias )
		{
			// For example, alias "t" gives "t.Name, t.DataType, t.Value", which are the three
			// columns DataTag reads.
			return string.Format( "{0}.Name, {0}.DataType, {0}.Value", alias );
		}
	}
}

namespace ETS.Core.DataObjects
{
	public class DataTag
	{
		public string Name;
		public DataType DataType;
		public Variant Value = new Variant();

		public DataTag( IDataRecord record )
		{
			this.Name = Convert.ToString( record["Name"] );
			// The stored integer maps by position: 0 Integer, 1 Decimal, 2 Boolean, 3 String.
			this.DataType = (DataType)Convert.ToInt32( record["DataType"] );
			this.Value.SetVariantString( Convert.ToString( record["Value"] ), this.DataType );
		}
	}
}

namespace ETS.Core.DataObjects.Collections
{
	public class DataTags : ReadOnlyCollectionBase
	{
		public DataTags( string format, params object[] args )
		{
			using( DbConnection connection = Database.Open() )
			using( IDataReader reader = Database.CreateCommand( connection, string.Format( format, args ) ).ExecuteReader() )
			{
				while( reader.Read() )
				{
					// DataTag copies the current row at once, so nothing depends on the reader
					// after it advances or closes.
					this.InnerList.Add( new DataTag( reader ) );
				}
			}
		}
	}
}

namespace ETS.Core.Enums
{
	public enum DataType
	{
		Integer,
		Decimal,
		Boolean,
		String
	}
}

namespace ETS.Core.Strings
{
	public class Variant
	{
		private string text = "";

		public string GetString()
		{
			return this.text;
		}

		public string GetVariantString()
		{
			return this.text;
		}

		public void SetVariantString( string text, DataType dataType )
		{
			this.text = text;
		}

		public int GetInteger()
		{
			int value;
			// Text that is not an integer reads as 0; for example, "abc" gives 0 and "42" gives
			// 42.
			return int.TryParse( this.text, out value ) ? value : 0;
		}

		public static bool ValidateInteger( string text )
		{
			int value;
			return int.TryParse( text, out value );
		}

		public static bool ValidateDouble( string text )
		{
			double value;
			// Parses with the invariant culture, so "1.5" passes and "1,5x" fails. The integer
			// check uses the current culture, and bool.TryParse accepts only true/false words, not
			// "yes".
			return double.TryParse( text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value );
		}

		public static bool ValidateBoolean( string text )
		{
			bool value;
			return bool.TryParse( text, out value );
		}

		public static bool ValidateString( string text )
		{
			// Only null fails; an empty string counts as valid.
			return text != null;
		}
	}
}
