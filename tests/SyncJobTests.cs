/*
 * Runs Gis.Sync on three parcel records, each tagged with a different inconsistency type, and
 * checks both the database and the returned records. The GIS orphan is inserted and its new key is
 * written back. The GIS_RECORDS record with the stale key 1999 is matched by id P-100 and updates
 * row 1001. The EXTERNAL_NOT_FOUND record gets the manual-resolution message.
 */
using Xunit;

namespace Welririx.GIS.Tests
{
    /// <summary>The synchronisation job, as the host runs it.</summary>
    public class SyncJobTests
    {
        [Fact]
        public void PerformSynchronizationRepairsEachRecordByItsType()
        {
            Db.Reset();
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1001, PRCLID = "P-100", OWNER = "Smith" });
            QAQCRecord[] returned = Gis.Sync(
                Gis.Record("Parcels", 5000, ("COMPKEY", 0), ("UNITID", "P-200"), ("OWNER", "White")).As(DataInconsistencyType.GIS_ORPHAN),
                Gis.Record("Parcels", 5000, ("COMPKEY", 1999), ("UNITID", "P-100"), ("OWNER", "Jones")).As(DataInconsistencyType.GIS_RECORDS),
                Gis.Record("Parcels", 5000, ("COMPKEY", 1001), ("UNITID", "P-100")).As(DataInconsistencyType.EXTERNAL_NOT_FOUND));

            object newKey = Db.Scalar("SELECT PRCLKEY FROM PROPERTY.PARCEL WHERE PRCLID = 'P-200' AND OWNER = 'White'");
            Assert.True(System.Convert.ToInt32(newKey) > 1000);
            Assert.Equal("Jones", Db.Scalar("SELECT OWNER FROM PROPERTY.PARCEL WHERE PRCLKEY = 1001"));
            Assert.Equal(newKey.ToString(), returned[0].Field("COMPKEY"));
            Assert.Equal("1001", returned[1].Field("COMPKEY"));
            Assert.Contains("Must be resolved manually.", returned[2].Result);
        }
    }
}
