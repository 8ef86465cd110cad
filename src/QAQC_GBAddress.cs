/*
 * Subclass of QAQC_Address with no members and an empty constructor, so it acts as its base.
 */
using Welririx;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.Core.UI;

namespace Welririx.GIS
{
	/// <summary>
	/// Summary description for QAQC_GBAddress.
	/// </summary>
	public class QAQC_GBAddress : QAQC_Address
	{
		public QAQC_GBAddress()
		{
		}
	}
}
