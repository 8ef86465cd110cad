using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Engine;
using Welririx.Core.Security;

namespace Welririx.GIS
{
    /// <summary>
    /// The QA/QC settings, from the single row of GIS.QAQCSETTINGS.
    /// </summary>
    public class StatusCodeFilters
    {
        /// <summary>
        /// Only inventory rows with one of these status codes are checked; empty means all.
        /// </summary>
        public string[] FilteredStatusCodes { get; private set; } = new string[0];

        /// <summary>
        /// Whether expired inventory rows are checked too.
        /// </summary>
        public bool ShowExpired { get; private set; }

        /// <summary>
        /// Bit mask of what a new roadway version copies.
        /// </summary>
        public long RoadwayVersioningOptions { get; private set; }

        /// <summary>
        /// Reads the settings row. Without one the defaults stay: no filter, no expired rows.
        /// </summary>
        public Result Load()
        {
            Result result = Result.Success;
            try
            {
                CDBProvider provider;
                IDataEngine engine = null;
                DataSet ds = null;
                result += ServerApplication.GetProvider(UserSecurityService.CurrentUser.ProviderName, out provider);
                if (result.IsSuccess)
                    result += Welririx.Core.Data.DataFactory.GetInstance().GetEngine(provider, out engine);
                if (result.IsSuccess)
                    result += engine.ExecSQL("SELECT * FROM GIS.QAQCSETTINGS", out ds);
                if (result.IsSuccess && !result.IsNoDataFound && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    DataRow row = ds.Tables[0].Rows[0];
                    FilteredStatusCodes = Convert.ToString(row["FILTEREDSTATUSCODES"])
                        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    ShowExpired = Convert.ToString(row["SHOWEXPIRED"]) == "Y";
                    RoadwayVersioningOptions = row["RWVERSIONINGOPTIONS"] is DBNull ? 0 : Convert.ToInt64(row["RWVERSIONINGOPTIONS"]);
                }
            }
            catch (Exception ex)
            {
                result += new Result(1031, ResultSeverity.Error, "Exception in StatusCodeFilters.Load. " + ex.Message);
            }
            return result;
        }
    }
}
