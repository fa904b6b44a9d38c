// Stands in for SQL Server, the kiosk database's host, which cannot run here: the EF6 context runs
// on SQLite through System.Data.SQLite.EF6. This file registers the provider, the migration SQL
// generator below and the translation of given T-SQL that SQLite lacks. It is named by the
// codeConfigurationType attribute of the <entityFramework> section in each program's App.config.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            DbProviderServices services = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            foreach (string name in new[] { "System.Data.SQLite", "System.Data.SQLite.EF6" })
            {
                SetProviderServices(name, services);
                SetMigrationSqlGenerator(name, () => new SQLiteMigrationSqlGenerator());
            }
            AddInterceptor(new TSqlInterceptor());
        }
    }

    /// <summary>
    /// Rewrites T-SQL statements that SQLite lacks before they run: TRUNCATE TABLE becomes DELETE FROM.
    /// </summary>
    public class TSqlInterceptor : DbCommandInterceptor
    {
        private static readonly Regex truncate = new Regex(@"^\s*TRUNCATE\s+TABLE\s*", RegexOptions.IgnoreCase);

        public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            // The DELETE FROM that this makes differs from SQL Server's TRUNCATE TABLE, which
            // resets the identity seed. DELETE FROM leaves an AUTOINCREMENT table's
            // sqlite_sequence entry in place, so new ids continue after the highest one used.
            if (command is SQLiteCommand)
                command.CommandText = truncate.Replace(command.CommandText, "DELETE FROM ");
        }
    }

    /// <summary>
    /// Writes SQLite DDL for the operations of a migration: tables with their keys and foreign keys
    /// (SQLite cannot add a foreign key to an existing table, so they go inside CREATE TABLE),
    /// indexes, and the history rows.
    /// </summary>
    public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            List<MigrationOperation> ops = migrationOperations.ToList();
            List<AddForeignKeyOperation> foreignKeys = ops.OfType<AddForeignKeyOperation>().ToList();
            HashSet<string> created = new HashSet<string>(ops.OfType<CreateTableOperation>().Select(t => Name(t.Name)));
            List<MigrationStatement> statements = new List<MigrationStatement>();

            // Any operation other than the four handled below, such as a drop, rename or column
            // change, throws NotSupportedException, where SQL Server's generator writes SQL for
            // it.
            foreach (MigrationOperation op in ops)
            {
                if (op is CreateTableOperation table)
                    statements.Add(Statement(CreateTable(table, foreignKeys.Where(f => Name(f.DependentTable) == Name(table.Name)))));
                else if (op is AddForeignKeyOperation fk)
                {
                    // SQL Server's generator adds a foreign key to an existing table with ALTER
                    // TABLE. Here that throws, and only foreign keys on tables created in the same
                    // migration are written, inside their CREATE TABLE.
                    if (!created.Contains(Name(fk.DependentTable)))
                        throw new NotSupportedException("SQLite cannot add a foreign key to an existing table: " + fk.Name);
                }
                else if (op is CreateIndexOperation index)
                    statements.Add(Statement(string.Format("CREATE {0}INDEX [{1}_{2}] ON [{1}] ({3})",
                        index.IsUnique ? "UNIQUE " : "", Name(index.Table), index.Name, Columns(index.Columns))));
                else if (op is HistoryOperation history)
                    statements.AddRange(history.CommandTrees.Select(tree => Statement(History(tree))));
                else
                    throw new NotSupportedException("Migration operation not supported on SQLite: " + op.GetType().Name);
            }
            return statements;
        }

        private static MigrationStatement Statement(string sql)
        {
            return new MigrationStatement { Sql = sql, SuppressTransaction = false };
        }

        /// <summary>
        /// Drops the schema ("dbo.tblLogs" is tblLogs): SQLite has none.
        /// </summary>
        private static string Name(string name)
        {
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        private static string Columns(IEnumerable<string> columns)
        {
            return string.Join(", ", columns.Select(c => "[" + c + "]"));
        }

        private string CreateTable(CreateTableOperation table, IEnumerable<AddForeignKeyOperation> foreignKeys)
        {
            List<string> parts = new List<string>();
            bool identityKey = false;
            foreach (ColumnModel column in table.Columns)
            {
                if (column.IsIdentity && table.PrimaryKey != null && table.PrimaryKey.Columns.SequenceEqual(new[] { column.Name }))
                {
                    parts.Add("[" + column.Name + "] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL");
                    identityKey = true;
                    continue;
                }
                parts.Add(string.Format("[{0}] {1}{2}", column.Name, StoreType(column), column.IsNullable == false ? " NOT NULL" : ""));
            }
            if (!identityKey && table.PrimaryKey != null)
                parts.Add("PRIMARY KEY (" + Columns(table.PrimaryKey.Columns) + ")");
            foreach (AddForeignKeyOperation fk in foreignKeys)
                parts.Add(string.Format("FOREIGN KEY ({0}) REFERENCES [{1}] ({2}){3}", Columns(fk.DependentColumns),
                    Name(fk.PrincipalTable), Columns(fk.PrincipalColumns), fk.CascadeDelete ? " ON DELETE CASCADE" : ""));
            return "CREATE TABLE [" + Name(table.Name) + "] (" + string.Join(", ", parts) + ")";
        }

        /// <summary>
        /// Type names that System.Data.SQLite reads back as the entity's CLR type.
        /// </summary>
        private static string StoreType(ColumnModel column)
        {
            switch (column.Type)
            {
                case PrimitiveTypeKind.Binary: return "blob";
                case PrimitiveTypeKind.Boolean: return "bit";
                case PrimitiveTypeKind.Byte: return "tinyint";
                case PrimitiveTypeKind.DateTime: return "datetime";
                case PrimitiveTypeKind.Decimal: return string.Format("decimal({0},{1})", column.Precision ?? 18, column.Scale ?? 2);
                case PrimitiveTypeKind.Double: return "float";
                case PrimitiveTypeKind.Single: return "real";
                case PrimitiveTypeKind.Guid: return "uniqueidentifier";
                case PrimitiveTypeKind.Int16: return "smallint";
                case PrimitiveTypeKind.Int32: return "int";
                case PrimitiveTypeKind.Int64: return "bigint";
                case PrimitiveTypeKind.String: return "nvarchar";
                default: throw new NotSupportedException("Column type not supported on SQLite: " + column.Type);
            }
        }

        /// <summary>
        /// The __MigrationHistory row of an automatic migration, as an INSERT with literal values.
        /// </summary>
        private static string History(DbModificationCommandTree tree)
        {
            DbInsertCommandTree insert = tree as DbInsertCommandTree;
            // Only inserts into the history table are written. A history delete, which SQL Server
            // would run, throws.
            if (insert == null)
                throw new NotSupportedException("History operation not supported on SQLite: " + tree.CommandTreeKind);
            EntitySet set = (EntitySet)((DbScanExpression)insert.Target.Expression).Target;
            List<DbSetClause> clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
            return string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", set.Table ?? set.Name,
                Columns(clauses.Select(c => ((DbPropertyExpression)c.Property).Property.Name)),
                string.Join(", ", clauses.Select(c => Literal(((DbConstantExpression)c.Value).Value))));
        }

        private static string Literal(object value)
        {
            if (value == null)
                return "NULL";
            if (value is byte[] bytes)
                return "X'" + string.Concat(bytes.Select(b => b.ToString("X2"))) + "'";
            if (value is string text)
                return "'" + text.Replace("'", "''") + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
