/*
 * Checks the QAQC pass, mostly through the Gis and Db helpers. A test seeds inventory rows, builds
 * layer arguments and GIS features, and runs the pass with Gis.Run or QAQCAndSync.PerformQAQC. It
 * then reads the first returned XML into findings and compares their feature ids for each
 * DataInconsistencyType. Each test that uses the database starts with Db.Reset, because tables
 * such as GIS.MIRRUNTIME, which holds the layer locks, are shared between runs. Tests that change
 * ServerApplication.SysConfig.Culture or CultureInfo.CurrentCulture put the old value back in a
 * finally block, so later tests are unaffected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welririx.Core;
using Xunit;

namespace Welririx.GIS.Tests
{
    /// <summary>The rules around the checks: the class of each kind, addresses by culture, the cap, locks and versions.</summary>
    public class QAQCRuleTests
    {
        /// <summary>
        /// Type 5001 gives an address class for each of the five English cultures in these rows and
        /// PointAsset in fr-FR. A null expected value marks a combination that must throw: here,
        /// type 21 as a polygon and type 5001 as a polygon in fr-FR.
        /// </summary>
        [Theory]
        [InlineData(100, "en-US", WelririxGeometryType.Point, "Roadway")]
        [InlineData(68, "en-US", WelririxGeometryType.Point, "StreetSegment")]
        [InlineData(89, "en-US", WelririxGeometryType.Point, "RailSegment")]
        [InlineData(5000, "en-US", WelririxGeometryType.Polygon, "Parcel")]
        [InlineData(5002, "en-US", WelririxGeometryType.Polygon, "Property")]
        [InlineData(5001, "en-US", WelririxGeometryType.Point, "USAddress")]
        [InlineData(5001, "en-AU", WelririxGeometryType.Point, "AUAddress")]
        [InlineData(5001, "en-CA", WelririxGeometryType.Point, "CAAddress")]
        [InlineData(5001, "en-GB", WelririxGeometryType.Point, "GBAddress")]
        [InlineData(5001, "en-NZ", WelririxGeometryType.Point, "NZAddress")]
        [InlineData(5001, "fr-FR", WelririxGeometryType.Point, "PointAsset")]
        [InlineData(1001, "en-US", WelririxGeometryType.Polyline, "PointAsset")]
        [InlineData(1002, "en-US", WelririxGeometryType.Point, "LineAsset")]
        [InlineData(1003, "en-US", WelririxGeometryType.Point, "AgencySegment")]
        [InlineData(3, "en-US", WelririxGeometryType.Point, "PointAsset")]
        [InlineData(21, "en-US", WelririxGeometryType.Polyline, "LineAsset")]
        [InlineData(21, "en-US", WelririxGeometryType.Polygon, null)]
        [InlineData(5001, "fr-FR", WelririxGeometryType.Polygon, null)]
        public void GetQAQCTypeNamesAClassOfTheModuleForEachKind(int type, string culture, WelririxGeometryType geometry, string expected)
        {
            // Assert.Throws matches the exact type, so a call that throws only a subclass of
            // Exception fails this row.
            if (expected == null)
            {
                Assert.Throws<Exception>(() => QAQCUtilities.GetQAQCType(culture, type, geometry));
                return;
            }
            Assert.Equal(expected, QAQCUtilities.GetQAQCType(culture, type, geometry));
            // A returned name must also resolve to a class QAQC_ plus that name in Welririx.GIS,
            // in the assembly of QAQC_Base, so a name with no such class fails even when the text
            // matches.
            Assert.NotNull(typeof(QAQC_Base).Assembly.GetType("Welririx.GIS.QAQC_" + expected));
        }

        /// <summary>
        /// Addresses are identified by their mapped fields. Outside en-GB a ZIP is not mirrored for an
        /// intersection (type I), so feature 7 then differs from row 1006.
        /// </summary>
        [Theory]
        [InlineData("en-US", "5,6,7", "1003,1004,1006")]
        [InlineData("en-GB", "5,6", "1003,1004")]
        public void AddressLayerReportsEachKindOfDisagreementByCulture(string culture, string badData, string orphans)
        {
            Db.Reset();
            // The culture lives in shared configuration, so it is saved here and restored in the
            // finally block.
            CultureInfo saved = ServerApplication.SysConfig.Culture;
            try
            {
                ServerApplication.SysConfig.Culture = new CultureInfo(culture);
                void Row(int key, string type, string stno, string stname, double x) => Db.Insert("PROPERTY.ADDRESS", new
                {
                    ADDRKEY = key, ADDRTYPE = type, STNO = stno, STNAME = stname, STSUB = "ST", CITY = "SPRINGFIELD", STATE = "IL",
                    ZIP = "62701", GPSX = x, GPSY = -89.6, OWNER = "Smith"
                });
                GISRecord Feature(int fid, int key, string type, string stno, string stname, double x, string owner) => Gis.Record("Addresses", 5001,
                    ("FEATUREID", fid), ("ADDRKEY", key), ("ADDRTYPE", type), ("STNO", stno), ("STNAME", stname), ("STSUB", "ST"),
                    ("CITY", "SPRINGFIELD"), ("STATE", "IL"), ("ZIP", "62701"), ("GPSX", x), ("GPSY", -89.6), ("ADDRESS_OWNER", owner));
                // Against these rows the features trace as follows: 1 matches 1001; 2 matches 1002
                // except its owner, so it is the ExtendedField finding; 3 has no key and is the
                // GIS orphan; 4 carries the unknown key 1999 with the fields of 1003, so it is the
                // ChangedKey finding; 5 spells OAKS and 6 has GPSX 39.71, so both are BadData; 7
                // is BadData only outside en-GB.
                Row(1001, "A", "10", "MAIN", 39.7);
                Row(1002, "A", "12", "MAIN", 39.7);
                Row(1003, "A", "14", "ELM", 39.7);
                Row(1004, "A", "16", "OAK", 39.7);
                Row(1005, "A", "18", "PINE", 39.7);
                Row(1006, "I", "1", "MAIN", 39.7);
                Row(1090, "A", "20", "PINE", 39.7);
                // Row 1090 expired yesterday and has no feature, yet it appears in neither
                // culture's orphan list.
                Db.Exec("UPDATE PROPERTY.ADDRESS SET EXPDATE = @p0 WHERE ADDRKEY = 1090", DateTime.Today.AddDays(-1));
                var args = Gis.Args(new[] { Gis.Layer(5001, "ADDRESS", "Addresses", QAQCDataSetType.Point,
                        new FieldMapping { Name = "OWNER", TableAlias = "ADDRESS", Tag = "OWNER", Length = 60 }) },
                    Feature(1, 1001, "A", "10", "MAIN", 39.7, "Smith"),
                    Feature(2, 1002, "A", "12", "MAIN", 39.7, "Jones"),
                    Feature(3, 0, "A", "99", "MAIN", 39.7, "Smith"),
                    Feature(4, 1999, "A", "14", "ELM", 39.7, "Smith"),
                    Feature(5, 1004, "A", "16", "OAKS", 39.7, "Smith"),
                    Feature(6, 1005, "A", "18", "PINE", 39.71, "Smith"),
                    Feature(7, 1006, "I", "1", "MAIN", 39.7, "Smith"));

                // The pass runs twice on the same database, once with no cap and once with a cap
                // of 0, and both runs must give the same findings.
                foreach (int? stepsMax in new int?[] { null, 0 })
                {
                    Result result = Gis.Run(args, stepsMax, out string types, out string[] xml);

                    Assert.True(result.IsSuccess, result.Description);
                    QAQCRecord[] findings = Gis.Findings(xml[0]);
                    Assert.Equal("3", findings.Ids(DataInconsistencyType.GISOrphans));
                    Assert.Equal("4", findings.Ids(DataInconsistencyType.ChangedKey));
                    Assert.Equal(badData, findings.Ids(DataInconsistencyType.BadData));
                    Assert.Equal("2", findings.Ids(DataInconsistencyType.ExtendedField));
                    // Inventory orphans are identified by ADDRKEY: 1003 and 1004, whose features
                    // carry another key or another street name, and 1006 only outside en-GB.
                    Assert.Equal(orphans, findings.Ids(DataInconsistencyType.WelririxOrphans, "ADDRKEY"));
                    // The owner mapping must not add an ADDRESS_OWNER column to the MIRADDRESS
                    // table.
                    Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM ALL_TAB_COLUMNS WHERE TABLE_NAME = 'MIRADDRESS' AND COLUMN_NAME = 'ADDRESS_OWNER'"));
                }
            }
            finally
            {
                ServerApplication.SysConfig.Culture = saved;
            }
        }

        private static LayerArgs ParcelLayer(params FieldMapping[] mappings) => Gis.Layer(5000, "PARCEL", "Parcels", QAQCDataSetType.Point, mappings);

        [Fact]
        public void RunQAQCStopsAtItsCap()
        {
            Db.Reset();
            Db.Insert("ASSETMANAGEMENT.COMPPT", new { COMPKEY = 1001, UNITID = "H-1" });
            // All three parcel features have key 0 and would each be a GIS orphan. With a cap of
            // 2, only features 1 and 2 are reported, and no finding comes from the hydrant layer.
            var args = Gis.Args(new[] { ParcelLayer(), Gis.Layer(3, "COMPPT", "Hydrants", QAQCDataSetType.Point) },
                Gis.Parcel(1, 0, "P-1"), Gis.Parcel(2, 0, "P-2"), Gis.Parcel(3, 0, "P-3"));

            Result result = Gis.Run(args, 2, out string types, out string[] xml);

            Assert.True(result.IsSuccess, result.Description);
            QAQCRecord[] findings = Gis.Findings(xml[0]);
            Assert.Equal(2, findings.Length);
            Assert.Equal("1,2", findings.Ids(DataInconsistencyType.GISOrphans));
        }


        [Theory]
        [InlineData(null)]
        [InlineData(0)]
        public void LockedLayerGetsTheLockMessageWhileTheOtherLayersRun(int? stepsMax)
        {
            Db.Reset();
            // A busy row for type 3 stands for a lock held by another user, so the Hydrants layer
            // must be skipped with the lock message.
            Db.Insert("GIS.MIRRUNTIME", new { MIRRUNTIMEKEY = 1, COMPTYPE = 3, BUSY = "Y" });
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1001, PRCLID = "P-1", OWNER = "Smith" });
            var owner = new FieldMapping { Name = "OWNER", TableAlias = "PARCEL", Tag = "OWNER", Length = 60 };
            LayerArgs moreParcels = Gis.Layer(5000, "PARCEL", "MoreParcels", QAQCDataSetType.Point);
            // Expected: feature 2 and MoreParcels feature 4, both with key 0, are GIS orphans;
            // feature 3 differs from parcel 1001 only in owner; hydrant feature 1 yields nothing
            // because its layer is locked.
            var args = Gis.Args(new[] { Gis.Layer(3, "COMPPT", "Hydrants", QAQCDataSetType.Point), ParcelLayer(owner), moreParcels },
                Gis.Record("Hydrants", 3, ("FEATUREID", 1), ("COMPKEY", 0), ("COMPTYPE", 3), ("UNITID1", "H-9")),
                Gis.Parcel(2, 0, "P-9", ("PARCEL_OWNER", "Smith")), Gis.Parcel(3, 1001, "P-1", ("PARCEL_OWNER", "Jones")),
                Gis.Record("MoreParcels", 5000, ("FEATUREID", 4), ("COMPKEY", 0), ("COMPTYPE", 5000), ("UNITID1", "P-8")));

            Result result = Gis.Run(args, stepsMax, out string types, out string[] xml);

            Assert.True(result.IsSuccess, result.Description);
            Assert.Contains("Another user has locked this layer for processing - on welririx type 3.", types);
            Assert.DoesNotContain("on welririx type 5000", types);
            // Splitting on the phrase gives three pieces, so the phrase occurs exactly twice in
            // the messages.
            Assert.Equal(3, types.Split("has been Successfully processed").Length);
            QAQCRecord[] findings = Gis.Findings(xml[0]);
            Assert.Equal("2,4", findings.Ids(DataInconsistencyType.GISOrphans));
            Assert.Equal("3", findings.Ids(DataInconsistencyType.ExtendedField));
            Assert.DoesNotContain(findings, f => f.Layername == "Hydrants");
            // The other user's lock on type 3 is left as it was, while the run's own lock on type
            // 5000 ends released.
            Assert.Equal("Y", Db.Scalar("SELECT BUSY FROM GIS.MIRRUNTIME WHERE COMPTYPE = 3"));
            Assert.Equal("N", Db.Scalar("SELECT BUSY FROM GIS.MIRRUNTIME WHERE COMPTYPE = 5000"));
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM ALL_TAB_COLUMNS WHERE TABLE_NAME = 'MIRCOMP' AND COLUMN_NAME = 'PARCEL_OWNER'"));
        }

        [Fact]
        public void AFailedRunReleasesItsOwnLockAndNotAnotherUsers()
        {
            Db.Reset();
            Db.Insert("GIS.MIRRUNTIME", new { MIRRUNTIMEKEY = 1, COMPTYPE = 3, BUSY = "Y" });
            // The first layer names no inventory table, so the run fails before it reaches the hydrants.
            var args = Gis.Args(new[] { Gis.Layer(5000, "NOSUCHTABLE", "Parcels", QAQCDataSetType.Point),
                Gis.Layer(3, "COMPPT", "Hydrants", QAQCDataSetType.Point) });

            Result result = new QAQCAndSync().PerformQAQC(args, out string types, out string[] xml);

            Assert.False(result.IsSuccess);
            // Even though the run fails on its first layer, the type 5000 lock ends released, and
            // the type 3 lock it never took stays busy.
            Assert.Equal("N", Db.Scalar("SELECT BUSY FROM GIS.MIRRUNTIME WHERE COMPTYPE = 5000"));
            Assert.Equal("Y", Db.Scalar("SELECT BUSY FROM GIS.MIRRUNTIME WHERE COMPTYPE = 3"));
        }

        /// <summary>
        /// Two dotted mappings read the parcel of a property through its one foreign key, and a
        /// date mapping is compared to the day whatever the date separator of the server's culture.
        /// </summary>
        [Fact]
        public void ExtendedFieldsThroughOneForeignKeyAndOfDatesAreCompared()
        {
            Db.Reset();
            CultureInfo saved = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes dates with dots, so a comparison that relied on the date separator
                // would behave differently than under en-US.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var due = new DateTime(2030, 1, 31);
                Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1001, PRCLID = "P-1", OWNER = "Smith", ZONING = "R1" });
                // All three properties point at parcel 1001, so the PRCLKEY.OWNER and
                // PRCLKEY.ZONING mappings read Smith and R1 for each of them.
                Db.Insert("PROPERTY.PROPERTY", new { PROPKEY = 1001, PROPID = "X-1", PRCLKEY = 1001, EXPDATE = due });
                Db.Insert("PROPERTY.PROPERTY", new { PROPKEY = 1002, PROPID = "X-2", PRCLKEY = 1001, EXPDATE = due });
                Db.Insert("PROPERTY.PROPERTY", new { PROPKEY = 1003, PROPID = "X-3", PRCLKEY = 1001, EXPDATE = due });
                FieldMapping Mapping(string name, string tag, ushort type) => new FieldMapping { Name = name, TableAlias = "PROPERTY", Tag = tag, Type = type, Length = 30 };
                // A feature's key and id follow its number; for example, feature 2 has key 1002
                // and id X-2.
                GISRecord Feature(int fid, string owner, DateTime expires) => Gis.Record("Properties", 5002, ("FEATUREID", fid), ("COMPKEY", 1000 + fid),
                    ("COMPTYPE", 5002), ("UNITID1", "X-" + fid), ("PROPERTY_POWNER", owner), ("PROPERTY_PZONING", "R1"), ("PROPERTY_EXPDATE", expires));
                var args = Gis.Args(new[] { Gis.Layer(5002, "PROPERTY", "Properties", QAQCDataSetType.Point,
                        Mapping("PRCLKEY.OWNER", "POWNER", 8), Mapping("PRCLKEY.ZONING", "PZONING", 8), Mapping("EXPDATE", "EXPDATE", 7)) },
                    Feature(1, "Smith", due), Feature(2, "Doe", due), Feature(3, "Smith", due.AddDays(1)));

                Result result = new QAQCAndSync().PerformQAQC(args, out string types, out string[] xml);

                Assert.True(result.IsSuccess, result.Description);
                // Feature 2 differs in the owner read through the parcel, and feature 3 in the
                // expiry date by one day; feature 1 matches everything.
                Assert.Equal("2,3", Gis.Findings(xml[0]).Ids(DataInconsistencyType.ExtendedField));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        /// <summary>
        /// Rows whose current-version flag is not Y leave the mirror. Features 1 and 2 share X-100,
        /// where 2 holds the old version 1005; features 4 and 5 share X-102, where 4 has no key.
        /// </summary>
        [Theory]
        [InlineData(5000, "PARCEL", "PROPERTY.PARCEL", "PRCLKEY", "PRCLID", "CURRPRCL")]
        [InlineData(5002, "PROPERTY", "PROPERTY.PROPERTY", "PROPKEY", "PROPID", "CURRPROP")]
        [InlineData(100, "COMPRW", "ASSETMANAGEMENT_ROADWAY.COMPRW", "COMPKEY", "UNITID", "ISCURRENT")]
        public void VersioningDropsNonCurrentFeaturesAndReportsSharedIds(int type, string table, string db, string key, string id, string flag)
        {
            Db.Reset();
            // The column names come from the theory row, so one Row call fills the key and id
            // columns of whichever table is under test.
            void Row(int k, string i, int version, string current, DateTime? expires) => Db.Insert(db, new Dictionary<string, object>
                { [key] = k, [id] = i, ["VERSION"] = version, ["ISCURRENT"] = current, ["EXPDATE"] = expires });
            // Id X-100 has a current version 2 under key 1001 and an old version 1 under key 1005
            // that expires today; X-102 has one current version under 1003.
            Row(1001, "X-100", 2, "Y", null);
            Row(1005, "X-100", 1, "N", DateTime.Today);
            Row(1003, "X-102", 1, "Y", null);
            GISRecord Feature(int fid, int k, string i, string current) => Gis.Record("Layer", type,
                ("FEATUREID", fid), ("COMPKEY", k), ("COMPTYPE", type), ("UNITID1", i), (table + "_" + flag, current));
            var args = Gis.Args(new[] { Gis.Layer(type, table, "Layer", QAQCDataSetType.Point,
                    new FieldMapping { Name = flag, TableAlias = table, Tag = flag, Length = 1 }) },
                Feature(1, 1001, "X-100", "Y"), Feature(2, 1005, "X-100", "Y"), Feature(3, 0, "X-300", "N"),
                Feature(4, 0, "X-102", "Y"), Feature(5, 1003, "X-102", "Y"), Feature(6, 0, "X-600", ""));
            args.EnableGISVersioning = true;

            Result result = new QAQCAndSync().PerformQAQC(args, out string types, out string[] xml);

            Assert.True(result.IsSuccess, result.Description);
            QAQCRecord[] findings = Gis.Findings(xml[0]);
            // Features 1 and 5, the keyed features of X-100 and X-102, are the duplicates; feature
            // 2, holding the old key 1005, is the versioned changed key; feature 4, with no key,
            // is the version finding.
            Assert.Equal("1,5", findings.Ids(DataInconsistencyType.EXTERNAL_DUPLICATE));
            Assert.Equal("4", findings.Ids(DataInconsistencyType.GIS_VERSION));
            Assert.Equal("2", findings.Ids(DataInconsistencyType.ChangedKeyVersioned));
            // There are four findings in all, so features 3 (flag N) and 6 (empty flag) produce
            // none, even though both have key 0.
            Assert.Equal(4, findings.Length);
        }
    }
}
