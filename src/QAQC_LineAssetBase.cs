/*
 * Serves as the base for line-type assets and extends the point-asset QA checks with the second
 * unit ID. Each override adds the Welririx or Mir second-ID column, or a matching or mismatching
 * ID2 condition, and then calls QAQC_PointAsset. QAQC_PointAsset then adds the first ID, key and
 * unit type conditions. The extended-field and bad-data checks also compare unit type at this
 * level.
 */
using Welririx;
using Welririx.Diagnostics;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Vendor;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.Core.UI;

namespace Welririx.GIS
{
	/// <summary>
	/// Summary description for QAQC_LineAssetBase.
	/// </summary>
	public class QAQC_LineAssetBase : QAQC_PointAsset
	{
		public override Result SelectItemInit()
		{
			string sColName = string.Format("{0}.{1}", CommonID, m_sUnitID2);
			this.Columns.Add(sColName);
			return base.SelectItemInit();
		}

		public override Result GISSelectItemInit()
		{
			string sColName = string.Format("{0}.{1}", MirCommonID, m_sMirUnitID2);
			this.Columns.Add(sColName);
			return base.GISSelectItemInit();
		}
		/// <summary>
		/// Adds nothing of its own; the valid-key filter comes from QAQC_PointAsset.
		/// </summary>
		public override Result WhereItemInit(DBOperativeCollection oWhere)
		{
			return base.WhereItemInit(oWhere);
		}

		public override Result MirExtendedFieldsWhereItemInit(DBOperativeCollection oWhere)
		{
			WhereSameID2(oWhere);
			WhereSameUnittype(oWhere);
			return base.MirExtendedFieldsWhereItemInit(oWhere);
		}
        
		/// <summary>
		/// ID2 and unit type mismatches go to oNtCol, next to the ID and unit type mismatches that
		/// QAQC_PointAsset adds.
		/// </summary>
		public override Result MirBadDataWhereItemInit(DBOperativeCollection oWhere, DBOperativeCollection oNtCol)
		{
			WhereDiffID2(oNtCol);
			WhereDiffUnittype(oNtCol);
			return base.MirBadDataWhereItemInit(oWhere, oNtCol);
		}

		public override Result MirChangedKeyWhereItemInit(DBOperativeCollection oWhere)
		{
            WhereSameID2( oWhere );
			return base.MirChangedKeyWhereItemInit(oWhere);
		}

		public override Result MirGISOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
			WhereSameID2(oWhere);
			return base.MirGISOrphansWhereItemInit(oWhere);
		}

		public override Result WelririxOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
			Result  theResult = Result.Success;
			WhereSameID2(oWhere);
			return base.WelririxOrphansWhereItemInit(oWhere);
		}
	}
}
