using Welririx.AssetManagement.Shared;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.GIS
{
    /// <summary>
    /// Summary description for QAQC_RailSegment.
    /// </summary>
    public class QAQC_RailSegment : QAQC_LineAssetBase
    {
		#region Private Variables

		/// <summary>
		/// The Mir parallel-line column and its asset-side counterpart. They are compared only when
		/// the layer has the column.
		/// </summary>
		private string m_sMirParlineNo = "ParlineNo";
		private string m_sParlineNo = "ParallelLineNumber";

		#endregion

		#region Assistant Methods
				/// <summary>
		/// initialize select item
		/// </summary>
		/// <returns>operative result</returns>
		public override Result SelectItemInit()
		{		
			var ecRslt = Result.Success;
			// The second unit ID is added ahead of the base columns.
			var sColumn = string.Format(@"{0}.{1}", CommonID, m_sUnitID2);
			this.Columns.Add(sColumn);
			
			return base.SelectItemInit();
		}	
		/// <summary>
		/// initialize select column for Mir
		/// </summary>
		/// <returns>operative result</returns>
		public override Result GISSelectItemInit()
		{
			var sColumn = string.Format(@"{0}.{1}", MirCommonID, m_sMirUnitID2);
			this.Columns.Add(sColumn);

			sColumn = string.Format(@"{0}.{1}", MirCommonID, m_sMirParlineNo);
			this.Columns.Add(sColumn);

			return base.GISSelectItemInit();
		}

        /// <summary>
        /// This method is used to initialize where statement for querying Welririx LinearDistrictS data
        /// </summary>
        /// <param name="oWhere">column collection to save where statement</param>
        /// <returns>result status</returns>
        public override Result MirExtendedFieldsWhereItemInit(DBOperativeCollection oWhere)
        {
            // Extended-field rows must agree on the second ID, the parallel-line number and the
            // unit type before the base adds its own conditions.
            WhereSameID2(oWhere);
            WhereSameParLineNo(oWhere);
            WhereSameUnittype(oWhere);
            return base.MirExtendedFieldsWhereItemInit(oWhere);
        }
        /// <summary>
        /// This method is used to initialize where statement for querying Welririx
        /// GIS data that appears to be out of sync with Welririx.
        /// </summary>
        /// <param name="oWhere">where statement</param>
        /// <param name="oNtCol">not equal statement for further restrict the where</param>
        /// <returns>operative result</returns>
        public override Result MirBadDataWhereItemInit(DBOperativeCollection oWhere, DBOperativeCollection oNtCol)
        {

            // These not-equal conditions go into oNtCol, so a row shows up as bad data when any of
            // the parts differs.
            WhereDiffID2(oNtCol);
            WhereDiffParLineNo(oNtCol);
            WhereDiffUnittype(oNtCol);
            return base.MirBadDataWhereItemInit(oWhere, oNtCol);
        }

        /// <summary>
        /// This method is used to initialize where statement for querying 
        /// GIS data that has changed keys.
        /// </summary>
        /// <param name="oWhere">where statement</param>
        /// <returns>operative result</returns>
        public override Result MirChangedKeyWhereItemInit(DBOperativeCollection oWhere)
        {
            WhereSameID2(oWhere);
            WhereSameParLineNo(oWhere);
            return base.MirChangedKeyWhereItemInit(oWhere);
        }
        public override Result MirGISOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
			WhereSameID2(oWhere);
			WhereSameParLineNo(oWhere);
            return base.MirGISOrphansWhereItemInit(oWhere);
		}

        /// <summary>
        /// This method is used to initialize Where that querying Welririx Orphans
        /// </summary>
        /// <param name="oWhere">where Operative</param>
        /// <returns>operative result</returns>
        public override Result WelririxOrphansWhereItemInit(DBOperativeCollection oWhere)
        {
            WhereSameID2(oWhere);
            WhereSameParLineNo(oWhere);
            return base.WelririxOrphansWhereItemInit(oWhere);
        }

		#endregion
		/// <summary>
		/// This method is used to initialize where statement for querying Welririx LinearDistrictS data
		/// </summary>
		/// <param name="oWhere">column collection to save where statement</param>
		private void WhereSameParLineNo(DBOperativeCollection oWhere)
		{
			// Layers without a parallel-line column add no condition, so matching then relies on
			// the other IDs alone.
			if (this.LayerHasParlineNo())
			{
				var sMirColName = string.Format(@"{0}.{1}", MirCommonID, m_sMirParlineNo);
				var sColName = string.Format(@"{0}.{1}", CommonID, m_sParlineNo);
				// EqualSimilarTo is used for matching, while WhereDiffParLineNo uses NotEqual, so
				// the two conditions are not strict opposites.
				oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.EqualSimilarTo, ProductFamily, sColName));
			}
		}
		/// <summary>
		/// This method is used to initialize where statement for querying Welririx LinearDistrictS data
		/// </summary>
		/// <param name="oWhere">column collection to save where statement</param>
		private void WhereDiffParLineNo(DBOperativeCollection oWhere)
		{
			if (this.LayerHasParlineNo())
			{
				var sMirColName = string.Format(@"{0}.{1}", MirCommonID, m_sMirParlineNo);
				var sColName = string.Format(@"{0}.{1}", CommonID, m_sParlineNo);
				oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.NotEqual, ProductFamily, sColName));
			}
		}
 
    }

}
