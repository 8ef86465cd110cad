// Stand-in for the Welririx platform's SQL generator. It writes
//   SELECT <list> FROM <Owner>.<TABLE> <TABLE>[ INNER JOIN <Owner>.<T2> <T2> ON (1=1)]...[ WHERE <conditions>]
// from operatives named by CommonID; the QAQC module cuts this text at FROM, INNER and WHERE. The
// WHERE starts with the join conditions and the dictionary's FILTER of each table used.
// It is the one place where values are written into SQL text, as escaped literals.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Welririx.Core.Data
{
    public enum ComparisonOperator
    {
        EQUALTO, EqualTo = EQUALTO, EqualsTo = EQUALTO, REEqualTo = EQUALTO, EQUALTO_FIELD = EQUALTO, EQUALTO_KEY = EQUALTO,
        DIFFERENT_FROM_FIELD, DIFFERENT_FROM_KEY = DIFFERENT_FROM_FIELD, NotEqual = DIFFERENT_FROM_FIELD, RENotEqualTo = DIFFERENT_FROM_FIELD,
        Is, REIs = Is, EqualSimilarTo = Is,
        IsNot, REIsNot = IsNot,
        IS_NULL, GT, GT_EQ, IN
    }

    public enum Concatinator { NONE, AND, And = AND }

    public enum IDOperativeSubType { None, GetCommonID, Column }

    public abstract class DBOperative { }

    public class DBOperativeCollection : List<DBOperative> { }

    public class ProductFamilyAndTable
    {
        public string sProductFamily;
        public string sTable;
    }

    /// <summary>A column, a table's columns, or a comparison, named by product family and CommonID.</summary>
    public class IDOperativeByCommonID : DBOperative
    {
        public IDOperativeByCommonID(string productFamily, string commonId) : this(productFamily, commonId, IDOperativeSubType.None) { }

        public IDOperativeByCommonID(string productFamily, string commonId, IDOperativeSubType subType)
        {
            ProductFamily = productFamily;
            CommonID = commonId;
            SubType = subType;
            ProductFamilyAndTableArray.Add(new ProductFamilyAndTable { sProductFamily = productFamily, sTable = commonId.Split('.')[0] });
        }

        public IDOperativeByCommonID(string productFamily, string commonId, ComparisonOperator op) : this(productFamily, commonId)
        {
            Operator = op;
        }

        public IDOperativeByCommonID(string productFamily, string commonId, ComparisonOperator op, object value) : this(productFamily, commonId, op)
        {
            Value = value;
        }

        public IDOperativeByCommonID(string productFamily, string commonId, ComparisonOperator op, string productFamily2, string commonId2)
            : this(productFamily, commonId, op)
        {
            ProductFamily2 = productFamily2;
            CommonID2 = commonId2;
        }

        public string ProductFamily { get; }
        public string CommonID { get; }
        public IDOperativeSubType SubType { get; }
        public ComparisonOperator? Operator { get; }
        public object Value { get; }
        public string ProductFamily2 { get; }
        public string CommonID2 { get; }
        public List<ProductFamilyAndTable> ProductFamilyAndTableArray { get; } = new List<ProductFamilyAndTable>();
        public List<string> CommonIDColumns { get; } = new List<string>();
    }

    /// <summary>A parenthesised group: AND between its items when inner is AND, OR when NONE.</summary>
    public class IDOpNestCollection : DBOperative
    {
        public IDOpNestCollection(DBOperativeCollection collection, Concatinator outer, Concatinator inner)
        {
            Collection = collection;
            Outer = outer;
            Inner = inner;
        }

        public DBOperativeCollection Collection { get; set; }
        public Concatinator Outer { get; }
        public Concatinator Inner { get; }
    }

    /// <summary>SQL text written as it is; it brings its own AND or OR.</summary>
    public class IDOpFreeForm : DBOperative
    {
        public IDOpFreeForm(string text) { Text = text; }
        public string Text { get; }
    }

    public class DataSource
    {
        private CDBProvider m_oProvider;

        public Result Init(object context, CDBProvider provider)
        {
            m_oProvider = provider;
            return Result.Success;
        }

        public Result GenerateSQL(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderBy, out string sql)
        {
            return new SqlGenerator(m_oProvider).Generate(select, where, orderBy, out sql);
        }
    }

    internal class SqlGenerator
    {
        private readonly DataDictionary m_oDictionary;
        private readonly List<SchemaTable> m_aTables = new List<SchemaTable>();
        private readonly List<string> m_aJoins = new List<string>();

        public SqlGenerator(CDBProvider provider) { m_oDictionary = DataDictionary.Get(provider); }

        public Result Generate(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderBy, out string sql)
        {
            sql = null;
            try
            {
                var columns = new List<string>();
                foreach (IDOperativeByCommonID op in (select ?? new DBOperativeCollection()).OfType<IDOperativeByCommonID>())
                    columns.AddRange(SelectList(op));
                string conditions = Conditions(where, " AND ");
                var order = (orderBy ?? new DBOperativeCollection()).OfType<IDOperativeByCommonID>().SelectMany(SelectList).ToList();
                m_aJoins.AddRange(m_aTables.Select(t => t.Filter).Where(f => f.Length > 0).Distinct());
                if (m_aJoins.Count > 0)
                    conditions = string.Join(" AND ", m_aJoins) + (conditions.Length > 0 ? " AND " + conditions : "");

                var sb = new StringBuilder("SELECT ").Append(columns.Count > 0 ? string.Join(", ", columns) : "*");
                sb.Append(" FROM ").Append(From(m_aTables[0]));
                foreach (SchemaTable t in m_aTables.Skip(1)) sb.Append(" INNER JOIN ").Append(From(t)).Append(" ON (1=1)");
                if (conditions.Length > 0) sb.Append(" WHERE ").Append(conditions);
                if (order.Count > 0) sb.Append(" ORDER BY ").Append(string.Join(", ", order));
                sql = sb.ToString();
                return Result.Success;
            }
            catch (Exception ex)
            {
                return new Result(-1, ResultSeverity.Error, "Unable to generate SQL. " + ex.Message);
            }
        }

        /// <summary>The alias of a table CommonID, or TABLE.COLUMN for Table.Column.</summary>
        public Result ConvertOperative(string productFamily, string commonId, out string name)
        {
            name = null;
            try
            {
                name = commonId.Contains('.') ? Column(productFamily, commonId) : Table(productFamily, commonId).Name;
                return Result.Success;
            }
            catch (Exception ex)
            {
                return new Result(-1, ResultSeverity.Error, ex.Message);
            }
        }

        private static string From(SchemaTable t) { return t.Owner + "." + t.Name + " " + t.Name; }

        private SchemaTable Table(string productFamily, string commonId)
        {
            SchemaTable t = m_oDictionary.GetTable(productFamily, commonId);
            Use(t);
            return t;
        }

        /// <summary>Adds a table to FROM once by its physical name, which is also its alias.</summary>
        private void Use(SchemaTable t)
        {
            if (!m_aTables.Any(x => x.Owner == t.Owner && x.Name == t.Name)) m_aTables.Add(t);
        }

        /// <summary>TABLE.COLUMN for T.C; for T.FkCol.C, column C of the table T.FkCol refers to, joined in.</summary>
        private string Column(string productFamily, string name)
        {
            string[] parts = name.Split('.');
            SchemaTable t = Table(productFamily, parts[0]);
            string column = t.ResolveColumn(parts[1]);
            if (parts.Length == 2) return t.Name + "." + column;

            SchemaColumn fk = t.Columns.GetByName(column);
            SchemaTable to = fk == null || string.IsNullOrEmpty(fk.FKey) ? null : m_oDictionary.GetByMoniker("Welririx." + fk.FKey);
            if (to == null) throw new Exception(name + " names no foreign key.");
            Use(to);
            string join = t.Name + "." + column + " = " + to.Name + "." + (string.IsNullOrEmpty(fk.FKeyColName) ? to.KeyColumn : fk.FKeyColName);
            if (!m_aJoins.Contains(join)) m_aJoins.Add(join);
            return to.Name + "." + to.ResolveColumn(parts[2]);
        }

        private IEnumerable<string> SelectList(IDOperativeByCommonID op)
        {
            if (op.CommonID.Contains('.')) return new[] { Column(op.ProductFamily, op.CommonID) };
            SchemaTable t = Table(op.ProductFamily, op.CommonID);
            if (op.SubType == IDOperativeSubType.GetCommonID && op.CommonIDColumns.Count > 0)
                return op.CommonIDColumns.Select(c => Column(op.ProductFamily, c)).ToList();
            return new[] { t.Name + ".*" };
        }

        private string Conditions(DBOperativeCollection items, string connector)
        {
            var sb = new StringBuilder();
            foreach (DBOperative item in items ?? new DBOperativeCollection())
            {
                if (item is IDOpFreeForm free)
                {
                    sb.Append(' ').Append(free.Text.Trim()).Append(' ');
                    continue;
                }
                string text = item is IDOpNestCollection nest ? Nest(nest) : Comparison((IDOperativeByCommonID)item);
                if (text.Length == 0) continue;
                if (sb.ToString().Trim().Length > 0) sb.Append(connector);
                sb.Append(text);
            }
            return sb.ToString().Trim();
        }

        private string Nest(IDOpNestCollection nest)
        {
            string inner = Conditions(nest.Collection, nest.Inner == Concatinator.AND ? " AND " : " OR ");
            return inner.Length == 0 ? "" : "(" + inner + ")";
        }

        private string Comparison(IDOperativeByCommonID op)
        {
            string left = Column(op.ProductFamily, op.CommonID);
            string right = op.CommonID2 != null ? Column(op.ProductFamily2, op.CommonID2) : Literal(op.Value);
            switch (op.Operator)
            {
                case ComparisonOperator.EQUALTO: return left + " = " + right;
                case ComparisonOperator.DIFFERENT_FROM_FIELD: return left + " <> " + right;
                case ComparisonOperator.Is: return left + " <=> " + right;
                case ComparisonOperator.IsNot: return "NOT (" + left + " <=> " + right + ")";
                case ComparisonOperator.IS_NULL: return left + " IS NULL";
                case ComparisonOperator.GT: return left + " > " + right;
                case ComparisonOperator.GT_EQ: return left + " >= " + right;
                case ComparisonOperator.IN:
                    return left + " IN (" + string.Join(", ", ((IEnumerable)op.Value).Cast<object>().Select(Literal)) + ")";
                default: throw new Exception("No comparison in the operative " + op.CommonID + ".");
            }
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case "SYSDATE":
                case "GETDATE()": return "SYSDATE";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case DateTime d: return "to_date('" + d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "', 'dd/MM/yyyy')";
                case bool b: return b ? "1" : "0";
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
