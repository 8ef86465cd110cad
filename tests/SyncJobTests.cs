using System.Linq;
using Welririx.Core;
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
            var records = new GISRecordCollection
            {
                Gis.Record("Parcels", 5000, ("COMPKEY", 0), ("UNITID", "P-200"), ("OWNER", "White")),
                Gis.Record("Parcels", 5000, ("COMPKEY", 1999), ("UNITID", "P-100"), ("OWNER", "Jones")),
                Gis.Record("Parcels", 5000, ("COMPKEY", 1001), ("UNITID", "P-100")),
            };
            records[0].DataInconsistencyType = DataInconsistencyType.GIS_ORPHAN;
            records[1].DataInconsistencyType = DataInconsistencyType.GIS_RECORDS;
            records[2].DataInconsistencyType = DataInconsistencyType.EXTERNAL_NOT_FOUND;

            Result result = new QAQCAndSync().PerformSynchronization(records, out string xml);

            Assert.True(result.IsSuccess, result.Description);
            object newKey = Db.Scalar("SELECT PRCLKEY FROM PROPERTY.PARCEL WHERE PRCLID = 'P-200' AND OWNER = 'White'");
            Assert.True(System.Convert.ToInt32(newKey) > 1000);
            Assert.Equal("Jones", Db.Scalar("SELECT OWNER FROM PROPERTY.PARCEL WHERE PRCLKEY = 1001"));
            QAQCRecord[] returned = Gis.Findings(xml);
            Assert.Equal(newKey.ToString(), returned[0].Field("COMPKEY"));
            Assert.Equal("1001", returned[1].Field("COMPKEY"));
            Assert.Contains("Must be resolved manually.", returned[2].Result);
        }
    }
}
