/*
 * Adds line-asset QA checks that compare the two main component type columns between the Mir table
 * and the Welririx table, and the parallel line number where the layer has one. Each override
 * appends its conditions and then calls QAQC_LineAssetBase, which adds the second unit ID checks
 * before passing on to QAQC_PointAsset. The matching checks add equality conditions to oWhere,
 * while the bad-data check adds not-equal conditions to oNtCol. The parallel line conditions
 * depend on LayerHasParlineNo(), which is tested each time such a condition is built.
 */
using System;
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
	/// Summary description for QAQC_LineAsset.
	/// </summary>
	public class QAQC_LineAsset : QAQC_LineAssetBase
	{
		private QAQC_PointAsset	m_ptFrom			= null;
		private QAQC_PointAsset	m_ptTo				= null;

		/// <summary>
		/// Mir-side column names, paired with the Welririx names below: MainComp1 with UnitIDType
		/// and MainComp2 with unitID2Type.
		/// </summary>
		private string		m_sMirMainComp1		= "MainComp1";
		private string		m_sMirMainComp2		= "MainComp2";
		private string		m_sMainComp1		= "UnitIDType";
		private string		m_sMainComp2		= "unitID2Type";

		private	string		m_sMirParlineNo		= "ParlineNo";
		private	string		m_sParlineNo		= "ParallelLineNumber";

		/// <summary>
		/// Adds the two Welririx main component type columns to the select list, ahead of the
		/// columns the base classes add.
		/// </summary>
		public override Result SelectItemInit()
		{
			Result	theResult				= Result.Success;
			string	sColName				= string.Format("{0}.{1}", CommonID, m_sMainComp1);
			this.Columns.Add(sColName);

			sColName						= string.Format("{0}.{1}", CommonID, m_sMainComp2);
			this.Columns.Add(sColName);

			return base.SelectItemInit();
		}

		/// <summary>
		/// The Mir ParlineNo column is always selected, even though the parallel line comparisons
		/// are only added when LayerHasParlineNo() is true.
		/// </summary>
		public override Result GISSelectItemInit()
		{
			Result	theResult				= Result.Success;
			string	sColName				= string.Format("{0}.{1}", MirCommonID, m_sMirMainComp1);
			this.Columns.Add(sColName);

			sColName						= string.Format("{0}.{1}", MirCommonID, m_sMirMainComp2);
			this.Columns.Add(sColName);

			sColName						= string.Format("{0}.{1}", MirCommonID, m_sMirParlineNo);
			this.Columns.Add(sColName);

			return base.GISSelectItemInit();
		}

		public override Result MirExtendedFieldsWhereItemInit(DBOperativeCollection oWhere)
		{
			WhereSameMnComp1( oWhere );
			WhereSameMnComp2( oWhere );
			WhereSameParLineNo( oWhere );
			return base.MirExtendedFieldsWhereItemInit(oWhere);
		}

		/// <summary>
		/// Mismatch conditions go to oNtCol, and oWhere is passed to the base without additions
		/// here. For example, a row whose MainComp1 differs from UnitIDType satisfies the first
		/// condition added.
		/// </summary>
		public override Result MirBadDataWhereItemInit(DBOperativeCollection oWhere, DBOperativeCollection oNtCol)
		{
			WhereDiffMnComp1( oNtCol );
			WhereDiffMnComp2( oNtCol );
			WhereDiffParLineNo( oNtCol );
			return base.MirBadDataWhereItemInit(oWhere, oNtCol);
		}

		/// <summary>
		/// Same three matches as the extended-field check, but without any unit type condition at
		/// this level.
		/// </summary>
		public override Result MirChangedKeyWhereItemInit(DBOperativeCollection oWhere)
		{
			WhereSameMnComp1( oWhere );
			WhereSameMnComp2( oWhere );
			WhereSameParLineNo( oWhere );
			return base.MirChangedKeyWhereItemInit(oWhere);
		}

		public override Result MirGISOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
			WhereSameMnComp1( oWhere );
			WhereSameMnComp2( oWhere );
			WhereSameParLineNo( oWhere );
			return base.MirGISOrphansWhereItemInit(oWhere);
		}

		public override Result WelririxOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
			Result  theResult = Result.Success;
			WhereSameMnComp1( oWhere );
			WhereSameMnComp2( oWhere );
			WhereSameParLineNo( oWhere );			
			return base.WelririxOrphansWhereItemInit(oWhere);
		}

		private void WhereSameMnComp1( DBOperativeCollection oWhere )
		{
			string sMirColName, sColName;

			// WHERE
			sMirColName			= String.Format("{0}.{1}", MirCommonID, m_sMirMainComp1);
			sColName			= String.Format("{0}.{1}", CommonID, m_sMainComp1);
			oWhere.Add( new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.REEqualTo, ProductFamily, sColName) );
		}

		private void WhereDiffMnComp1( DBOperativeCollection oWhere )
		{
			string sMirColName, sColName;

			// WHERE
			sMirColName			= String.Format("{0}.{1}", MirCommonID, m_sMirMainComp1);
			sColName			= String.Format("{0}.{1}", CommonID, m_sMainComp1);
			oWhere.Add( new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.RENotEqualTo, ProductFamily, sColName) );
		}

		private void WhereSameMnComp2( DBOperativeCollection oWhere )
		{
			string sMirColName, sColName;

			// WHERE
			sMirColName			= String.Format("{0}.{1}", MirCommonID, m_sMirMainComp2);
			sColName			= String.Format("{0}.{1}", CommonID, m_sMainComp2);
			oWhere.Add( new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.REEqualTo, ProductFamily, sColName) );
		}

		private void WhereDiffMnComp2( DBOperativeCollection oWhere )
		{
			string sMirColName, sColName;

			// WHERE
			sMirColName			= String.Format("{0}.{1}", MirCommonID, m_sMirMainComp2);
			sColName			= String.Format("{0}.{1}", CommonID, m_sMainComp2);
			oWhere.Add( new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.RENotEqualTo, ProductFamily, sColName) );
		}

		/// <summary>
		/// When the layer has no parallel line number, nothing is added and the match rests on the
		/// component and ID conditions alone.
		/// </summary>
		private void WhereSameParLineNo( DBOperativeCollection oWhere )
		{
			// Handles parline check where both Parline No's are empty:
			if ( LayerHasParlineNo() )
			{
				string sMirColName, sColName;

				// WHERE
				sMirColName			= String.Format("{0}.{1}", MirCommonID, m_sMirParlineNo);
				sColName			= String.Format("{0}.{1}", CommonID, m_sParlineNo);
				oWhere.Add( new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.REIs, ProductFamily, sColName) );
			}
		}

		/// <summary>
		/// Mirrors WhereSameParLineNo with REIsNot and the same LayerHasParlineNo() guard, so a
		/// layer without the column never gets a condition on it.
		/// </summary>
		private void WhereDiffParLineNo( DBOperativeCollection oWhere )
		{
			if ( LayerHasParlineNo() )
			{
				string sMirColName, sColName;

				// WHERE
				sMirColName			= String.Format("{0}.{1}", MirCommonID, m_sMirParlineNo);
				sColName			= String.Format("{0}.{1}", CommonID, m_sParlineNo);
				oWhere.Add( new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.REIsNot, ProductFamily, sColName) );
			}
		}
	}
}
