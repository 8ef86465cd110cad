using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.GIS
{
    /// <summary>
    /// This class contains functions that are used for QA/QC reports in which functions need to be
    /// specific to the business object being reported on, in this case, the US Address.
    /// </summary>
    public class QAQC_USAddress : QAQC_Address
    {
    }

}
