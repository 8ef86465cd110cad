/*
 * Runs both QA/QC jobs over ten layer kinds. For each kind it builds inventory rows and features
 * so that every kind of finding is expected at a known feature id or key. Each kind's identity
 * parts add one extra row and one extra feature, which differs from its row in just that part and
 * so is expected as bad data. The same arguments are run with stepsMax null and then 0, and both
 * runs must give the same findings. Whether inventory orphans are expected depends on the kind's
 * dataset type and on whether it has unit types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Xunit;

namespace Welririx.GIS.Tests
{
    /// <summary>Both QA/QC jobs on each layer kind: a handful of features that cover every finding.</summary>
    public class QAQCKindTests
    {
        /// <summary>
        /// An identity column besides the ID: its inventory value, the mirror field and its value,
        /// the other value that makes bad data, and whether the inventory-orphan check compares it.
        /// </summary>
        private sealed record Part(string Column, object Value, string Field, object Mirror, object Other, bool Orphan = true);

        /// <summary>
        /// Type is the layer type and Table the table alias, which is also the MIRCOMP column
        /// prefix; Db is the physical table. Key and Id name the inventory key and ID columns.
        /// UnitTypes left null means the layer gets no unit types, and that changes whether orphans
        /// are expected.
        /// </summary>
        private sealed record Kind(int Type, string Table, string Db, QAQCDataSetType Dataset, string Ext, Part[] Parts,
            string[] UnitTypes = null, string Key = "COMPKEY", string Id = "UNITID");

        private static Part Id2 => new Part("UNITID2", "B", "UNITID2", "B", "C");
        private static Part ParLine => new Part("PARLINENO", "1", "PARLINENO", "1", "2");
        /// <summary>
        /// End n is stored in the inventory as UNITTYPEn but carried by the feature as MAINCOMPn;
        /// 1001 is the value that makes it differ.
        /// </summary>
        private static Part End(int n) => new Part("UNITTYPE" + n, 3, "MAINCOMP" + n, 3, 1001);
        /// <summary>
        /// Orphan is false here, so the row whose feature differs only in its unit type is left out
        /// of the expected orphans.
        /// </summary>
        private static Part UnitType(object value, object mirror, object other) => new Part("UNITTYPE", value, "UNITTYPE", mirror, other, false);

        /// <summary>
        /// Types 1001 to 1003 fall in the range 1000 to 4999, so the row builder also writes them
        /// into ASSETMANAGEMENT.ASSET. Roadway appears twice, with and without unit types; as a
        /// line layer it expects orphans only when unit types are given.
        /// </summary>
        private static readonly Dictionary<string, Kind> Kinds = new Dictionary<string, Kind>
        {
            ["property"] = new Kind(5002, "PROPERTY", "PROPERTY.PROPERTY", QAQCDataSetType.Point, "OWNER", new Part[0], Key: "PROPKEY", Id: "PROPID"),
            ["roadway"] = new Kind(100, "COMPRW", "ASSETMANAGEMENT_ROADWAY.COMPRW", QAQCDataSetType.Line, "SURFACE", new Part[0]),
            ["roadway with unit types"] = new Kind(100, "COMPRW", "ASSETMANAGEMENT_ROADWAY.COMPRW", QAQCDataSetType.Line, "SURFACE",
                new[] { UnitType(2, "HWY", "LOCAL") }, new[] { "HWY", "LOCAL" }),
            ["street segment"] = new Kind(68, "COMPSTR", "ASSETMANAGEMENT.COMPSTR", QAQCDataSetType.Line, "MATERIAL",
                new[] { Id2, UnitType("ST", "ST", "AVE") }, new[] { "ST", "AVE" }),
            ["rail segment"] = new Kind(89, "COMPRAIL", "ASSETMANAGEMENT.COMPRAIL", QAQCDataSetType.Line, "MATERIAL", new[] { Id2, ParLine }),
            ["point asset"] = new Kind(3, "COMPPT", "ASSETMANAGEMENT.COMPPT", QAQCDataSetType.Point, "MATERIAL", new[] { UnitType("PIPE", "PIPE", "VALVE") }),
            ["line asset"] = new Kind(21, "COMPLN", "ASSETMANAGEMENT.COMPLN", QAQCDataSetType.Line, "MATERIAL",
                new[] { Id2, End(1), End(2), ParLine, UnitType("MAIN", "MAIN", "SERVICE") }, new[] { "MAIN", "SERVICE" }),
            ["agency point"] = new Kind(1001, "AGENCYPT", "ASSETMANAGEMENT.AGENCYPT", QAQCDataSetType.Point, "MATERIAL", new Part[0]),
            ["agency line"] = new Kind(1002, "AGENCYLN", "ASSETMANAGEMENT.AGENCYLN", QAQCDataSetType.Line, "MATERIAL", new[] { Id2, End(1), End(2) }),
            ["agency segment"] = new Kind(1003, "AGENCYSEG", "ASSETMANAGEMENT.AGENCYSEG", QAQCDataSetType.Line, "MATERIAL",
                new[] { Id2, ParLine, UnitType("S", "S", "T") }, new[] { "S", "T" }),
        };

        /// <summary>
        /// Feature 1 matches row 1001, 2 differs in the mapped field, 3 has no key and an unknown ID,
        /// 4 has row 1003's ID under another key, 5 row 1004's key under another ID, and 6 on each
        /// differ from their row in one identity part. Rows 1000 (invalid key) and 1090 (expired)
        /// have no feature and are never orphans.
        /// </summary>
        [Theory]
        [InlineData("property")]
        [InlineData("roadway")]
        [InlineData("roadway with unit types")]
        [InlineData("street segment")]
        [InlineData("rail segment")]
        [InlineData("point asset")]
        [InlineData("line asset")]
        [InlineData("agency point")]
        [InlineData("agency line")]
        [InlineData("agency segment")]
        public void EachKindReportsEachKindOfDisagreement(string name)
        {
            Kind kind = Kinds[name];
            Db.Reset();
            // Every row gets extended value A and each part's inventory value. Agency types carry
            // COMPTYPE and put their expiry on the matching ASSET row; other kinds put EXPDATE on
            // their own table.
            Action<int, string, DateTime?> row = (key, id, expires) =>
            {
                var values = new Dictionary<string, object> { [kind.Key] = key, [kind.Id] = id, [kind.Ext] = "A" };
                foreach (Part p in kind.Parts) values[p.Column] = p.Value;
                if (kind.Type >= 1000 && kind.Type < 5000)
                {
                    values["COMPTYPE"] = kind.Type;
                    Db.Insert("ASSETMANAGEMENT.ASSET", new { COMPKEY = key, COMPTYPE = kind.Type, UNITID = id, EXPDATE = expires });
                }
                else values["EXPDATE"] = expires;
                Db.Insert(kind.Db, values);
            };
            // The loop runs from 1000 to 1000 + rows inclusive. For three parts, rows is 7, giving
            // keys 1000 to 1007 with IDs K-0 to K-7. Key 1000 gets no feature, while 1005 to 1007
            // get the part features.
            int rows = 4 + kind.Parts.Length;
            for (int key = 1000; key <= 1000 + rows; key++) row(key, "K-" + (key - 1000), null);
            // Row 1090 expired yesterday, so it is expected never to be reported as an orphan.
            row(1090, "K-90", DateTime.Today.AddDays(-1));

            var features = new List<GISRecord>();
            void Feature(int fid, int key, string id, string ext, Part differs = null)
            {
                // The ID always goes into UNITID1, even for kinds whose ID column is PROPID.
                var fields = new List<(string, object)> { ("FEATUREID", fid), ("COMPKEY", key), ("COMPTYPE", kind.Type), ("UNITID1", id) };
                // A part takes its mirror value, which matches the row, except the part passed as
                // differs, which takes Other.
                fields.AddRange(kind.Parts.Select(p => (p.Field, p == differs ? p.Other : p.Mirror)));
                fields.Add((kind.Table + "_" + kind.Ext, ext));
                features.Add(Gis.Record("Layer", kind.Type, fields.ToArray()));
            }
            // Feature 2 has extended value B against the row's A; feature 5 has row 1004's key
            // with an ID no row has.
            Feature(1, 1001, "K-1", "A");
            Feature(2, 1002, "K-2", "B");
            Feature(3, 0, "K-99", "A");
            Feature(4, 1999, "K-3", "A");
            Feature(5, 1004, "K-X", "A");
            // Feature 6 + i has key 1005 + i and ID K-(5 + i), matching that row in everything
            // except part i.
            for (int i = 0; i < kind.Parts.Length; i++) Feature(6 + i, 1005 + i, "K-" + (5 + i), "A", kind.Parts[i]);

            LayerArgs layer = Gis.Layer(kind.Type, kind.Table, "Layer", kind.Dataset,
                new FieldMapping { Name = kind.Ext, TableAlias = kind.Table, Tag = kind.Ext, Length = 30 });
            layer.Unittypes.AddRange((kind.UnitTypes ?? new string[0]).Select(u => new Unittype { Name = u }));
            GISQAQCArgs args = Gis.Args(new[] { layer }, features.ToArray());
            // Orphans are expected on point layers, or on line layers that have unit types; rail
            // segment, for example, expects none.
            bool orphans = kind.Dataset == QAQCDataSetType.Point || kind.UnitTypes != null;
            // For line asset, parts 0 to 4 give keys 1005 to 1009. The unit-type part at index 4
            // is not compared, so 1009 is dropped and the expected keys are 1003 to 1008.
            var orphanKeys = new[] { 1003, 1004 }.Concat(kind.Parts.Select((p, i) => p.Orphan ? 1005 + i : 0).Where(k => k > 0));
            // The same args object is reused for both runs, so the second run must not be affected
            // by anything the first one left behind.
            foreach (int? stepsMax in new int?[] { null, 0 })
            {
                Result result = Gis.Run(args, stepsMax, out string types, out string[] xml);

                Assert.True(result.IsSuccess, result.Description);
                Assert.Contains("type " + kind.Type + " has been Successfully processed", types);
                QAQCRecord[] findings = Gis.Findings(xml[0]);
                Assert.Equal("3", findings.Ids(DataInconsistencyType.GISOrphans));
                Assert.Equal("4", findings.Ids(DataInconsistencyType.ChangedKey));
                // Bad data covers feature 5 plus one feature per part. For line asset's five parts
                // this is 5 to 10, which sorts as text into 10,5,6,7,8,9.
                Assert.Equal(Sorted(Enumerable.Range(5, 1 + kind.Parts.Length)), findings.Ids(DataInconsistencyType.BadData));
                Assert.Equal("2", findings.Ids(DataInconsistencyType.ExtendedField));
                Assert.Equal(orphans ? Sorted(orphanKeys) : "", findings.Ids(DataInconsistencyType.WelririxOrphans, "COMPKEY"));
                // FEATUREID joined to COMPKEY must be unique across the findings, so no finding
                // may be reported twice.
                Assert.Equal(findings.Length, findings.Select(f => f.Field("FEATUREID") + f.Field("COMPKEY")).Distinct().Count());
                Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM ALL_TAB_COLUMNS WHERE TABLE_NAME = 'MIRCOMP' AND COLUMN_NAME = @p0", kind.Table + "_" + kind.Ext));
            }
        }

        /// <summary>Ids joined in the order that Gis.Ids sorts them.</summary>
        private static string Sorted(IEnumerable<int> ids) => string.Join(",", ids.Select(i => i.ToString()).OrderBy(s => s));
    }
}
