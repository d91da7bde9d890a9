// Stand-in for FreeSql, the ORM that RuleParseClass hands to the rule unit, which no registry
// serves. In place of SQL Server it opens SQLite on the file that the connection string's
// Data Source names; the other keys of the connection string are passed over.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace FreeSql
{
    public enum DataType
    {
        SqlServer,
    }

    public interface IFreeSql
    {
        DbConnection OpenConnection();
    }

    public class FreeSqlBuilder
    {
        private string connectionString;

        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString)
        {
            this.connectionString = connectionString;
            return this;
        }

        /// <summary>
        /// Opens nothing: the connection is opened by each OpenConnection call.
        /// </summary>
        public IFreeSql Build()
        {
            return new SqliteFreeSql(connectionString);
        }

        private class SqliteFreeSql : IFreeSql
        {
            private readonly string connectionString;

            public SqliteFreeSql(string connectionString)
            {
                this.connectionString = connectionString;
            }

            /// <summary>
            /// The rules database must exist: a missing file is not created.
            /// </summary>
            public DbConnection OpenConnection()
            {
                DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = connectionString };
                SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder { DataSource = (string)given["Data Source"], Mode = SqliteOpenMode.ReadWrite };
                SqliteConnection connection = new SqliteConnection(sqlite.ConnectionString);
                connection.Open();
                return connection;
            }
        }
    }
}
