/*
 * Compares address records in the application with a mirror address table for one GIS layer, and
 * moves data between the two. The field pairs come from the address map in _AddressMap. The select
 * and where builders add one column or comparison per mapped field, treat latitude and longitude
 * separately, and pass the collections to base-class overrides that turn them into SQL.
 * ConvertDataSetToGISRecords turns query results into QAQCRecord entries, and QueryChangedVersion
 * later reloads those records as address components to reclassify them. PopulateMirRecord and
 * PopulateMirRecords write GIS records into the mirror table as hand-built INSERT statements, and
 * the RemoveMapped methods drop extra mirror columns but keep the fixed and mapped ones.
 */
using GIS_QAQC;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Diagnostics;
using Welririx.Property;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Welririx.GIS
{
	public class QAQC_Address : QAQC_Base
    {
        /// <summary>
        /// Loaded once when the instance is built. Both populate methods replace it with a fresh
        /// load on every call, so builders that run later use the map from the most recent
        /// populate.
        /// </summary>
        public AddressMap _AddressMap = AddressMapService.LoadAddressMap();
        protected const string m_sMirAddrKey = "AddressKey";
        /// <summary>
        /// MirCommonID returns this mixed-case name, while MirTable returns the upper-case table
        /// name. The INSERT statements, the mirror select columns and the mirror side of the where
        /// comparisons all use MirCommonID.
        /// </summary>
        protected const string m_sMirAddrCommonID = "MirAddress";
        protected const string m_sMirAddrTable = "MIRADDRESS";
        protected const string m_sMirFeatureID = "FeatureID";
        protected const string m_sMirCommonID = "MIRADDRESS";
        /// <summary>
        /// Same text as m_sMirAddrKey, so Key and MirKey return the same name. QueryChangedVersion
        /// also uses this constant as the component property for a parsed key.
        /// </summary>
        protected const string m_sKey = "AddressKey";

        #region Properties

        public override string Key
        {
            get { return m_sKey; }
        }

        public override string MirKey
        {
            get { return m_sMirAddrKey; }
        }

        public override string MirCommonID
        {
            get { return m_sMirAddrCommonID; }
        }

        /// <summary>
        /// Prefixed with the GIS schema to form the table name in both column-drop methods.
        /// </summary>
        public override string MirTable
        {
            get { return m_sMirAddrTable; }
        }
        #endregion

        #region QAQC v.s data handling

        /// <summary>
        /// Query the Inconsistent data list may include different primary field values
        /// and different key.
        /// </summary>        
        public override Result QueryChangedVersion(IComponent oComp, ArrayList records)
        {
            // Holds only the result of the last load attempt. A caller gets Success when no record
            // has type ChangedKey; otherwise it gets the outcome for the final such record.
            Result rtn = new Result();

            foreach (QAQCRecord record in records)
            {
                // Only records flagged ChangedKey are examined. Each one is rebuilt into a fresh
                // address component from its field list and then reloaded to decide its new
                // classification.
                if (record.DataInconsistencyType == DataInconsistencyType.ChangedKey)
                {
                    IAddress addresComp = ServerApplication.NewComponent<IAddress>();
                    int? key = null;

                    for (int i = 0; i < record.Fields.Fields.Length; i++)
                    {
                        QAQCField field = record.Fields.Fields[i];
                        // The mapping is looked up before the ADDRKEY test, so one field can
                        // supply the key and, if the map also lists its name, set a mapped
                        // property.
                        AddressMapping addrMapping = _AddressMap.GetAddressMapping(field.n);
                        //Get addresskey.
                        if (field.n == "ADDRKEY")
                        {
                            int temp = 0;
                            // A key that does not parse as an int leaves key null, which sends the
                            // record down the LoadByID branch below.
                            if (int.TryParse(Convert.ToString(field.v), out temp))
                            {
                                key = temp;
                                addresComp.SetProperty(m_sKey, temp);
                            }
                        }
                        if (addrMapping != null)
                        {
                            if (addrMapping.PrimaryFieldType == PrimaryFieldTypeEnum.Latitude)
                            {
                                addresComp.GPSXCoordinate = Convert.ToDouble(field.v);
                            }
                            else if (addrMapping.PrimaryFieldType == PrimaryFieldTypeEnum.Longitude)
                            {
                                addresComp.GPSYCoordinate = Convert.ToDouble(field.v);
                            }
                            else
                            {
                                string sValue = Convert.ToString(field.v);
                                // The component's current value is read only to learn the
                                // property's type, and that type decides how the text is converted
                                // below.
                                object currValue = addresComp.GetProperty(addrMapping.GetWelririxCommonID());

                                // For a code object, Code is set in place and the same object is
                                // then written back by SetProperty.
                                if (currValue is IComponentCode)
                                {
                                    ((IComponentCode)currValue).Code = sValue;
                                }
                                else if (currValue is AddressType)
                                {
                                    Type t = typeof(AddressType);
                                    int intChar;
                                    // The first character's code becomes the enum value, and an
                                    // empty value uses 65, the code of 'A'. For example, "road"
                                    // upper-cases to "ROAD", and its first char 'R' gives the
                                    // AddressType with value 82.
                                    if (string.IsNullOrEmpty(sValue))
                                        intChar = 65;
                                    else
                                        intChar = sValue.ToUpper().ToCharArray()[0];

                                    currValue = (AddressType)Enum.ToObject(t, intChar);
                                }
                                else
                                {
                                    currValue = sValue;
                                }

                                // Set extended fields.
                                addresComp.SetProperty(addrMapping.GetWelririxCommonID(), currValue);
                            }
                        }
                    }

                    // Get the corresponding GIS address by key.
                    if (key == null || key == 0)
                    {
                        // With no usable key (null or 0), the component is loaded by ID from the
                        // properties set above. A successful load marks the record KeyVersioned.
                        rtn = addresComp.LoadByID();

                        if (rtn == Result.Success)
                        {
                            record.DataInconsistencyType = DataInconsistencyType.KeyVersioned;
                        }
                    }
                    else
                    {
                        // The parsed key is also set as the ADDRKEY data value before LoadByKey.
                        // If the load succeeds and the component is no longer current, the record
                        // is marked ChangedKeyVersioned; any other outcome leaves the ChangedKey
                        // flag as it was.
                        addresComp.SetDataValue("ADDRKEY", key);
                        rtn = addresComp.LoadByKey();
                        // Succeed and address is changed, invalid GIS record.

                        if (rtn == Result.Success && !addresComp.IsCurrent)
                        {
                            record.DataInconsistencyType = DataInconsistencyType.ChangedKeyVersioned;
                        }
                    }
                }
            }
            return rtn;
        }

        /// <summary>
        /// Runs the base setup first and adds the duplicate search only when versioningEnabled
        /// comes back true. The search finds mirror rows of this layer whose mapped column values
        /// occur more than once, and adds them to records as BadData. The ExecSQL result replaces
        /// the base result, and any exception is folded into the returned Result instead of
        /// propagating.
        /// </summary>
        public override Result QueryVersionSetup(IComponent oComp, FieldMappingCollection mFieldMapps, ArrayList records, ref bool versioningEnabled)
        {
            // Query version setup.
            Result rtn = base.QueryVersionSetup(oComp, mFieldMapps, records, ref versioningEnabled);

            string functionname = "QAQC_Address.QueryVersionSetup";

            if (versioningEnabled)
            {
                try
                {
                    // Select Changed records which is inconsistent
                    SchemaTable sTable = oComp.GetTheSchemaTable();

                    string sFieldToSelect = "";
                    string sWhere = "";

                    List<AddressMapping> mappedFields = _AddressMap.GetAllMappedFields();

                    // Builds two parallel strings from the mapped mirror columns. With columns A
                    // and B and product family F, this gives "A, B" for the select and group-by
                    // lists and "x.A = F.MIRADDRESS.A AND x.B = F.MIRADDRESS.B" for the join.
                    foreach (AddressMapping mappedField in mappedFields)
                    {
                        sFieldToSelect += sFieldToSelect != "" ? ", " : "";
                        sFieldToSelect += mappedField.GetMirrorDBColumn();
                        sWhere += sWhere != "" ? " AND " : "";
                        sWhere += string.Format("x.{0} = {1}.{2}.{3}",
                            mappedField.GetMirrorDBColumn(),
                            m_sMirProductFamily,
                            m_sMirAddrTable,
                            mappedField.GetMirrorDBColumn());
                    }

                    // The inner query groups this layer's rows by every mapped column and keeps
                    // groups with more than one row. Joining back to the table on all those
                    // columns returns every row of each duplicate group, again limited to the same
                    // layer.
                    string strSQL = "select * from {0}.{1} inner join " +
                    "( select {2} from {3}.{4} where {5} = '{6}' group by {7} having count(*) > 1) x " +
                    "on {8} WHERE {9} = '{10}'";

                    // Single quotes are doubled because the feature class is embedded twice as a
                    // quoted literal. A null feature class becomes an empty literal.
                    string sFeatureClass = (_layerArgs.FeatureClass ?? "").Replace("'", "''");

                    strSQL = string.Format(strSQL,
                        m_sMirProductFamily,
                        m_sMirAddrTable,
                        sFieldToSelect,
                        m_sMirProductFamily,
                        m_sMirAddrTable,
                        m_sLayerName,
                        sFeatureClass,
                        sFieldToSelect,
                        sWhere,
                        m_sLayerName,
                        sFeatureClass);

                    DataSet ds = null;

                    rtn = m_dEngine.ExecSQL(strSQL, out ds);
                    // Rows are converted with oComp's schema and labeled BadData, and the
                    // conversion's result is combined with the ExecSQL result.
                    rtn += this.ConvertDataSetToGISRecords(ds, sTable, DataInconsistencyType.BadData, records);
                }
                catch (Exception ex)
                {
                    rtn += new Result(InfoMessage.msgUnexpectedError, ResultSeverity.Error, "Exception in " +
                        functionname + ". " + ex.Message);
                }
            }
            return rtn;
        }

        /// <summary>
        /// Ignores the type argument and delegates to RemoveMirRecords whatever the type.
        /// </summary>
        public override Result RemoveMirRecordsByType(int welririxObjtype)
        {
            return RemoveMirRecords();
        }

        /// <summary>
        /// Drops one column from GIS.MIRADDRESS unless it is protected. The fixed bookkeeping and
        /// key columns, every mirror column the address map names, and any name that is not a plain
        /// identifier are all kept. Those cases return Success without touching the database.
        /// </summary>
        public override Result RemoveMappedColumnsByType(string sExtendedField)
        {
            Result result = Result.Success;

            string strTableName = @"GIS." + MirTable;

            // The input is upper-cased before each test, including the lookup in the map's column
            // names.
            if (sExtendedField.ToUpper() == "MIRADDRESSKEY"
                    || sExtendedField.ToUpper() == "ADDDTTM"
                    || sExtendedField.ToUpper() == "ADDBY"
                    || sExtendedField.ToUpper() == "MODDTTM"
                    || sExtendedField.ToUpper() == "MODBY"
                    || sExtendedField.ToUpper() == "ADDRKEY"
                    || sExtendedField.ToUpper() == "FEATUREID"
                    || sExtendedField.ToUpper() == "LAYERNAME"
                    || sExtendedField.ToUpper() == "ADDRTYPE"
                    || _AddressMap.GetMirrorTableColumnNames().Contains(sExtendedField.ToUpper())
                    )
            {
                return result;
            }

            // Only letters, digits, '_', '$' and '#' pass, which keeps the name usable as raw text
            // in the SQL built below.
            if (!IsPlainIdentifier(sExtendedField))
            {
                return result;
            }

            // To find out if the table contains this column.

            string strSQL = string.Format("SELECT {0} FROM {1} WHERE 0<-1", sExtendedField, strTableName);

            DataSet ds = null;

            // The probe's condition 0<-1 is never true, so it returns no rows. The DROP is issued
            // only when the probe reports success; otherwise the method returns Success without
            // dropping anything.
            if (m_dEngine.ExecSQL(strSQL, out ds).IsSuccess)
            {
                strSQL = string.Format("ALTER TABLE {0} DROP COLUMN {1}", strTableName, sExtendedField);

                result = m_dEngine.ExecSQLNonSelect(strSQL, null);
            }

            return result;
        }

        /// <summary>
        /// Drops every column of GIS.MIRADDRESS except the fixed and mapped ones, reading the
        /// column list from a query that returns no rows. The returned Result is that of the last
        /// DROP executed, or Success when nothing was dropped or the probe failed.
        /// </summary>
        public override Result RemoveMappedColumnsByType()
        {
            Result result = Result.Success;

            // Drop mapped columns.
            string strTableName = @"GIS." + MirTable;

            string strSQL = string.Format("SELECT * FROM {0} WHERE 0<-1", strTableName);

            DataSet ds = null;

            if (m_dEngine.ExecSQL(strSQL, out ds).IsSuccess)
            {
                DataTable dt = ds.Tables[0];

                if (dt != null)
                {
                    DataColumnCollection dtCols = dt.Columns;

                    foreach (DataColumn dtCol in dtCols)
                    {
                        // Uses the same protected list as the single-column overload, but here the
                        // names are read from the table itself.
                        if (dtCol.ColumnName.ToUpper() == "MIRADDRESSKEY"
                            || dtCol.ColumnName.ToUpper() == "ADDDTTM"
                            || dtCol.ColumnName.ToUpper() == "ADDBY"
                            || dtCol.ColumnName.ToUpper() == "MODDTTM"
                            || dtCol.ColumnName.ToUpper() == "MODBY"
                            || dtCol.ColumnName.ToUpper() == "ADDRKEY"
                            || dtCol.ColumnName.ToUpper() == "FEATUREID"
                            || dtCol.ColumnName.ToUpper() == "LAYERNAME"
                            || dtCol.ColumnName.ToUpper() == "ADDRTYPE"
                            || _AddressMap.GetMirrorTableColumnNames().Contains(dtCol.ColumnName.ToUpper())
                            )
                        {
                            continue;
                        }

                        strSQL = string.Format("ALTER TABLE {0} DROP COLUMN {1}", strTableName, dtCol.ColumnName);

                        result = m_dEngine.ExecSQLNonSelect(strSQL, null);
                    }
                }
            }

            return result;
        }

        #endregion

        #region Select templates

        /// <summary>
        /// Adds the address key, the expire date and one column per mapped field, each prefixed
        /// with CommonID (for example CommonID.AddressKey), before the base initialization runs.
        /// </summary>
        public override Result SelectItemInit()
        {
            Result result = Result.Success;

            string sField = String.Format("{0}.{1}", CommonID, m_sKey);
            Columns.Add(sField);

            sField = String.Format("{0}.{1}", CommonID, ExpireDate);
            Columns.Add(sField);

            List<AddressMapping> mappedFields = _AddressMap.GetAllMappedFields();

            foreach (AddressMapping mappedField in mappedFields)
            {
                sField = String.Format("{0}.{1}", CommonID, mappedField.GetWelririxCommonID());
                Columns.Add(sField);
            }

            return base.SelectItemInit();
        }

        /// <summary>
        /// Adds the mirror-side common ID of each mapped field, prefixed with MirCommonID, before
        /// the base GIS initialization.
        /// </summary>
        public override Result GISSelectItemInit()
        {
            Result result = Result.Success;

            List<AddressMapping> mappedFields = _AddressMap.GetAllMappedFields();

            foreach (AddressMapping mappedField in mappedFields)
            {
                string sField = String.Format("{0}.{1}", MirCommonID, mappedField.GetMirrorCommonID());
                Columns.Add(sField);
            }

            return base.GISSelectItemInit();
        }

        /// <summary>
        /// Calls the base first, then resolves each entry in Columns to its physical database path.
        /// A path that does not split on '.' into at least two parts throws. For example, a
        /// resolved "TABLE.COLUMN" passes, and a bare "COLUMN" throws.
        /// </summary>
        public override Result PrepareSelectOperatives(DBOperativeCollection oSelect)
        {
            Result result = Result.Success;

            result = base.PrepareSelectOperatives(oSelect);

            for (int i = 0; i < Columns.Count; i++)
            {
                string sDbPath = null;

                ServerApplication.ConvertOperative(
                    m_oProvider,
                    oSelect,
                    ProductFamily,
                    Columns[i].ToString(),
                    out sDbPath);

                string[] parts = sDbPath.Split('.');

                if (parts.Length <= 1)
                {
                    throw new Exception(string.Format(
                        "Couldn't find the DB Physical path for {0}.", CommonID));
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the base valid-key criteria, then lets the base add its own. Several builders below
        /// reach this override.
        /// </summary>
        public override Result WhereItemInit(DBOperativeCollection oWhere)
        {
            WhereValidKey(oWhere);
            return base.WhereItemInit(oWhere);
        }

        /// <summary>
        /// Adds the base same-key criteria to oWhere and the field-difference tests from
        /// WhereDiffPriFields to oNtCol. It then limits oWhere to rows whose IsCurrent is 'Y'.
        /// </summary>
        public override Result MirBadDataWhereItemInit(DBOperativeCollection oWhere, DBOperativeCollection oNtCol)
        {
            WhereSameKey(oWhere);
            WhereDiffPriFields(oNtCol);

            string Column = String.Format("{0}.{1}", CommonID, "IsCurrent");
            oWhere.Add(new IDOperativeByCommonID(ProductFamily, Column, ComparisonOperator.EqualTo, "Y"));

            return base.MirBadDataWhereItemInit(oWhere, oNtCol);
        }

        /// <summary>
        /// Combines the same-key criteria, one nested group requiring all non-coordinate mapped
        /// fields to be equal, and IsCurrent = 'Y'.
        /// </summary>
        public override Result MirExtendedFieldsWhereItemInit(DBOperativeCollection oWhere)
        {
            WhereSameKey(oWhere);
            DBOperativeCollection oNtCol = new DBOperativeCollection();

            IDOpNestCollection OpCol = WhereSamePriFields(oNtCol);
            oWhere.Add(OpCol);
            string Column = String.Format("{0}.{1}", CommonID, "IsCurrent");
            oWhere.Add(new IDOperativeByCommonID(ProductFamily, Column, ComparisonOperator.EqualTo, "Y"));

            return base.MirExtendedFieldsWhereItemInit(oWhere);
        }

        /// <summary>
        /// Like the extended-fields criteria, but uses the base different-key criteria. It selects
        /// current rows whose non-coordinate mapped fields are equal but whose key differs.
        /// </summary>
        public override Result MirChangedKeyWhereItemInit(DBOperativeCollection oWhere)
        {
            WhereDiffKey(oWhere);
            DBOperativeCollection oNtCol = new DBOperativeCollection();

            IDOpNestCollection OpCol = WhereSamePriFields(oNtCol);
            oWhere.Add(OpCol);
            string Column = String.Format("{0}.{1}", CommonID, "IsCurrent");
            oWhere.Add(new IDOperativeByCommonID(ProductFamily, Column, ComparisonOperator.EqualTo, "Y"));

            return base.MirChangedKeyWhereItemInit(oWhere);
        }

        /// <summary>
        /// Nests the equal-field criteria, then calls this class's WhereItemInit, so the valid-key
        /// criteria follow. No IsCurrent filter is added here.
        /// </summary>
        public override Result MirGISOrphansWhereItemInit(DBOperativeCollection oWhere)
        {
            DBOperativeCollection oNtCol = new DBOperativeCollection();

            IDOpNestCollection OpCol = WhereSamePriFields(oNtCol);
            oWhere.Add(OpCol);
            WhereItemInit(oWhere);

            return base.MirGISOrphansWhereItemInit(oWhere);
        }

		/// <summary>
		/// Only the equal-field group is added before the base method. Unlike the mirror-orphan
		/// version, no valid-key criteria are added.
		/// </summary>
		public override Result WelririxOrphansWhereItemInit(DBOperativeCollection oWhere)
		{
            Result result = Result.Success;

            DBOperativeCollection oNtCol = new DBOperativeCollection();

            IDOpNestCollection OpCol = WhereSamePriFields(oNtCol);
            oWhere.Add(OpCol);

			return base.WelririxOrphansWhereItemInit(oWhere);
        }
        #endregion

        #region SQL
        /// <summary>
        /// Builds one INSERT into GIS.MirAddress from a GIS record and runs it, throwing when the
        /// database call fails. The column and value lists grow side by side, so every branch that
        /// appends a value must append its column too.
        /// </summary>
        public override Result PopulateMirRecord(GISRecord record)
        {
            string sMethodName = @"QAQC_Address.PopulateMirRecord";

            Result rtn = Result.Success;

            string strSQL = "INSERT INTO GIS." + MirCommonID;
            string strColumns = "";
            string strValues = "";

            // Quotes are doubled because the layer name is inlined as a literal. A null layer name
            // becomes an empty literal.
            string sLayerName = (record.LayerName ?? "").Replace("'", "''");

            // On Oracle, the key column is filled from a sequence named with the GIS.ZEQ_ prefix
            // and the mirror name. Other vendors supply no key column and start with LAYERNAME.
            if (m_oProvider.PlatformVendor == PlatformVendor.OracleDB)
            {
                strColumns = "( " + MirCommonID + "KEY , LAYERNAME";
                strValues = "( GIS.ZEQ_" + MirCommonID + ".NEXTVAL,'" + sLayerName + "' ";
            }
            else
            {
                strColumns = "( LAYERNAME";
                strValues = "( '" + sLayerName + "' ";
            }

            // The map is reloaded for every record written, and the new map replaces the instance
            // field that the other builders use.
            _AddressMap = AddressMapService.LoadAddressMap();
            List<AddressMapping> mappedFields = _AddressMap.GetAllMappedFields();

            GISField field = record.FindField(_AddressMap.AddressType.GetMirrorDBColumn());
            // The address type drives the blanking rules below. A record with no type field is
            // treated as type A.
            string sType = field != null ? field.Value.ToString().ToUpper() : "A";

            for (int i = 0; i < record.FieldCol.Count; i++)
            {
                GISField fl = record.FieldCol[i];

                if (fl.Name.ToUpper() == "ADDRKEY")
                {
                    int iKey;

                    // A key that does not parse drops both the value and the ADDRKEY column.
                    // Parsed keys under 1000 are written as 0, so 999 gives 0 and 1234 gives 1234.
                    if (int.TryParse(Convert.ToString(fl.Value), out iKey))
                    {
                        strValues += "," + (iKey < 1000 ? "0" : iKey.ToString());
                        strColumns += ", ADDRKEY";
                    }
                }
                else if (fl.Name.ToUpper() == "FEATUREID")
                {
                    // FEATUREID goes through ToSqlValue, so a numeric ID is written bare and any
                    // other text is quoted.
                    strValues += "," + ToSqlValue(fl.Value);
                    strColumns += ", FEATUREID";
                }
                else
                {
                    AddressMapping mappedFld = _AddressMap.GetAddressMapping(fl.Name);

                    // validate record.
                    // All the road/intersection related fields should be empty for non-road address.
                    // All the lnk related for intersection address should be empty.
                    if (mappedFld != null && _AddressMap.LastKnownCulture != "en-GB")
                    {
                        if ((mappedFld.PrimaryFieldType == PrimaryFieldTypeEnum.IntersectionBuildingNumber && sType == "I")
                            || (mappedFld.PrimaryFieldType == PrimaryFieldTypeEnum.BuildingNumber && sType != "R")
                            || (mappedFld.PrimaryFieldType == PrimaryFieldTypeEnum.PortionOf && sType != "A" && sType != "R")
                            )
                        {
                            fl.Value = " ";
                            fl.Type = (int)DataColumnType.String;
                        }
                    }

                    if (fl != null)
                    {
                        // Unmapped fields use their own name as the column, so a name containing
                        // anything other than letters, digits, '_', '$' or '#' aborts the insert
                        // with an exception.
                        if (mappedFld == null && !IsPlainIdentifier(fl.Name))
                        {
                            throw new Exception(string.Format("Invalid column name {0}.", fl.Name));
                        }

                        // The SQL type name that GetColumnType returns for this vendor decides how
                        // the value is written.
                        string sDataType = GetColumnType(m_oProvider.PlatformVendor, fl.Type);

                        if (sDataType == "VARCHAR")
                        {
                            // An empty string is stored as a single space, and quotes are doubled.
                            if (fl.Value.ToString().Length == 0)
                            {
                                fl.Value = " ";
                            }
                            strValues += ",'" + fl.Value.ToString().Replace("'", "''") + "'";
                        }
                        else if (sDataType == "DATETIME" ||
                                sDataType == "DATE")
                        {
                            string todateSql = "";

                            // An empty date skips the field entirely, both value and column,
                            // through continue, so the two lists stay aligned. On SQL Server the
                            // date is written as a quoted 'MM/dd/yyyy' literal. Elsewhere it is
                            // wrapped in to_date with the matching 'dd/MM/yyyy' mask. Either way
                            // the time of day is dropped.
                            if (m_oProvider.PlatformVendor == PlatformVendor.MSSQLServerDB)
                            {
                                string sTime = "";
                                if (Utilities.IsEmptyValue(fl.Value))
                                    continue;
                                sTime = ((DateTime)fl.Value).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                                strValues += ",'" + sTime + "'";
                            }
                            else
                            {
                                if (Utilities.IsEmptyValue(fl.Value))
                                    continue;

                                string strDate = ((DateTime)fl.Value).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                todateSql = "to_date('" + strDate + "', 'dd/MM/yyyy')";
                                strValues += "," + todateSql;
                            }
                        }
                        else
                        { 
                            strValues += "," + ToSqlValue(fl.Value);
                        }

                        // Mapped fields are written under the map's mirror column, and unmapped
                        // ones under their own name.
                        strColumns += ", " + (mappedFld != null ? mappedFld.GetMirrorDBColumn() : fl.Name);
                    }
                }
            }

            strColumns += @" )";
            strValues += @" )";

            strSQL = strSQL + strColumns + " VALUES " + strValues;

            // On failure, the Result's description is put into an exception and thrown instead of
            // being returned.
            rtn += m_dEngine.ExecSQLNonSelect(strSQL, null);

            if (!rtn.IsSuccess)
            {
                string sError = "Exception in" + sMethodName + rtn.Description;
                throw new Exception(sError);
            }

            return rtn;
        }

        /// <summary>
        /// Writes all records in one batch wrapped in BEGIN ... END;, building each INSERT by the
        /// same rules as PopulateMirRecord and ending it with ';'. For two records the text is
        /// "BEGIN INSERT ... VALUES ( ... );INSERT ... VALUES ( ... );END;", and an empty list
        /// gives "BEGIN END;". A failed batch throws.
        /// </summary>
        public override Result PopulateMirRecords(List<GISRecord> records)
        {
            string sMethodName = @"QAQC_Address.PopulateMirRecord";

            Result rtn = Result.Success;

            string strSQL = "BEGIN ";
            string strColumns = "";
            string strValues = "";

            foreach (GISRecord record in records)
            {
                strSQL = strSQL + "INSERT INTO GIS." + MirCommonID;

                string sLayerName = (record.LayerName ?? "").Replace("'", "''");

                if (m_oProvider.PlatformVendor == PlatformVendor.OracleDB)
                {
                    // strColumns and strValues restart for each record; only strSQL accumulates
                    // across the loop.
                    strColumns = "( " + MirCommonID + "KEY , LAYERNAME";
                    strValues = "( GIS.ZEQ_" + MirCommonID + ".NEXTVAL,'" + sLayerName + "' ";
                }
                else
                {
                    strColumns = "( LAYERNAME";
                    strValues = "( '" + sLayerName + "' ";
                }

                // Reloaded once per record here, replacing the instance field each time.
                _AddressMap = AddressMapService.LoadAddressMap();
                List<AddressMapping> mappedFields = _AddressMap.GetAllMappedFields();

                GISField field = record.FindField(_AddressMap.AddressType.GetMirrorDBColumn());
                string sType = field != null ? field.Value.ToString().ToUpper() : "A";

                for (int i = 0; i < record.FieldCol.Count; i++)
                {
                    GISField fl = record.FieldCol[i];

                    if (fl.Name.ToUpper() == "ADDRKEY")
                    {
                        int iKey;

                        if (int.TryParse(Convert.ToString(fl.Value), out iKey))
                        {
                            // Keys below 1000 become 0 and unparseable keys are left out, as in
                            // the single-record method.
                            strValues += "," + (iKey < 1000 ? "0" : iKey.ToString());
                            strColumns += ", ADDRKEY";
                        }
                    }
                    else if (fl.Name.ToUpper() == "FEATUREID")
                    {
                        strValues += "," + ToSqlValue(fl.Value);
                        strColumns += ", FEATUREID";
                    }
                    else
                    {
                        AddressMapping mappedFld = _AddressMap.GetAddressMapping(fl.Name);

                        // validate record.
                        // All the road/intersection related fields should be empty for non-road address.
                        // All the lnk related for intersection address should be empty.
                        if (mappedFld != null && _AddressMap.LastKnownCulture != "en-GB")
                        {
                            // Uses the same type-based blanking as the single-record method,
                            // skipped when the map's culture is en-GB.
                            if ((mappedFld.PrimaryFieldType == PrimaryFieldTypeEnum.IntersectionBuildingNumber && sType == "I")
                                || (mappedFld.PrimaryFieldType == PrimaryFieldTypeEnum.BuildingNumber && sType != "R")
                                || (mappedFld.PrimaryFieldType == PrimaryFieldTypeEnum.PortionOf && sType != "A" && sType != "R")
                                )
                            {
                                fl.Value = " ";
                                fl.Type = (int)DataColumnType.String;
                            }
                        }

                        if (fl != null)
                        {
                            if (mappedFld == null && !IsPlainIdentifier(fl.Name))
                            {
                                throw new Exception(string.Format("Invalid column name {0}.", fl.Name));
                            }

                            string sDataType = GetColumnType(m_oProvider.PlatformVendor, fl.Type);

                            if (sDataType == "VARCHAR")
                            {
                                if (fl.Value.ToString().Length == 0)
                                {
                                    fl.Value = " ";
                                }
                                strValues += ",'" + fl.Value.ToString().Replace("'", "''") + "'";
                            }
                            else if (sDataType == "DATETIME" ||
                                    sDataType == "DATE")
                            {
                                string todateSql = "";

                                // Empty dates again skip both value and column.
                                if (m_oProvider.PlatformVendor == PlatformVendor.MSSQLServerDB)
                                {
                                    string sTime = "";
                                    if (Utilities.IsEmptyValue(fl.Value))
                                        continue;
                                    sTime = ((DateTime)fl.Value).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                                    strValues += ",'" + sTime + "'";
                                }
                                else
                                {
                                    if (Utilities.IsEmptyValue(fl.Value))
                                        continue;

                                    string strDate = ((DateTime)fl.Value).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                    todateSql = "to_date('" + strDate + "', 'dd/MM/yyyy')";
                                    strValues += "," + todateSql;
                                }
                            }
                            else
                            {
                                strValues += "," + ToSqlValue(fl.Value);
                            }

                            strColumns += ", " + (mappedFld != null ? mappedFld.GetMirrorDBColumn() : fl.Name);
                        }
                    }
                }

                strColumns += @" )";
                strValues += @" )";

                strSQL = strSQL + strColumns + " VALUES " + strValues;
                // The semicolon ends each INSERT inside the block.
                strSQL += ";";
            }

            strSQL += "END;";

            rtn += m_dEngine.ExecSQLNonSelect(strSQL, null);

            if (!rtn.IsSuccess)
            {
                string sError = "Exception in" + sMethodName + rtn.Description;
                throw new Exception(sError);
            }

            return rtn;
        }

        /// <summary>
        /// Selects current rows only, using the valid-key criteria from WhereItemInit plus
        /// IsCurrent = 'Y', and generates SQL for the component's provider.
        /// </summary>
        protected override Result SelectAllRecords(IComponent oPntAsset, DBOperativeCollection oSelect, out string sSQL)
        {
            Result result = Result.Success;
            sSQL = null;
            PlatformVendor vendor = oPntAsset.GetProvider().PlatformVendor;
            DBOperativeCollection oWhere = new DBOperativeCollection();
            WhereItemInit(oWhere);

            string Column = String.Format("{0}.{1}", CommonID, "IsCurrent");
            oWhere.Add(new IDOperativeByCommonID(ProductFamily, Column, ComparisonOperator.EqualTo, "Y"));

            result = ServerApplication.GenerateSQL(oPntAsset.GetProvider(), oSelect, oWhere, out sSQL);
            return result;
        }

        /// <summary>
        /// Uses the mirror-orphan criteria: equal non-coordinate mapped fields plus the valid-key
        /// criteria.
        /// </summary>
        protected override Result SelectMirTblByTheSameID(IComponent oMirComp, DBOperativeCollection oSelect, out string sSQL)
        {
            Result result = Result.Success;
            sSQL = null;
            DBOperativeCollection oWhere = new DBOperativeCollection();
            MirGISOrphansWhereItemInit(oWhere);
            result = ServerApplication.GenerateSQL(oMirComp.GetProvider(), oSelect, oWhere, out sSQL);
            return result;
        }

        /// <summary>
        /// Combines the valid-key criteria with the base same-key criteria.
        /// </summary>
        protected override Result SelectMirTblByTheSameKey(IComponent oMirComp, DBOperativeCollection oSelect, out string sSQL)
        {
            Result result = Result.Success;
            sSQL = null;
            DBOperativeCollection oWhere = new DBOperativeCollection();
            WhereItemInit(oWhere);
            WhereSameKey(oWhere);
            result = ServerApplication.GenerateSQL(oMirComp.GetProvider(), oSelect, oWhere, out sSQL);
            return result;
        }

        /// <summary>
        /// Turns the first table of ds into QAQCRecord entries of type diType. When MaxQAQCResults
        /// is not 0, it stops once records holds that many entries. For example, a limit of 50 with
        /// 48 records already present adds at most two rows.
        /// </summary>
        protected override Result ConvertDataSetToGISRecords(DataSet ds, SchemaTable sTable, DataInconsistencyType diType, ArrayList records)
        {
            Result rtn = Result.Success;
            DataTable dt = ds.Tables[0];
            DataRowCollection drc = dt.Rows;
            List<AddressMapping> mappedFields = _AddressMap.GetAllMappedFields();

            for (int i = 0; i < drc.Count && (MaxQAQCResults == 0 || records.Count < MaxQAQCResults); i++)
            {
                DataRow dr = drc[i];

                QAQCRecord tempRecord = new QAQCRecord();
                tempRecord.DataInconsistencyType = diType;
                tempRecord.WelririxType = m_iWelririxType;

                List<QAQCField> fields = new List<QAQCField>();

                // LAYERNAME and FEATUREID are optional. ADDRKEY is read without a check, so the
                // result set must contain it or the indexer throws.
                if (dr.Table.Columns.Contains("LAYERNAME"))
                {
                    tempRecord.Layername = Convert.ToString(dr["LAYERNAME"]);
                }

                if (dr.Table.Columns.Contains("FEATUREID"))
                {
                    // Add FeatureID
                    QAQCField field = new QAQCField();
                    field.v = Convert.ToString(dr["FEATUREID"]);
                    field.n = "FEATUREID";
                    field.t = dr.Table.Columns["FEATUREID"].DataType.ToString();
                    fields.Add(field);
                }

                // An empty or DBNull ADDRKEY leaves the key field out, which later sends
                // QueryChangedVersion to LoadByID.
                if (!string.IsNullOrEmpty(dr["ADDRKEY"].ToString()))
                {
                    // Add AddressKey.
                    QAQCField field = new QAQCField();
                    field.v = Convert.ToString(dr["ADDRKEY"]);
                    field.n = "ADDRKEY";
                    field.t = dr.Table.Columns["ADDRKEY"].DataType.ToString();
                    fields.Add(field);
                }

                foreach (AddressMapping mappedField in mappedFields)
                {
                    // Orphan rows read their values from the application column, and every other
                    // type reads the mirror column. Either way the field is named by the mirror
                    // column.
                    string sCol = diType != DataInconsistencyType.Orphan
                         ? mappedField.GetMirrorDBColumn() : mappedField.GetWelririxDBColumn();

                    // A missing column throws from the indexer rather than failing this test. A
                    // DBNull value passes and is stored as an empty string.
                    if (dr[sCol] != null)
                    {
                        QAQCField field = new QAQCField();
                        field.n = mappedField.GetMirrorDBColumn();
                        field.t = dr.Table.Columns[sCol].DataType.ToString();
                        field.v = Convert.ToString(dr[sCol]);
                        fields.Add(field);
                    }
                }

                // Every record also carries the application object type under m_sWelririxObjType.
                QAQCField fld = new QAQCField();
                fld.v = m_iWelririxType.ToString();
                fld.n = m_sWelririxObjType;
                fields.Add(fld);

                QAQCFields recFields = new QAQCFields();
                recFields.Fields = fields.ToArray();
                tempRecord.Fields = recFields;
                // Replaces any LAYERNAME read above, so every record gets the current layer's
                // feature class.
                tempRecord.Layername = _layerArgs.FeatureClass;

                // A record that QAQCRecord's own equality already finds in the list is not added
                // twice.
                if (!records.Contains(tempRecord))
                    records.Add(tempRecord);
            }

            return rtn;
        }

        #endregion

        #region Where Criteria

        /// <summary>
        /// Adds an Is comparison between the mirror and application column for every mapped field
        /// except latitude and longitude, then wraps the collection in a nest joined by And.
        /// Coordinates are left out here; WhereDiffPriFields compares them with a tolerance
        /// instead.
        /// </summary>
        protected virtual IDOpNestCollection WhereSamePriFields(DBOperativeCollection oOpCol)
        {
            List<AddressMapping> mappedFields = _AddressMap.GetAllMappedFields();

            foreach (AddressMapping mappedField in mappedFields)
            {
                if (mappedField.PrimaryFieldType != PrimaryFieldTypeEnum.Latitude
                    && mappedField.PrimaryFieldType != PrimaryFieldTypeEnum.Longitude)
                {
                    SubWhereSamePrimField(oOpCol, mappedField.GetWelririxCommonID(), mappedField.GetMirrorCommonID());
                }
            }

            IDOpNestCollection OpCol = new IDOpNestCollection(
            oOpCol,
            Concatinator.And,
            Concatinator.And);

            return OpCol;
        }

        protected void SubWhereSamePrimField(DBOperativeCollection oOpCollection, string sField, string sMirField)
        {
            string sMirAsset = String.Format("{0}.{1}", MirCommonID, sMirField);
            string sWelririxAsset = String.Format("{0}.{1}", CommonID, sField);
            // The mirror column is on the left and the application column on the right, each
            // qualified with its own product family.
            oOpCollection.Add(new IDOperativeByCommonID(m_sMirProductFamily, sMirAsset, ComparisonOperator.Is, ProductFamily, sWelririxAsset));
        }

        /// <summary>
        /// Adds one test per mapped field to oNtCol: an IsNot comparison for ordinary fields, and a
        /// free-form SQL fragment for latitude and longitude.
        /// </summary>
        protected virtual void WhereDiffPriFields(DBOperativeCollection oNtCol)
        {
            List<AddressMapping> mappedFields = _AddressMap.GetAllMappedFields();

            foreach (AddressMapping mappedField in mappedFields)
            {
                if (mappedField.PrimaryFieldType != PrimaryFieldTypeEnum.Latitude
                    && mappedField.PrimaryFieldType != PrimaryFieldTypeEnum.Longitude)
                {
                    SubWhereDiffPrimField(oNtCol, mappedField.GetWelririxCommonID(), mappedField.GetMirrorCommonID());
                }
                else
                {
                    string strMirAsset = string.Format("MIRADDRESS.{0}", mappedField.GetMirrorCommonID());
                    string strWelririxAsset = string.Format("ADDRESS.{0}", mappedField.GetWelririxDBColumn());

                    // The fragment counts as a difference when the mirror value is null and the
                    // application value is not 0, or when the two values, with nulls taken as 0,
                    // differ by more than m_strTollerence. For example, with tolerance 0.0001, the
                    // values 10.5 and 10.5002 differ by 0.0002 and count as different. The text
                    // itself begins with OR, and the table prefixes MIRADDRESS and ADDRESS are
                    // fixed.
                    String FMT = " OR ({0} IS NULL AND {1}<>0 ) OR ";
                    FMT += "ABS(({2}({0},0)-{2}({1},0))) > {3}";

                    // NVL on Oracle and ISNULL elsewhere supply the 0 for nulls.
                    if (m_oProvider.PlatformVendor == PlatformVendor.OracleDB)
                    {
                        FMT = string.Format(FMT, strMirAsset, strWelririxAsset, "NVL", m_strTollerence);
                    }
                    else
                    {
                        FMT = string.Format(FMT, strMirAsset, strWelririxAsset, "ISNULL", m_strTollerence);
                    }

                    oNtCol.Add(new IDOpFreeForm(FMT));
                }
            }
        }

        /// <summary>
        /// The counterpart of SubWhereSamePrimField, using IsNot with the sides swapped so the
        /// application column is on the left.
        /// </summary>
        protected void SubWhereDiffPrimField(DBOperativeCollection oOpCollection, string sField, string sMirField)
        {
            string sWelririxAsset = String.Format("{0}.{1}", CommonID, sField);
            string sMirAsset = String.Format("{0}.{1}", MirCommonID, sMirField);
            oOpCollection.Add(new IDOperativeByCommonID(ProductFamily, sWelririxAsset, ComparisonOperator.IsNot, m_sMirProductFamily, sMirAsset));
        }
        #endregion

        /// <summary>
        /// Writes a value as SQL text. Anything that parses as a decimal in invariant culture,
        /// exponents allowed, is emitted bare and trimmed; everything else is quoted, with single
        /// quotes doubled. For example, 12.5 gives 12.5, "1e3" gives 1e3, and "O'Neil" gives
        /// 'O''Neil'. Null and empty both give ''.
        /// </summary>
        private static string ToSqlValue(object value)
        {
            string s = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            decimal d;
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return s.Trim();
            return "'" + s.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Accepts only non-empty names made of letters, digits, '_', '$' and '#';
        /// char.IsLetterOrDigit also admits non-ASCII letters. For example, "ZONE_1" passes, while
        /// "ZONE 1" and "A;B" fail.
        /// </summary>
        private static bool IsPlainIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_' && c != '$' && c != '#')
                    return false;
            }
            return true;
        }

        private string GetRegularFieldName(string sInternationalFieldName)
        {
            return string.Empty;
        }
    }
}
