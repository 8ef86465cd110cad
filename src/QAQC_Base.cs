/*
 * Compares one GIS layer, copied into a mirror table in the GIS schema (GIS.MIRCOMP by default),
 * with its asset table and adds the mismatches to a caller's list as QAQCRecord results.
 * Init(sTable, layerArgs) must run first: it gets the provider and data engine, stores the schema
 * table and layer arguments, and resets the keys already reported. CreateMirColumnsForLayer and
 * PopulateMirRecord(s) prepare mirror columns and rows. Each Query method then has its
 * Generate*Sql partner rebuild Columns, gather operatives from the Where*, Filter* and Select*
 * helpers, and render and splice the SQL; the orphan checks use MINUS on Oracle and NOT EXISTS on
 * SQL Server. ExecuteSQLStatment runs the SQL and ConvertDataSetToGISRecords adds de-duplicated
 * records.
 */
namespace Welririx.GIS
{
    using System;
	using System.Data;
	using System.Collections;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.Core.Data.Engine;
    using Welririx.Core.Security;
    using System.Collections.Generic;
    using System.Globalization;

	/// <summary>
	/// Operation methods for one table in Welririx.
	/// </summary>
	public class QAQC_Base
	{
        /// <summary>
        /// Column and table names spliced into SQL text. The m_sMir* names are columns of the
        /// mirror table in the GIS product family, and the rest are columns of the asset table.
        /// m_sMirCommonID and m_sMirComp hold the same table name, and m_sWelririxObjType names the
        /// extra field that ConvertRowToQAQCRecord appends to every record.
        /// </summary>
        protected const string m_sUnitID = "ID";
        protected const string m_sMirKey = "CompKey";
        protected const string m_sMirProductFamily = "GIS";
        protected const string m_sMirUnittype = "UnitType";
        protected const string m_sMirParLineNo = "PARLINENO";
        protected const string m_sMirCommonID = "MIRCOMP";
        protected const string m_sCompKey = "AssetKey";
        protected const string m_sCompType = "AssetType";
        protected const string m_sMirUnitID1 = "UnitID1";
        protected const string m_sMirCompType = "CompType";
        protected const string m_sMirUnitID2 = "UnitID2";
        protected const string m_sUnitID2 = "ID2";
        protected const string m_sLayerName = "LayerName";
        protected const string m_sFeatureID = "FeatureID";
        protected const string m_sMirComp = "MIRCOMP";
        protected const string m_sWelririxObjType = "COMPTYPE";
        protected const string m_sServiceStatus = "ServiceStatus";
        /// <summary>
        /// Per-record current flags. QueryVersionSetup takes the first mapping named by any of
        /// these four as the version column, and AddExtendedFields leaves all four out of the field
        /// comparison.
        /// </summary>
        protected const string m_sCurrentParcelField = "CURRPRCL";
        protected const string m_sCurrentPropertyField = "CURRPROP";
        protected const string m_sCurrentAddressField = "CURRADDR";
        protected const string m_sCurrentRoadwayField = "ISCURRENT";

        /// <summary>
        /// SQL text assembled in steps by the orphan and extended-field generators, each of which
        /// overwrites it. Minus and Union read it, so it must already hold the first statement when
        /// they are called.
        /// </summary>
        protected string                m_sFinal_Statement;
        /// <summary>
        /// Data engine that runs every statement; Init() sets it together with m_oProvider, and it
        /// is null until then.
        /// </summary>
        protected IDataEngine           m_dEngine;
	    /// <summary>
	    /// Provider whose PlatformVendor picks between the Oracle and SQL Server forms of each
	    /// statement; Init() fetches it only while it is null.
	    /// </summary>
	    protected CDBProvider           m_oProvider;
		/// <summary>
		/// Asset table schema stored by Init(sTable, layerArgs). ProductFamily, CommonID and
		/// ExpireDate read it, so they fail until that Init has run.
		/// </summary>
		protected SchemaTable	        m_sTable;
	    /// <summary>
	    /// Type code copied from the layer arguments. It selects mirror rows by CompType, gates
	    /// FilterAgencyDefinedType and is written into every QAQCRecord.
	    /// </summary>
	    protected int                   m_iWelririxType;
	    /// <summary>
	    /// Backing field of UnitTypeFilter; null or empty switches the unit type conditions off.
	    /// </summary>
	    protected string 				m_strUnitType = null;


	    /// <summary>
	    /// Qualified column names such as MIRCOMP.LayerName. Each Generate*Sql method clears this
	    /// list and refills it before building its select.
	    /// </summary>
	    private ArrayList m_aColumns                  = new ArrayList();

	    /// <summary>
	    /// Name of the asset table column that holds the unit type. WhereSameUnittype and
	    /// WhereDiffUnittype compare it with the mirror's UnitType column, and WhereUnittype
	    /// filters it.
	    /// </summary>
	    public virtual string sUnitType
	    {
	        get { return m_sMirUnittype; }
	    }

	    /// <summary>
	    /// Expire date column relative to the asset table. For a moniker containing AgencyDefined
	    /// it becomes Asset.ExpireDate, so CommonID plus this name has three dotted parts and
	    /// AddSelectColumnsToOperative gives it its own operative. Example: CommonID X yields
	    /// X.Asset.ExpireDate rather than X.ExpireDate.
	    /// </summary>
	    public virtual string ExpireDate
	    {
	        get { return (m_sTable.Moniker.Contains("AgencyDefined") ? "Asset.ExpireDate" : "ExpireDate"); }
	    }

		/// <summary>
		/// Asset key column, matched against MirKey on the mirror by WhereSameKey and WhereDiffKey.
		/// </summary>
		public virtual string Key { get { return m_sCompKey; } }
		public virtual string MirKey { get { return m_sMirKey; } }

		public virtual string ID { get { return m_sUnitID; } }
		public virtual string ID2 { get { return m_sUnitID2; } }

		public virtual string WelririxType { get { return m_sMirCompType; } }
        /// <summary>
        /// MirCommonID and MirTable return the same constant by default. MirCommonID qualifies
        /// columns and names the insert table, while MirTable names the table for DDL, deletes and
        /// catalog lookups.
        /// </summary>
        public virtual string MirCommonID { get { return m_sMirComp; } }
        public virtual string MirTable { get { return m_sMirComp; } }
		
		public string ProductFamily { get { return m_sTable.ProductFamily; } }
		public string CommonID { get { return m_sTable.CommonID; } }
		public int WelririxObjType { get { return m_iWelririxType; } }

	    /// <summary>
	    /// Tolerance for float comparisons in AddExtendedFields. The number of zeros in the string
	    /// gives the rounding precision, six here, and the string itself is the allowed difference.
	    /// </summary>
	    protected string m_strTollerence = ".0000001";

        /// <summary>
        /// Cap on the records list filled by ConvertDataSetToGISRecords; 0 means no cap.
        /// </summary>
        private int _MaxQAQCResults = 0;

	    public string UnitTypeFilter
		{
			get{return m_strUnitType;}
			set{m_strUnitType = value;}
		}

        public int MaxQAQCResults
        {
            get { return _MaxQAQCResults; }
            set { _MaxQAQCResults = value; }
        }

		public ArrayList Columns
		{
			get{return m_aColumns;}
			set{m_aColumns=value;}
		}

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// O'Neil becomes O''Neil. Null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Renders a number in invariant culture, so the decimal separator is always a point.
        /// INTEGER values go through decimal and print without an exponent; other types use the
        /// round-trip R format of double, which can print an exponent form such as 1E-07 for very
        /// small values.
        /// </summary>
        private static string FormatNumericLiteral(object value, string sColType)
        {
            if (sColType == "INTEGER")
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Empties the mirror table for every layer and type at once; RemoveMirRecordsByType limits
        /// the delete to one type.
        /// </summary>
        public virtual Result RemoveMirRecords()
        {
            Result oRes = Result.Success;
            string sTblName = "GIS." + MirTable;
            string sSQL = String.Format("DELETE FROM {0}", sTblName);
            oRes = m_dEngine.ExecSQLNonSelect(sSQL, null);
            return oRes;
        }

        /// <summary>
        /// Does no work and returns a new Result; the overload that takes a column name does the
        /// drop.
        /// </summary>
        public virtual Result RemoveMappedColumnsByType()
        {
            Result oRes = new Result();
            return oRes;
        }

        /// <summary>
        /// Drops one mirror column only when the catalog shows it. A failed lookup is returned as
        /// it is and nothing is dropped. The name is spliced in unquoted, so it must be a plain
        /// identifier such as GetExtendedFieldName produces.
        /// </summary>
        public virtual Result RemoveMappedColumnsByType(string sExtendedField)
        {
            Result oRes = Result.Success;
            bool bExists = false;

            oRes = CheckIfColumnExists(sExtendedField, out bExists);

            if (oRes.IsSuccess == true)
            {
                if (bExists == true)
                {
                    string sTblName = "GIS." + MirTable;
                        string sSQL = String.Format("ALTER TABLE {0} DROP COLUMN {1}",
                            sTblName, sExtendedField);
                        oRes = m_dEngine.ExecSQLNonSelect(sSQL, null);
                }
            }
            return oRes;
        }

        /// <summary>
        /// Deletes the mirror rows of one type; for example, 12 gives DELETE FROM GIS.MIRCOMP WHERE
        /// COMPTYPE=12 with the default table name.
        /// </summary>
        public virtual Result RemoveMirRecordsByType(int welririxObjtype)
        {
            Result oRes = Result.Success;
            string sTblName = "GIS." + MirTable;
            string sSQL = String.Format("DELETE FROM {0} WHERE COMPTYPE={1}", sTblName, welririxObjtype.ToString());
            oRes = m_dEngine.ExecSQLNonSelect(sSQL, null);
            return oRes;
        }

        /// <summary>
        /// Looks the column up in the catalog: ALL_TAB_COLUMNS on Oracle, otherwise SysObjects
        /// joined to SysColumns and restricted to user tables. bExists is true only when the query
        /// succeeded and the engine reported data. The query result is returned, so a failure
        /// reaches the caller.
        /// </summary>
        public virtual Result CheckIfColumnExists(string sColumnName, out bool bExists)
        {
            Result oRes = Result.Success;
            bExists = false;

            string sSQL = "";
            if (m_oProvider.PlatformVendor == PlatformVendor.Oracle)
            {
                sSQL = String.Format(@"SELECT * FROM ALL_TAB_COLUMNS WHERE TABLE_NAME='{0}' AND COLUMN_NAME='{1}'", 
                    MirTable, EscapeSqlLiteral(sColumnName));
            }
            else
            {
                sSQL = String.Format(@"SELECT * FROM SysObjects O INNER JOIN SysColumns C ON O.ID=C.ID WHERE ObjectProperty(O.ID,'IsUserTable')=1 AND O.Name='{0}' AND C.Name='{1}'", 
                    MirTable, EscapeSqlLiteral(sColumnName));
            }

            DataSet dsResult;
            oRes = m_dEngine.ExecSQL(sSQL, out dsResult);

            if ((oRes.IsSuccess == true) && (oRes.IsNoDataFound == false))
            {
                bExists = true;
            }
            return oRes;
        }
        
        /// <summary>
        /// Rebuilds one mirror column per field mapping. An existing column of that name is dropped
        /// first, then the column is re-added with the type from GetColumnType. The loop stops at
        /// the first mapping that starts with a failed result, and GetColumnType throws on an
        /// unknown type code.
        /// </summary>
        public virtual Result CreateMirColumnsForLayer(LayerArgs LayerArgs)
        {
            Result oRes = Result.Success;
            for (int i = 0; i < LayerArgs.Mappings.Count && oRes.IsSuccess; i++)
            {
                bool bExists = false;
                FieldMapping oFieldMap = LayerArgs.Mappings[i];
                string sExtendedField = GetExtendedFieldName(oFieldMap);
                oRes += CheckIfColumnExists(sExtendedField, out bExists);
                if (bExists == true)
                {
                    oRes += RemoveMappedColumnsByType(sExtendedField);                 
                }

                string sColType = GetColumnType(m_oProvider.PlatformVendor, oFieldMap.Type);
                // VARCHAR needs a length. On SQL Server, lengths over 128 become VARCHAR(MAX);
                // otherwise the mapping length is used. For example, 200 gives VARCHAR(MAX) on SQL
                // Server and VARCHAR( 200 ) on Oracle.
                if (sColType == "VARCHAR")
                {
                    if (oFieldMap.Length > 128 && m_oProvider.PlatformVendor == PlatformVendor.SqlServer)
                    {
                        sColType += "(MAX)";
                    }
                    else
                        sColType = sColType + "( " + oFieldMap.Length.ToString() + " )";
                }
                // The column name comes from GetExtendedFieldName, so it is at most 30 characters
                // and matches the name PopulateMirRecord and AddExtendedFields use.
                string sTblName = "GIS." + MirTable;
                string sSQL = String.Format("ALTER TABLE {0} ADD {1} {2}", sTblName, sExtendedField, sColType);

                oRes += m_dEngine.ExecSQLNonSelect(sSQL, null);
            }
            return oRes;
        }

        /// <summary>
        /// Returns the catalog type name of a column, or VARCHAR when the query fails or finds no
        /// row. Its own result is added into p_Res, so the caller sees failures.
        /// </summary>
        private string GetWelririxDBColumnType(string p_sTableName, string p_sColumnName, ref Result p_Res)
        {
            string colType = "VARCHAR";
            DataSet result;

            string sSQL = String.Empty;

            if (m_oProvider.PlatformVendor == PlatformVendor.Oracle)
            {
                sSQL = String.Format(@"SELECT DATA_TYPE FROM ALL_TAB_COLUMNS WHERE TABLE_NAME='{0}' AND COLUMN_NAME='{1}'", EscapeSqlLiteral(p_sTableName), EscapeSqlLiteral(p_sColumnName));
            }
            else
            {
                sSQL = String.Format(@"SELECT T.NAME FROM SysObjects O INNER JOIN SysColumns C ON O.ID=C.ID INNER JOIN SysTypes T ON C.XUSERTYPE=T.XUSERTYPE WHERE ObjectProperty(O.ID,'IsUserTable')=1 AND O.Name='{0}' AND C.Name='{1}'", EscapeSqlLiteral(p_sTableName), EscapeSqlLiteral(p_sColumnName));
            }

            p_Res += m_dEngine.ExecSQL(sSQL, out result);

            if (p_Res.IsSuccess == true && result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)// case it is not OK return SDE column type
            {
                colType = result.Tables[0].Rows[0][0].ToString();
            }

            return colType;
        }

        /// <summary>
        /// Inserts one GIS record into the mirror table as a single INSERT built from the record's
        /// fields. On Oracle the key column, MIRCOMPKEY with the default names, takes the next
        /// value of the sequence GIS.ZEQ_MIRCOMP; on SQL Server no key column is listed. Column
        /// names pass through GetExtendedFieldName, and a failed insert is thrown as an Exception
        /// instead of being returned.
        /// </summary>
        public virtual Result PopulateMirRecord(GISRecord record)
        {
            string sMethodName = "QAQC_Base.PopulateMirRecord";
            Result oRes = Result.Success;

            string sSQL = "INSERT INTO GIS." + MirCommonID;
            string sCols = "";
            string sColVals = "";

            bool bUnitTypeExists = false;
            if (m_oProvider.PlatformVendor == PlatformVendor.Oracle)
            {
                sCols = "( " + MirCommonID + "KEY , LAYERNAME";
                sColVals = "( GIS." + "ZEQ_" + MirCommonID + ".NEXTVAL" + ",'" + EscapeSqlLiteral(record.LayerName) + "' ";
            }
            else
            {
                sCols = "( LAYERNAME";
                sColVals = "( '" + EscapeSqlLiteral(record.LayerName) + "' ";
            }
            string sBlankValue = " ";

            // Hook that runs before any field is read, so a derived class can change the record's
            // fields first.
            ProcessAbsentPrifields(record);

            for (int i = 0; i < record.FieldCol.Count; i++)
            {
                GISField field = record.FieldCol[i];

                // Mirror keys that are nonzero and below 1000 are stored as 0, negatives included:
                // 57 and -3 become 0, while 1000 and 1500 stay. The value must parse as an integer
                // or Int32.Parse throws. The change is made on the record's own field.
                if (field.Name.ToUpper() == MirKey.ToUpper())
                {
                    int key = Int32.Parse(field.Value.ToString());
                    if (key != 0 && key < 1000)
                    {
                        field.Value = 0;
                    }
                }

                // Type codes above 5002 are stored as 0; for example, 5003 becomes 0 while 5002
                // stays.
                if (field.Name.ToUpper() == WelririxType.ToUpper())
                {
                    int comptype = Int32.Parse(field.Value.ToString());
                    if (comptype > 5002)
                    {
                        field.Value = 0;
                    }
                }

                string sColType = GetColumnType(m_oProvider.PlatformVendor, field.Type);
                if (sColType == "VARCHAR")
                {
                    // Empty text is stored as a single space. AddExtendedFields relies on this by
                    // treating a null asset value as equal to a mirror value of one space.
                    if (field.Value.ToString().Length == 0)
                        field.Value = sBlankValue;

                    sColVals = sColVals + ",'" + field.Value.ToString().Replace("'", "''") + "'";
                }
                else if (sColType == "DATETIME" || sColType == "DATE")
                {
                    string sDate = "";
                    if (m_oProvider.PlatformVendor == PlatformVendor.SqlServer)
                    {
                        string sDt = "";
                        // An empty date skips the whole field with continue, so neither the value
                        // nor the column name is added and the two lists stay aligned. The column
                        // then gets its default.
                        if (Utilities.IsEmptyValue(field.Value)) continue;
                        DateTime d = (DateTime)field.Value;
                        // SQL Server gets a quoted month/day/year literal and Oracle an explicit
                        // to_date with day/month/year. Both keep only the date part and drop any
                        // time of day.
                        sDt = d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                        sColVals = sColVals + ",'" + sDt + "'";
                    }
                    else
                    {
                        if (Utilities.IsEmptyValue(field.Value)) continue;
                        string sDto = ((DateTime)field.Value).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        sDate = "to_date('" + sDto + "', 'dd/MM/yyyy')";
                        sColVals = sColVals + "," + sDate;						
                    }
                }
                else
                    sColVals = sColVals + "," + FormatNumericLiteral(field.Value, sColType);

                // The name is added only after a value was appended, which keeps column and value
                // positions paired.
                sCols = sCols + ", " + GetExtendedFieldName(field.Name);
                if (field.Name.ToUpper() == "UNITTYPE")
                    bUnitTypeExists = true;
            }
            // A record without a UNITTYPE field still names the column, with an explicit NULL.
            if (!bUnitTypeExists)
            {
                sCols += ", UNITTYPE";
                sColVals += ", NULL";
            }
            sCols = sCols + " )";
            sColVals = sColVals + " )";
            sSQL = sSQL + sCols + " VALUES " + sColVals;

            oRes += m_dEngine.ExecSQLNonSelect(sSQL, null);
            if (!oRes.IsSuccess)
            {
                string sError = "Exception in" + sMethodName + oRes.Description;
                throw new Exception(sError);
            }
            return oRes;
        }

        /// <summary>
        /// Batches the PopulateMirRecord inserts for many records into one BEGIN ... END block sent
        /// in a single call, with each INSERT ending in a semicolon. Per-field handling matches
        /// PopulateMirRecord, and a failed block is thrown as an Exception.
        /// </summary>
        public virtual Result PopulateMirRecords(List<GISRecord> records)
        {
            string sMethodName = "QAQC_Base.PopulateMirRecord";
            Result oRes = Result.Success;

            string sSQL = "BEGIN ";

            string sCols = "";
            string sColVals = "";
            bool bUnitTypeExists = false;
            foreach (GISRecord record in records)
            {
                sSQL += "INSERT INTO GIS." + MirCommonID;
                if (m_oProvider.PlatformVendor == PlatformVendor.Oracle)
                {
                    sCols = "( " + MirCommonID + "KEY , LAYERNAME";
                    sColVals = "( GIS." + "ZEQ_" + MirCommonID + ".NEXTVAL" + ",'" + EscapeSqlLiteral(record.LayerName) + "' ";
                }
                else
                {
                    sCols = "( LAYERNAME";
                    sColVals = "( '" + EscapeSqlLiteral(record.LayerName) + "' ";
                }
                string sBlankValue = " ";

                ProcessAbsentPrifields(record);

                for (int i = 0; i < record.FieldCol.Count; i++)
                {
                    GISField field = record.FieldCol[i];

                    if (field.Name.ToUpper() == MirKey.ToUpper())
                    {
                        int key = Int32.Parse(field.Value.ToString());
                        if (key != 0 && key < 1000)
                        {
                            field.Value = 0;
                        }
                    }

                    if (field.Name.ToUpper() == WelririxType.ToUpper())
                    {
                        int comptype = Int32.Parse(field.Value.ToString());
                        if (comptype > 5002)
                        {
                            field.Value = 0;
                        }
                    }

                    string sColType = GetColumnType(m_oProvider.PlatformVendor, field.Type);
                    if (sColType == "VARCHAR")
                    {
                        if (field.Value.ToString().Length == 0)
                            field.Value = sBlankValue;

                        sColVals = sColVals + ",'" + field.Value.ToString().Replace("'", "''") + "'";
                    }
                    else if (sColType == "DATETIME" || sColType == "DATE")
                    {
                        string sDate = "";
                        if (m_oProvider.PlatformVendor == PlatformVendor.SqlServer)
                        {
                            string sDt = "";
                            if (Utilities.IsEmptyValue(field.Value)) continue;
                            DateTime d = (DateTime)field.Value;
                            sDt = d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                            sColVals = sColVals + ",'" + sDt + "'";
                        }
                        else
                        {
                            if (Utilities.IsEmptyValue(field.Value)) continue;
                            string sDto = ((DateTime)field.Value).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                            sDate = "to_date('" + sDto + "', 'dd/MM/yyyy')";
                            sColVals = sColVals + "," + sDate;
                        }
                    }
                    else
                        sColVals = sColVals + "," + FormatNumericLiteral(field.Value, sColType);

                    sCols = sCols + ", " + GetExtendedFieldName(field.Name);
                    if (field.Name.ToUpper() == "UNITTYPE")
                        bUnitTypeExists = true;
                }
                if (!bUnitTypeExists)
                {
                    sCols += ", UNITTYPE";
                    sColVals += ", NULL";
                }
                sCols = sCols + " )";
                sColVals = sColVals + " )";
                sSQL = sSQL + sCols + " VALUES " + sColVals;

                sSQL += ";";
            }

            sSQL += "END;";

            oRes += m_dEngine.ExecSQLNonSelect(sSQL, null);
            if (!oRes.IsSuccess)
            {
                string sError = "Exception in" + sMethodName + oRes.Description;
                throw new Exception(sError);
            }
            return oRes;
        }

		/// <summary>
		/// Runs Init() for the provider and engine, then stores the schema and layer arguments. It
		/// also starts an empty table of reported keys, so results from an earlier run no longer
		/// suppress new ones. The fields are set even when Init() failed, and that failed result is
		/// returned.
		/// </summary>
		public Result Init(SchemaTable sTable, LayerArgs layerArgs)
		{
			Result result = Result.Success;	
			result = this.Init();
			m_sTable = sTable;
		    _layerArgs = layerArgs;
			m_iWelririxType = _layerArgs.WelririxObjtype;
            m_ResultsHashTable = new Hashtable();
			return result;
		}

        /// <summary>
        /// Sets the result cap before delegating, so ConvertDataSetToGISRecords sees it from the
        /// first query.
        /// </summary>
        public Result Init(SchemaTable sTable, LayerArgs layerArgs, int iMaxQAQCResults)
        {
            Result result = Result.Success;
            _MaxQAQCResults = iMaxQAQCResults;
            result += this.Init(sTable ,layerArgs);
            return result;
        }

		/// <summary>
		/// Fetches the current user's provider and, after a successful fetch, an engine for it.
		/// Once m_oProvider is set, later calls do nothing.
		/// </summary>
		public Result Init()
		{
			Result oResult = Result.Success;
			if (m_oProvider == null)
			{
				oResult += ServerApplication.GetProvider(UserSecurityService.CurrentUser.ProviderName, out m_oProvider);
				if (m_dEngine == null && oResult.IsSuccess)
					oResult += Welririx.Core.Data.DataFactory.GetInstance().GetEngine(m_oProvider, out m_dEngine);
			}
			return oResult;
		}

        /// <summary>
        /// Layer arguments; FeatureClass is the layer name matched in the mirror and put on each
        /// record.
        /// </summary>
        protected LayerArgs _layerArgs;
        /// <summary>
        /// Keys of results already added. They are shared by every Query method until Init(sTable,
        /// layerArgs) replaces the table, and ConvertDataSetToGISRecords uses them to skip repeats.
        /// </summary>
        private Hashtable m_ResultsHashTable;

        /// <summary>
        /// Adds the asset expire date column to Columns for the orphan select.
        /// </summary>
        public virtual Result SelectItemInit()
        {
            Result result = Result.Success;

            string column = string.Format("{0}.{1}", CommonID, ExpireDate);
            Columns.Add(column);
            return result;
        }

        /// <summary>
        /// Adds the mirror layer name, feature ID and mirror key; with the default names these are
        /// MIRCOMP.LayerName, MIRCOMP.FeatureID and MIRCOMP.CompKey. ConvertDataSetToGISRecords
        /// needs FeatureID for its duplicate key.
        /// </summary>
        public virtual Result GISSelectItemInit()
        {
            Result result = Result.Success;

            string column = string.Format("{0}.{1}", MirCommonID, m_sLayerName);
            Columns.Add(column);

            column = string.Format("{0}.{1}", MirCommonID, m_sFeatureID);
            Columns.Add(column);

            column = string.Format("{0}.{1}", MirCommonID, MirKey);
            Columns.Add(column);
            return result;
        }
        
        /// <summary>
        /// Adds nothing here. Every where builder and SelectAllRecords calls it first, so
        /// conditions that a derived class adds lead the collection.
        /// </summary>
        public virtual Result WhereItemInit(DBOperativeCollection oWhere)
        {
            Result result = Result.Success;
            return result;
        }
		/// <summary>
		/// Collects the bad-data conditions into oWhere in a fixed order. oNtCol is added as one
		/// nested group, whatever the caller put in it.
		/// </summary>
		public virtual Result MirBadDataWhereItemInit(DBOperativeCollection oWhere, DBOperativeCollection oNtCol)
		{
			Result result = Result.Success;

			// // 1,2. not the same apn and welririx type
			WhereItemInit(oWhere);
			// 2. not in the valid welririx type list: PARCEL, ADDRESS, PROPERTY
			IDOpNestCollection ondNtCol = new IDOpNestCollection(oNtCol, Concatinator.AND, Concatinator.NONE);
			ondNtCol.Collection = oNtCol;
			oWhere.Add(ondNtCol);

			// 3. Not the same key.
			WhereSameKey(oWhere);

			// 3. welririx type.
			WhereWelririxType(oWhere);

			// 4. not the same layer.
			WhereMirLayer(oWhere);

			// 5. unittype <> unittypefilter.
			WhereMirUnittype(oWhere);

            // 6 expired polygons
            FilterExpiredRecords(oWhere);

            // 7. filter status codes
            FilterStatusCodes(oWhere);
            
            // 8. filter agency defined feautres that are not in a valid agency defined type
            FilterAgencyDefinedType(oWhere);

            return result;
		}

        /// <summary>
        /// Same steps as MirBadDataWhereItemInit, without the caller's nested group and without
        /// WhereSameKey.
        /// </summary>
        public virtual Result MirExtendedFieldsWhereItemInit(DBOperativeCollection oWhere)
        {
            Result result = Result.Success;

            // 1,2. not the same apn and welririx type
            WhereItemInit(oWhere);

            // 3. welririx type.
            WhereWelririxType(oWhere);

            // 4. not the same layer.
            WhereMirLayer(oWhere);

            // 5. unittype <> unittypefilter.
            WhereMirUnittype(oWhere);

            // 6 expired polygons
            FilterExpiredRecords(oWhere);

            // 7. filter status codes
            FilterStatusCodes(oWhere);
                        
            // 8. filter agency defined feautres that are not in a valid agency defined type
            FilterAgencyDefinedType(oWhere);
            return result;
        }

        /// <summary>
        /// Adds the same conditions, in the same order, as MirExtendedFieldsWhereItemInit; being a
        /// separate virtual method, it can be replaced on its own.
        /// </summary>
        public virtual Result MirChangedKeyWhereItemInit(DBOperativeCollection oWhere)
		{
			Result result = Result.Success;

			// 1,2. not the same apn and welririx type
			WhereItemInit(oWhere);

			// 3. welririx type.
			WhereWelririxType(oWhere);

			// 4. not the same layer.
			WhereMirLayer(oWhere);

			// 5. unittype <> unittypefilter.
			WhereMirUnittype(oWhere);

            // 6 expired polygons
            FilterExpiredRecords(oWhere);

            // 7. filter status codes
            FilterStatusCodes(oWhere);
                        
            // 8. filter agency defined feautres that are not in a valid agency defined type
            FilterAgencyDefinedType(oWhere);

            return result;
		}

        /// <summary>
        /// Loads the status code settings on each call. It adds ServiceStatus IN (codes) only when
        /// codes are configured and the asset table has a column with the ServiceStatus common ID;
        /// otherwise nothing is added. The codes are copied from the array into an ArrayList for
        /// the operand.
        /// </summary>
        protected virtual void FilterStatusCodes(DBOperativeCollection oWhere)
        {
            StatusCodeFilters codeLoader = new StatusCodeFilters();
            codeLoader.Load();

            if (codeLoader.FilteredStatusCodes.Length > 0)
            {
                SchemaColumn oColumn = m_sTable.Columns.GetByCommonId(m_sServiceStatus);
                if (oColumn != null)
                {
                    ArrayList statusCodes = new ArrayList();
                    foreach (string code in codeLoader.FilteredStatusCodes)
                        statusCodes.Add(code);

                    oWhere.Add(new IDOperativeByCommonID(
                        this.ProductFamily,
                        string.Format("{0}.{1}", this.CommonID, m_sServiceStatus),
                        ComparisonOperator.IN,
                        statusCodes
                    ));
                }
            }
        }

        /// <summary>
        /// When expired records are hidden, adds one nested group on the asset expire date: null,
        /// or at least the current database time (SYSDATE on Oracle, GETDATE() on SQL Server). When
        /// ShowExpired is true, nothing is added.
        /// </summary>
        protected virtual void FilterExpiredRecords(DBOperativeCollection oWhere)
        {
            StatusCodeFilters codeLoader = new StatusCodeFilters();
            codeLoader.Load();

            if (codeLoader.ShowExpired == false)
            {
                DBOperativeCollection
                    oNtCol = new DBOperativeCollection();        // IS NULL or not yet expired

                string sCol = string.Format("{0}.{1}", CommonID, ExpireDate);
                oNtCol.Add(new IDOperativeByCommonID(ProductFamily, sCol, ComparisonOperator.IS_NULL));

                if (this.m_oProvider.PlatformVendor == PlatformVendor.Oracle)
                    oNtCol.Add(new IDOperativeByCommonID(ProductFamily, sCol, ComparisonOperator.GT_EQ, "SYSDATE"));
                else
                    oNtCol.Add(new IDOperativeByCommonID(ProductFamily, sCol, ComparisonOperator.GT_EQ, "GETDATE()"));

                oWhere.Add(new IDOpNestCollection(oNtCol, Concatinator.AND, Concatinator.NONE));
            }
        }

        /// <summary>
        /// Only for type codes from 1000 through 4999, adds AssetType = type on the asset table;
        /// 1200 adds it, while 999 and 5000 add nothing.
        /// </summary>
        private void FilterAgencyDefinedType(DBOperativeCollection oWhere)
        {
            if (m_iWelririxType >= 1000 && m_iWelririxType < 5000)
            {
                string sCol = string.Format("{0}.{1}", CommonID, m_sCompType);
                oWhere.Add(new IDOperativeByCommonID(ProductFamily, sCol, ComparisonOperator.EQUALTO, m_iWelririxType));
            }
        }

        /// <summary>
        /// Adds nothing here; GetNotExistsClause calls it.
        /// </summary>
        public virtual Result MirGISOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
			Result result = Result.Success;
			return result;
		}

		/// <summary>
		/// The status and type filters come first and the mirror layer last. WhereMirLayer writes
		/// its own leading AND only when the collection already holds operatives.
		/// </summary>
		public virtual Result WelririxOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
			Result oRes			  = Result.Success;

            FilterExpiredRecords(oWhere);
            FilterStatusCodes(oWhere);
            FilterAgencyDefinedType(oWhere);

            WhereMirLayer(oWhere);

            return oRes;
		}

		/// <summary>
		/// Renders one statement from two groups nested in one collection. The first group carries
		/// the orphan filters, and the second requires the same key and the same mirror layer.
		/// </summary>
		protected virtual Result SelectByTheSameIDAndKey( IComponent oPntAsset, DBOperativeCollection oSelect, out string sSQL)
		{
			Result oRes	      = Result.Success;
			sSQL              = null;

			DBOperativeCollection
				oOnWhereCol   = new DBOperativeCollection();
			WelririxOrphansWhereItemInit(oOnWhereCol);
			IDOpNestCollection
				oOnCol        = new IDOpNestCollection(oOnWhereCol, Concatinator.NONE, Concatinator.AND);
			// Where
			DBOperativeCollection
				oWhereCol     = new DBOperativeCollection();
			WhereSameKey(oWhereCol);
			WhereMirLayer(oWhereCol);
			IDOpNestCollection
				oWhere        = new IDOpNestCollection(oWhereCol, Concatinator.NONE, Concatinator.AND);

			DBOperativeCollection
				oCollection   = new DBOperativeCollection();
			oCollection.Add(oOnCol);
			oCollection.Add(oWhere);
            oRes = ServerApplication.GenerateSQL(oPntAsset.GetProvider(), oSelect, oCollection, out sSQL);
			return oRes;
		}

		/// <summary>
		/// Generates the orphan query, then runs it. The generator throws on failure, so its errors
		/// reach the caller as exceptions, while ExecuteSQLStatment returns its errors as a failed
		/// Result.
		/// </summary>
		public virtual Result QueryWelririxOrphans( IComponent oComp, ArrayList records)
		{
			Result result = Result.Success;
			string sqlStatement = null;
			SchemaTable schemaTable = oComp.GetTheSchemaTable();

            result = GenerateWelririxOrphansSql(oComp, out sqlStatement);
            
            if (result.IsSuccess)
            {
                result += ExecuteSQLStatment(sqlStatement, schemaTable, DataInconsistencyType.WelririxOrphans, records);   
            }

			return result;
		}

        /// <summary>
        /// Builds SQL for asset rows that have no mirror row with the same key in this layer.
        /// Columns is rebuilt and the select comes from PrepareSelectOperatives. Both branches
        /// start from SelectAllRecords: Oracle subtracts the matched rows with MINUS, and SQL
        /// Server rebuilds the statement around a NOT EXISTS subquery. Any exception is rethrown
        /// with the method name, and a failed result is thrown too.
        /// </summary>
        public virtual Result GenerateWelririxOrphansSql(IComponent oComp, out string sSQL)
        {
            Result oRes = Result.Success;
            sSQL = null;

            string sMethodName = "QAQC_Base.GenerateWelririxOrphansSql";

            try
            {
                #region Init
                Columns.Clear();
                oComp.GetTheSchemaTable();
                oRes += SelectItemInit();

                // Create two DBOperatives; on and where. Before they will be put 
                // into collection respeciveity. And then create a opNestCollection( collection = new Collection, where = specified Where).
                // Select collection
                DBOperativeCollection
                    oSelect = new DBOperativeCollection();

                // 1. Welririx related.
                oRes += PrepareSelectOperatives(oSelect);
                #endregion

                #region Logic
                // 2. Welririx idea is different from GIS idea.
                DBOperativeCollection
                    oWhere = new DBOperativeCollection();
                PlatformVendor ePlatformVendor = oComp.GetProvider().PlatformVendor;
                if (ePlatformVendor == PlatformVendor.Oracle)
                {
                    // SAME VALID WELRIRIX KEYS
                    oRes += SelectAllRecords(oComp, oSelect, out sSQL);
                    // Oracle branch: the first statement stays in m_sFinal_Statement so that Minus
                    // can append to it.
                    m_sFinal_Statement = sSQL;

                    FilterExpiredRecords(oWhere);
                    FilterStatusCodes(oWhere);
                    FilterAgencyDefinedType(oWhere);
                    if (oWhere.Count > 0)
                    {
                        // The filter conditions are cut from a second generated statement and
                        // joined onto the first statement's WHERE clause, so that statement must
                        // already have one.
                        m_sFinal_Statement += " AND ";
                        oRes += ServerApplication.GenerateSQL(oComp.GetProvider(), oSelect, oWhere, out sSQL);
                        m_sFinal_Statement += GetWhereClause(sSQL);
                    }

                    // THE SAME WELRIRIX KEY AND TYPE BUT NOT THE SAME LAYER, MIGHT CAUSE BY MIXED ASSET
                    oRes += SelectByTheSameIDAndKey(oComp, oSelect, out sSQL);
                    // Both sides of MINUS come from the same oSelect, so their column lists match,
                    // as MINUS requires.
                    m_sFinal_Statement = Minus(sSQL);
                }
                else
                {
                    // SAME VALID WELRIRIX KEYS
                    oRes += SelectAllRecords(oComp, oSelect, out sSQL);
                    // SQL Server branch: keeps the generated SELECT list and joins, replaces the
                    // FROM with the product-family table, and reuses the where text of the first
                    // statement.
                    m_sFinal_Statement = GetSelectAndFromClause(oComp.GetProvider(), oSelect, ProductFamily, CommonID, sSQL);
                    m_sFinal_Statement += GetInnerJoinClause(oComp.GetProvider(), oSelect, ProductFamily, CommonID, sSQL);
                    string sNotExists = " WHERE " + GetWhereClause(sSQL);
                    sNotExists += " AND ";
                    
                    FilterExpiredRecords(oWhere);
                    FilterStatusCodes(oWhere);
                    FilterAgencyDefinedType(oWhere);
                    if (oWhere.Count > 0)
                    {
                        oRes = ServerApplication.GenerateSQL(oComp.GetProvider(), oSelect, oWhere, out sSQL);
                        sNotExists += GetWhereClause(sSQL);
                        sNotExists += " AND ";
                    }

                    // THE SAME WELRIRIX KEY AND TYPE BUT NOT THE SAME LAYER, MIGHT CAUSE BY MIXED ASSET
                    oSelect.Clear();
                    SelectKey(oSelect);
                    SelectMirKey(oSelect);
                    oRes += SelectByTheSameIDAndKey(oComp, oSelect, out sSQL);
                    sNotExists += GetNotExistsClause(oComp.GetProvider(), oSelect, m_sMirProductFamily, MirCommonID, GetWhereClause(sSQL));
                    
                    m_sFinal_Statement += sNotExists;
                }
                #endregion
                sSQL = m_sFinal_Statement;
            }
            catch (Exception exc)
            {
                string sError = "Exception in " + sMethodName + ". " + exc.Message;
                throw new Exception(sError);
            }
            if (oRes.IsSuccess == false)
            {
                throw new Exception(oRes.Description);
            }
            return oRes;
        }

		public virtual Result QueryGISOrphans( IComponent oComp, ArrayList records)
		{
            Result result = Result.Success;
            string sqlStatement = null;
            SchemaTable schemaTable = oComp.GetTheSchemaTable();

            result = GenerateGISOrphansSql(oComp, out sqlStatement);

            if (result.IsSuccess)
            {
                result += ExecuteSQLStatment(sqlStatement, schemaTable, DataInconsistencyType.GISOrphans, records);
            }

            return result;
		}

		/// <summary>
		/// Builds SQL for mirror rows of this layer that have no matching asset row, selecting from
		/// the mirror table. On Oracle three statements are chained with MINUS. On SQL Server the
		/// first statement's where text is followed by two NOT EXISTS subqueries against the asset
		/// table. The matching statements come from SelectMirTblByTheSameID and
		/// SelectMirTblByTheSameKey, and the final text takes whatever those return.
		/// </summary>
		public virtual Result GenerateGISOrphansSql( IComponent oComp, out string sSQL)
		{
			Result oRes			      = Result.Success;
			sSQL                      = null;

            string sMethodName = "QAQC_Base.GenerateGISOrpahnsSql";

            try
            {
                #region Init
                // Create two DBOperatives; on and where. Before they will be put 
                // into collection respectively. And then create a opNestCollection( collection = On, where = Where).
                // Select collection
                Columns.Clear();
                oRes += GISSelectItemInit();
                SchemaTable oTbl = oComp.GetTheSchemaTable();
                DBOperativeCollection
                    oSelect   = new DBOperativeCollection();
                oRes += PrepareSelectMirTblOperatives(oSelect, oTbl.ProductFamily, oTbl.CommonID);
                #endregion

                #region Logic
                // 2. Use oSelect as it is.
                PlatformVendor platformType = oComp.GetProvider().PlatformVendor;
                if (platformType == PlatformVendor.Oracle)
                {
                    // A. Union all of three results except "Union next" ,which means last sentence(sSQL) is going to be "minused".
                    // I. Same Welririx key, welririx type, layername, unittype, exclude these three from MIRCOMP
                    oRes += SelectMirTblAllRecords(oComp, oSelect, out sSQL);
                    // Minus appends to m_sFinal_Statement, so each step both reads and replaces
                    // it: A, then A MINUS B, then A MINUS B MINUS C.
                    m_sFinal_Statement = sSQL;

                    // II. Different Welririx key, same welririx id, welririx type, layername, unittype
                    oRes += SelectMirTblByTheSameID(oComp, oSelect, out sSQL); 
                    m_sFinal_Statement = Minus(sSQL);

                    // III. Same welririx id, different Welririx key, welririx type, layername, unittype
                    oRes += SelectMirTblByTheSameKey(oComp, oSelect, out sSQL); 
                    m_sFinal_Statement = Minus(sSQL);
                }
                else
                {
                    // A. Union all of three results except "Union next" ,which means last sentence(sSQL) is going to be "minused".
                    // I. Same Welririx key, welririx type, layername, unittype, exclude these three from MIRCOMP
                    oRes += SelectMirTblAllRecords(oComp, oSelect, out sSQL);
                    m_sFinal_Statement = GetSelectAndFromClause(oComp.GetProvider(), oSelect, m_sMirProductFamily, MirCommonID, sSQL);
                    m_sFinal_Statement += GetInnerJoinClause(oComp.GetProvider(), oSelect, m_sMirProductFamily, MirCommonID, sSQL);
                    // WHERE is always written, and AND follows only when the first statement had
                    // conditions. An empty where text is therefore followed directly by NOT
                    // EXISTS.
                    string sNotExists = GetWhereClause(sSQL);
                    string sWhere = " WHERE " + sNotExists;
                    if (sNotExists.Length > 0)
                        sWhere += " AND ";

                    // II. Different Welririx key, same welririx id, welririx type, layername, unittype
                    oSelect.Clear();
                    SelectKey(oSelect);
                    SelectMirKey(oSelect);
                    oRes += SelectMirTblByTheSameID(oComp, oSelect, out sSQL);
                    sWhere += GetNotExistsClause(oComp.GetProvider(), oSelect, oTbl.ProductFamily, oTbl.CommonID, GetWhereClause(sSQL));

                    sWhere += " AND ";
                    oRes += SelectMirTblByTheSameKey(oComp, oSelect, out sSQL);
                    sWhere += GetNotExistsClause(oComp.GetProvider(), oSelect, oTbl.ProductFamily, oTbl.CommonID, GetWhereClause(sSQL));

                    m_sFinal_Statement += sWhere;
                }
                #endregion
                sSQL = m_sFinal_Statement;
            }
            catch (Exception exc)
            {
                string sError = "Exception in " + sMethodName + ". " + exc.Message;
                throw new Exception(sError);
            }
            if (oRes.IsSuccess == false)
            {
                throw new Exception(oRes.Description);
            }
            return oRes;
		}

		/// <summary>
		/// Builds the bad-data SQL through GenerateBadDataSql, then runs it. oSelect is passed by
		/// ref and replaced there.
		/// </summary>
		public virtual Result QueryBadData( IComponent oComp, ArrayList records)
		{
			Result result = new Result();
			string sqlStatement = null;
			SchemaTable schemaTable = oComp.GetTheSchemaTable();
			DBOperativeCollection oSelect = new DBOperativeCollection();
			
			result = GenerateBadDataSql( oComp, out sqlStatement, ref oSelect);
            if (result.IsSuccess)
            {
                result += ExecuteSQLStatment(sqlStatement, schemaTable, DataInconsistencyType.BadData, records);
            }
			return result;
		}

		/// <summary>
		/// Selects mirror columns plus the asset expire date where the bad-data conditions hold.
		/// The caller's oSelect is replaced by the collection actually used, so the caller can read
		/// the select list afterwards.
		/// </summary>
		public virtual Result GenerateBadDataSql( IComponent oComp, out string sSQL, ref DBOperativeCollection oSelect)
		{
			Result oRes			  = Result.Success;
			sSQL                  = null;

            string sMethodName = "QAQC_Base.GenerateBadDataSql";

            try
            {
                #region Init
                // Create two DBOperatives; on and where. Before they will be put 
                // into collection respeciveity. And then create a opNestCollection( collection = on, where = where).
                // Select collection
                Columns.Clear();
                oRes += GISSelectItemInit();
                SchemaTable oTbl = oComp.GetTheSchemaTable();
                oSelect = new DBOperativeCollection();
                oRes += PrepareSelectMirTblOperatives(oSelect, oTbl.ProductFamily, oTbl.CommonID);
                #endregion

                #region Logic
                // 2. primary where.
                DBOperativeCollection
                    oDataCol		  = new DBOperativeCollection();
                // Not the same apn and welririx type + not in the valid welririx type list 
                // + not the same key + Welririx type + not the same layer + unittype <> unittypefilter
                DBOperativeCollection
                    oNotInNtCol		  = new DBOperativeCollection();
                oRes += MirBadDataWhereItemInit(oDataCol, oNotInNtCol);
                
                // 3. add "expdate".
                oSelect.Add(new IDOperativeByCommonID(ProductFamily, string.Format("{0}.{1}", CommonID, ExpireDate)));

                oRes += ServerApplication.GenerateSQL(oComp.GetProvider(), oSelect, oDataCol, out sSQL);
                #endregion
            }
            catch (Exception exc)
            {
                string sError = "Exception in " + sMethodName + ". " + exc.Message;
                throw new Exception(sError);
            }
            if (oRes.IsSuccess == false)
            {
                throw new Exception(oRes.Description);
            }
            return oRes;
		}

		public virtual Result QueryChangedKey( IComponent oComp, ArrayList records)
		{
			Result result = new Result();
			string sqlStatement = null;
			SchemaTable schemaTable = oComp.GetTheSchemaTable();

            result = GenerateChangedKeySql(oComp, out sqlStatement);
            if (result.IsSuccess)
            {
                result += ExecuteSQLStatment(sqlStatement, schemaTable, DataInconsistencyType.ChangedKey, records);
            }
			return result;
		}

		/// <summary>
		/// Selects mirror columns plus the asset expire date where the changed-key conditions hold;
		/// errors are thrown as in the other generators.
		/// </summary>
		public virtual Result GenerateChangedKeySql( IComponent oComp, out string sSQL)
		{
			Result oRes			      = Result.Success;
			sSQL                      = null;

            string sMethodName = "QAQC_Base.GenerateChagnedKeySql";

            try
            {
                #region Init
                // Create two DBOperatives; on and where. Before they will be put 
                // into collection respeciveity. And then create a opNestCollection( collection = on, where = where).
                // Select collection
                Columns.Clear();
                oRes += GISSelectItemInit();
                SchemaTable oTbl = oComp.GetTheSchemaTable();
                DBOperativeCollection
                    oSelect   = new DBOperativeCollection();
                oRes += PrepareSelectMirTblOperatives(oSelect, oTbl.ProductFamily, oTbl.CommonID);
                #endregion

                #region Logic
                // 2. Where.
                DBOperativeCollection
                    oWhere   = new DBOperativeCollection();
                oRes += MirChangedKeyWhereItemInit(oWhere);
                
                // 3. add "expdate".
                oSelect.Add(new IDOperativeByCommonID(ProductFamily, string.Format("{0}.{1}", CommonID, ExpireDate)));

                oRes += ServerApplication.GenerateSQL(oComp.GetProvider(), oSelect, oWhere, out sSQL);
                #endregion
            }
            catch (Exception exc)
            {
                string sError = "Exception in " + sMethodName + ". " + exc.Message;
                throw new Exception(sError);
            }
            if (oRes.IsSuccess == false)
            {
                throw new Exception(oRes.Description);
            }
            return oRes;
		}

		/// <summary>
		/// Adds no records and returns success.
		/// </summary>
		public virtual Result QueryChangedVersion( IComponent oComp, ArrayList records)
		{
			Result result                  = Result.Success;
			return result;
		}

        /// <summary>
        /// Finds the first mapping named by one of the four current flags. When one exists, it
        /// deletes this layer's mirror rows whose flag column is not 'Y' and sets
        /// versioningEnabled. Rows with a null flag stay, because a comparison with NULL is not
        /// true. For example, mapping CURRPRCL with tag 7 and no alias names the column CURRPRCL_7.
        /// </summary>
        public virtual Result QueryVersionSetup(IComponent oComp, FieldMappingCollection mFieldMapps, ArrayList records, ref bool versioningEnabled)
        {
            Result result = Result.Success;
            string versionField = "";
            versioningEnabled = false;
            // The loop stops at the first match, because versionField is then no longer empty.
            for (int i = 0; i < mFieldMapps.Count && versionField == ""; i++)
            {
                FieldMapping fieldMapping = mFieldMapps[i];
                if (fieldMapping.Name == m_sCurrentParcelField ||
                    fieldMapping.Name == m_sCurrentPropertyField ||
                    fieldMapping.Name == m_sCurrentAddressField ||
                    fieldMapping.Name == m_sCurrentRoadwayField)
                {
                    versionField = GetExtendedFieldName(fieldMapping);
                }
            }
            if (versionField != "")
            {
                versioningEnabled = true;
                string tableName = "GIS." + MirTable;
                string sSQL = String.Format(@"DELETE FROM {0} WHERE UPPER({1}.{2}) = '{3}' AND {4} <> 'Y'", 
                    tableName,
                    MirCommonID,
                    m_sLayerName,
                    EscapeSqlLiteral(this._layerArgs.FeatureClass.ToUpper()),
                    versionField);
                result = m_dEngine.ExecSQLNonSelect(sSQL, null);
            }
            return result;
        }
				 
        /// <summary>
        /// Runs nothing when there are no mappings, or when the generator returns empty SQL, which
        /// happens when every mapping is a current flag.
        /// </summary>
        public virtual Result QueryExtendedField( IComponent oComp, FieldMappingCollection mFieldMapps, ArrayList records)
		{
			Result result = Result.Success;
			string sqlStatement = null;
			SchemaTable schemaTable = oComp.GetTheSchemaTable();

            if (mFieldMapps.Count > 0)
            {
                result = GenerateExtendedFieldSql(oComp, mFieldMapps, out sqlStatement);

                if (result.IsSuccess && sqlStatement.Trim() != "")
                {
                    result += ExecuteSQLStatment(sqlStatement, schemaTable, DataInconsistencyType.ExtendedField, records);
                }
            }
			return result;
		}

		/// <summary>
		/// Builds a select of mirror rows whose mapped fields differ from the asset values. It
		/// starts from the base statement from MirExtendedFieldsWhereItemInit, then splices the
		/// joins for agency and dotted fields in before WHERE, then appends the comparison group at
		/// the end. When no field yields a comparison, the SQL is set to empty.
		/// </summary>
		public virtual Result GenerateExtendedFieldSql( IComponent oComp, FieldMappingCollection mFieldMapps, out string sSQL)
		{
			Result oRes			      = Result.Success;
			sSQL                      = null;

            string sMethodName = "QAQC_Base.GenerateExtendedFieldSql";

            try
            {
                #region Init
                // Create two DBOperatives; on and where. Before they will be put 
                // into collection respeciveity. And then create a opNestCollection( collection = on, where = where).
                // Select collection
                Columns.Clear();
                oRes += GISSelectItemInit();
                SchemaTable oTbl = oComp.GetTheSchemaTable();
                // Select collection
                DBOperativeCollection
                    oSelect         = new DBOperativeCollection();
                oRes += PrepareSelectMirTblOperatives(oSelect, oTbl.ProductFamily, oTbl.CommonID, mFieldMapps);
                #endregion

                #region Logic
                // 2. Where.
                DBOperativeCollection
                    oWhere          = new DBOperativeCollection();
                oRes += MirExtendedFieldsWhereItemInit(oWhere);

                // 3. add "expdate".
                oSelect.Add(new IDOperativeByCommonID(ProductFamily, string.Format("{0}.{1}", CommonID, ExpireDate)));

                oRes += ServerApplication.GenerateSQL(oComp.GetProvider(), oSelect, oWhere, out sSQL);
                m_sFinal_Statement = sSQL;

                // The aliases this comparison text uses, EXT_ plus the alias or the foreign table
                // name, are the same ones AddExtendedFieldSchema gives its joins.
                string sExtendedFields = AddExtendedFields(oComp, oSelect, mFieldMapps, oTbl.ProductFamily, oTbl.CommonID);
                if (sExtendedFields.Trim() != "")
                {
                    // Add schema first - using the select collection
                    oRes += AddExtendedFieldSchema(oComp, oTbl, mFieldMapps, ref m_sFinal_Statement);
                    // Then add the fields themselves
                    m_sFinal_Statement += sExtendedFields;
                    sSQL = m_sFinal_Statement;
                }
                else
                {
                    m_sFinal_Statement = sSQL = "";
                }
                #endregion
            }
            catch (Exception exc)
            {
                string sError = "Exception in " + sMethodName + ". " + exc.Message;
                throw new Exception(sError);
            }
            if (oRes.IsSuccess == false)
            {
                throw new Exception(oRes.Description);
            }
            return oRes;
		}

        /// <summary>
        /// Splits the statement at its first WHERE and adds LEFT JOINs to the part before it, one
        /// per distinct extension or foreign table. The statement must contain WHERE, or Substring
        /// throws.
        /// </summary>
        private Result AddExtendedFieldSchema(IComponent oComp, SchemaTable schemaTable, FieldMappingCollection mappings, ref string sExtendedFieldsClause)
        {
            Result result = Result.Success;

            CDBProvider oProvider = oComp.UserInfo.GetProvider();
            List<String> processedMonikers = new List<string>();

            SchemaLoader sLoader = new SchemaLoader(oProvider);

            // Everything before the first WHERE receives the joins; the WHERE and whatever follows
            // it are re-attached unchanged at the end.
            string beforeClause = sExtendedFieldsClause.Substring(0, sExtendedFieldsClause.IndexOf("WHERE"));
            string afterClause = sExtendedFieldsClause.Substring(sExtendedFieldsClause.IndexOf("WHERE"));

            foreach (FieldMapping mapping in mappings)
            {
                // For agency fields, the extension table's relation that targets this asset table
                // gives the join. For example, owner AGY, alias PAVE, FromKey ASSETKEY and asset
                // table ASSET give LEFT JOIN AGY.PAVE EXT_PAVE ON
                // (EXT_PAVE.ASSETKEY=ASSET.ASSETKEY). The moniker is recorded only when a relation
                // matched, so a later mapping with the same moniker tries again.
                if (mapping.IsAgencyField && !processedMonikers.Contains(mapping.ObjectMoniker))
                {
                    // Agency defined field.
                    IComponent oBizExtObj  = ServerApplication.NewComponent(mapping.ObjectMoniker, oComp.UserInfo);
                    SchemaTable tbl        = oBizExtObj.GetTheSchemaTable();

                    string sExtProductFamily = tbl.ProductFamily;
                    string sExtCommonID      = tbl.CommonID;
                    string sExtensionSchema  = tbl.Owner;
                    string sExtensionTableName = mapping.TableAlias;
                    string sExtensionAlias = "EXT_" + mapping.TableAlias;

                    RelationPool extTablesReferences = null;
                    result += sLoader.GetTablesRelationships(sExtProductFamily, sExtCommonID, ref extTablesReferences);

                    if (result.IsSuccess)
                    {
                        IDictionaryEnumerator relations = extTablesReferences.GetEnumerator();
                        while (relations.MoveNext())
                        {
                            Welririx.Core.Data.CRelation relation = (Welririx.Core.Data.CRelation)relations.Value;
                            // The relation target is compared as PRODUCTFAMILY.TABLE in upper case
                            // against this schema table.
                            if (relation.ToProdFamAndTable.ToUpper().CompareTo(string.Format("{0}.{1}", schemaTable.ProductFamily.ToUpper(), schemaTable.Name.ToUpper())) == 0)
                            {
                                beforeClause +=
                                    string.Format("LEFT JOIN {0} {1} ON ({1}.{2}={3}.{4})" + " ", string.Format("{0}.{1}", sExtensionSchema, sExtensionTableName), sExtensionAlias,
                                        relation.FromKey,
                                        schemaTable.Name,
                                        relation.ToKey);

                                processedMonikers.Add(mapping.ObjectMoniker);
                                break;
                            }
                            if (result.HasFailed)
                                break;
                        }
                    }
                }
                else if (mapping.Name.Contains(".")) //ADDEXPRESSION used - these fields should not be defined as Agency Defined
                {
                    // A dotted name has the form column.field, where the first part is a column of
                    // this asset table. That column's foreign key names the table to join, aliased
                    // by its own name.
                    string tableName = mapping.Name.Split('.')[0];
                    foreach (SchemaColumn column in schemaTable.Columns)
                    {
                        if (string.Compare(column.Name, tableName, true) == 0)
                        {
                            // A dotted mapping gets a join only when the named column has a
                            // foreign key, and only once for that key. A column without a key ends
                            // the search with no join added.
                            if ((column.FKey != null) && (column.FKey.Trim() != "") && !processedMonikers.Contains("Welririx." + column.FKey))
                            {
                                string foreignObject = "Welririx." + column.FKey;
                                IComponent oExtObj = ServerApplication.NewComponent(foreignObject, oComp.UserInfo);
                                SchemaTable tbl = oExtObj.GetTheSchemaTable();
                                string fTableName = tbl.Name;
                                beforeClause +=
                                    string.Format("LEFT JOIN {0} {1} ON ({1}.{2}={3}.{4})" + " ", string.Format("{0}.{1}", tbl.Owner, tbl.Name), fTableName,
                                        column.FKeyColName,
                                        schemaTable.Name,
                                        tableName);
                                // Recorded under Welririx.<FKey>, so later mappings through the
                                // same key reuse the join.
                                processedMonikers.Add(foreignObject);
                            }
                            break;
                        }
                    }
                }
            }
            sExtendedFieldsClause = beforeClause + afterClause;
            return result;
        }

		/// <summary>
		/// Renders select, where and order-by operatives through a DataSource bound to the given
		/// provider; sSQL stays null when DataSource.Init fails.
		/// </summary>
		public Result GenerateSQL(CDBProvider provider, DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderBy, out string sSQL)
		{
			Result oRes			= new Result();
			DataSource dataSource	= null;
			sSQL	= null;

			dataSource = new DataSource();
			oRes += dataSource.Init(null, provider);
			if (oRes.IsSuccess)
			{
				oRes += dataSource.GenerateSQL(select, where, orderBy, out sSQL);
			}
			return oRes;
		}

        /// <summary>
        /// Puts the asset table operative first, then attaches Columns to it. Names with three or
        /// more dotted parts become separate operatives after it.
        /// </summary>
        public virtual Result PrepareSelectOperatives(DBOperativeCollection oSelect)
        {
            Result oRes = Result.Success;

            IDOperativeByCommonID
                oIdOp       = new IDOperativeByCommonID(ProductFamily, CommonID, IDOperativeSubType.GetCommonID);
            oSelect.Add(oIdOp);

            AddSelectColumnsToOperative(oSelect, oIdOp);

            return oRes;
        }

        /// <summary>
        /// Maps a field type code to a SQL type name: 8 to VARCHAR, 2 and 3 to INTEGER, 4 and 5 to
        /// FLOAT, and 7 to DATE on Oracle and DATETIME elsewhere. Any other code throws, which
        /// stops column creation and inserts.
        /// </summary>
        public string GetColumnType(PlatformVendor eVendor, ushort uType)
        {
            string sColType = "";
            switch (uType)
            {
                case 8:
                    sColType = "VARCHAR";
                    break;
                case 2:
                case 3:
                    sColType = "INTEGER";
                    break;
                case 4:
                case 5:
                    sColType = "FLOAT";
                    break;
                case 7:
                    if (eVendor == PlatformVendor.Oracle)
                        sColType = "DATE";
                    else sColType = "DATETIME";
                    break;
                default:
                    throw new Exception("Invalid data type in GetColumnType.");
            }
            return sColType;
        }

    	/// <summary>
    	/// Empty hook that both populate methods call before reading fields.
    	/// </summary>
    	protected virtual void ProcessAbsentPrifields( GISRecord record)
        {}


	    /// <summary>
	    /// Turns the first table of the result into QAQCRecords appended to records. Rows stop once
	    /// records reaches MaxQAQCResults, counting records already in the list. Each row gets a
	    /// key in m_ResultsHashTable, and a row whose key was seen before, in this call or in an
	    /// earlier query since Init, is skipped.
	    /// </summary>
	    protected virtual Result ConvertDataSetToGISRecords(DataSet ds, SchemaTable sTable, DataInconsistencyType diType, ArrayList records)
    	{
	    	Result oRes = Result.Success;
		    DataTable dtResults = ds.Tables[0];
		    DataRowCollection coll = dtResults.Rows;
            // When the layer has no unit types, the UNITTYPE column is dropped from the result;
            // LayerHasUnitTypes runs a count query each time.
            if (!this.LayerHasUnitTypes())
            {
                if (dtResults.Columns.IndexOf("UNITTYPE") != -1)
                    dtResults.Columns.Remove("UNITTYPE");
            }
		    for (int i = 0; i < coll.Count && (_MaxQAQCResults == 0 || records.Count < _MaxQAQCResults); i++)
		    {
        		DataRow myrow = coll[i];
        		QAQCRecord qq = ConvertRowToQAQCRecord(diType, myrow);
        		// The layer name is overwritten with FeatureClass, replacing any LAYERNAME value
        		// ConvertRowToQAQCRecord read, so keys always use the configured layer.
        		qq.Layername = _layerArgs.FeatureClass;
                string combHash = "";
                // Orphan keys combine layer, type and the asset key. The key comes from PRCLKEY,
                // ADDRKEY or PROPKEY according to the business type, else from COMPKEY, else -1.
                // For example, layer PARCELS with the parcel type and PRCLKEY 42 gives
                // PARCELS-<type>-42.
                if (qq.DataInconsistencyType == DataInconsistencyType.WelririxOrphans)
                {
                    int applnkey = -1;
                    switch (qq.WelririxType)
                    {
                        case (int)BusinessType.Pnt:
                            if (myrow.Table.Columns.Contains("PRCLKEY"))
                                applnkey = Convert.ToInt32(myrow["PRCLKEY"]);
                            break;
                        case (int)BusinessType.Addr:
                            if (myrow.Table.Columns.Contains("ADDRKEY"))
                                applnkey = Convert.ToInt32(myrow["ADDRKEY"]);
                            break;
                        case (int)BusinessType.Prop:
                            if (myrow.Table.Columns.Contains("PROPKEY"))
                                applnkey = Convert.ToInt32(myrow["PROPKEY"]);
                            break;
                    }
                    if (applnkey == -1)
                        if (myrow.Table.Columns.Contains("COMPKEY"))
                            applnkey = Convert.ToInt32(myrow["COMPKEY"]);
                    combHash = string.Format("{0}-{1}-{2}", qq.Layername, qq.WelririxType, applnkey);
                }
                else
                {
                    // Other checks key on layer and feature ID, as in PARCELSFID17, without the
                    // inconsistency type. A feature already reported by one check is therefore not
                    // reported again by another after the same Init. The row must have a FEATUREID
                    // column.
                    combHash = string.Format("{0}FID{1}", qq.Layername, myrow["FEATUREID"]);
                }

                if (!m_ResultsHashTable.ContainsKey(combHash))
                {
                    records.Add(qq);
                    m_ResultsHashTable.Add(combHash, combHash);
                }
		    }
		    return oRes;
	    }
	        
	    /// <summary>
	    /// Builds one QAQCRecord from a row, with one field slot per column plus one extra slot at
	    /// the end. Columns that match no case keep a null slot, and LAYERNAME sets the record's
	    /// layer instead of a field.
	    /// </summary>
	    private QAQCRecord ConvertRowToQAQCRecord(DataInconsistencyType diType, DataRow myrow)
	    {
		    QAQCRecord qq = new QAQCRecord();
		    qq.DataInconsistencyType = diType;
		    qq.WelririxType = m_iWelririxType;

		    QAQCField[] qfFields = new QAQCField[myrow.Table.Columns.Count + 1];
		    for (int j=0; j<myrow.Table.Columns.Count; j++)
		    {
			    QAQCField qfField = new QAQCField();

			    // Names are compared in upper case. The mixed-case row lookups still work, because
			    // DataRow name lookup falls back to a case-insensitive match.
			    if (myrow.Table.Columns[j].ColumnName.ToUpper() == "COMPKEY")//MIRCOMPKEY
			    {
				    qfField.v = System.Convert.ToString(myrow["Compkey"]);
				    qfField.n = "COMPKEY";
				    qfField.t = myrow.Table.Columns[j].DataType.ToString();
				    qfFields[j] = qfField;
			    }
                else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "UNITID")
                {
                    qfField.v = System.Convert.ToString(myrow["Unitid"]);
                    qfField.n = "UNITID";
                    qfField.t = myrow.Table.Columns[j].DataType.ToString();
                    qfFields[j] = qfField;
                }
			    else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "UNITID1")
			    {
				    // UNITID1 is reported under the name UNITID.
				    qfField.v = System.Convert.ToString(myrow["Unitid1"]);
				    qfField.n = "UNITID";
				    qfField.t = myrow.Table.Columns[j].DataType.ToString();
				    qfFields[j] = qfField;
			    }
			    else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "UNITID2")
			    {
				    qfField.v = System.Convert.ToString(myrow["Unitid2"]);
				    qfField.n = "UNITID2";
				    qfField.t = myrow.Table.Columns[j].DataType.ToString();
				    qfFields[j] = qfField;
			    }
                else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "UNITTYPE")//MIRUNITTYPE
                {
                    qfField.v = System.Convert.ToString(myrow["Unittype"]);
                    qfField.n = "UNITTYPE";
                    qfField.t = myrow.Table.Columns[j].DataType.ToString();
                    qfFields[j] = qfField;
                }
                else if (myrow.Table.Columns[j].ColumnName.ToUpper() == m_sMirParLineNo)
                {
                    qfField.v = System.Convert.ToString(myrow[m_sMirParLineNo]);
                    qfField.n = m_sMirParLineNo;
                    qfField.t = myrow.Table.Columns[j].DataType.ToString();
                    qfFields[j] = qfField;
                }
                else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "MAINCOMP1")//MIRMAINCOMP1
                {
                    qfField.v = System.Convert.ToString(myrow["Maincomp1"]);
                    qfField.n = "MAINCOMP1";
                    qfField.t = myrow.Table.Columns[j].DataType.ToString();
                    qfFields[j] = qfField;
                }
                else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "MAINCOMP2")//MIRMAINCOMP2
                {
                    qfField.v = System.Convert.ToString(myrow["Maincomp2"]);
                    qfField.n = "MAINCOMP2";
                    qfField.t = myrow.Table.Columns[j].DataType.ToString();
                    qfFields[j] = qfField;
                }
                else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "LAYERNAME")//MIRLAYERNAME
                {
                    qq.Layername = System.Convert.ToString(myrow["Layername"]);
                }
                else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "FEATUREID")
                {
                    qfField.v = System.Convert.ToString(myrow[m_sFeatureID]);
                    qfField.n = "FEATUREID";
                    qfField.t = myrow.Table.Columns[j].DataType.ToString();
                    qfFields[j] = qfField;
                }
                else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "EXPDATE")
                {
                    // A null expire date gives an empty value; otherwise the value uses the short
                    // date pattern of the current culture. Either way it is reported as
                    // H8EXPIREDATE.
                    if (myrow["Expdate"] is System.DBNull)
                    {
                        qfField.v = String.Empty;
                    }
                    else
                    {
                        qfField.v = System.Convert.ToDateTime(myrow["Expdate"]).ToString("d");
                    }
                    qfField.n = "H8EXPIREDATE";
                    qfField.t = myrow.Table.Columns[j].DataType.ToString();
                    qfFields[j] = qfField;
                }

                // For orphan results, asset keys and IDs are renamed to the mirror names: PRCLKEY
                // and PROPKEY become COMPKEY, and PRCLID and PROPID become UNITID. This block is
                // checked in addition to the chain above, whose names do not overlap with these.
                if (diType == DataInconsistencyType.WelririxOrphans)
                {
                    if (myrow.Table.Columns[j].ColumnName.ToUpper() == "PRCLKEY")
                    {
                        qfField.v = System.Convert.ToString(myrow["Prclkey"]);
                        qfField.n = "COMPKEY";
                        qfField.t = myrow.Table.Columns[j].DataType.ToString();
                        qfFields[j] = qfField;
                    }
                    else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "PRCLID")
                    {
                        qfField.v = System.Convert.ToString(myrow["Prclid"]);
                        qfField.n = "UNITID";
                        qfField.t = myrow.Table.Columns[j].DataType.ToString();
                        qfFields[j] = qfField;
                    }
                    else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "PROPKEY")
                    {
                        qfField.v = System.Convert.ToString(myrow["Propkey"]);
                        qfField.n = "COMPKEY";
                        qfField.t = myrow.Table.Columns[j].DataType.ToString();
                        qfFields[j] = qfField;
                    }
                    else if (myrow.Table.Columns[j].ColumnName.ToUpper() == "PROPID")
                    {
                        qfField.v = System.Convert.ToString(myrow["Propid"]);
                        qfField.n = "UNITID";
                        qfField.t = myrow.Table.Columns[j].DataType.ToString();
                        qfFields[j] = qfField;
                    }
                }
		    }

		    // The last slot holds the record's type code under COMPTYPE.
		    QAQCField oTypeQaQc = new QAQCField();
		    oTypeQaQc.v = m_iWelririxType.ToString();
		    oTypeQaQc.n = m_sWelririxObjType;
		    qfFields[myrow.Table.Columns.Count] = oTypeQaQc;

		    QAQCFields qqfields = new QAQCFields();
		    qqfields.Fields = qfFields;
		    qq.Fields = qqfields;
		    return qq;
        }

        /// <summary>
        /// Builds one group of mismatch tests, ' And ( t1 or t2 ... )', comparing each mapped asset
        /// value with its mirror column; the four current flags are skipped. Returns a blank string
        /// when no mapping yields a test.
        /// </summary>
        protected string AddExtendedFields(IComponent oComp, DBOperativeCollection oSelect, FieldMappingCollection oFieldMapps, string sProductFamily, string sCommonID)
        {
            string sExtendedFields = " ";
            string StringID = oComp.TableName;

            for (int i = 0; i < oFieldMapps.Count; i++)
            {
                FieldMapping oFieldMap = oFieldMapps[i];

                if (oFieldMap.Name != m_sCurrentParcelField && 
                    oFieldMap.Name != m_sCurrentPropertyField && 
                    oFieldMap.Name != m_sCurrentAddressField && 
                    oFieldMap.Name != m_sCurrentRoadwayField)
                {
                    string name = oFieldMap.Name;
                    string tableAlias = oFieldMap.TableAlias;
                    // For a dotted name, the part after the dot is the column. When the part
                    // before it is an asset column with a foreign key, the foreign table's name
                    // becomes the alias, matching the join AddExtendedFieldSchema adds.
                    if (oFieldMap.Name.Contains(".")) //ADDEXPRESSION used - these fields should not be defined as Agency Defined fields
                    {
                        string[] parts = oFieldMap.Name.Split('.');
                        string tableName = parts[0];
                        name = parts[1];
                        SchemaTable tbl = oComp.GetTheSchemaTable();
                        SchemaColumn column = tbl.Columns.GetByName(tableName);
                        if (column != null && column.FKey != null && column.FKey != "")
                        {
                            string foreignObject = "Welririx." + column.FKey;
                            IComponent oExtObj = ServerApplication.NewComponent(foreignObject, oComp.UserInfo);
                            SchemaTable extTbl = oExtObj.GetTheSchemaTable();
                            tableAlias = extTbl.Name;
                        }
                    }
                    // The default qualifier is the asset table name from oSelect. Agency fields
                    // and fields with an alias switch to EXT_<alias> when an owner is set,
                    // otherwise to the bare alias.
                    string sTblName1 = "";
                    ServerApplication.ConvertOperative(oComp.GetProvider(), oSelect, sProductFamily, sCommonID, out sTblName1);
                    if (oFieldMap.IsAgencyField || oFieldMap.TableAlias.Length > 0)
                    {
                        if (oFieldMap.TableOwner.Trim().Length > 0)
                        {
                            sTblName1 = "EXT_" + tableAlias;
                        }
                        else
                            sTblName1 = tableAlias;
                    }



                    string sTblName = sTblName1 + "." + name; // GIS/Welririx fields
                    string sFldName = MirCommonID + "." + GetExtendedFieldName(oFieldMap); // MIR field to check

                    // Dates differ when only one side is null, or when both are set and their
                    // day/month/year text differs, so the time of day is ignored. Style 103 is the
                    // SQL Server day/month/year format.
                    if (oFieldMap.Type == 7) // DateTime
                    {
                        if (oComp.GetProvider().PlatformVendor == PlatformVendor.Oracle)
                        {
                            sExtendedFields = sExtendedFields + "( " + sTblName + " is null and " + sFldName + " is not null) or " +
                                             " ( " + sTblName + " is not null and " + sFldName + " is null ) or " +
                                             "( " + sTblName + " is not null  and " + sFldName + " is not null and " +
                                             "to_date(to_char(" + sTblName + ",'dd/MM/yyyy'),'dd/MM/yyyy')<>to_date(to_char(" + sFldName + ",'dd/MM/yyyy'),'dd/MM/yyyy') ) or ";
                        }
                        else
                        {
                            sExtendedFields = sExtendedFields + "( " + sTblName + " is null and " + sFldName + " is not null) or " +
                                            " ( " + sTblName + " is not null and " + sFldName + " is null ) or " +
                                            "(" + sTblName + " is not null  and " + sFldName + " is not null and " +
                                              "convert(char(10), " + sTblName + ",103)<>convert(char(10)," + sFldName + ",103) ) or ";
                        }
                    }
                    else if (oFieldMap.Type == 4 || oFieldMap.Type == 5)
                    {
                        // A float differs when the asset value is null and the mirror value is
                        // nonzero, or when both, rounded to nDCount places with null read as 0,
                        // differ by more than the tolerance. With .0000001, nDCount is 6 and the
                        // test is ABS(ROUND(a,6) - ROUND(b,6)) > .0000001.
                        sExtendedFields = sExtendedFields + " ({0} IS NULL AND {1}<>0 ) OR ";
                        sExtendedFields = sExtendedFields + "ABS((ROUND({2}({0},0),{4}) - ROUND({2}({1},0),{4}))) > {3} OR";
                        int nDCount = 0;
                        int nTolIdx = 0;

                        // Counts the zeros in the tolerance: each IndexOf finds the next zero and
                        // the index moves past it. For .0000001, the zeros at positions 1 to 6
                        // give 6, and the search then returns -1.
                        while ((nTolIdx < m_strTollerence.Length) & ((nTolIdx = m_strTollerence.IndexOf('0', nTolIdx)) != -1))
                        {
                            nTolIdx++;
                            nDCount++;
                        };
                        if (oComp.GetProvider().PlatformVendor == PlatformVendor.Oracle)
                        {
                            sExtendedFields = String.Format(sExtendedFields, sTblName,
                            sFldName,
                            "NVL",
                            m_strTollerence, nDCount);
                        }
                        else // SQL
                        {
                            sExtendedFields = String.Format(sExtendedFields, sTblName,
                            sFldName,
                            "ISNULL",
                            m_strTollerence, nDCount);
                        }
                    }
                    else if (oFieldMap.Type == 2 || oFieldMap.Type == 3)
                    {
                        // An integer differs when the asset value is null and the mirror value is
                        // nonzero, or when the two differ. A null on the asset side alone never
                        // satisfies <>, so it needs the separate null test.
                        sExtendedFields = sExtendedFields + " (" + sTblName + " is null and " + sFldName + "<>0 ) or " +
                            sTblName + "<>" + sFldName + " or ";
                    }
                    else
                    {
                        // Text differs when the asset value is null and the mirror value is not a
                        // single space (how PopulateMirRecord stores empty text), or when the
                        // values differ. Oracle compares the first 2000 characters, and SQL Server
                        // compares the full text as nvarchar(max).
                        if (oComp.GetProvider().PlatformVendor == PlatformVendor.Oracle)
                        {
                            sExtendedFields = sExtendedFields + " (" + sTblName + " is null and " + sFldName + "<>' ' ) or TO_NCHAR(SUBSTR(" +
                                sTblName + ",1,2000))<>TO_NCHAR(SUBSTR(" + sFldName + ",1,2000)) or ";
                        }
                        else
                        {
                            sExtendedFields = sExtendedFields + " (" + sTblName + " is null and CONVERT(nvarchar(max)," + sFldName + ") <>' ' ) or CONVERT(nvarchar(max)," +
                                sTblName + ")<>CONVERT(nvarchar(max)," + sFldName + ") or ";
                        }
                    }
                }
            }

            // Cuts the text at the last 'or' in any case, which removes the trailing connector,
            // then wraps the tests. For example, ' (a) or (b) or ' becomes ' And (  (a) or (b)
            // )'.
            if (sExtendedFields.Trim() != "")
            {
                sExtendedFields = sExtendedFields.Substring(0, sExtendedFields.LastIndexOf("or", StringComparison.CurrentCultureIgnoreCase));
                sExtendedFields = " And ( " + sExtendedFields + " )";
            }

            return sExtendedFields;
        }

		/// <summary>
		/// Adds the QAQC fields to the IDOperative. If there are '.' then it is treated as an extended field and
		/// will be checked against the product family.
		/// </summary>
		protected void AddSelectColumnsToOperative(DBOperativeCollection selects, IDOperativeByCommonID iOperative)
		{
			for (int i = 0; i < Columns.Count; i++)
			{
				string column = (string) Columns[i];
				// Two-part names such as MIRCOMP.LayerName go on the operative. Names with three
				// or more parts, such as X.Asset.ExpireDate, become their own operative under the
				// first product family of iOperative, and are dropped if it has none.
				if (column.Split('.').Length > 2)
				{
				    if (iOperative.ProductFamilyAndTableArray.Count > 0)
				    {
				        selects.Add(new IDOperativeByCommonID(iOperative.ProductFamilyAndTableArray[0].sProductFamily, column));
                    }
				}
				else
					iOperative.CommonIDColumns.Add(column);
			}
		}

		/// <summary>
		/// Renders all asset rows that meet WhereItemInit and the unit type filter on the asset
		/// table; GenerateWelririxOrphansSql starts from this statement.
		/// </summary>
		protected virtual Result SelectAllRecords(IComponent oPntAsset, DBOperativeCollection oSelect, out string sSQL)
        {
			// Common
			Result oRes	      = Result.Success;
			sSQL              = null;

			// Where
			DBOperativeCollection
				oWhere        = new DBOperativeCollection();
            PlatformVendor ePlatformVendor = oPntAsset.GetProvider().PlatformVendor;
			WhereItemInit(oWhere);
			WhereUnittype(oWhere);

            oRes = ServerApplication.GenerateSQL(oPntAsset.GetProvider(), oSelect, oWhere, out sSQL);
			return oRes;
		}

        /// <summary>
        /// Appends MINUS and sSQL after m_sFinal_Statement; for example, A and B give 'A MINUS B'.
        /// The caller stores the result back.
        /// </summary>
        protected string Minus(string sSQL)
        {
            return m_sFinal_Statement + " MINUS " + sSQL;
        }

        /// <summary>
        /// Same as Minus but with UNION, which also drops duplicate rows.
        /// </summary>
        protected string Union(string sSQL)
        {
            return m_sFinal_Statement + " UNION " + sSQL;
        }

        /// <summary>
        /// Selects from the mirror table. Columns are attached before the operative is added, so
        /// any three-part names land ahead of it.
        /// </summary>
        protected virtual Result PrepareSelectMirTblOperatives(DBOperativeCollection oSelect, string sProductFamily, string sCommonID)
        {
            Result oRes = Result.Success;

            IDOperativeByCommonID oIdOp = new IDOperativeByCommonID(m_sMirProductFamily, MirCommonID, IDOperativeSubType.GetCommonID);
            AddSelectColumnsToOperative(oSelect, oIdOp);
            oSelect.Add(oIdOp);

            return oRes;
        }

        /// <summary>
        /// Builds the same select as the three-argument overload.
        /// </summary>
        protected virtual Result PrepareSelectMirTblOperatives(DBOperativeCollection oSelect, string sProductFamily, string sCommonID, FieldMappingCollection mappings)
        {
            Result oRes = Result.Success;

            IDOperativeByCommonID oIdOp = new IDOperativeByCommonID(m_sMirProductFamily, MirCommonID, IDOperativeSubType.GetCommonID);
            AddSelectColumnsToOperative(oSelect, oIdOp);
            oSelect.Add(oIdOp);

            return oRes;
        }

        /// <summary>
        /// Mirror rows of this type (any type for the Addr type) and this layer, narrowed by the
        /// unit type filter when it is set and the layer has unit types.
        /// </summary>
        protected Result SelectMirTblAllRecords(IComponent oComp, DBOperativeCollection select, out string sSQL)
        {
            Result oRes = Result.Success;

            sSQL = null;
            DBOperativeCollection
                oWhere = new DBOperativeCollection();
            PlatformVendor ePlatformVendor = oComp.GetProvider().PlatformVendor;
            WhereWelririxType(oWhere);
            WhereMirLayer(oWhere);
            WhereMirUnittype(oWhere);
            oRes = ServerApplication.GenerateSQL(oComp.GetProvider(), select, oWhere, out sSQL);
            return oRes;
        }

        /// <summary>
        /// Returns success with a null statement and adds nothing; being virtual, it lets a derived
        /// class supply the matching statement that GenerateGISOrphansSql splices in.
        /// </summary>
        protected virtual Result SelectMirTblByTheSameID(IComponent oMirComp, DBOperativeCollection oSelect, out string sSQL)
        {
            Result oRes		  = Result.Success;
            sSQL              = null;

            return oRes;
        }

        /// <summary>
        /// Returns success with a null statement, as SelectMirTblByTheSameID does.
        /// </summary>
        protected virtual Result SelectMirTblByTheSameKey(IComponent oMirComp, DBOperativeCollection oSelect, out string sSQL)
        {
            Result oRes		  = Result.Success;
            sSQL              = null;

            return oRes;
        }
        
        /// <summary>
        /// Mirror UnitID1 differs from the asset ID; WhereSameID below is the equality form.
        /// </summary>
        protected void WhereDiffID(DBOperativeCollection oWhere)
        {
            string sMirKey = string.Format("{0}.{1}", MirCommonID, m_sMirUnitID1);
            string sOwnKey = string.Format("{0}.{1}", CommonID, ID);
            oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey, ComparisonOperator.DIFFERENT_FROM_FIELD, ProductFamily, sOwnKey));
        }

        protected void WhereSameID(DBOperativeCollection oWhere)
        {
            string sMirKey = string.Format("{0}.{1}", MirCommonID, m_sMirUnitID1);
            string sOwnKey = string.Format("{0}.{1}", CommonID, ID);
            oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey, ComparisonOperator.EQUALTO_FIELD, ProductFamily, sOwnKey));
        }

        /// <summary>
        /// Joins the mirror key to the asset key with a key comparison.
        /// </summary>
        protected void WhereSameKey(DBOperativeCollection oWhere)
        {
            string sMirKey = string.Format("{0}.{1}", MirCommonID, MirKey);
            string sOwnKey = string.Format("{0}.{1}", CommonID, Key);
            oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey, ComparisonOperator.EQUALTO_KEY, ProductFamily, sOwnKey));
        }

		/// <summary>
		/// Adds mirror UnitType equal to the asset unit type column, but only when the layer has
		/// unit types; each call runs the count query in LayerHasUnitTypes.
		/// </summary>
		protected virtual void WhereSameUnittype(DBOperativeCollection oWhere)
		{
            if (this.LayerHasUnitTypes())
            {
                string sMirKey = string.Format("{0}.{1}", MirCommonID, m_sMirUnittype);
                string sOwnKey = string.Format("{0}.{1}", CommonID, sUnitType);
                oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey, ComparisonOperator.EQUALTO_FIELD, ProductFamily, sOwnKey));
            }
		}

		/// <summary>
		/// Inequality form of WhereSameUnittype, under the same layer check.
		/// </summary>
		protected virtual void WhereDiffUnittype(DBOperativeCollection oWhere)
		{
		    if (this.LayerHasUnitTypes())
            {
                string sMirKey = string.Format("{0}.{1}", MirCommonID, m_sMirUnittype);
                string sOwnKey = string.Format("{0}.{1}", CommonID, sUnitType);
                oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey, ComparisonOperator.DIFFERENT_FROM_FIELD, ProductFamily, sOwnKey));
            }
		}

		/// <summary>
		/// Filters the mirror's UnitType by UnitTypeFilter only when a filter is set and the layer
		/// has unit types.
		/// </summary>
		protected void WhereMirUnittype(DBOperativeCollection oWhere)
		{
		    //675: need to check if the layer actually has unittypes
			if ((UnitTypeFilter != null) && (UnitTypeFilter.Length > 0) && LayerHasUnitTypes())
			{
				string sMirKey   = string.Format("{0}.{1}", MirCommonID, m_sMirUnittype);
				oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey, ComparisonOperator.EQUALTO, UnitTypeFilter));
			}
		}

		/// <summary>
		/// Adds the layer condition as free text comparing the upper-cased mirror layer name with
		/// the upper-cased FeatureClass. A leading AND is written only when oWhere already has
		/// operatives, so call order matters. For example, Parcels on an empty collection gives
		/// UPPER(MIRCOMP.LayerName) = 'PARCELS'; otherwise the same text starts with AND.
		/// </summary>
		protected void WhereMirLayer(DBOperativeCollection oWhere)
		{
			string sql = @" {0} UPPER({1}.{2}) = '{3}'";
   		    string sMirKey = string.Format(sql, oWhere.Count > 0 ? "AND" : "",MirCommonID, m_sLayerName, EscapeSqlLiteral(this._layerArgs.FeatureClass.ToUpper()));
		    IDOpFreeForm idOpFreeForm = new IDOpFreeForm(sMirKey);
		    oWhere.Add(idOpFreeForm);
        }

		/// <summary>
		/// Asset side of the unit type filter, applied whenever a filter is set, without the layer
		/// check.
		/// </summary>
		protected virtual void WhereUnittype(DBOperativeCollection oWhere)
		{
            if ((UnitTypeFilter != null) && (UnitTypeFilter.Length > 0))
			{
				string sTable   = string.Format("{0}.{1}", CommonID, sUnitType);
				oWhere.Add(new IDOperativeByCommonID(ProductFamily, sTable, ComparisonOperator.EQUALTO, UnitTypeFilter));
			}
		}

	    /// <summary>
	    /// Cached answer of LayerHasParlineNo. It is null until the first call and kept for the
	    /// life of the object; Init does not reset it.
	    /// </summary>
	    private bool? m_hasParLineNo = null;

	    /// <summary>
	    /// Counts mirror rows of this type and layer with a non-null UnitType, e.g. SELECT
	    /// COUNT(UnitType) AS UNITCOUNT FROM GIS.MIRCOMP WHERE CompType = 12 AND UnitType IS NOT
	    /// NULL AND LAYERNAME = 'Parcels'. It is true only for one returned row with a count above
	    /// 0, and a failed query gives false. An exception is rethrown with the method name, and
	    /// the answer is not cached.
	    /// </summary>
	    protected bool LayerHasUnitTypes()
	    {
	        bool hasUnitTypes = false;
            string sqlCount = @"SELECT COUNT({0}) AS UNITCOUNT FROM {1}.{2} " +
                           "WHERE {3} = {4} AND {5} IS NOT NULL AND LAYERNAME = '{6}'";

	        string sql = String.Format(sqlCount, m_sMirUnittype, m_sMirProductFamily, m_sMirComp,
                m_sMirCompType, m_iWelririxType.ToString(), m_sMirUnittype, EscapeSqlLiteral(_layerArgs.FeatureClass));
            string sMethodName = "QAQC_base.LayerHasUnitTypes";
	        try
	        {
                Result oRes = m_dEngine.ExecSQL(sql, out DataSet result);
	            if (oRes.IsSuccess)
	            {
	                if (result.Tables.Count == 1)
	                {
                        if (result.Tables[0].Rows.Count == 1)
                        {
                            int cnt = Convert.ToInt32(result.Tables[0].Rows[0]["UNITCOUNT"].ToString());
                            hasUnitTypes = (cnt > 0);
                        }
                    }
                }
	        }
            catch (Exception exc)
            {
                string sError = "Exception in " + sMethodName + ". " + exc.Message;
                throw new Exception(sError);
            }
	        return hasUnitTypes;
	    }

        /// <summary>
        /// Same count as LayerHasUnitTypes but for PARLINENO, cached in m_hasParLineNo. The cache
        /// is set to false before the query, so a failed query is remembered as false.
        /// </summary>
        protected bool LayerHasParlineNo()
        {
            if (!m_hasParLineNo.HasValue)
            {
                m_hasParLineNo = false;
                string sqlCount = @"SELECT COUNT({0}) AS UNITCOUNT FROM {1}.{2} " +
                                  "WHERE {3} = {4} AND {5} IS NOT NULL AND LAYERNAME = '{6}'";

                var sql = String.Format(sqlCount,
                    m_sMirParLineNo,
                    m_sMirProductFamily,
                    m_sMirComp,
                    m_sMirCompType, 
                    m_iWelririxType.ToString(), 
                    m_sMirParLineNo
                    , EscapeSqlLiteral(_layerArgs.FeatureClass));
                string sMethodName = "QAQC_base.LayerHasParlineno";
                try
                {
                    Result oRes = m_dEngine.ExecSQL(sql, out DataSet result);
                    if (oRes.IsSuccess)
                    {
                        if (result.Tables.Count == 1)
                        {
                            if (result.Tables[0].Rows.Count == 1)
                            {
                                int cnt = Convert.ToInt32(result.Tables[0].Rows[0]["UNITCOUNT"].ToString());
                                m_hasParLineNo = cnt > 0;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    string sError = "Exception in " + sMethodName + ". " + exc.Message;
                    throw new Exception(sError);
                }
            }
            return m_hasParLineNo ?? false;
        }

        /// <summary>
        /// Adds CompType = type on the mirror unless the type is Addr, which then matches mirror
        /// rows of any type.
        /// </summary>
        protected void WhereWelririxType(DBOperativeCollection oWhere)
		{
			if (m_iWelririxType != (int) BusinessType.Addr)
			{
				string sMirKey   = string.Format("{0}.{1}", MirCommonID, m_sMirCompType);
				oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey, ComparisonOperator.EQUALTO, m_iWelririxType));
			}
		}

		protected void WhereDiffKey(DBOperativeCollection oWhere)
		{
			string sMirKey   = string.Format("{0}.{1}", MirCommonID, MirKey);
			string sOwnKey   = string.Format("{0}.{1}", CommonID, Key);
			oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey, ComparisonOperator.DIFFERENT_FROM_KEY, ProductFamily, sOwnKey));
		}

		/// <summary>
		/// Keeps only asset keys above 1000; PopulateMirRecord stores nonzero mirror keys below
		/// 1000 as 0.
		/// </summary>
		protected void WhereValidKey(DBOperativeCollection oWhere)
		{
			string sOwnKey   = string.Format("{0}.{1}", CommonID, Key);
			oWhere.Add(new IDOperativeByCommonID(ProductFamily, sOwnKey, ComparisonOperator.GT, 1000));
		}

		protected void WhereDiffID2(DBOperativeCollection oWhere)
		{
			string sMirKey = string.Format("{0}.{1}", MirCommonID, m_sMirUnitID2);
			string sOwnKey = string.Format("{0}.{1}", CommonID, ID2);
			oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey, ComparisonOperator.DIFFERENT_FROM_FIELD, ProductFamily, sOwnKey));
		}

		protected void WhereSameID2(DBOperativeCollection oWhere)
		{
			string sMirKey = string.Format("{0}.{1}", MirCommonID, m_sMirUnitID2);
			string sOwnKey = string.Format("{0}.{1}", CommonID, ID2);
			oWhere.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey, ComparisonOperator.EQUALTO_FIELD, ProductFamily, sOwnKey));
		}

		/// <summary>
		/// Adds the asset key to the select; it is paired with SelectMirKey to narrow the select
		/// for the NOT EXISTS subqueries.
		/// </summary>
		protected void SelectKey(DBOperativeCollection oSelect)
		{
			string sOwnKey = string.Format("{0}.{1}", CommonID, Key);
			oSelect.Add(new IDOperativeByCommonID(ProductFamily, sOwnKey));
		}

		protected void SelectMirKey(DBOperativeCollection oSelect)
		{
            string sMirKey = string.Format("{0}.{1}", MirCommonID, MirKey);
			oSelect.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirKey));
		}

		/// <summary>
		/// Keeps the text before the first FROM of sSQL and adds FROM &lt;product
		/// family&gt;.&lt;table&gt; &lt;table&gt;, with dots in the product family turned into
		/// underscores. For example, GIS and MIRCOMP give ' FROM GIS.MIRCOMP MIRCOMP'.
		/// </summary>
		protected string GetSelectAndFromClause(CDBProvider oProvider, DBOperativeCollection oSelect, string sProductFamily, string sCommonID, string sSQL)
		{
			string sFrom = GetFromClause(sSQL);
			string sTblName = "";
			ServerApplication.ConvertOperative(oProvider, oSelect, sProductFamily, sCommonID, out sTblName);
			sFrom = sFrom + " FROM " + ConvertProductFamilyAndTblName(sProductFamily, sTblName) + " " + sTblName;

			return sFrom;
		}

		/// <summary>
		/// Qualifies a table with its product family, with dots replaced by underscores; A.B and T
		/// give A_B.T.
		/// </summary>
		protected string ConvertProductFamilyAndTblName(string sProductFamily, string sQualifiedTblName)
		{
			string sTmpProdFam	= sProductFamily.Replace(".", "_");
			return string.Format("{0}.{1}", sTmpProdFam, sQualifiedTblName);
		}

		/// <summary>
		/// Returns the text from the first ' INNER ' up to ' WHERE ', or, failing that, ' ORDER ',
		/// or, failing that, ' HAVING '. The first of these found in that order wins, not the
		/// earliest in the text. The result is empty when sSQL is empty or has no INNER.
		/// </summary>
		protected virtual string GetInnerJoinClause(CDBProvider oProvider, DBOperativeCollection oSelect, string sProductFamily, string sCommonID, string sSQL)
		{
			string sInnerJoinClause = "";
			if (sSQL.Length > 0)
			{
				int iIndex = -1;
				if ((iIndex = sSQL.IndexOf(" INNER ")) != -1)
				{
					sInnerJoinClause = sSQL.Substring(iIndex);
					if ((iIndex = sInnerJoinClause.IndexOf(" WHERE ")) != -1
						||
						(iIndex = sInnerJoinClause.IndexOf(" ORDER ")) != -1
						||
						(iIndex = sInnerJoinClause.IndexOf(" HAVING ")) != -1)
						sInnerJoinClause = sInnerJoinClause.Substring(0, iIndex);
				}
			}
			return sInnerJoinClause;
		}

		/// <summary>
		/// Text before the first FROM, or empty for empty input; non-empty input must contain FROM
		/// or Substring throws.
		/// </summary>
		protected string GetFromClause(string sSQL)
		{
			if (sSQL.Length > 0)
			{
				return sSQL.Substring(0, sSQL.IndexOf("FROM"));
			}
			return "";
		}

		/// <summary>
		/// Text after the first WHERE; for example, 'SELECT a FROM t WHERE x=1' gives ' x=1'.
		/// Anything after the conditions, such as ORDER BY, comes along. The result is empty when
		/// there is no WHERE.
		/// </summary>
		protected string GetWhereClause(string sSQL)
		{
			int iIndex = sSQL.IndexOf("WHERE");
			if (iIndex != -1)
				return sSQL.Substring(iIndex+5, sSQL.Length-iIndex-5);
			return "";
		}

		/// <summary>
		/// Mirror column name: the alias for agency fields or fields with an alias, else the field
		/// name, followed by an underscore and the tag, then shortened to at most 30 characters.
		/// </summary>
		private string GetExtendedFieldName( FieldMapping mapping)
		{
            var tbl = (mapping.IsAgencyField || mapping.TableAlias.Length > 0 ) ? mapping.TableAlias : mapping.Name;
		    string sExtFld = string.Format("{0}_{1}", tbl, mapping.Tag);
            return GetExtendedFieldName(sExtFld);
		}
        /// <summary>
        /// Removes the second character until at most 30 remain; for example,
        /// PAVEMENT_CONDITION_INDEX_RATING_12 (34 characters) becomes
        /// PENT_CONDITION_INDEX_RATING_12.
        /// </summary>
        private string GetExtendedFieldName(string fieldName)
        {
            while (fieldName.Length > 30)
            {
                fieldName = fieldName.Substring(0, 1) + fieldName.Substring(2);
            }
            return fieldName;
        }

		/// <summary>
		/// Wraps a bare condition text, not a full statement, in ' NOT EXISTS ( SELECT * FROM
		/// &lt;family&gt;.&lt;table&gt; &lt;table&gt; ... WHERE &lt;conditions&gt; ) '. The table
		/// is taken from oSelect for the given product family.
		/// </summary>
		private string GetNotExistsClause(CDBProvider oProvider, DBOperativeCollection oSelect, string sProductFamily, string sCommonID, string sSQL)
		{
			string sTblName			   = null;
			// Hide this optional function because let Programmer make data-rule decision. for example "City and Parcel".
			DBOperativeCollection
				oExistsWhereCol		   = new DBOperativeCollection();
			MirGISOrphansWhereItemInit(oExistsWhereCol);
			ServerApplication.ConvertOperative(oProvider, oSelect, sProductFamily, sCommonID, out sTblName);

			// Create not exists clause.
			string sNotExistsClause;
            sNotExistsClause = " NOT EXISTS ( SELECT * FROM " 
                + ConvertProductFamilyAndTblName(sProductFamily, sTblName) + " " + sTblName
                + GetInnerJoinClause(oProvider, oSelect, this.ProductFamily, sCommonID, sSQL)
                + " WHERE " + sSQL
                + " ) ";

			return sNotExistsClause;
		}

		/// <summary>
		/// Runs the statement and converts its first table. Any exception from either step comes
		/// back as a failed Result with code 1018 rather than being thrown, unlike the Generate*Sql
		/// methods.
		/// </summary>
		protected virtual Result ExecuteSQLStatment(string sSQL, SchemaTable sTable, DataInconsistencyType diType, ArrayList records)
		{
			Result oRes = Result.Success;
			string sMethodName = "QAQC_base.ExecuteSQLStatment";
			try
			{
				oRes = m_dEngine.ExecSQL(sSQL, out DataSet ds);

			    oRes += ConvertDataSetToGISRecords(ds, sTable, diType, records);
			}

            catch (Exception exc)
            {
                oRes += new Result(
                    1018L,
                    ResultSeverity.Error,
                    "Exception in " + sMethodName + ". " + exc.Message);
            }
            return oRes;
		}
	}
}
