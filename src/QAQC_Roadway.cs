using System;
using System.Collections;
using System.Data;
using System.Runtime.CompilerServices;
using Welririx.AssetManagement.Shared;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.CoreService;
using Welririx.Core.Data;
using Welririx.Core.ETL;
using Welririx.Core.ETL.Extension;
using Welririx.Core.ETL.Mapping;
using Welririx.Core.LogService;
using Welririx.Core.Security;
using Welririx.AssetManagement.Roadway;

namespace Welririx.GIS
{

    /// <summary>
    /// Summary description for QAQC_Roadway.
    /// </summary>
    public class QAQC_Roadway : QAQC_PointAsset
    {

        #region Private members
		
		#region Private variables

        /// <summary>
        /// Set only while QueryGISOrphans or QueryChangedKey is running. It keeps the
        /// roadway-definition columns out of the Mir select during those checks.
        /// </summary>
        private bool _excludeRWType;
        private string m_sMirRwtype = "UNITTYPE";
        private string m_sRwtype = "RoadwayDefinition";
        /// <summary>
        /// def list
        /// </summary>
		private string TablesProductFamily = "ASSETMANAGEMENT.ROADWAY";
		private string m_sRwDefnCommonID = "Roadway";
		private string m_sRwDefnKey = "RoadwayTypeKey";
		private string m_sRwDefnType = "RoadwayType";

		#endregion

		#endregion

		#region Public members

		/// <summary>
		/// Product family date property
		/// </summary>
		public override string ExpireDate  
		{ 
			get { return "ExpireDateTime";}      
		}

		#endregion

		#region Assistant Methods

        /// <summary>
        /// Queries the changed business version of a selected component from its core table
        /// </summary>
        /// <param name="oComp">Business Class that contains the GIS record to check</param>
        /// <param name="records">Arraylist containing the collection of QAQCRecords from MIR</param>
        /// <returns>status of the operation</returns>
        /// 
        public override Result QueryChangedVersion(IComponent oComp, ArrayList records)
        {
            var ecRslt = new Result();

            foreach (QAQCRecord oRecord in records)
            {
                if (oRecord.DataInconsistencyType != DataInconsistencyType.ChangedVersion)
                    continue;

                var oItem = ServerApplication.NewComponent<IRoadway>();

                //Check to see if the record contains either the ID or Key
                int? nKey = null;
                string sID = null;
                for (int nx = 0; (nx < oRecord.Fields.Fields.Length) && ((nKey == null) || (sID == null)); nx++)
                {
                    QAQCField oField = oRecord.Fields.Fields[nx];
                    if (oField != null)
                    {
                        switch (oField.n)
                        {
                            case "COMPKEY":
                                nKey = System.Convert.ToInt32(oField.v);
                                break;
                            case "UNITID":
                                sID = oField.v;
                                break;
                        }
                    }
                }
                if ((nKey ?? 0) == 0)
                {
                    oItem.SetDataValue("UNITID", sID);
                    var oLoad = oItem.LoadByID();
                    if (!oLoad.IsNoDataFound)
                        ecRslt += oLoad;
                    if (oLoad == Result.Success)
                    {
                        //The id is still here
                        oRecord.DataInconsistencyType = DataInconsistencyType.VersionInconsistency;
                    }
                }
                else
                {
                    oItem.SetDataValue("COMPKEY", nKey);
                    var oLoad = oItem.LoadByKey();
                    if (!oLoad.IsNoDataFound)
                        ecRslt += oLoad;
                    if (oLoad == Result.Success)
                    {
                        //The key is still here
                        var sIDMir = oItem.GetDataValue("UNITID").ToString();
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
            var ecRslt = base.QueryVersionSetup(oComp, mFieldMapps, records, ref versioningEnabled);

            var sFunctionName = "QAQC_Roadway.QueryVersionSetup";

            if (versioningEnabled)
            {
                try
                {
                    var oSchemaTable = oComp.GetTheSchemaTable();
                    var sFeatureClass = EscapeSqlLiteral(_layerArgs.FeatureClass);
                    var sSQL = string.Format("select * from {0}.{1} where {2} = '{3}' AND {4} in " +
                                      "(select {5} from {6}.{7} where {8} = '{9}' group by {10} having count({11}) > 1)",
                          m_sMirProductFamily, "MIRCOMP", m_sLayerName, sFeatureClass,
                          m_sMirUnitID1, m_sMirUnitID1,
                          m_sMirProductFamily, "MIRCOMP", m_sLayerName, sFeatureClass,
                          m_sMirUnitID1, m_sMirUnitID1);

                    DataSet oResult = null;
                    ecRslt += m_dEngine.ExecSQL(sSQL, out oResult);
                    ecRslt += ConvertDataSetToGISRecords(oResult, oSchemaTable,
                        DataInconsistencyType.VersionDiscrepancy, records);
                }
                catch (Exception ex)
                {
                    ecRslt += new Result(1018L, ResultSeverity.Fatal,
                        string.Concat(@"Exception in ", sFunctionName, @". ", ex.Message));
                }
            }

            return ecRslt;
        }

		/// <summary>
		/// execute select
		/// </summary>
		/// <param name="oPntAsset">pointasset component</param>
		/// <param name="oSelect">operative collection to hold the select statements</param>
		/// <param name="sSQL">sql to hold the result</param>
		/// <returns>result</returns>
		protected override Result SelectAllRecords(IComponent oPntAsset, DBOperativeCollection oSelect, out string sSQL)
		{
			Result ecRslt = Result.Success;
			sSQL = null;
			
			var oWhere = new DBOperativeCollection();
			var nPlatform = oPntAsset.GetProvider().PlatformVendor;
			
			ecRslt = WhereItemInit(oWhere);			
			var sColumn = string.Format(@"{0}.{1}", CommonID, @"IsCurrent");
			oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColumn, ComparisonOperator.EqualsTo, @"Y"));
			WhereUnittype(oWhere);
			ecRslt = ServerApplication.GenerateSQL(oPntAsset.GetProvider(), oSelect, oWhere, out sSQL);

			return ecRslt;
		}

        /// <summary>
        /// The method chekc the orphan GIS data.
        /// </summary>
        /// <param name="oComp">MIR Component</param>
        /// <param name="records">An ArrayList to hold all of the QAQC records</param>
        /// <returns>The Result of the check orphan GIS data</returns>
        public override Result QueryGISOrphans(IComponent oComp, ArrayList records)
        {
            Result ecRslt = Result.Success;
            try
            {
                // The finally block always clears the flag, so an exception here cannot leave
                // later selects without the roadway-type columns.
                _excludeRWType = true;
                ecRslt += base.QueryGISOrphans(oComp, records);
            }
            catch (Exception ex)
            {
                // Exceptions become a Fatal result added to whatever the base returned, instead of
                // propagating to the caller.
                ecRslt += new Result(-1L, ResultSeverity.Fatal, ex);
            }
            finally
            {
                _excludeRWType = false;
            }
            return ecRslt;
        }

        /// <summary>
        /// The method queries the GIS data has changed key.
        /// </summary>
        /// <param name="oComp">MIR Component</param>
        /// <param name="records">An ArrayList to hold all of the QAQC records</param>
        /// <returns>The Result of the GIS datq with changed key</returns>
        public override Result QueryChangedKey(IComponent oComp, ArrayList records)
        {
            Result ecRslt = Result.Success;
            try
            {
                // Same pattern as QueryGISOrphans: the flag holds only for the duration of the
                // base call.
                _excludeRWType = true;
                ecRslt += base.QueryChangedKey(oComp, records);
            }
            catch (Exception ex)
            {
                ecRslt += new Result(-1L, ResultSeverity.Fatal, ex);
            }
            finally
            {
                _excludeRWType = false;
            }
            return ecRslt;
        }

        /// <summary>
        /// The method prepare the operatives the cllect the data from MIR table for rule Bad Data and GISOrphans.
        /// </summary>
        /// <param name="sProductFamily">Product Family</param>
        /// <param name="sCommonID">Common Id</param>
        /// <param name="oSelect">A DBOperativeCollection to hold the collection of DBOperatives</param>
        /// <returns>The Result of the prepraing operatives</returns>
        protected override Result PrepareSelectMirTblOperatives(DBOperativeCollection oSelect, String sProductFamily, string sCommonID)
        {
            if (!_excludeRWType)
            {
                // Adds the roadway-definition columns that the unit-type conditions below refer
                // to. They are skipped while _excludeRWType is set.
                oSelect.Add(new IDOperativeByCommonID(ProductFamily, m_sRwDefnCommonID, IDOperativeSubType.Column));
                oSelect.Add(new IDOperativeByCommonID(ProductFamily, m_sRwDefnType, IDOperativeSubType.Column));
            }
            return base.PrepareSelectMirTblOperatives(oSelect, sProductFamily, sCommonID);
        }

        /// <summary>
        /// The method prepare the operatives the cllect the data from MIR table for rule extended fields.
        /// </summary>
        /// <param name="sProductFamily">Product Family</param>
        /// <param name="sCommonID">Common Id</param>
        /// <param name="oSelect">A DBOperativeCollection to hold the collection of DBOperatives</param>
        /// <param name="mappings">a FieldMappingCollection to hold the collection of FieldMappings</param>
        /// <returns>The Result of the prepraing operatives</returns>
        protected override Result PrepareSelectMirTblOperatives(DBOperativeCollection oSelect, String sProductFamily, string sCommonID, FieldMappingCollection mappings)
        {
            if (!_excludeRWType)
            {
                oSelect.Add(new IDOperativeByCommonID(ProductFamily, m_sRwDefnCommonID, IDOperativeSubType.Column));
                oSelect.Add(new IDOperativeByCommonID(ProductFamily, m_sRwDefnType, IDOperativeSubType.Column));
            }
            return base.PrepareSelectMirTblOperatives(oSelect, sProductFamily, sCommonID, mappings);
        }

        /// <summary>
        /// This method is used to execute the SQL Statement.
        /// </summary>
        /// <param name="sSQL">A Set of QAQC SQL Statements</param>
        /// <param name="sTable">Schema Table retrieved from the BOManager</param>
        /// <param name="diType">DataInconsistency Type</param>
        /// <param name="records">An ArrayList to hold all of the QAQC records</param>
        /// <returns>The Result of the execution.</returns>
        protected override Result ExecuteSQLStatment(string sSQL, SchemaTable sTable, DataInconsistencyType diType, ArrayList records)
        {
            Result ecRslt = Result.Success;
            string sOriginalSQL = sSQL;
            // Applies only to SQL that references the roadway-type column. The "RWKEY = 1"
            // exclusion is replaced by a join between the component's unit type and the definition
            // key.
            if (sSQL.IndexOf("RWDEFN.RWTYPE") != -1)
            {
                sSQL = sSQL.Replace("NOT(RWDEFN.RWKEY = 1)", "COMPRW.UNITTYPE = RWDEFN.RWKEY");
                // If the exclusion text was not present, the replacement changes nothing, so the
                // join is appended instead. Without it the definition table would be unjoined.
                if (sSQL == sOriginalSQL)
                {
                    sSQL += " AND COMPRW.UNITTYPE = RWDEFN.RWKEY";
                }
            }
            ecRslt += base.ExecuteSQLStatment(sSQL, sTable, diType, records);
            return ecRslt;
        }

        /// <summary>
        /// This method is used to initialize where statement for querying Welririx Roadway data
        /// </summary>
        /// <param name="oWhere">column collection to save where statement</param>
        /// <returns>result status</returns>
		public override Result WhereItemInit(DBOperativeCollection oWhere)
		{
			WhereValidKey(oWhere);
            return base.WhereItemInit(oWhere);
		}
		protected override void WhereSameUnittype(DBOperativeCollection oWhere)
		{
			if (this.LayerHasUnitTypes())
			{
				var sMirColName = string.Format(@"{0}.{1}", this.MirCommonID, m_sMirUnittype);
				// The unit type is compared against the roadway type column of the
				// roadway-definition table, not the component's own column.
				var sColName = string.Format(@"{0}.{1}", this.m_sRwDefnType, this.m_sRwDefnType);
				oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.EqualSimilarTo, this.ProductFamily, sColName));



			}
		}
		/// <summary>
		/// This method is used to initialize where statement for querying Welririx Roadway data
		/// </summary>
		/// <param name="oWhere">column collection to save where statement</param>
		protected override void WhereDiffUnittype(DBOperativeCollection oWhere)
		{
			if (this.LayerHasUnitTypes())
			{
				var sMirColName = string.Format(@"{0}.{1}", this.MirCommonID, m_sMirUnittype);

				var sColName = string.Format(@"{0}.{1}", this.m_sRwDefnType, this.m_sRwDefnType);
				oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirColName, ComparisonOperator.NotEqual, this.ProductFamily, sColName));
			}
		}
		protected override void WhereUnittype(DBOperativeCollection oWhere)
		{
			if (this.LayerHasUnitTypes())
			{
				var sTypeCommontID = string.Format(@"{0}.{1}", m_sRwDefnCommonID, m_sRwtype);
				// An empty or null filter adds no condition, so all unit types are selected.
				if ((this.UnitTypeFilter != null) && (this.UnitTypeFilter.Length > 0))
				{
					oWhere.Add(new IDOperativeByCommonID(this.ProductFamily, sTypeCommontID, ComparisonOperator.EqualsTo, this.UnitTypeFilter));

				}
			}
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
			// Bad-data checks compare only against the current roadway version.
			oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColumn, ComparisonOperator.EqualsTo, @"Y"));

			WhereDiffID(oNtCol);

			return base.MirBadDataWhereItemInit(oWhere, oNtCol);
		}

        /// <summary>
        /// initialize where
        /// </summary>
        /// <param name="oWhere">where collection to hold the references </param>
        /// <returns>operative result</returns>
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
            WhereDiffKey(oWhere);
            WhereSameID(oWhere);
            var sColumn = string.Format(@"{0}.{1}", CommonID, @"IsCurrent");
            oWhere.Add(new IDOperativeByCommonID(ProductFamily, sColumn, ComparisonOperator.EqualsTo, @"Y"));
            
            return base.MirChangedKeyWhereItemInit(oWhere);
        }

		private static string EscapeSqlLiteral(object value)
		{
			return System.Convert.ToString(value).Replace("'", "''");
		}
		#endregion

    }

}
