using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.GIS
{
    /// <summary>
    /// The per-type layer lock of QA/QC.
    /// </summary>
    public interface IMIRRUNTIME
    {
        Result CheckStatus(int welririxObjtype, out bool busy);
        Result SetStatus(int welririxObjtype, bool busy);
    }

    /// <summary>
    /// The layer lock, one row of GIS.MIRRUNTIME per type: BUSY is 'Y' while a run holds it.
    /// COMPTYPE is the row's ID column.
    /// </summary>
    public class MIRRUNTIME : Component, IMIRRUNTIME
    {
        /// <summary>
        /// Busy when the type's row exists and its BUSY is 'Y'.
        /// </summary>
        public Result CheckStatus(int welririxObjtype, out bool busy)
        {
            busy = false;
            try
            {
                SetDataValue("COMPTYPE", welririxObjtype);
                Result result = LoadByID();
                // A load that finds nothing may leave an earlier row's values behind.
                busy = result.IsSuccess && !result.IsNoDataFound && Convert.ToString(GetDataValue("BUSY")) == "Y";
                return result;
            }
            catch (Exception ex)
            {
                return new Result(1030, ResultSeverity.Error, "Exception in MIRRUNTIME.CheckStatus. " + ex.Message);
            }
        }

        /// <summary>
        /// Updates the type's row, or adds it when there is none.
        /// </summary>
        public Result SetStatus(int welririxObjtype, bool busy)
        {
            try
            {
                SetDataValue("COMPTYPE", welririxObjtype);
                Result result = LoadByID();
                if (!result.IsSuccess)
                    return result;
                bool found = !result.IsNoDataFound;
                // Set again: Add draws a new key but keeps the values set here.
                SetDataValue("COMPTYPE", welririxObjtype);
                SetDataValue("BUSY", busy ? "Y" : "N");
                SetDataValue("MODDTTM", DateTime.Now);
                return found ? Update() : Add();
            }
            catch (Exception ex)
            {
                return new Result(1030, ResultSeverity.Error, "Exception in MIRRUNTIME.SetStatus. " + ex.Message);
            }
        }
    }
}
