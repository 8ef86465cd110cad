/*
 * Subclass of QAQC_Address with no members of its own and an empty constructor, so it behaves
 * exactly as its base.
 */
using Welririx;
using Welririx.Diagnostics;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Vendor;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.Core.UI;

namespace Welririx.GIS
{
	/// <summary>
	/// Summary description for QAQC_AUAddress.
	/// </summary>
	public class QAQC_AUAddress : QAQC_Address
	{
		public QAQC_AUAddress()
		{
		}
	}
}
