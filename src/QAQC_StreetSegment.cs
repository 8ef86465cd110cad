using Welririx.AssetManagement.Shared;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.GIS
{
    /// <summary>
    /// Summary description for QAQC_StreetSegment.
    /// </summary>
    public class QAQC_StreetSegment : QAQC_LineAssetBase
    {

    }

}
