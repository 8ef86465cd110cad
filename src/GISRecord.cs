using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.GIS
{
    /// <summary>
    /// Which side a value flows to when a record is synchronised. GISFeature (the default) lets
    /// UpdateComponent write the GIS value into the inventory.
    /// </summary>
    public enum SyncDirectionType
    {
        GISFeature = 0,
        WelririxInventory = 1,
        None = 2
    }

    /// <summary>
    /// One attribute of a GIS feature. In XML the value is text (v) that Type (t) turns back into
    /// an int, double, DateTime or string.
    /// </summary>
    public class GISField
    {
        private ushort m_iType = 8;

        public GISField() { }

        /// <summary>
        /// Infers Type from the value: integers 3, floats 5, dates 7, anything else text 8.
        /// </summary>
        public GISField(string name, object value)
        {
            Name = name;
            Value = value;
            if (value is int || value is long || value is short)
                m_iType = 3;
            else if (value is double || value is float || value is decimal)
                m_iType = 5;
            else if (value is DateTime)
                m_iType = 7;
        }

        [XmlAttribute("n")]
        public string Name { get; set; }

        [XmlIgnore]
        public object Value { get; set; } = "";

        /// <summary>
        /// Type code: 2 and 3 integer, 4 and 5 float, 7 date, 8 text. Setting it converts a text
        /// value, so the XML attributes may come in any order.
        /// </summary>
        [XmlIgnore]
        public ushort Type
        {
            get { return m_iType; }
            set
            {
                m_iType = value;
                if (Value is string)
                    Value = ToType(Value, value);
            }
        }

        [XmlAttribute("t")]
        public string TypeText
        {
            get { return m_iType.ToString(CultureInfo.InvariantCulture); }
            set { Type = ParseType(value); }
        }

        [XmlAttribute("v")]
        public string ValueText
        {
            get { return Value is DateTime ? ((DateTime)Value).ToString("s", CultureInfo.InvariantCulture) : Convert.ToString(Value, CultureInfo.InvariantCulture); }
            set { Value = ToType(value ?? "", m_iType); }
        }

        [XmlAttribute]
        public SyncDirectionType SyncDirection { get; set; }

        /// <summary>
        /// Converts a value to the type code. Blank text stays text, and so does DBNull.
        /// </summary>
        internal static object ToType(object value, ushort type)
        {
            if (value == null || value is DBNull || (value is string && ((string)value).Trim().Length == 0))
                return value;
            switch (type)
            {
                case 2:
                case 3:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case 4:
                case 5:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case 7:
                    return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                default:
                    return value is string ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Reads a type code, or a .NET type name such as "System.Int32" as QA/QC findings carry.
        /// </summary>
        private static ushort ParseType(string text)
        {
            ushort code;
            if (ushort.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                return code;
            switch ((text ?? "").Replace("System.", ""))
            {
                case "Byte":
                case "Int16":
                case "Int32":
                case "Int64":
                    return 3;
                case "Single":
                case "Double":
                case "Decimal":
                    return 5;
                case "DateTime":
                    return 7;
                default:
                    return 8;
            }
        }
    }

    /// <summary>
    /// One GIS feature of a layer, with its fields and, on the way back, the finding to repair.
    /// </summary>
    [XmlType("Record")]
    public class GISRecord
    {
        [XmlAttribute]
        public string LayerName { get; set; }

        [XmlAttribute]
        public int Comptype { get; set; }

        [XmlAttribute]
        public DataInconsistencyType DataInconsistencyType { get; set; }

        [XmlAttribute]
        public SyncDirectionType SyncDirectionType { get; set; }

        [XmlAttribute]
        public int Num { get; set; }

        [XmlAttribute]
        public string Result { get; set; }

        [XmlArray("Fields"), XmlArrayItem("Field")]
        public List<GISField> FieldCol { get; set; } = new List<GISField>();

        /// <summary>
        /// The field of that name, ignoring case, or null.
        /// </summary>
        public GISField FindField(string name)
        {
            return FieldCol.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Writes each GISFeature-direction field that names a column of the component's table,
        /// except the primary key. A blank value of a non-text field is written as NULL.
        /// </summary>
        public Result UpdateComponent(IComponent comp)
        {
            try
            {
                SchemaTable table = comp.GetTheSchemaTable();
                foreach (GISField field in FieldCol)
                {
                    SchemaColumn column = table.Columns.GetByName(field.Name);
                    if (field.SyncDirection != SyncDirectionType.GISFeature || column == null
                        || string.Equals(column.Name, table.KeyColumn, StringComparison.OrdinalIgnoreCase))
                        continue;
                    object value = field.Value;
                    if (field.Type != 8 && (value == null || (value is string && ((string)value).Trim().Length == 0)))
                        value = DBNull.Value;
                    comp.SetDataValue(column.Name, value);
                }
            }
            catch (Exception ex)
            {
                return new Result(1028, ResultSeverity.Error, "Exception in GISRecord.UpdateComponent. " + ex.Message);
            }
            return Welririx.Core.Result.Success;
        }

        /// <summary>
        /// Writes the component's key into COMPKEY (or ADDRKEY), and its values, converted to each
        /// field's type, into the fields that name its columns. NULL columns leave the field as is.
        /// </summary>
        public Result UpdateGISRecord(IComponent comp)
        {
            try
            {
                GISField keyField = FindField("COMPKEY") ?? FindField("ADDRKEY");
                if (keyField != null)
                    keyField.Value = comp.PrimaryKey;
                SchemaTable table = comp.GetTheSchemaTable();
                foreach (GISField field in FieldCol)
                {
                    SchemaColumn column = table.Columns.GetByName(field.Name);
                    if (field == keyField || column == null)
                        continue;
                    object value = comp.GetDataValue(column.Name);
                    if (value != null && !(value is DBNull))
                        field.Value = GISField.ToType(value, field.Type);
                }
            }
            catch (Exception ex)
            {
                return new Result(1029, ResultSeverity.Error, "Exception in GISRecord.UpdateGISRecord. " + ex.Message);
            }
            return Welririx.Core.Result.Success;
        }
    }

    /// <summary>
    /// The GIS records of a QA/QC run or of a synchronisation request.
    /// </summary>
    [XmlRoot("Records")]
    public class GISRecordCollection : List<GISRecord>
    {
        /// <summary>
        /// Reads a collection from an XML file.
        /// </summary>
        public static GISRecordCollection Load(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return (GISRecordCollection)new XmlSerializer(typeof(GISRecordCollection)).Deserialize(reader);
            }
        }
    }
}
