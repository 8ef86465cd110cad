/*
 * Runs parcel QA checks between the Mir table, where a parcel is keyed by CompKey and identified
 * by UnitID1, and the Welririx table, keyed by ParcelKey and identified by ParcelID. Unlike the
 * asset classes, it derives directly from QAQC_Base. It requires IsCurrent = 'Y' on the Welririx
 * side in the bad-data, extended-field, changed-key and select-all queries, so only current parcel
 * versions are compared. QueryVersionSetup adds Mir rows whose UnitID1 repeats within the layer.
 * QueryChangedVersion reclassifies extended-field records by loading the parcel component to see
 * whether the difference comes from versioning.
 */
using System;
using System.Data;
using System.Collections;
using Welririx;
using Welririx.Diagnostics;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Vendor;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.Core.UI;
using Welririx.Core.Utility;

namespace Welririx.GIS
{
    public class QAQC_Parcel : QAQC_Base
    {
        /// <summary>
        /// Welririx-side parcel column names, paired with the Mir-side names below: ParcelID with
        /// UnitID1 and ParcelKey with CompKey.
        /// </summary>
        private string   m_sPrclID				= "ParcelID";
        private string   m_sPrclKey				= "ParcelKey";
        private string   m_sPrclVer				= "Version";
        private string   m_sMirPrclID			= "UnitID1";
        private string   m_sMirPrclKey			= "CompKey";

		#region QAQC_Base Overrides
		/// <summary>
		/// Key, MirKey and ID give QAQC_Base the parcel key and ID column names through these
		/// overrides.
		/// </summary>
		public override string Key
		{
			get { return m_sPrclKey; }
		}

		public override string MirKey
		{
			get { return m_sMirPrclKey; }
		}
		
		public override string ID
		{
			get { return m_sPrclID; }
		}

		/// <summary>
		/// Only records flagged ExtendedFieldsInconsistence are examined, and a new Parcel
		/// component is created for each one under the current user. The returned result is from
		/// the last load attempted, so an earlier failed load is not reported if a later one
		/// succeeds.
		/// </summary>
		public override Result QueryChangedVersion(IComponent oComp, ArrayList records)
		{
			Result theResult = new Result();
            Property.IParcel oParcel;
            int? iPrclKey;
            string sPrclID;
            for (int i = 0; i < records.Count; i++)
            {
                QAQCRecord rec = (QAQCRecord)records[i];
                if (rec.DataInconsistencyType == DataInconsistencyType.ExtendedFieldsInconsistence)
                {
                    oParcel = (Property.IParcel)Welririx.Core.ServerApplication.NewComponent("Welririx.Property.Parcel"
                        , null, Welririx.Core.Security.UserSecurityService.CurrentUser);
                    iPrclKey = null;
                    sPrclID = null;
                    // The loop ends early once both COMPKEY and UNITID are set; null entries in
                    // the field array are skipped.
                    for (int j = 0; j < rec.Fields.Fields.Length && (iPrclKey == null || sPrclID == null); j++)
                    {
                        QAQCField field = rec.Fields.Fields[j];
                        if (field != null)
                        {
                            switch (field.n)
                            {
                                case "COMPKEY":
                                    iPrclKey = Convert.ToInt32(field.v);
                                    break;
                                case "UNITID":
                                    sPrclID = field.v;
                                    break;
                            }
                        }
                    }
                    // When the key is missing or zero, the parcel is looked up by ID instead, and
                    // if it loads, the record is marked PrclIsNotCurrentVersion. For example,
                    // COMPKEY "0" with UNITID "A1" loads by PRCLID "A1".
                    if (iPrclKey == null || 0 == iPrclKey)
                    {
                        oParcel.SetDataValue("PRCLID", sPrclID);
                        theResult = oParcel.LoadByID();
                        if (theResult == Result.Success)
                            rec.DataInconsistencyType = DataInconsistencyType.PrclIsNotCurrentVersion;
                    }
                    else
                    {
                        // With a key, a loaded parcel whose PRCLID still equals the record's
                        // UNITID but whose IsCurrent is false turns the record into
                        // NonCurrentParcel. If the IDs differ, the record keeps its type.
                        oParcel.SetDataValue("PRCLKEY", iPrclKey);
                        theResult = oParcel.LoadByKey();
                        if (theResult == Result.Success)
                        {
                            string sPrclIDNew = oParcel.GetDataValue("PRCLID").ToString();
                            if (sPrclID == sPrclIDNew && !((Property.IParcelBase)oParcel).IsCurrent)
                                rec.DataInconsistencyType = DataInconsistencyType.NonCurrentParcel;
                        }
                    }                    
                }
            }
			return theResult;
		}

		public override Result QueryVersionSetup(IComponent oComp, FieldMappingCollection mFieldMapps, ArrayList records, ref bool versioningEnabled)
		{
			// The base call runs first and can set versioningEnabled; the duplicate check below
			// runs only when it is true.
			Result result = base.QueryVersionSetup(oComp, mFieldMapps, records, ref versioningEnabled);
			string sMethodName = "QAQC_Parcel.QueryVersionSetup";

            if (versioningEnabled)
			{
				try
				{
                    SchemaTable oSchemaTable = oComp.GetTheSchemaTable();
					// Single quotes are doubled so the feature class can sit inside a quoted SQL
					// literal; O'Neil becomes O''Neil.
					string sFeatureClass = Convert.ToString((object)_layerArgs.FeatureClass).Replace("'", "''");
					// The subquery groups the layer's Mir rows by UnitID1 and keeps IDs seen more
					// than once, and the outer query returns every row carrying such an ID. If
					// UnitID1 "A1" appears twice for the feature class, both rows come back.
					string sSQL = "select * from {0}.{1} where {2} = '{3}' AND {4} in (select {5} from {6}.{7} where {8} = '{9}' group by {10} having count({11}) > 1)";
					sSQL = string.Format(sSQL, m_sMirProductFamily, m_sMirComp, m_sLayerName, sFeatureClass, 
						m_sMirUnitID1, m_sMirUnitID1, m_sMirProductFamily, m_sMirComp, 
						m_sLayerName, sFeatureClass, m_sMirUnitID1, m_sMirUnitID1);
					DataSet ds = null;
					result += this.m_dEngine.ExecSQL(sSQL, out ds);
                    // Each returned row becomes a record typed CurrentFlagMissed and is appended
                    // to records. Results are combined with +=, so problems from the base call,
                    // the query and the conversion are all kept.
                    result += this.ConvertDataSetToGISRecords(ds, oSchemaTable, DataInconsistencyType.CurrentFlagMissed, records);
				}
				catch(Exception ex)
				{
					// Any exception becomes an error result with code 1018 instead of propagating.
					result += new Result(1018, ResultSeverity.Error, "Exception in "+sMethodName+". " + ex.Message);
				}
			}
			return result;
		}
		#endregion

		#region Constraint Overrides
        public override Result SelectItemInit()
        {
            Result theResult = Result.Success;
            string sColName = string.Format("{0}.{1}", CommonID, m_sPrclID);
            this.Columns.Add(sColName);
            sColName = string.Format("{0}.{1}", CommonID, m_sPrclKey);
            this.Columns.Add(sColName);

            theResult = base.SelectItemInit();
            return theResult;
        }

        public override Result GISSelectItemInit()
        {
            Result theResult = Result.Success;
            string sColName = string.Format("{0}.{1}", MirCommonID, m_sMirPrclID);
            this.Columns.Add(sColName);

            theResult = base.GISSelectItemInit();
            return theResult;
        }

        public override Result WhereItemInit(DBOperativeCollection oWhere)
        {
            WhereValidKey(oWhere);
            return base.WhereItemInit(oWhere);
        }

        /// <summary>
        /// The key match and the current flag go into oWhere, while the ID mismatch goes into
        /// oNtCol, so a row counts as bad data when the same current key carries a different ID.
        /// </summary>
        public override Result MirBadDataWhereItemInit(DBOperativeCollection oWhere, DBOperativeCollection oNtCol)
        {
            WhereSameKey( oWhere );
            string sColName = string.Format("{0}.{1}", CommonID, "IsCurrent");
            oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColName, ComparisonOperator.EqualTo, "Y"));

            WhereDiffID( oNtCol );
            return base.MirBadDataWhereItemInit(oWhere, oNtCol);
        }

        public override Result MirExtendedFieldsWhereItemInit(DBOperativeCollection oWhere)
        {
            WhereSameKey( oWhere );
            WhereSameID( oWhere );
            string sColName = string.Format("{0}.{1}", CommonID, "IsCurrent");
            oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColName, ComparisonOperator.EqualTo, "Y"));
            return base.MirExtendedFieldsWhereItemInit(oWhere);
        }

        /// <summary>
        /// The same ID under a different key among current parcels marks a changed key.
        /// </summary>
        public override Result MirChangedKeyWhereItemInit(DBOperativeCollection oWhere)
        {
            WhereDiffKey( oWhere );
            WhereSameID( oWhere );
            string sColName = string.Format("{0}.{1}", CommonID, "IsCurrent");
            oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColName, ComparisonOperator.EqualTo, "Y"));
            return base.MirChangedKeyWhereItemInit(oWhere);
        }

        /// <summary>
        /// Calling WhereItemInit adds the valid-key filter on top of the ID match.
        /// </summary>
        public override Result MirGISOrphansWhereItemInit(DBOperativeCollection oWhere)
        {
            WhereSameID( oWhere );

            // Adding additional filtering to ensure we only consider points that 
            // have been added by GIS.  This ensures each row gets processed only once.
            WhereItemInit( oWhere );
            return base.MirGISOrphansWhereItemInit(oWhere);
        }

        /// <summary>
        /// Welririx-side orphan checks only require a matching ID; no current-version condition is
        /// added here.
        /// </summary>
        public override Result WelririxOrphansWhereItemInit(DBOperativeCollection oWhere)
        {
            Result theResult = Result.Success;
            WhereSameID(oWhere);
            return base.WelririxOrphansWhereItemInit(oWhere);
        }

		#endregion

		#region Methods
		/// <summary>
		/// Selects all current Welririx parcels that have a valid key and meet the unit type
		/// condition. ServerApplication.GenerateSQL produces the SQL text for the component's
		/// provider.
		/// </summary>
		protected override Result SelectAllRecords(IComponent oPntAsset, DBOperativeCollection oSelect, out String sSQL)
		{
			Result result = Result.Success;
			sSQL = null;

			// Build the WHERE collection
			DBOperativeCollection oWhere = new DBOperativeCollection();
			PlatformVendor pv = oPntAsset.GetProvider().PlatformVendor;

			WhereItemInit( oWhere );
			string sColName = string.Format("{0}.{1}", CommonID, "IsCurrent");
			oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColName, ComparisonOperator.EqualTo, "Y"));
			WhereUnittype(oWhere);

			result = Welririx.Core.ServerApplication.GenerateSQL(oPntAsset.GetProvider(), oSelect, oWhere, out sSQL);

			return result;
		}

		/// <summary>
		/// Reuses the GIS-orphan conditions (same ID plus valid key), so this lookup and the orphan
		/// check match rows the same way. Unlike QAQC_PointAsset, it adds no Welririx type
		/// condition.
		/// </summary>
		protected override Result SelectMirTblByTheSameID(IComponent oMirComp, DBOperativeCollection oSelect, out String sSQL)
		{
			Result result = Result.Success;
			sSQL = null;

			// Build the WHERE collection
			DBOperativeCollection oWhere = new DBOperativeCollection();
			MirGISOrphansWhereItemInit(oWhere);

			result = ServerApplication.GenerateSQL(oMirComp.GetProvider(), oSelect, oWhere, out sSQL);

			return result;
		}

		/// <summary>
		/// Matches on a valid key and the same key only; no current-version condition is applied to
		/// this lookup.
		/// </summary>
		protected override Result SelectMirTblByTheSameKey(IComponent oMirComp, DBOperativeCollection oSelect, out String sSQL)
		{
			Result result = Result.Success;
			sSQL = null;

			// Build the WHERE collection
			DBOperativeCollection oWhere = new DBOperativeCollection();
			WhereItemInit( oWhere );
			WhereSameKey( oWhere );
			result = ServerApplication.GenerateSQL(oMirComp.GetProvider(), oSelect, oWhere, out sSQL);

			return result;
		}
		#endregion

	}
}
