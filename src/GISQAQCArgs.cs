using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Welririx.GIS
{
    /// <summary>
    /// Geometry of a GIS layer.
    /// </summary>
    public enum WelririxGeometryType
    {
        Point,
        Polyline,
        Polygon
    }

    /// <summary>
    /// Kind of GIS dataset; inventory orphans are only looked for in Point datasets.
    /// </summary>
    public enum QAQCDataSetType
    {
        Point,
        Line,
        Polygon
    }

    /// <summary>
    /// What the GIS client sends for a QA/QC run: the layers and the features of those layers.
    /// </summary>
    [XmlRoot("GISQAQCArgs")]
    public class GISQAQCArgs
    {
        [XmlAttribute]
        public bool EnableGISVersioning { get; set; }

        [XmlArray("Layers"), XmlArrayItem("Layer")]
        public List<LayerArgs> LayerArgsList { get; set; } = new List<LayerArgs>();

        [XmlArray("Records"), XmlArrayItem("Record")]
        public GISRecordCollection Records { get; set; } = new GISRecordCollection();

        /// <summary>
        /// Reads the arguments from an XML file.
        /// </summary>
        public static GISQAQCArgs Load(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return (GISQAQCArgs)new XmlSerializer(typeof(GISQAQCArgs)).Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// One GIS layer: its inventory type and table, and the extra fields mapped onto the mirror.
    /// </summary>
    public class LayerArgs
    {
        [XmlAttribute]
        public int WelririxObjtype { get; set; }

        [XmlAttribute]
        public string WelririxTableName { get; set; }

        [XmlAttribute]
        public string FeatureClass { get; set; }

        [XmlAttribute]
        public WelririxGeometryType Geomtype { get; set; }

        [XmlAttribute]
        public QAQCDataSetType Datasettype { get; set; }

        /// <summary>
        /// True when another user held the layer's lock at step 1, or a failed step 1 did not
        /// reach its type; steps 2 to 4 then skip it.
        /// </summary>
        [XmlAttribute]
        public bool IsLayerBusy { get; set; }

        [XmlArray("Mappings"), XmlArrayItem("Mapping")]
        public FieldMappingCollection Mappings { get; set; } = new FieldMappingCollection();

        [XmlArray("Unittypes"), XmlArrayItem("Unittype")]
        public List<Unittype> Unittypes { get; set; } = new List<Unittype>();
    }

    /// <summary>
    /// A unit type that the layer's checks run for, one at a time.
    /// </summary>
    public class Unittype
    {
        [XmlAttribute]
        public string Name { get; set; }
    }

    /// <summary>
    /// An extra GIS field compared with an inventory column. Its mirror column is named
    /// "&lt;Name or TableAlias&gt;_&lt;Tag&gt;".
    /// </summary>
    public class FieldMapping
    {
        private string m_sTableAlias = "";
        private string m_sTableOwner = "";

        [XmlAttribute]
        public string Name { get; set; } = "";

        /// <summary>
        /// Type code: 2 and 3 integer, 4 and 5 float, 7 date, 8 text.
        /// </summary>
        [XmlAttribute]
        public ushort Type { get; set; } = 8;

        /// <summary>
        /// Text length of the mirror column; 255 when the XML leaves it out.
        /// </summary>
        [XmlAttribute]
        public int Length { get; set; } = 255;

        [XmlAttribute]
        public string Tag { get; set; } = "";

        [XmlAttribute]
        public bool IsAgencyField { get; set; }

        [XmlAttribute]
        public string ObjectMoniker { get; set; }

        [XmlAttribute]
        public string TableAlias
        {
            get { return m_sTableAlias; }
            set { m_sTableAlias = value ?? ""; }
        }

        [XmlAttribute]
        public string TableOwner
        {
            get { return m_sTableOwner; }
            set { m_sTableOwner = value ?? ""; }
        }
    }

    /// <summary>
    /// The field mappings of a layer.
    /// </summary>
    public class FieldMappingCollection : List<FieldMapping>
    {
    }
}
