// Stand-in for SQL Server, which these machines can't have: a DbProviderFactory over
// Mono.Data.Sqlite whose commands hand SQLite the T-SQL text with ISNULL( read as IFNULL(.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	public class StandInFactory : DbProviderFactory
	{
		public static readonly StandInFactory Instance = new StandInFactory();

		public override DbConnection CreateConnection() { return new SqliteConnection(); }
		public override DbCommand CreateCommand() { return new StandInCommand(); }
	}

	public class StandInCommand : DbCommand
	{
		private SqliteCommand inner = new SqliteCommand();

		/// <summary>
		/// Unlike SqlCommand, which keeps CommandText as given, this setter rewrites each ISNULL(
		/// to IFNULL(, ignoring case, and the getter returns the rewritten text.
		/// </summary>
		public override string CommandText { get { return this.inner.CommandText; } set { this.inner.CommandText = Regex.Replace( value, @"\bISNULL\(", "IFNULL(", RegexOptions.IgnoreCase ); } }
		public override int CommandTimeout { get { return this.inner.CommandTimeout; } set { this.inner.CommandTimeout = value; } }
		public override CommandType CommandType { get { return this.inner.CommandType; } set { this.inner.CommandType = value; } }
		public override bool DesignTimeVisible { get { return false; } set { } }
		public override UpdateRowSource UpdatedRowSource { get { return this.inner.UpdatedRowSource; } set { this.inner.UpdatedRowSource = value; } }
		protected override DbConnection DbConnection { get { return this.inner.Connection; } set { this.inner.Connection = (SqliteConnection)value; } }
		protected override DbTransaction DbTransaction { get { return this.inner.Transaction; } set { this.inner.Transaction = (SqliteTransaction)value; } }
		protected override DbParameterCollection DbParameterCollection { get { return this.inner.Parameters; } }
		protected override DbParameter CreateDbParameter() { return this.inner.CreateParameter(); }
		protected override DbDataReader ExecuteDbDataReader( CommandBehavior behavior ) { return this.inner.ExecuteReader( behavior ); }
		public override int ExecuteNonQuery() { return this.inner.ExecuteNonQuery(); }
		public override object ExecuteScalar() { return this.inner.ExecuteScalar(); }
		public override void Prepare() { this.inner.Prepare(); }
		public override void Cancel() { this.inner.Cancel(); }
	}
}
