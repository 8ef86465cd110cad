// Stand-in for the Welririx platform's business components: one generic component over a
// data-dictionary table, on its provider's connection and open transaction.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core.AccessControl;
using Welririx.Core.Comparison;
using Welririx.Core.Data;

namespace Welririx.Core.Comparison
{
    public class ComparisonResult
    {
        public string Name { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
    }
}

namespace Welririx.Core.Business
{
    [Flags]
    public enum ComponentBatchFlags { None = 0, NoWorkflowRules = 1 }

    public enum AssetClass { Cardinal = 1, Linear = 2, Ordinal = 3 }

    public enum BusinessType { Pnt = 5000, Addr = 5001, Prop = 5002 }

    public interface IComponentCode
    {
        string Code { get; set; }
    }

    public interface IComponent
    {
        IAccessUser UserInfo { get; }
        string TableName { get; }
        ComponentBatchFlags BatchFlags { get; set; }
        int PrimaryKey { get; set; }
        CDBProvider GetProvider();
        SchemaTable GetTheSchemaTable();
        object GetDataValue(string column);
        void SetDataValue(string column, object value);
        object GetProperty(string commonId);
        Result SetProperty(string commonId, object value);
        Result LoadByKey();
        Result LoadByID();
        Result Add();
        Result Update();
        Result CopyFrom(IComponent source, bool copyKey, bool copyAll);
        IEnumerable<ComparisonResult> Compare(IComponent other);
        Result BeginTransaction(string name);
        Result CommitTransaction(string name);
        Result RollBackTransaction(string name);
    }

    /// <summary>A row of a data-dictionary table: values by physical column, properties by CommonID.</summary>
    public class Component : IComponent
    {
        protected SchemaTable m_oTable;
        protected readonly Dictionary<string, object> m_oValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public IAccessUser UserInfo { get; private set; }
        public ComponentBatchFlags BatchFlags { get; set; }
        public string TableName { get { return m_oTable.Name; } }

        public virtual void Bind(SchemaTable table, IAccessUser user)
        {
            m_oTable = table;
            UserInfo = user;
        }

        public CDBProvider GetProvider() { return UserInfo.GetProvider(); }
        public SchemaTable GetTheSchemaTable() { return m_oTable; }

        public int PrimaryKey
        {
            get { return Convert.ToInt32(GetDataValue(m_oTable.KeyColumn) ?? 0); }
            set { SetDataValue(m_oTable.KeyColumn, value); }
        }

        public int Version { get { return Convert.ToInt32(GetDataValue("VERSION") ?? 1); } }
        public bool IsCurrent { get { return Convert.ToString(GetDataValue("ISCURRENT")) == "Y"; } }

        public object GetDataValue(string column)
        {
            return m_oValues.TryGetValue(column, out object v) && !(v is DBNull) ? v : null;
        }

        public void SetDataValue(string column, object value) { m_oValues[column] = value; }

        public virtual object GetProperty(string commonId) { return GetDataValue(m_oTable.ResolveColumn(commonId)); }

        public virtual Result SetProperty(string commonId, object value)
        {
            SetDataValue(m_oTable.ResolveColumn(commonId), value is IComponentCode code ? code.Code : value);
            return Result.Success;
        }

        public Result LoadByKey()
        {
            return Load(m_oTable.KeyColumn + " = @p0", new object[] { PrimaryKey });
        }

        /// <summary>By the ID columns, and only the current version where the table has ISCURRENT.</summary>
        public Result LoadByID()
        {
            List<SchemaColumn> ids = m_oTable.IdColumns.ToList();
            string where = string.Join(" AND ", ids.Select((c, i) => c.Name + " <=> @p" + i));
            if (m_oTable.Columns.GetByName("ISCURRENT") != null) where += " AND ISCURRENT = 'Y'";
            return Load(where, ids.Select(c => GetDataValue(c.Name)).ToArray());
        }

        private Result Load(string where, object[] values)
        {
            Result r = Engine().ExecSQL("SELECT * FROM " + Qualified + " WHERE " + where, Parameters(values), out DataSet ds);
            if (r.IsSuccess && !r.IsNoDataFound)
                foreach (DataColumn c in ds.Tables[0].Columns) m_oValues[c.ColumnName] = ds.Tables[0].Rows[0][c];
            return r;
        }

        /// <summary>Draws a new key from the table's ZEQ_ sequence and inserts the row.</summary>
        public virtual Result Add()
        {
            Result r = Engine().ExecSQL("SELECT NEXTVAL(" + m_oTable.Owner + ".ZEQ_" + m_oTable.Name + ")", out DataSet ds);
            if (!r.IsSuccess) return r;
            PrimaryKey = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            return Insert();
        }

        /// <summary>Inserts the row under the key it holds.</summary>
        internal Result Insert()
        {
            List<SchemaColumn> cols = StoredColumns().ToList();
            string sql = "INSERT INTO " + Qualified + " (" + string.Join(", ", cols.Select(c => c.Name)) + ") VALUES ("
                + string.Join(", ", cols.Select((c, i) => "@p" + i)) + ")";
            return Engine().ExecSQLNonSelect(AsOracle + sql, Parameters(cols.Select(c => Stored(GetDataValue(c.Name))).ToArray()));
        }

        /// <summary>Updates the row of the key; there must be one.</summary>
        public virtual Result Update()
        {
            Result r = Engine().ExecSQL("SELECT 1 FROM " + Qualified + " WHERE " + m_oTable.KeyColumn + " = @p0", Parameters(new object[] { PrimaryKey }), out DataSet ds);
            if (r.IsNoDataFound) return new Result(-1, ResultSeverity.Error, "No " + TableName + " row has the key " + PrimaryKey + ".");
            List<SchemaColumn> cols = StoredColumns().Where(c => c.Name != m_oTable.KeyColumn).ToList();
            string sql = "UPDATE " + Qualified + " SET " + string.Join(", ", cols.Select((c, i) => c.Name + " = @p" + i))
                + " WHERE " + m_oTable.KeyColumn + " = @p" + cols.Count;
            var values = cols.Select(c => Stored(GetDataValue(c.Name))).Append(PrimaryKey).ToArray();
            return r.IsSuccess ? Engine().ExecSQLNonSelect(AsOracle + sql, Parameters(values)) : r;
        }

        /// <summary>
        /// Writes are checked as Oracle checks them: a value that does not fit its column is an
        /// error, and an empty string is NULL.
        /// </summary>
        private const string AsOracle = "SET STATEMENT sql_mode = 'ORACLE,STRICT_ALL_TABLES' FOR ";
        private static object Stored(object value) { return value is string s && s.Length == 0 ? null : value; }

        public Result CopyFrom(IComponent source, bool copyKey, bool copyAll)
        {
            foreach (SchemaColumn c in m_oTable.Columns)
                if (copyKey || c.Name != m_oTable.KeyColumn || copyAll)
                    SetDataValue(c.Name, source.GetDataValue(c.Name));
            return Result.Success;
        }

        public IEnumerable<ComparisonResult> Compare(IComponent other)
        {
            return m_oTable.Columns
                .Where(c => !Equals(Convert.ToString(GetDataValue(c.Name)), Convert.ToString(other.GetDataValue(c.Name))))
                .Select(c => new ComparisonResult { Name = c.CommonID, OldValue = other.GetDataValue(c.Name), NewValue = GetDataValue(c.Name) })
                .ToList();
        }

        /// <summary>
        /// Copies the current row under a new key with VERSION + 1; the old row gets ISCURRENT 'N' and
        /// an expire date.
        /// </summary>
        protected Result CreateNewVersion<T>(out T newVersion) where T : class
        {
            var copy = (Component)Activator.CreateInstance(GetType());
            copy.Bind(m_oTable, UserInfo);
            copy.CopyFrom(this, false, false);
            copy.SetDataValue("VERSION", Version + 1);
            copy.SetDataValue("ISCURRENT", "Y");
            copy.SetDataValue("EXPDATE", null);
            newVersion = copy as T;
            SetDataValue("ISCURRENT", "N");
            SetDataValue("EXPDATE", DateTime.Now);
            Result r = Update();
            return r.IsSuccess ? r + copy.Add() : r;
        }

        public Result BeginTransaction(string name) { return GetProvider().BeginTransaction(name); }
        public Result CommitTransaction(string name) { return GetProvider().Commit(name); }
        public Result RollBackTransaction(string name) { return GetProvider().Rollback(name); }

        private string Qualified { get { return m_oTable.Owner + "." + m_oTable.Name; } }

        private IEnumerable<SchemaColumn> StoredColumns() { return m_oTable.Columns.Where(c => m_oValues.ContainsKey(c.Name)); }

        private DataEngine Engine() { return new DataEngine(GetProvider()); }

        private static Dictionary<string, object> Parameters(object[] values)
        {
            return values.Select((v, i) => new { v, i }).ToDictionary(x => "@p" + x.i, x => x.v);
        }
    }
}
