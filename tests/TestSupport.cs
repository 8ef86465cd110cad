using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MySqlConnector;
using Welririx.Core.Data;
using Welririx.GIS;
using Xunit;

// The tests share one database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.GIS.Tests
{
    /// <summary>Arranges and reads rows directly, with parameters, on the database the README loads.</summary>
    public static class Db
    {
        private static MySqlConnection Open()
        {
            var c = new MySqlConnection(Environment.GetEnvironmentVariable("WELRIRIX_DB") ?? CDBProvider.DefaultConnection);
            c.Open();
            return c;
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (MySqlConnection c = Open())
            using (MySqlCommand cmd = Command(c, sql, values))
                return cmd.ExecuteScalar();
        }

        public static void Exec(string sql, params object[] values)
        {
            using (MySqlConnection c = Open())
            using (MySqlCommand cmd = Command(c, sql, values))
                cmd.ExecuteNonQuery();
        }

        /// <summary>Inserts one row given as an object whose properties are the columns.</summary>
        public static void Insert(string table, object row)
        {
            var props = row.GetType().GetProperties();
            Insert(table, props.ToDictionary(p => p.Name, p => p.GetValue(row)));
        }

        /// <summary>Inserts one row given as column names and values.</summary>
        public static void Insert(string table, IDictionary<string, object> row)
        {
            Exec("INSERT INTO " + table + " (" + string.Join(", ", row.Keys) + ") VALUES ("
                + string.Join(", ", row.Keys.Select((k, i) => "@p" + i)) + ")", row.Values.ToArray());
        }

        /// <summary>Empties the inventory, the mirror tables and the layer locks.</summary>
        public static void Reset()
        {
            foreach (string t in new[] { "PROPERTY.PARCEL", "PROPERTY.PROPERTY", "PROPERTY.ADDRESS", "ASSETMANAGEMENT_ROADWAY.COMPRW",
                "ASSETMANAGEMENT.COMPPT", "ASSETMANAGEMENT.COMPLN", "ASSETMANAGEMENT.COMPSTR", "ASSETMANAGEMENT.COMPRAIL",
                "ASSETMANAGEMENT.AGENCYPT", "ASSETMANAGEMENT.AGENCYLN", "ASSETMANAGEMENT.AGENCYSEG", "ASSETMANAGEMENT.ASSET",
                "GIS.MIRCOMP", "GIS.MIRADDRESS", "GIS.MIRRUNTIME" })
                Exec("DELETE FROM " + t);
            Exec("UPDATE GIS.QAQCSETTINGS SET FILTEREDSTATUSCODES = NULL, SHOWEXPIRED = 'N', RWVERSIONINGOPTIONS = 63");
        }

        private static MySqlCommand Command(MySqlConnection c, string sql, object[] values)
        {
            var cmd = new MySqlCommand(sql, c);
            for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }
    }

    /// <summary>Builds what the GIS client sends, and reads what comes back.</summary>
    public static class Gis
    {
        public static GISRecord Record(string layer, int comptype, params (string Name, object Value)[] fields)
        {
            var r = new GISRecord { LayerName = layer, Comptype = comptype };
            foreach (var f in fields) r.FieldCol.Add(new GISField(f.Name, f.Value));
            return r;
        }

        /// <summary>A feature of the "Parcels" layer, with more fields after its identity.</summary>
        public static GISRecord Parcel(int fid, int key, string id, params (string, object)[] more) => Record("Parcels", 5000,
            new[] { ("FEATUREID", (object)fid), ("COMPKEY", key), ("COMPTYPE", 5000), ("UNITID1", id) }.Concat(more).ToArray());

        /// <summary>The record, sent back to be repaired as a finding of that type.</summary>
        public static GISRecord As(this GISRecord r, DataInconsistencyType type, SyncDirectionType direction = SyncDirectionType.GISFeature)
        {
            r.DataInconsistencyType = type;
            r.SyncDirectionType = direction;
            return r;
        }

        /// <summary>Runs the synchronisation job as the host does, and reads the records it returns.</summary>
        public static QAQCRecord[] Sync(params GISRecord[] records)
        {
            var collection = new GISRecordCollection();
            collection.AddRange(records);
            Welririx.Core.Result result = new QAQCAndSync().PerformSynchronization(collection, out string xml);
            Assert.True(result.IsSuccess, result.Description);
            return Findings(xml);
        }

        public static LayerArgs Layer(int type, string table, string featureClass, QAQCDataSetType dataset, params FieldMapping[] mappings)
        {
            var layer = new LayerArgs
            {
                WelririxObjtype = type, WelririxTableName = table, FeatureClass = featureClass, Datasettype = dataset,
                Geomtype = dataset == QAQCDataSetType.Point ? WelririxGeometryType.Point : WelririxGeometryType.Polyline
            };
            layer.Mappings.AddRange(mappings);
            return layer;
        }

        public static GISQAQCArgs Args(IEnumerable<LayerArgs> layers, params GISRecord[] records)
        {
            var args = new GISQAQCArgs();
            args.LayerArgsList.AddRange(layers);
            args.Records.AddRange(records);
            return args;
        }

        /// <summary>Runs one-call QA/QC, or the four steps when given their cap on the findings.</summary>
        public static Welririx.Core.Result Run(GISQAQCArgs args, int? stepsMax, out string types, out string[] xml)
        {
            var qaqc = new QAQCAndSync();
            if (stepsMax == null) return qaqc.PerformQAQC(args, out types, out xml);
            var result = qaqc.QAQC_1_CreateQAQCMirrorColumns(args);
            result += qaqc.QAQC_2_PopulateMirTable(args);
            result += qaqc.QAQC_3_RunQAQC(args, stepsMax.Value, out types, out xml);
            return result + qaqc.QAQC_4_RemoveQAQCMirrorColumns(args);
        }

        public static QAQCRecord[] Findings(string xml)
        {
            var records = (QAQCRecords)new XmlSerializer(typeof(QAQCRecords)).Deserialize(new StringReader(xml));
            return (records.Items ?? new QAQCRecord[0]).Where(r => r != null).ToArray();
        }

        public static string Field(this QAQCRecord r, string name)
        {
            return r.Fields.Fields.FirstOrDefault(f => f != null && f.n == name)?.v;
        }

        /// <summary>The ids of the findings of one type, sorted and joined by commas.</summary>
        public static string Ids(this IEnumerable<QAQCRecord> findings, DataInconsistencyType type, string idField = "FEATUREID")
        {
            return string.Join(",", findings.Where(f => f.DataInconsistencyType == type).Select(f => f.Field(idField)).OrderBy(s => s));
        }
    }
}
