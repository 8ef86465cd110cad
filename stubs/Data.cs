// Stand-in for the Welririx platform's data layer: users, providers, engines and the data
// dictionary, over MariaDB in Oracle mode through MySqlConnector. WELRIRIX_DB holds the connection
// string; by default it is the socket that stubs/db.sh starts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;
using Welririx.Core.AccessControl;
using Welririx.Core.Data.Engine;

namespace Welririx.Core.AccessControl
{
    public interface IAccessUser
    {
        string ProviderName { get; }
        Welririx.Core.Data.CDBProvider GetProvider();
    }
}

namespace Welririx.Core.Security
{
    /// <summary>The user of the process; its provider names the connection.</summary>
    public class AccessUser : IAccessUser
    {
        public string Name { get; } = Environment.UserName;
        public string ProviderName { get; } = "WELRIRIX";

        public Welririx.Core.Data.CDBProvider GetProvider()
        {
            ServerApplication.GetProvider(ProviderName, out Welririx.Core.Data.CDBProvider provider);
            return provider;
        }
    }

    public static class UserSecurityService
    {
        public static IAccessUser CurrentUser { get; } = new AccessUser();
    }
}

namespace Welririx.Core.Data
{
    public enum PlatformVendor { Oracle = 1, OracleDB = 1, SqlServer = 2, MSSQLServerDB = 2 }

    /// <summary>One connection and its named transactions; nested names become savepoints.</summary>
    public class CDBProvider
    {
        public const string DefaultConnection = "Server=/run/welririx-db/mysqld.sock;Protocol=Unix;User ID=root;Database=WELRIRIX;Allow User Variables=true";

        private MySqlConnection m_oConnection;
        private readonly List<string> m_aTransactions = new List<string>();

        public CDBProvider(string name) { Name = name; }

        public string Name { get; }
        public PlatformVendor PlatformVendor { get { return PlatformVendor.Oracle; } }
        public MySqlTransaction Transaction { get; private set; }

        public MySqlConnection Connection
        {
            get
            {
                if (m_oConnection == null)
                {
                    m_oConnection = new MySqlConnection(Environment.GetEnvironmentVariable("WELRIRIX_DB") ?? DefaultConnection);
                    m_oConnection.Open();
                    using (var cmd = new MySqlCommand("SET SESSION sql_mode = 'ORACLE'", m_oConnection)) cmd.ExecuteNonQuery();
                }
                return m_oConnection;
            }
        }

        public Result BeginTransaction(string name)
        {
            return Run(() =>
            {
                if (Transaction == null) Transaction = Connection.BeginTransaction();
                else Transaction.Save(Savepoint(name));
                m_aTransactions.Add(name);
            });
        }

        public Result Commit(string name)
        {
            return Run(() =>
            {
                int i = Find(name);
                if (i == 0) { Transaction.Commit(); Transaction = null; }
                else Transaction.Release(Savepoint(name));
                m_aTransactions.RemoveRange(i, m_aTransactions.Count - i);
            });
        }

        public Result Rollback(string name)
        {
            return Run(() =>
            {
                int i = Find(name);
                if (i == 0) { Transaction.Rollback(); Transaction = null; }
                else Transaction.Rollback(Savepoint(name));
                m_aTransactions.RemoveRange(i, m_aTransactions.Count - i);
            });
        }

        private int Find(string name)
        {
            int i = m_aTransactions.LastIndexOf(name);
            if (i < 0) throw new InvalidOperationException("No transaction named " + name + " is open.");
            return i;
        }

        private string Savepoint(string name) { return "SP_" + name + "_" + m_aTransactions.Count; }

        private static Result Run(Action action)
        {
            try { action(); return Result.Success; }
            catch (Exception ex) { return new Result(-1, ResultSeverity.Error, ex.Message); }
        }
    }

    public class DataFactory
    {
        private static readonly DataFactory s_instance = new DataFactory();
        public static DataFactory GetInstance() { return s_instance; }

        public Result GetEngine(CDBProvider provider, out IDataEngine engine)
        {
            engine = new DataEngine(provider);
            return Result.Success;
        }
    }

    /// <summary>Runs SQL on its provider's connection and open transaction.</summary>
    public class DataEngine : IDataEngine
    {
        private readonly CDBProvider m_oProvider;
        public DataEngine(CDBProvider provider) { m_oProvider = provider; }

        public Result ExecSQL(string sql, out DataSet ds) { return ExecSQL(sql, null, out ds); }

        public Result ExecSQL(string sql, IDictionary<string, object> parameters, out DataSet ds)
        {
            ds = new DataSet();
            try
            {
                using (MySqlCommand cmd = Command(sql, parameters))
                using (var adapter = new MySqlDataAdapter(cmd))
                    adapter.Fill(ds);
                if (ds.Tables.Count == 0) ds.Tables.Add(new DataTable());
                return ds.Tables[0].Rows.Count == 0 ? Result.NoDataFound : Result.Success;
            }
            catch (Exception ex)
            {
                return new Result(-1, ResultSeverity.Error, ex.Message + " SQL: " + sql);
            }
        }

        public Result ExecSQLNonSelect(string sql, IDictionary<string, object> parameters)
        {
            try
            {
                using (MySqlCommand cmd = Command(sql, parameters)) cmd.ExecuteNonQuery();
                return Result.Success;
            }
            catch (Exception ex)
            {
                return new Result(-1, ResultSeverity.Error, ex.Message + " SQL: " + sql);
            }
        }

        private MySqlCommand Command(string sql, IDictionary<string, object> parameters)
        {
            var cmd = new MySqlCommand(sql, m_oProvider.Connection, m_oProvider.Transaction);
            if (parameters != null)
                foreach (var p in parameters) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            return cmd;
        }
    }

    public class SchemaColumn
    {
        public string CommonID { get; internal set; }
        public string Name { get; internal set; }
        public string DataType { get; internal set; }
        public string FKey { get; internal set; }
        public string FKeyColName { get; internal set; }
        public bool IsId { get; internal set; }
        public bool IsInteger { get { return DataType == "int" || DataType == "bigint" || DataType == "smallint" || DataType == "tinyint" || DataType == "decimal"; } }
        public bool IsString { get { return DataType == "varchar" || DataType == "char" || DataType == "text"; } }
    }

    public class SchemaColumnCollection : IEnumerable<SchemaColumn>
    {
        private readonly List<SchemaColumn> m_aColumns = new List<SchemaColumn>();
        internal void Add(SchemaColumn c) { m_aColumns.Add(c); }

        public SchemaColumn GetByName(string name)
        {
            return m_aColumns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public SchemaColumn GetByCommonId(string commonId)
        {
            return m_aColumns.FirstOrDefault(c => string.Equals(c.CommonID, commonId, StringComparison.OrdinalIgnoreCase))
                ?? GetByName(commonId);
        }

        public IEnumerator<SchemaColumn> GetEnumerator() { return m_aColumns.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SchemaTable
    {
        public string ProductFamily { get; internal set; }
        public string CommonID { get; internal set; }
        public string Name { get; internal set; }
        public string Owner { get; internal set; }
        public string Moniker { get; internal set; }
        public string ClassName { get; internal set; }
        public string Filter { get; internal set; }
        public string KeyColumn { get; internal set; }
        public SchemaColumnCollection Columns { get; } = new SchemaColumnCollection();
        internal Dictionary<string, string> Aliases { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<SchemaColumn> IdColumns { get { return Columns.Where(c => c.IsId); } }

        /// <summary>The physical column of a CommonID: the table's entry, a shared entry, or the same name.</summary>
        public string ResolveColumn(string commonId)
        {
            return Aliases.TryGetValue(commonId, out string name) ? name : (Columns.GetByName(commonId)?.Name ?? commonId.ToUpperInvariant());
        }
    }

    /// <summary>The data dictionary, read from WELRIRIX.DD_TABLES and DD_COLUMNS and the server's catalogue.</summary>
    public class DataDictionary
    {
        private static readonly Dictionary<CDBProvider, DataDictionary> s_cache = new Dictionary<CDBProvider, DataDictionary>();
        private readonly List<SchemaTable> m_aTables = new List<SchemaTable>();

        public static DataDictionary Get(CDBProvider provider)
        {
            lock (s_cache)
            {
                if (!s_cache.TryGetValue(provider, out DataDictionary dd))
                    s_cache[provider] = dd = new DataDictionary(provider);
                return dd;
            }
        }

        /// <summary>Forgets what was read, after the scripts change the schema.</summary>
        public static void Reset() { lock (s_cache) s_cache.Clear(); }

        private DataDictionary(CDBProvider provider)
        {
            var engine = new DataEngine(provider);
            Check(engine.ExecSQL("SELECT * FROM WELRIRIX.DD_TABLES", out DataSet tables));
            Check(engine.ExecSQL("SELECT * FROM WELRIRIX.DD_COLUMNS", out DataSet aliases));
            Check(engine.ExecSQL("SELECT TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, DATA_TYPE, COLUMN_KEY FROM information_schema.COLUMNS ORDER BY ORDINAL_POSITION", out DataSet columns));
            foreach (DataRow row in tables.Tables[0].Rows)
            {
                var t = new SchemaTable
                {
                    ProductFamily = Str(row["PRODUCTFAMILY"]), CommonID = Str(row["COMMONID"]), Name = Str(row["NAME"]).ToUpperInvariant(),
                    Owner = Str(row["OWNER"]), Moniker = Str(row["MONIKER"]), ClassName = Str(row["CLASSNAME"]),
                    Filter = Str(row["FILTER"])
                };
                t.Owner = string.IsNullOrEmpty(t.Owner) ? t.ProductFamily.Replace('.', '_') : t.Owner;
                var entries = aliases.Tables[0].Rows.Cast<DataRow>()
                    .Where(a => Str(a["TABLECOMMONID"]) == "*" || (Same(a["PRODUCTFAMILY"], t.ProductFamily) && Same(a["TABLECOMMONID"], t.CommonID)))
                    .OrderBy(a => Str(a["TABLECOMMONID"]) == "*").ToList();
                foreach (DataRow c in columns.Tables[0].Rows.Cast<DataRow>().Where(c => Same(c["TABLE_SCHEMA"], t.Owner) && Same(c["TABLE_NAME"], t.Name)))
                {
                    string name = Str(c["COLUMN_NAME"]).ToUpperInvariant();
                    DataRow entry = entries.FirstOrDefault(a => Same(a["NAME"], name));
                    t.Columns.Add(new SchemaColumn
                    {
                        Name = name, CommonID = entry != null ? Str(entry["COMMONID"]) : name, DataType = Str(c["DATA_TYPE"]).ToLowerInvariant(),
                        IsId = entry != null && Str(entry["ISID"]) == "Y",
                        FKey = entry != null ? Str(entry["FKEY"]) : "", FKeyColName = entry != null ? Str(entry["FKEYCOLNAME"]) : ""
                    });
                    if (Str(c["COLUMN_KEY"]) == "PRI") t.KeyColumn = name;
                }
                foreach (DataRow a in entries)
                    if (t.Columns.GetByName(Str(a["NAME"])) != null && !t.Aliases.ContainsKey(Str(a["COMMONID"])))
                        t.Aliases[Str(a["COMMONID"])] = Str(a["NAME"]).ToUpperInvariant();
                m_aTables.Add(t);
            }
        }

        public SchemaTable GetByName(string name) { return m_aTables.FirstOrDefault(t => Same(t.Name, name)); }
        public SchemaTable GetByMoniker(string moniker) { return m_aTables.FirstOrDefault(t => Same(t.Moniker, moniker)); }
        public SchemaTable GetByClassName(string className) { return m_aTables.FirstOrDefault(t => Same(t.ClassName, className)); }

        /// <summary>A table by its product family and CommonID, or by physical name.</summary>
        public SchemaTable GetTable(string productFamily, string commonId)
        {
            return m_aTables.FirstOrDefault(t => Same(t.ProductFamily, productFamily) && Same(t.CommonID, commonId))
                ?? m_aTables.FirstOrDefault(t => Same(t.CommonID, commonId))
                ?? GetByName(commonId)
                ?? throw new Exception("No table " + productFamily + "." + commonId + " in the data dictionary.");
        }

        private static void Check(Result r) { if (!r.IsSuccess) throw new Exception(r.Description); }
        private static string Str(object o) { return o == null || o is DBNull ? "" : o.ToString(); }
        private static bool Same(object a, object b) { return string.Equals(Str(a), Str(b), StringComparison.OrdinalIgnoreCase); }
    }

    /// <summary>A foreign key between two tables, from the data dictionary.</summary>
    public class CRelation
    {
        public string FromProdFamAndTable { get; internal set; }
        public string ToProdFamAndTable { get; internal set; }
        public string FromKey { get; internal set; }
        public string ToKey { get; internal set; }
    }

    public class RelationPool : Hashtable { }

    public class SchemaLoader
    {
        private readonly CDBProvider m_oProvider;
        public SchemaLoader(CDBProvider provider) { m_oProvider = provider; }

        /// <summary>The foreign keys of a table: its column FromKey refers to ToKey of the table ToProdFamAndTable.</summary>
        public Result GetTablesRelationships(string productFamily, string commonId, ref RelationPool pool)
        {
            pool = pool ?? new RelationPool();
            DataDictionary dd = DataDictionary.Get(m_oProvider);
            SchemaTable table = dd.GetTable(productFamily, commonId);
            foreach (SchemaColumn c in table.Columns.Where(c => !string.IsNullOrEmpty(c.FKey)))
            {
                SchemaTable to = dd.GetByMoniker("Welririx." + c.FKey);
                if (to == null) continue;
                pool[table.Name + "." + c.Name] = new CRelation
                {
                    FromProdFamAndTable = table.ProductFamily + "." + table.Name, ToProdFamAndTable = to.ProductFamily + "." + to.Name,
                    FromKey = c.Name, ToKey = string.IsNullOrEmpty(c.FKeyColName) ? to.KeyColumn : c.FKeyColName
                };
            }
            return Result.Success;
        }
    }
}

namespace Welririx.Core.Data.Engine
{
    public interface IDataEngine
    {
        Result ExecSQL(string sql, out DataSet ds);
        Result ExecSQLNonSelect(string sql, IDictionary<string, object> parameters);
    }
}
