/*
 * Builds four parcel rows and five parcel features on one point layer, then runs the QA/QC twice:
 * once through PerformQAQC and once through its four numbered steps called in order. Both runs are
 * checked against the same expected findings, sorted by kind. GIS-side findings are matched by
 * feature id and inventory orphans by COMPKEY. After each run the test also expects no
 * GIS.MIRRUNTIME row left busy and no PARCEL_OWNER column left on MIRCOMP.
 */
using System.Linq;
using Welririx.Core;
using Xunit;

namespace Welririx.GIS.Tests
{
    /// <summary>The two QA/QC jobs on a parcel layer, as the host runs them.</summary>
    public class QAQCJobTests
    {
        /// <summary>
        /// Db.Reset runs first so each test starts from the same four rows. The feature field
        /// PARCEL_OWNER is the mapping's TableAlias and Name joined by an underscore, which is the
        /// MIRCOMP column name the assertions look for.
        /// </summary>
        private static GISQAQCArgs ParcelArgs()
        {
            Db.Reset();
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1001, PRCLID = "P-100", OWNER = "Smith" });
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1002, PRCLID = "P-101", OWNER = "Jones" });
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1003, PRCLID = "P-102", OWNER = "Brown" });
            Db.Insert("PROPERTY.PARCEL", new { PRCLKEY = 1004, PRCLID = "P-103", OWNER = "Green" });
            var owner = new FieldMapping { Name = "OWNER", TableAlias = "PARCEL", Tag = "OWNER", Length = 60 };
            GISRecord Parcel(int fid, int key, string id, string owner) => Gis.Parcel(fid, key, id, ("PARCEL_OWNER", owner));
            return Gis.Args(new[] { Gis.Layer(5000, "PARCEL", "Parcels", QAQCDataSetType.Point, owner) },
                Parcel(1, 1001, "P-100", "Smith"),   // matches in every way
                Parcel(2, 1002, "P-101", "Doe"),     // extended field differs
                Parcel(3, 0, "P-200", "White"),      // no such ID or key
                Parcel(4, 1999, "P-102", "Brown"),   // ID matches another key
                Parcel(5, 1004, "P-999", "Green"));  // key matches another ID
        }

        /// <summary>
        /// Row 1002 is not an orphan: feature 2 agrees with it in key and ID and differs only in
        /// owner. Rows 1003 and 1004 are both expected as orphans even though feature 4 carries
        /// 1003's ID and feature 5 carries 1004's key. An inventory row therefore counts as matched
        /// only by a feature that agrees in both key and ID.
        /// </summary>
        private static void AssertParcelFindings(QAQCRecord[] findings)
        {
            Assert.Equal("3", findings.Ids(DataInconsistencyType.GISOrphans));
            Assert.Equal("4", findings.Ids(DataInconsistencyType.ChangedKey));
            Assert.Equal("5", findings.Ids(DataInconsistencyType.BadData));
            Assert.Equal("2", findings.Ids(DataInconsistencyType.ExtendedField));
            Assert.Equal("1003,1004", findings.Ids(DataInconsistencyType.WelririxOrphans, "COMPKEY"));
            Assert.All(findings, f => Assert.Equal("Parcels", f.Layername));
            // These two counts check that a run leaves no mirror state behind: no runtime row
            // still marked busy and no extended-field column still on MIRCOMP.
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM GIS.MIRRUNTIME WHERE BUSY = 'Y'"));
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM ALL_TAB_COLUMNS WHERE TABLE_NAME = 'MIRCOMP' AND COLUMN_NAME = 'PARCEL_OWNER'"));
        }

        [Fact]
        public void PerformQAQCReportsEachKindOfDisagreement()
        {
            GISQAQCArgs args = ParcelArgs();
            Result result = new QAQCAndSync().PerformQAQC(args, out string types, out string[] xml);
            Assert.True(result.IsSuccess, result.Description);
            Assert.Contains("5000 has been Successfully processed", types);
            AssertParcelFindings(Gis.Findings(xml[0]));
        }

        [Fact]
        public void StepwiseQAQCGivesTheSameFindings()
        {
            GISQAQCArgs args = ParcelArgs();
            var qaqc = new QAQCAndSync();
            Result result = qaqc.QAQC_1_CreateQAQCMirrorColumns(args);
            // Step 1 alone must add the PARCEL_OWNER column and mark layer type 5000 busy; the
            // later asserts expect both to be undone once step 4 has run.
            Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM ALL_TAB_COLUMNS WHERE TABLE_NAME = 'MIRCOMP' AND COLUMN_NAME = 'PARCEL_OWNER'"));
            Assert.Equal("Y", Db.Scalar("SELECT BUSY FROM GIS.MIRRUNTIME WHERE COMPTYPE = 5000"));
            // Each step's Result is added to the running total with +=, so one IsSuccess check at
            // the end covers all four steps.
            result += qaqc.QAQC_2_PopulateMirTable(args);
            result += qaqc.QAQC_3_RunQAQC(args, 0, out string types, out string[] xml);
            result += qaqc.QAQC_4_RemoveQAQCMirrorColumns(args);
            Assert.True(result.IsSuccess, result.Description);
            AssertParcelFindings(Gis.Findings(xml[0]));
        }
    }
}
