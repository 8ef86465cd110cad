using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace Welririx.GIS
{
    /// <summary>
    /// One field of a finding, as text: name n, value v and type t.
    /// </summary>
    public class QAQCField
    {
        [XmlAttribute]
        public string n;

        [XmlAttribute]
        public string v;

        [XmlAttribute]
        public string t;
    }

    /// <summary>
    /// The fields of a finding. Empty (null) slots are left out of the XML.
    /// </summary>
    public class QAQCFields
    {
        [XmlElement("Field")]
        public QAQCField[] Fields { get; set; }
    }

    /// <summary>
    /// One finding of QA/QC, or one record's outcome of a synchronisation. Its XML has the shape
    /// of a GISRecord, so a finding can be sent back to be repaired.
    /// </summary>
    public class QAQCRecord
    {
        [XmlAttribute("LayerName")]
        public string Layername { get; set; }

        [XmlAttribute("Comptype")]
        public int WelririxType { get; set; }

        [XmlAttribute]
        public DataInconsistencyType DataInconsistencyType { get; set; }

        [XmlAttribute("SyncDirectionType")]
        public SyncDirectionType DirectionType { get; set; }

        [XmlAttribute]
        public int Num { get; set; }

        [XmlAttribute]
        public string Result { get; set; }

        public QAQCFields Fields { get; set; }

        /// <summary>
        /// The same record: same inventory type, layer, and field names and values in the same
        /// order. The inconsistency type is left out, so a row found by two checks counts once.
        /// </summary>
        public override bool Equals(object obj)
        {
            QAQCRecord other = obj as QAQCRecord;
            if (other == null || other.WelririxType != WelririxType || other.Layername != Layername)
                return false;
            QAQCField[] mine = Fields?.Fields ?? new QAQCField[0];
            QAQCField[] theirs = other.Fields?.Fields ?? new QAQCField[0];
            if (mine.Length != theirs.Length)
                return false;
            for (int i = 0; i < mine.Length; i++)
            {
                if (mine[i] == null || theirs[i] == null)
                {
                    if (mine[i] != theirs[i])
                        return false;
                }
                else if (mine[i].n != theirs[i].n || mine[i].v != theirs[i].v)
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(WelririxType, Layername);
        }
    }

    /// <summary>
    /// The findings (or synchronisation results) returned to the GIS client as XML.
    /// </summary>
    [XmlRoot("Records")]
    public class QAQCRecords
    {
        [XmlElement("Record")]
        public QAQCRecord[] Items { get; set; }

        public string StoreToString()
        {
            StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
            new XmlSerializer(typeof(QAQCRecords)).Serialize(writer, this);
            return writer.ToString();
        }
    }

    /// <summary>
    /// The status of one layer type after a QA/QC run. The constants are the fixed inventory types.
    /// </summary>
    public class WelririxType
    {
        public const int ROAD = 100;
        public const int PARCEL = 5000;
        public const int ADDRESS = 5001;
        public const int PROPERTY_INFORMATION = 5002;

        [XmlAttribute]
        public int Type { get; set; }

        [XmlAttribute]
        public string Result { get; set; }
    }

    /// <summary>
    /// The status of every layer type of a QA/QC run, returned as XML.
    /// </summary>
    [XmlRoot("WelririxTypes")]
    public class WelririxTypes
    {
        [XmlElement("WelririxType")]
        public WelririxType[] Items { get; set; }

        public string StoreToString()
        {
            StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
            new XmlSerializer(typeof(WelririxTypes)).Serialize(writer, this);
            return writer.ToString();
        }
    }
}
