/*
 * Checks the repairs Gis.Sync applies to records tagged with a DataInconsistencyType, one group of
 * related cases per test. Each test resets the database, seeds inventory rows, syncs one or more
 * records, and checks both the stored rows and the returned records. A null Result means the
 * repair succeeded and a message means it did not, while key and value fields show what was
 * written back. Value reads one scalar as text, so several columns joined with || can be compared
 * in one assertion.
 */
using System;
using Xunit;
using static Welririx.GIS.DataInconsistencyType;

namespace Welririx.GIS.Tests
{
    /// <summary>The repairs of the synchronisation job, one group of related cases each.</summary>
    public class SyncRepairTests
    {
        /// <summary>One value read from the database, as text ("" for NULL).</summary>
        private static string Value(string sql, params object[] values)
        {
            return Convert.ToString(Db.Scalar(sql, values));
        }

        [Fact]
        public void GisOrphansAreCreatedWithTheirEndAssetsIdsAndExtendedFields()
        {
            Db.Reset();
            // End asset N-1 exists as key 1101 but N-2 does not, so the main's repair must find
            // one end and create the other.
            Db.Insert("ASSETMANAGEMENT.COMPPT", new { COMPKEY = 1101, UNITID = "N-1" });

            // The three records are a main of type 1002 with both end ids, a street segment of
            // type 68 and an address of type 5001.
            QAQCRecord[] back = Gis.Sync(
                Gis.Record("Mains", 1002, ("COMPKEY", 0), ("UNITID", "N-1"), ("UNITID2", "N-2"), ("MAINCOMP1", 3), ("MAINCOMP2", 3),
                    ("MATERIAL", "PVC")).As(GIS_ORPHAN),
                Gis.Record("Streets", 68, ("COMPKEY", 0), ("UNITID", "S-1"), ("UNITID2", "S-2"), ("PARLINENO", "2")).As(GIS_ORPHAN),
                Gis.Record("Addresses", 5001, ("ADDRKEY", 0), ("ADDRTYPE", "A"), ("STNO", "99"), ("STNAME", "OAK"), ("STSUB", "RD"),
                    ("CITY", "SPRINGFIELD"), ("GPSX", 39.81), ("GPSY", -89.68), ("OWNER", "Lee")).As(GIS_ORPHAN));

            Assert.All(back, r => Assert.Null(r.Result));
            // The link: its first end asset found by UNITID, its second created from UNITID2; its
            // common part in ASSET under the same key; the extended field written after creation.
            string link = back[0].Field("COMPKEY");
            // The new end asset N-2 gets a key above 1000, and the link row stores 1101 and that
            // key as its end keys, with type 3 for both ends.
            string end2 = Value("SELECT COMPKEY FROM ASSETMANAGEMENT.COMPPT WHERE UNITID = 'N-2'");
            Assert.True(int.Parse(end2) > 1000);
            Assert.Equal("N-1|N-2|1002|1101|3|" + end2 + "|3|PVC", Value("SELECT UNITID || '|' || UNITID2 || '|' || COMPTYPE || '|' || UNITKEY1"
                + " || '|' || UNITTYPE1 || '|' || UNITKEY2 || '|' || UNITTYPE2 || '|' || MATERIAL FROM ASSETMANAGEMENT.AGENCYLN WHERE COMPKEY = @p0", link));
            Assert.Equal("1002|N-1", Value("SELECT COMPTYPE || '|' || UNITID FROM ASSETMANAGEMENT.ASSET WHERE COMPKEY = @p0", link));
            // There are two COMPPT rows in all: 1101 was reused and only N-2 was added.
            Assert.Equal("2", Value("SELECT COUNT(*) FROM ASSETMANAGEMENT.COMPPT"));
            // The segment by ID, ID2 and parallel line number.
            Assert.Equal("S-1|S-2|2", Value("SELECT UNITID || '|' || UNITID2 || '|' || PARLINENO FROM ASSETMANAGEMENT.COMPSTR WHERE COMPKEY = @p0",
                back[1].Field("COMPKEY")));
            // The address through the address map, its new key in ADDRKEY.
            Assert.Equal("A|99|OAK|RD|SPRINGFIELD|39.81|Lee", Value("SELECT ADDRTYPE || '|' || STNO || '|' || STNAME || '|' || STSUB || '|' || CITY"
                + " || '|' || GPSX || '|' || OWNER FROM PROPERTY.ADDRESS WHERE ADDRKEY = @p0", back[2].Field("ADDRKEY")));
        }

        [Fact]
        public void GisOrphansWithARequiredFieldMissingOrAnExistingIdAreNotCreated()
        {
            Db.Reset();
            Db.Insert("ASSETMANAGEMENT.COMPPT", new { COMPKEY = 1101, UNITID = "N-1" });
            // A COMPLN row already holds N-1 and N-2, so the type 21 main with the same ids counts
            // as existing inventory.
            Db.Insert("ASSETMANAGEMENT.COMPLN", new { COMPKEY = 1201, UNITID = "N-1", UNITID2 = "N-2" });

            QAQCRecord[] back = Gis.Sync(
                Gis.Record("Addresses", 5001, ("ADDRKEY", 0), ("ADDRTYPE", "A"), ("STNO", ""), ("STNAME", "OAK"), ("CITY", "SPRINGFIELD")).As(GIS_ORPHAN),
                Gis.Record("Mains", 21, ("COMPKEY", 0), ("UNITID", "N-1"), ("UNITID2", "N-2"), ("MAINCOMP1", 3), ("MAINCOMP2", 3)).As(GIS_ORPHAN));

            // The address lacks STNO and the main matches an existing line, so both fail, no row
            // is added, and the main's key stays 0.
            Assert.Contains("STNO is a required field", back[0].Result);
            Assert.Equal("0", Value("SELECT COUNT(*) FROM PROPERTY.ADDRESS"));
            Assert.Contains("Same welririx inventory has been found.", back[1].Result);
            Assert.Equal("0", back[1].Field("COMPKEY"));
            Assert.Equal("1", Value("SELECT COUNT(*) FROM ASSETMANAGEMENT.COMPLN"));
            // The end asset N-2 that the link's repair created is rolled back with it.
            Assert.Equal("1", Value("SELECT COUNT(*) FROM ASSETMANAGEMENT.COMPPT"));
        }

        [Fact]
        public void ChangedKeyUpdatesTheCurrentRowOfTheIdAndFailsWhenThereIsNone()
        {
            Db.Reset();
            // R-1 has two versions, and only 1202 is current.
            Db.Insert("ASSETMANAGEMENT_ROADWAY.COMPRW", new { COMPKEY = 1201, UNITID = "R-1", VERSION = 1, ISCURRENT = "N", SURFACE = "GRAVEL" });
            Db.Insert("ASSETMANAGEMENT_ROADWAY.COMPRW", new { COMPKEY = 1202, UNITID = "R-1", VERSION = 2, ISCURRENT = "Y", SURFACE = "GRAVEL" });

            QAQCRecord[] back = Gis.Sync(
                Gis.Record("Roads", 100, ("COMPKEY", 1999), ("UNITID", "R-1"), ("SURFACE", "ASPHALT")).As(GIS_RECORDS),
                Gis.Record("Parcels", 5000, ("COMPKEY", 1998), ("UNITID", "P-404"), ("OWNER", "Jones")).As(GIS_RECORDS));

            // The record's key 1999 is unknown, so the current row of R-1, 1202, is updated and
            // its key written back, while the old version 1201 keeps GRAVEL.
            Assert.Null(back[0].Result);
            Assert.Equal("1202", back[0].Field("COMPKEY"));
            Assert.Equal("GRAVEL", Value("SELECT SURFACE FROM ASSETMANAGEMENT_ROADWAY.COMPRW WHERE COMPKEY = 1201"));
            Assert.Equal("ASPHALT", Value("SELECT SURFACE FROM ASSETMANAGEMENT_ROADWAY.COMPRW WHERE COMPKEY = 1202"));
            // P-404 has no row at all, so the repair fails with a message, the key 1998 is left as
            // it was, and no parcel is created.
            Assert.False(string.IsNullOrEmpty(back[1].Result));
            Assert.Equal("1998", back[1].Field("COMPKEY"));
            Assert.Equal("0", Value("SELECT COUNT(*) FROM PROPERTY.PARCEL"));
        }

        [Fact]
        public void BadDataOnAVersionedRowKeepsTheRowsIdAndWritesTheOtherValues()
        {
            Db.Reset();
            // Both rows carry a VERSION. The record's id is not written; the returned record gets
            // the row's id instead, while OWNER and SURFACE are written.
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1001, PRCLID = "P-100", VERSION = 2, OWNER = "Smith" });
            Db.Insert("ASSETMANAGEMENT_ROADWAY.COMPRW", new { COMPKEY = 1201, UNITID = "R-1", VERSION = 3, SURFACE = "GRAVEL" });

            QAQCRecord[] back = Gis.Sync(
                Gis.Record("Parcels", 5000, ("COMPKEY", 1001), ("UNITID", "P-999"), ("OWNER", "Jones")).As(BAD_DATA),
                Gis.Record("Roads", 100, ("COMPKEY", 1201), ("UNITID", "R-9"), ("SURFACE", "ASPHALT")).As(BAD_DATA));

            Assert.All(back, r => Assert.Null(r.Result));
            Assert.Equal("P-100|Jones", Value("SELECT PRCLID || '|' || OWNER FROM PROPERTY.PARCEL WHERE PRCLKEY = 1001"));
            Assert.Equal("P-100", back[0].Field("UNITID"));
            Assert.Equal("R-1|ASPHALT", Value("SELECT UNITID || '|' || SURFACE FROM ASSETMANAGEMENT_ROADWAY.COMPRW WHERE COMPKEY = 1201"));
            Assert.Equal("R-1", back[1].Field("UNITID"));
        }

        [Fact]
        public void BadDataStoresARoadwaysTypeNameAsItsDefinitionKey()
        {
            Db.Reset();
            Db.Insert("ASSETMANAGEMENT_ROADWAY.COMPRW", new { COMPKEY = 1201, UNITID = "R-1", UNITTYPE = 3 });

            QAQCRecord[] back = Gis.Sync(Gis.Record("Roads", 100, ("COMPKEY", 1201), ("UNITID", "R-1X"), ("UNITTYPE", "HWY")).As(BAD_DATA));

            Assert.Null(back[0].Result);
            // This roadway has no VERSION, so its id R-1X is written. The type name HWY is stored
            // as 2 in UNITTYPE, while the returned record keeps HWY.
            Assert.Equal("R-1X|2", Value("SELECT UNITID || '|' || UNITTYPE FROM ASSETMANAGEMENT_ROADWAY.COMPRW WHERE COMPKEY = 1201"));
            Assert.Equal("HWY", back[0].Field("UNITTYPE"));
        }

        [Fact]
        public void BadDataIsWrittenOnlyInTheGisDirectionAndOnlyWithTheRequiredAddressFields()
        {
            Db.Reset();
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1002, PRCLID = "P-101", OWNER = "Jones" });
            Db.Insert("PROPERTY.ADDRESS", new { ADDRKEY = 1001, ADDRTYPE = "A", STNO = "10", STNAME = "MAIN", CITY = "SPRINGFIELD" });

            // The parcel record is set to the WelririxInventory direction, so nothing is written
            // to PARCEL and the returned OWNER takes the inventory's Jones. The address record is
            // bad data with an empty STNO.
            QAQCRecord[] back = Gis.Sync(
                Gis.Record("Parcels", 5000, ("COMPKEY", 1002), ("UNITID", "P-777"), ("OWNER", "Doe"))
                    .As(BAD_DATA, SyncDirectionType.WelririxInventory),
                Gis.Record("Addresses", 5001, ("ADDRKEY", 1001), ("ADDRTYPE", "A"), ("STNO", ""), ("STNAME", "MAPLE"), ("CITY", "SPRINGFIELD"))
                    .As(BAD_DATA));

            Assert.Null(back[0].Result);
            Assert.Equal("P-101|Jones", Value("SELECT PRCLID || '|' || OWNER FROM PROPERTY.PARCEL WHERE PRCLKEY = 1002"));
            Assert.Equal("Jones", back[0].Field("OWNER"));
            // The address is refused for the missing STNO, and neither STNO nor the new street
            // name MAPLE is stored.
            Assert.Contains("STNO is a required field", back[1].Result);
            Assert.Equal("10|MAIN", Value("SELECT STNO || '|' || STNAME FROM PROPERTY.ADDRESS WHERE ADDRKEY = 1001"));
        }

        [Fact]
        public void ExtendedFieldsAreWrittenToTheRowOfTheKeyAndNeedThatRow()
        {
            Db.Reset();
            Db.Insert("ASSETMANAGEMENT.COMPPT", new { COMPKEY = 1101, UNITID = "H-1", MATERIAL = "IRON", DIAMETER = 100, SERVSTAT = "AC" });
            Db.Insert("ASSETMANAGEMENT.COMPPT", new { COMPKEY = 1102, UNITID = "H-2", MATERIAL = "IRON", DIAMETER = 100, SERVSTAT = "AC" });
            GISRecord record = Gis.Record("Hydrants", 3, ("COMPKEY", 1101), ("MATERIAL", "PVC"), ("DIAMETER", 150), ("SERVSTAT", "XX"))
                .As(NEW_XF_ASSOCINFO_FIELD);
            // Only SERVSTAT flows from the inventory, so its XX is not written and the returned
            // field shows AC, while MATERIAL PVC and DIAMETER 150 are written to row 1101.
            record.FindField("SERVSTAT").SyncDirection = SyncDirectionType.WelririxInventory;

            QAQCRecord[] back = Gis.Sync(record,
                Gis.Record("Hydrants", 3, ("COMPKEY", 1999), ("MATERIAL", "PVC")).As(NEW_XF_ASSOCINFO_FIELD));

            Assert.Null(back[0].Result);
            Assert.Equal("PVC|150|AC", Value("SELECT MATERIAL || '|' || DIAMETER || '|' || SERVSTAT FROM ASSETMANAGEMENT.COMPPT WHERE COMPKEY = 1101"));
            Assert.Equal("AC", back[0].Field("SERVSTAT"));
            // Row 1102 is untouched, and the second record fails with a message naming its key
            // 1999, which has no row.
            Assert.Equal("IRON|100", Value("SELECT MATERIAL || '|' || DIAMETER FROM ASSETMANAGEMENT.COMPPT WHERE COMPKEY = 1102"));
            Assert.Contains("1999", back[1].Result);
        }

        [Fact]
        public void NewVersionsOfParcelAddressAndRoadwayTakeTheRecordsValuesAndKey()
        {
            Db.Reset();
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1001, PRCLID = "P-100", OWNER = "Smith" });
            Db.Insert("PROPERTY.ADDRESS", new { ADDRKEY = 1001, ADDRTYPE = "A", STNO = "10", STNAME = "MAIN", CITY = "SPRINGFIELD", ZIP = "62701" });
            Db.Insert("ASSETMANAGEMENT_ROADWAY.COMPRW", new { COMPKEY = 1201, UNITID = "R-1", SURFACE = "GRAVEL" });

            QAQCRecord[] back = Gis.Sync(
                Gis.Record("Parcels", 5000, ("COMPKEY", 1001), ("UNITID", "P-100"), ("OWNER", "Jones")).As(GIS_VERSION),
                Gis.Record("Addresses", 5001, ("ADDRKEY", 1001), ("ADDRTYPE", "A"), ("STNO", "10"), ("STNAME", "MAIN"), ("CITY", "SPRINGFIELD"),
                    ("ZIP", "62799")).As(GIS_VERSION),
                Gis.Record("Roads", 100, ("COMPKEY", 1201), ("UNITID", "R-1"), ("ISCURRENT", "N"), ("SURFACE", "ASPHALT")).As(GIS_VERSION));

            Assert.All(back, r => Assert.Null(r.Result));
            // Each old row gets an EXPDATE, version 1, flag N and its old values. The new row,
            // with no EXPDATE, takes version 2, flag Y and the record's values under the key
            // returned in the record.
            Assert.Equal("1|N|Smith", Value("SELECT VERSION || '|' || ISCURRENT || '|' || OWNER FROM PROPERTY.PARCEL WHERE PRCLKEY = 1001 AND EXPDATE IS NOT NULL"));
            Assert.Equal("P-100|2|Y|Jones", Value("SELECT PRCLID || '|' || VERSION || '|' || ISCURRENT || '|' || OWNER FROM PROPERTY.PARCEL"
                + " WHERE PRCLKEY = @p0 AND EXPDATE IS NULL", back[0].Field("COMPKEY")));
            Assert.Equal("1|N|62701", Value("SELECT VERSION || '|' || ISCURRENT || '|' || ZIP FROM PROPERTY.ADDRESS WHERE ADDRKEY = 1001 AND EXPDATE IS NOT NULL"));
            // The new address keeps its number and street and takes the record's ZIP 62799.
            Assert.Equal("10 MAIN|2|Y|62799", Value("SELECT STNO || ' ' || STNAME || '|' || VERSION || '|' || ISCURRENT || '|' || ZIP FROM PROPERTY.ADDRESS"
                + " WHERE ADDRKEY = @p0 AND EXPDATE IS NULL", back[1].Field("ADDRKEY")));
            // The record's current-version flag is left to the versioning.
            Assert.Equal("1|N|GRAVEL", Value("SELECT VERSION || '|' || ISCURRENT || '|' || SURFACE FROM ASSETMANAGEMENT_ROADWAY.COMPRW WHERE COMPKEY = 1201"
                + " AND EXPDATE IS NOT NULL"));
            Assert.Equal("R-1|2|Y|ASPHALT", Value("SELECT UNITID || '|' || VERSION || '|' || ISCURRENT || '|' || SURFACE FROM ASSETMANAGEMENT_ROADWAY.COMPRW"
                + " WHERE COMPKEY = @p0 AND EXPDATE IS NULL", back[2].Field("COMPKEY")));
        }

        [Fact]
        public void ExternalFindingsMustBeResolvedManuallyAndLeaveTheInventory()
        {
            Db.Reset();
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1001, PRCLID = "P-100", OWNER = "Smith" });

            QAQCRecord[] back = Gis.Sync(
                Gis.Record("Parcels", 5000, ("COMPKEY", 1001), ("UNITID", "P-100"), ("OWNER", "Jones")).As(EXTERNAL_NOT_FOUND),
                Gis.Record("Parcels", 5000, ("COMPKEY", 1001), ("UNITID", "P-100"), ("OWNER", "Jones")).As(EXTERNAL_DUPLICATE));

            // Both external kinds leave the key 1001 unchanged and return the same message, and
            // the parcel table keeps its single Smith row.
            Assert.All(back, r => Assert.Equal("Must be resolved manually.", r.Result));
            Assert.All(back, r => Assert.Equal("1001", r.Field("COMPKEY")));
            Assert.Equal("1|Smith", Value("SELECT COUNT(*) || '|' || MAX(OWNER) FROM PROPERTY.PARCEL"));
        }

        [Fact]
        public void AFailingRecordRollsBackAloneGetsItsKeyBackAndTheRecordsAfterItStillRun()
        {
            Db.Reset();
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1001, PRCLID = "P-100", OWNER = "Smith" });

            // The second record's parcel is created, then its AREA does not fit the column.
            QAQCRecord[] back = Gis.Sync(
                Gis.Record("Parcels", 5000, ("COMPKEY", 0), ("UNITID", "P-300")).As(GIS_ORPHAN),
                Gis.Record("Parcels", 5000, ("COMPKEY", 0), ("UNITID", "P-301"), ("AREA", "large")).As(GIS_ORPHAN),
                Gis.Record("Parcels", 5000, ("COMPKEY", 1999), ("UNITID", "P-100"), ("OWNER", "Jones")).As(GIS_RECORDS));

            // The first parcel is created and kept. The second fails on AREA and is undone, with
            // its key reset to 0. The third still runs and updates parcel 1001, found by id P-100.
            Assert.Null(back[0].Result);
            Assert.Equal("P-300", Value("SELECT PRCLID FROM PROPERTY.PARCEL WHERE PRCLKEY = @p0", back[0].Field("COMPKEY")));
            Assert.Contains("AREA", back[1].Result);
            Assert.Equal("0", back[1].Field("COMPKEY"));
            Assert.Equal("0", Value("SELECT COUNT(*) FROM PROPERTY.PARCEL WHERE PRCLID = 'P-301'"));
            Assert.Null(back[2].Result);
            Assert.Equal("1001", back[2].Field("COMPKEY"));
            Assert.Equal("Jones", Value("SELECT OWNER FROM PROPERTY.PARCEL WHERE PRCLKEY = 1001"));
        }
    }
}
