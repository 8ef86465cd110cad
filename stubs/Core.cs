// Stand-in for the Welririx platform: results, settings, server-application services and
// utilities, just as far as the QAQC module calls them. Runs on MariaDB (see Data.cs).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Welririx.AssetManagement;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core
{
    public enum ResultSeverity { Success = 0, Info = 1, Warning = 2, Error = 3, ERROR = 3, Fatal = 4 }

    /// <summary>Outcome of a platform call. Results add up: the worse severity wins.</summary>
    public class Result
    {
        public long Code { get; private set; }
        public ResultSeverity Severity { get; private set; }
        public bool IsNoDataFound { get; private set; }
        public string Description { get; private set; } = "";

        public Result() { }
        public Result(long code, string msg) : this(code, ResultSeverity.Error, msg) { }
        public Result(long code, ResultSeverity sev, string msg) { Code = code; Severity = sev; Description = msg ?? ""; }
        public Result(long code, ResultSeverity sev, Exception ex) : this(code, sev, ex.Message) { }
        public Result(long code, ResultSeverity sev, string msg, Exception ex) : this(code, sev, msg + " " + ex.Message) { }

        public static Result Success { get { return new Result(); } }
        public static Result NoDataFound { get { return new Result { IsNoDataFound = true }; } }

        public bool IsSuccess { get { return Severity < ResultSeverity.Error; } }
        public bool HasFailed { get { return !IsSuccess; } }

        public static Result operator +(Result a, Result b)
        {
            if (a == null) return b;
            if (b == null) return a;
            Result r = new Result();
            Result worse = b.Severity > a.Severity ? b : a;
            r.Code = worse.Code;
            r.Severity = worse.Severity;
            r.IsNoDataFound = a.IsNoDataFound || b.IsNoDataFound;
            r.Description = string.Join(" ", new[] { a.Description, b.Description }.Where(d => !string.IsNullOrEmpty(d)));
            return r;
        }

        public static bool operator ==(Result a, Result b)
        {
            if (a is null || b is null) return a is null && b is null;
            return a.Code == b.Code && a.Severity == b.Severity && a.IsNoDataFound == b.IsNoDataFound;
        }
        public static bool operator !=(Result a, Result b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Result r && this == r; }
        public override int GetHashCode() { return HashCode.Combine(Code, Severity, IsNoDataFound); }
        public override string ToString() { return Severity + (Code != 0 ? " " + Code : "") + (Description.Length > 0 ? ": " + Description : ""); }
    }

    public class GisConfig { public bool SuppressWorkflowInGISServices { get; set; } }
    public class PlatformConfig { public GisConfig Gis { get; } = new GisConfig(); }

    /// <summary>System settings, taken from the environment: WELRIRIX_CULTURE (en-US by default).</summary>
    public class SystemConfiguration
    {
        public CultureInfo Culture { get; set; } = new CultureInfo(Environment.GetEnvironmentVariable("WELRIRIX_CULTURE") ?? "en-US");
        public PlatformConfig Config { get; } = new PlatformConfig();
    }

    public static class ServerApplication
    {
        private static readonly Dictionary<string, CDBProvider> s_providers = new Dictionary<string, CDBProvider>();

        public static SystemConfiguration SysConfig { get; set; } = new SystemConfiguration();

        /// <summary>Where LogEntry writes; WELRIRIX_LOG names a file, otherwise standard error.</summary>
        public static void LogEntry(string message)
        {
            string line = DateTime.Now.ToString("s") + " " + message;
            string file = Environment.GetEnvironmentVariable("WELRIRIX_LOG");
            if (string.IsNullOrEmpty(file)) Console.Error.WriteLine(line);
            else File.AppendAllText(file, line + Environment.NewLine);
        }

        public static Result GetProvider(string providerName, out CDBProvider provider)
        {
            lock (s_providers)
            {
                if (!s_providers.TryGetValue(providerName ?? "", out provider))
                {
                    provider = new CDBProvider(providerName);
                    s_providers[providerName ?? ""] = provider;
                }
            }
            return Result.Success;
        }

        /// <summary>Creates the component registered under the moniker, bound to its table.</summary>
        public static IComponent NewComponent(string moniker, IAccessUser user)
        {
            return NewComponent(moniker, null, user);
        }

        public static IComponent NewComponent(string moniker, object context, IAccessUser user)
        {
            user = user ?? Security.UserSecurityService.CurrentUser;
            GetProvider(user.ProviderName, out CDBProvider provider);
            SchemaTable table = DataDictionary.Get(provider).GetByMoniker(moniker);
            Type type = FindType(t => t.FullName == (table?.ClassName ?? moniker));
            if (type == null) throw new Exception("No component is registered under the moniker " + moniker + ".");
            IComponent comp = (IComponent)Activator.CreateInstance(type);
            if (comp is Component c) c.Bind(table, user);
            return comp;
        }

        public static T NewComponent<T>()
        {
            Type type = FindType(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
            IAccessUser user = Security.UserSecurityService.CurrentUser;
            GetProvider(user.ProviderName, out CDBProvider provider);
            SchemaTable table = DataDictionary.Get(provider).GetByClassName(type.FullName);
            object comp = Activator.CreateInstance(type);
            if (comp is Component c) c.Bind(table, user);
            return (T)comp;
        }

        private static Type FindType(Func<Type, bool> match)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                Type found = types.FirstOrDefault(match);
                if (found != null) return found;
            }
            return null;
        }

        public static Result GenerateSQL(CDBProvider provider, DBOperativeCollection select, DBOperativeCollection where, out string sql)
        {
            return new SqlGenerator(provider).Generate(select, where, null, out sql);
        }

        public static Result ConvertOperative(CDBProvider provider, DBOperativeCollection select, string productFamily, string commonId, out string tblName)
        {
            return new SqlGenerator(provider).ConvertOperative(productFamily, commonId, out tblName);
        }
    }

    public static class Utilities
    {
        public static SchemaTable GetTable(string tableName, string cultureName, IAccessUser user)
        {
            ServerApplication.GetProvider(user.ProviderName, out CDBProvider provider);
            return DataDictionary.Get(provider).GetByName(tableName);
        }

        /// <summary>An empty component of the asset type's table, from the asset-type table.</summary>
        public static IComponent BuildEmptyInventory(int compType, IAccessUser user, string cultureName)
        {
            AssetTypeInfo info = AssetTypeInfo.Load(user, compType);
            IComponent comp = ServerApplication.NewComponent(info.Moniker, user);
            if (comp is BaseAsset asset && asset.IsAgencyDefined) asset.SetDataValue("COMPTYPE", compType);
            return comp;
        }

        public static int GetClassFromGenericCompType(int compType)
        {
            return AssetTypeInfo.Load(Security.UserSecurityService.CurrentUser, compType).AssetClass;
        }

        public static bool IsEmptyValue(object value)
        {
            return value == null || value is DBNull || (value is string s && s.Trim().Length == 0);
        }
    }

    public static class Converter
    {
        public static int CastToInt(object value)
        {
            return Utilities.IsEmptyValue(value) ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace Welririx.Core.Diagnostics
{
    public static class InfoMessage
    {
        public const long msgUnexpectedError = 1000;
    }
}

namespace GIS_QAQC
{
    /// <summary>Field type codes, as GetColumnType reads them.</summary>
    public enum DataColumnType { Integer = 3, Double = 5, Date = 7, String = 8 }
}
