using System;
using System.Collections;
using System.Data;
using Welririx.AssetManagement.Shared;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.LogService;
using Welririx.Core.Security;
using Welririx.Core.ETL;
using Welririx.Core.ETL.Mapping;
using Welririx.Core.ETL.Extension;
using Welririx.Property;

namespace Welririx.GIS
{

    /// <summary>
    /// This class contains functions that are used for QA/QC reports in which functions need to be
    /// specific to the business object being reported on, in this case, the Property class.
    /// </summary>
    public class QAQC_Property : QAQC_Base
    {	
        #region Private members

        /// <summary>
        /// Column names on the asset side; the Mir names that follow are the map-side columns they
        /// are matched against.
        /// </summary>
        private string m_sPropID = "PropertyID";
        private string m_sPropKey = "PropertyKey";
        private string m_sMirPropID = "UnitID";
        private string m_sMirPropKey = "CompKey";

        #endregion

        #region Public members

        /// <summary>
        /// Product family key property
        /// </summary>
        public override string Key
        {
            get => m_sPropKey;
        }

        /// <summary>
        /// Product family ID property
        /// </summary>
        public override string ID
        {
            get => m_sPropID;
        }
		
		#endregion
		
		#region Overwritable Assistant Methods

        /// <summary>
        /// Queries the changed business version of a selected component from its core table
        /// </summary>
        /// <param name="oComp">Business Class that contains the GIS record to check</param>
        /// <param name="records">Arraylist containing the collection of QAQCRecords from MIR</param>
        /// <returns>status of the operation</returns>
        public override Result QueryChangedVersion(IComponent oComp, ArrayList records)
        {
            var ecRslt = new Result();

            foreach (QAQCRecord oRecord in records)
            {
                if (oRecord.DataInconsistencyType != DataInconsistencyType.ChangedVersion)
                    continue;

                // A new component is created for each record so that values set by an earlier
                // lookup cannot leak into this one.
                var oItem = (IPropertyInformation)ServerApplication.NewComponent("Welririx.Property.PropertyInformation", null, UserSecurityService.CurrentUser);

                //Check to see if the record contains either the ID or Key
                int? nKey = null;
                string sID = null;
                // The scan stops as soon as both the key and the ID have been found, and a field
                // with any other name is ignored. If a field repeats, the first value found wins.
                for (int nx = 0; (nx < oRecord.Fields.Fields.Length) && ((nKey == null) || (sID == null)); nx++)
                {
                    QAQCField oField = oRecord.Fields.Fields[nx];
                    if (oField != null)
                    {
                        switch (oField.n)
                        {
                            case "COMPKEY":
                                // Convert.ToInt32 throws on text that is not numeric. Nothing in
                                // this method catches it, so one bad COMPKEY ends the whole pass.
                                nKey = System.Convert.ToInt32(oField.v);
                                break;
                            case "UNITID":
                                sID = oField.v;
                                break;
                        }
                    }
                }
                // A missing key and a key of 0 are treated the same way, so the lookup falls back
                // to the ID. For example, COMPKEY "0" with UNITID "P-17" loads by "P-17".
                if ((nKey ?? 0) == 0)
                {
                    oItem.SetDataValue("PROPID", sID);
                    ecRslt = oItem.LoadByID();
                    // ecRslt is overwritten for every record, so the method returns only the
                    // result of the last lookup. A record that fails to load keeps its
                    // ChangedVersion type.
                    if (ecRslt == Result.Success)
                    {
                        //The id is still here
                        oRecord.DataInconsistencyType = DataInconsistencyType.VersionInconsistency;
                    }
                }
                else
                {
                    oItem.SetDataValue("PROPKEY", nKey);
                    ecRslt = oItem.LoadByKey();
                    if (ecRslt == Result.Success)
                    {
                        //The key is still here
                        var sIDMir = oItem.GetDataValue("PROPID").ToString();
                        // The record is marked expired only when the key still loads, the key's ID
                        // matches the map ID, and the loaded row is no longer current. An ID
                        // mismatch leaves the type unchanged.
                        if ((sID == sIDMir) && !oItem.IsCurrent)
                        {
                            //A different key but with the same ID, make sure the old row is expired
                            oRecord.DataInconsistencyType = DataInconsistencyType.ExpiredVersion;
                        }
                    }
                }

            }

            return ecRslt;
        }
        /// <summary>
        /// Queries business version for graphic records.
        /// </summary>
        /// <param name="oComp">Business component to query, usually derived from a graphic record type;
        /// eg, for Field graphic classification, oComp should be of type Field.</param>
        /// <param name="mFieldMapps">List that is needed to query out business properties that are not in the graphic.</param>
        /// <param name="records">set of records for integrity check.</param>
        /// <returns>Result of the Query</returns>
        public override Result QueryVersionSetup(IComponent oComp, FieldMappingCollection mFieldMapps, ArrayList records, ref bool versioningEnabled)
        {
            // The base class decides whether versioning applies. The duplicate search below runs
            // only when it has set versioningEnabled.
            var ecRslt = base.QueryVersionSetup(oComp, mFieldMapps, records, ref versioningEnabled);

            var sFunctionName = "QAQC_Property.QueryVersionSetup";

            if (versioningEnabled)
            {
                try
                {
                    var oSchemaTable = oComp.GetTheSchemaTable();
                    // The feature class is placed inside quotes in raw SQL, so single quotes are
                    // doubled. For example, O'Hara becomes O''Hara.
                    var sFeatureClass = EscapeSqlLiteral(_layerArgs.FeatureClass);
                    // This selects every MIRCOMP row of this layer whose unit ID appears more than
                    // once in the layer. With IDs A, A, B it returns both A rows and flags them as
                    // VersionDiscrepancy.
                    var sSQL = string.Format("select * from {0}.{1} where {2} = '{3}' AND {4} in " +
                                      "(select {5} from {6}.{7} where {8} = '{9}' group by {10} having count({11}) > 1)",
                          m_sMirProductFamily, "MIRCOMP", m_sLayerName, sFeatureClass,
                          m_sMirUnitID1, m_sMirUnitID1,
                          m_sMirProductFamily, "MIRCOMP", m_sLayerName, sFeatureClass,
                          m_sMirUnitID1, m_sMirUnitID1);

                    DataSet oResult = null;
                    // ExecSQL's result is added to the base result, so a failure of
                    // base.QueryVersionSetup is carried forward.
                    ecRslt += m_dEngine.ExecSQL(sSQL, out oResult);
                    ecRslt += ConvertDataSetToGISRecords(oResult, oSchemaTable,
                        DataInconsistencyType.VersionDiscrepancy, records);
                }
                catch (Exception ex)
                {
                    // Exceptions are turned into a Fatal result and added to the running result,
                    // so the caller receives the error instead of having it thrown.
                    ecRslt += new Result(1018L, ResultSeverity.Fatal,
                        string.Concat(@"Exception in ", sFunctionName, @". ", ex.Message));
                }
            }

            return ecRslt;
        }

		/// <summary>
		/// initialize select column
		/// </summary>
		/// <returns>operative result</returns>
		public override Result SelectItemInit()
		{
			Result ecRslt = Result.Success;
            
            var sColumn = string.Format(@"{0}.{1}", CommonID, m_sPropID);
			this.Columns.Add(sColumn);

			sColumn = string.Format(@"{0}.{1}", CommonID, ExpireDate);
			this.Columns.Add(sColumn);	
			
			sColumn = string.Format(@"{0}.{1}", CommonID, m_sPropKey);
			this.Columns.Add(sColumn);	

			// The three columns are queued before the base adds its own, which fixes their order
			// in the select.
			return base.SelectItemInit();
		}	
		/// <summary>
		/// initialize select column for Mir
		/// </summary>
		/// <returns>operative result</returns>
		public override Result GISSelectItemInit()
		{
			// Unlike SelectItemInit, this does not call the base, so only these four Mir columns
			// are added here.
			Result ecRslt = Result.Success;
					
			var sColumn = string.Format(@"{0}.{1}", MirCommonID, m_sLayerName);
			this.Columns.Add(sColumn);
			
			sColumn = string.Format(@"{0}.{1}", MirCommonID, m_sFeatureID);
			this.Columns.Add(sColumn);

			sColumn = string.Format(@"{0}.{1}", MirCommonID, m_sMirUnitID1);
			this.Columns.Add(sColumn);

            sColumn = string.Format(@"{0}.{1}", MirCommonID, MirKey);
			this.Columns.Add(sColumn);

			return ecRslt;
		}
		/// <summary>
		/// This method is used to initialize where statement for querying Welririx property
		/// </summary>
		/// <param name="oWhere">column collection to save where statement</param>
		/// <returns>operative result</returns>
		public override Result WhereItemInit(DBOperativeCollection oWhere)
		{
			WhereValidKey(oWhere);
            return base.WhereItemInit(oWhere);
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
			WhereSameKey(oWhere);
			var sColumn = string.Format(@"{0}.{1}", CommonID, @"IsCurrent");
			// Matches on the key but compares only against the current asset version. The
			// not-equal ID condition in oNtCol then picks out rows whose ID has drifted.
			oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColumn, ComparisonOperator.EqualsTo, @"Y"));

            WhereDiffID(oNtCol);

			return base.MirBadDataWhereItemInit(oWhere, oNtCol);
		}
        /// <summary>
        /// initialize where
        /// </summary>
        /// <param name="oWhere">where collection to hold the references </param>
        /// <returns>result operative</returns>
        public override Result MirExtendedFieldsWhereItemInit(DBOperativeCollection oWhere)
        {
            WhereSameKey(oWhere);
            WhereSameID(oWhere);
            var sColumn = string.Format(@"{0}.{1}", CommonID, @"IsCurrent");
            oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColumn, ComparisonOperator.EqualsTo, @"Y"));

            return base.MirExtendedFieldsWhereItemInit(oWhere);
        }
        /// <summary>
        /// This method is used to initialize where statement for querying Welririx GIS data that has changed keys.
        /// </summary>
        /// <param name="oWhere">where statement</param>
        /// <returns>operative result</returns>
        public override Result MirChangedKeyWhereItemInit(DBOperativeCollection oWhere)
        {
            // Same ID with a different key, against the current version only: the map row points
            // at a key that has since been replaced.
            WhereDiffKey(oWhere);
            WhereSameID(oWhere);
            var sColumn = string.Format(@"{0}.{1}", CommonID, @"IsCurrent");
            oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColumn, ComparisonOperator.EqualsTo, @"Y"));

            return base.MirChangedKeyWhereItemInit(oWhere);
        }
		
        /// <summary>
		/// Executes the SELECT OPERATIVE to see if the record in the databse has still a reference to parcel(property)
		/// </summary>
        /// <param name="oWhere">column collection to keep where statement</param>
        /// <returns>result operative</returns>
        public override Result MirGISOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
            WhereSameID(oWhere);
            // WhereItemInit adds the valid-key condition after the same-ID condition, so orphan
            // checks look only at rows that have a usable key.
            WhereItemInit(oWhere);

            return base.MirGISOrphansWhereItemInit(oWhere);
		}
		/// <summary>
		/// This method is used to initialize Where that querying Welririx Orphans
		/// </summary>
		/// <param name="oWhere">where Operative</param>
		/// <returns>operative result</returns>
        public override Result WelririxOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
			Result ecRslt = Result.Success;
			WhereSameID(oWhere);
						
            return base.WelririxOrphansWhereItemInit(oWhere);
		}

		protected override Result SelectAllRecords(IComponent oPntAsset, DBOperativeCollection oSelect, out string sSQL)
		{
			Result ecRslt = Result.Success;
			sSQL = null;
			
			var oWhere = new DBOperativeCollection();
			var nPlatform = oPntAsset.GetProvider().PlatformVendor;
			
			ecRslt = WhereItemInit(oWhere);			
			var sColumn = string.Format(@"{0}.{1}", CommonID, @"IsCurrent");
			oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColumn, ComparisonOperator.EqualsTo, @"Y"));
			// Together with IsCurrent, this limits the full scan to current rows and, when a
			// unit-type filter is set, to that type.
			WhereUnittype(oWhere);
			ecRslt = ServerApplication.GenerateSQL(oPntAsset.GetProvider(), oSelect, oWhere, out sSQL);

			return ecRslt;
		}
		protected override Result SelectMirTblByTheSameID(IComponent oMirComp, DBOperativeCollection oSelect, out string sSQL)
		{
			Result ecRslt = Result.Success;
			sSQL = null;
			var oWhere = new DBOperativeCollection();
			
			// The result of MirGISOrphansWhereItemInit is overwritten by GenerateSQL, so only the
			// SQL generation status is returned.
			ecRslt = MirGISOrphansWhereItemInit(oWhere);
			ecRslt = ServerApplication.GenerateSQL(oMirComp.GetProvider(), oSelect, oWhere, out sSQL);
			
			return ecRslt;			
		}
		protected override Result SelectMirTblByTheSameKey(IComponent oMirComp, DBOperativeCollection oSelect, out string sSQL)
		{
			Result ecRslt = Result.Success;
			sSQL = null;
            var oWhere = new DBOperativeCollection();

            ecRslt = WhereItemInit(oWhere);
			// The valid-key condition is added first, then key equality, so both apply to the
			// generated select.
			WhereSameKey(oWhere);
			ecRslt = ServerApplication.GenerateSQL(oMirComp.GetProvider(), oSelect, oWhere, out sSQL);
			return ecRslt;
		}

		private static string EscapeSqlLiteral(object value)
		{
			return System.Convert.ToString(value).Replace("'", "''");
		}
		#endregion
    }

}
