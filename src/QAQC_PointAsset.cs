/*
 * Defines the QA comparison for point assets between the Mir table, which supplies UnitID1 and
 * UnitType, and the Welririx table, which supplies the unit ID and component key. Each Constraint
 * override appends ID, key or unit type conditions and then calls QAQC_Base. QAQC_LineAssetBase
 * and its subclasses stack their own conditions on top by calling down to these. The two Select
 * methods build fresh condition collections and add the Welririx type condition that the per-check
 * overrides leave out. ServerApplication.GenerateSQL then turns these collections into SQL for the
 * Mir component's provider.
 */
using System;
using System.Data;
using Welririx;
using Welririx.Diagnostics;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.Core.UI;

namespace Welririx.GIS
{
    /// <summary>
    /// Summary description for QAQC_PointAsset.
    /// </summary>
    public class QAQC_PointAsset : QAQC_Base
    {
        /// <summary>
        /// Mir unit type column, selected in GISSelectItemInit next to UnitID1.
        /// </summary>
        private const string m_sMirUnitType = "UnitType";

        #region Constructor
        #endregion

        #region Constraint Overrides
        public override Result SelectItemInit()
        {
            Result theResult = Result.Success;
            string sColName = string.Format("{0}.{1}", CommonID, m_sUnitID);
            this.Columns.Add(sColName);
            sColName = string.Format("{0}.{1}", CommonID, m_sCompKey);
            this.Columns.Add(sColName);

            theResult = base.SelectItemInit();
            return theResult;
        }

        public override Result GISSelectItemInit()
        {
            Result theResult = Result.Success;
            string sColName = string.Format("{0}.{1}", MirCommonID, m_sMirUnitID1);
            this.Columns.Add(sColName);
            sColName = string.Format("{0}.{1}", MirCommonID, m_sMirUnitType);
            this.Columns.Add(sColName);
            theResult = base.GISSelectItemInit();
            return theResult;
        }

        /// <summary>
        /// The valid-key filter is also pulled in by MirGISOrphansWhereItemInit and
        /// SelectMirTblByTheSameKey through this virtual method.
        /// </summary>
        public override Result WhereItemInit(DBOperativeCollection oWhere)
        {
            WhereValidKey(oWhere);
            return base.WhereItemInit(oWhere);
        }

        /// <summary>
        /// ID and unit type mismatches go to oNtCol; oWhere is passed through to the base without
        /// additions here.
        /// </summary>
        public override Result MirBadDataWhereItemInit(DBOperativeCollection oWhere, DBOperativeCollection oNtCol)
        {
            WhereDiffID(oNtCol);
            WhereDiffUnittype(oNtCol);
            return base.MirBadDataWhereItemInit(oWhere, oNtCol);
        }

        public override Result MirExtendedFieldsWhereItemInit(DBOperativeCollection oWhere)
        {
            WhereSameKey(oWhere);
            WhereSameID(oWhere);
            WhereSameUnittype(oWhere);
            return base.MirExtendedFieldsWhereItemInit(oWhere);
        }

        /// <summary>
        /// A different key with the same ID is what makes a row a changed-key case.
        /// </summary>
        public override Result MirChangedKeyWhereItemInit(DBOperativeCollection oWhere)
        {
            WhereDiffKey(oWhere);
            WhereSameID(oWhere);
            return base.MirChangedKeyWhereItemInit(oWhere);
        }

        public override Result MirGISOrphansWhereItemInit(DBOperativeCollection oWhere)
        {
            // Update SQL statement
            WhereSameID(oWhere);

            // Adding additional filtering to ensure we only consider points that 
            // have been added by GIS.  This ensures each row gets processed only once.
            WhereItemInit(oWhere);

            return base.MirGISOrphansWhereItemInit(oWhere);
        }

        public override Result WelririxOrphansWhereItemInit(DBOperativeCollection oWhere)
        {
            Result theResult = Result.Success;
            // Update SQL statement
            WhereSameID(oWhere);
            return base.WelririxOrphansWhereItemInit(oWhere);
        }
        #endregion // Constraint Overrides

        #region Methods

        /// <summary>
        /// Calls the virtual MirGISOrphansWhereItemInit, so a subclass's extra ID2, component and
        /// parallel line conditions are included as well.
        /// </summary>
        protected override Result SelectMirTblByTheSameID(IComponent oMirComp, DBOperativeCollection oSelect, out String sSQL)
        {
            Result result = Result.Success;
            sSQL = null;

            // Build the WHERE collection
            DBOperativeCollection oWhere = new DBOperativeCollection();
            MirGISOrphansWhereItemInit(oWhere);

            WhereWelririxType(oWhere);

            result = ServerApplication.GenerateSQL(oMirComp.GetProvider(), oSelect, oWhere, out sSQL);

            return result;
        }

        /// <summary>
        /// WhereItemInit is virtual, so a subclass's override of it applies to this lookup too.
        /// </summary>
        protected override Result SelectMirTblByTheSameKey(IComponent oMirComp, DBOperativeCollection oSelect, out String sSQL)
        {
            Result result = Result.Success;
            sSQL = null;

            // Build the WHERE collection
            DBOperativeCollection oWhere = new DBOperativeCollection();
            WhereItemInit(oWhere);
            WhereSameKey(oWhere);
            WhereWelririxType(oWhere);

            result = ServerApplication.GenerateSQL(oMirComp.GetProvider(), oSelect, oWhere, out sSQL);

            return result;
        }
        #endregion // Methods
    }
}
