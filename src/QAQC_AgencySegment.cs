/*
 * Narrows the line-asset QA comparisons for agency segments by also matching the second unit ID,
 * the component type and the parallel line number between the Mir table and the Welririx table.
 * Each override appends its own conditions to the collection it receives and then calls the
 * QAQC_LineAssetBase version, so its conditions come before the base ones in the same collection.
 * The Same helpers add conditions that pair a Mir column with its Welririx column. The Diff
 * helpers add the opposite operator and are only used on the oNtCol collection of the bad-data
 * check.
 */
using System;
using Welririx;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Vendor;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.Core.UI;

namespace Welririx.GIS
{
	/// <summary>
	/// Summary description for QAQC_AgencySegment.
	/// </summary>
	public class QAQC_AgencySegment : QAQC_LineAssetBase
	{
		/// <summary>
		/// Mir-side and Welririx-side names for the same parallel line number; each is prefixed
		/// with MirCommonID or CommonID before use.
		/// </summary>
		private string	m_sMirParlineNo		= "ParlineNo";
		private string	m_sParlineNo		= "ParallelLineNumber";

		/// <summary>
		/// Adds the Welririx second unit ID column, then lets QAQC_LineAssetBase and
		/// QAQC_PointAsset add their columns.
		/// </summary>
		public override Result SelectItemInit()
		{
			Result	theResult				= Result.Success;
			string	sColName				= string.Format("{0}.{1}", CommonID, m_sUnitID2);
			this.Columns.Add(sColName);
			return base.SelectItemInit();
		}

		public override Result GISSelectItemInit()
		{
			string	sColName				= string.Format("{0}.{1}", MirCommonID, m_sMirUnitID2);
			this.Columns.Add(sColName);

			sColName						= string.Format("{0}.{1}", MirCommonID, m_sMirParlineNo);
			this.Columns.Add(sColName);

			return base.GISSelectItemInit();
		}

		public override Result MirExtendedFieldsWhereItemInit(DBOperativeCollection oWhere)
		{
			WhereSameID2( oWhere );
			WhereSameCompType( oWhere );
			WhereSameParLineNo( oWhere );
			WhereSameUnittype(oWhere);
            return base.MirExtendedFieldsWhereItemInit(oWhere);
		}

		/// <summary>
		/// Mismatches go into oNtCol rather than oWhere. Component type has no Diff helper, so a
		/// comp type mismatch is not one of the bad-data conditions added here.
		/// </summary>
		public override Result MirBadDataWhereItemInit(DBOperativeCollection oWhere, DBOperativeCollection oNtCol)
		{
			WhereDiffID2(oNtCol);
			WhereDiffParLineNo(oNtCol);
			WhereDiffUnittype(oNtCol);
			return base.MirBadDataWhereItemInit(oWhere, oNtCol);
		}

		public override Result MirChangedKeyWhereItemInit(DBOperativeCollection oWhere)
		{
            WhereSameID2( oWhere );
			WhereSameCompType( oWhere );
			WhereSameParLineNo( oWhere );
			return base.MirChangedKeyWhereItemInit(oWhere);
		}

		public override Result MirGISOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
			WhereSameID2(oWhere);
			WhereSameCompType( oWhere );
			WhereSameParLineNo( oWhere );
			return base.MirGISOrphansWhereItemInit(oWhere);
		}

		public override Result WelririxOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
			WhereSameID2(oWhere);
			WhereSameCompType( oWhere );
			WhereSameParLineNo( oWhere );
			return base.WelririxOrphansWhereItemInit(oWhere);
		}

		private void WhereSameParLineNo(DBOperativeCollection oWhere)
		{
			// Handles parline check where both Parline No's are empty:
			string sMirColName, sColName;

			// WHERE
			sMirColName			= String.Format("{0}.{1}", MirCommonID, m_sMirParlineNo);
			sColName			= String.Format("{0}.{1}", CommonID, m_sParlineNo);
			oWhere.Add( new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.REIs, ProductFamily, sColName) );
		}

		private void WhereDiffParLineNo(DBOperativeCollection oWhere)
		{
			string sMirColName, sColName;

			// WHERE
			sMirColName			= String.Format("{0}.{1}", MirCommonID, m_sMirParlineNo);
			sColName			= String.Format("{0}.{1}", CommonID, m_sParlineNo);
			// REIsNot is the counterpart of the REIs operator used in WhereSameParLineNo.
			oWhere.Add( new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.REIsNot, ProductFamily, sColName) );
		}

		private void WhereSameCompType(DBOperativeCollection oWhere)
		{
			string sMirColName, sColName;

			// WHERE
			sMirColName			= String.Format("{0}.{1}", MirCommonID, m_sMirCompType);
			sColName			= String.Format("{0}.{1}", CommonID, m_sCompType);
			oWhere.Add( new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.REEqualTo, ProductFamily, sColName) );
		}
	}
}
