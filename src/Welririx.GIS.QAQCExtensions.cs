/*
 * Turns on the no-workflow-rules batch flag for a component when configuration suppresses workflow
 * in GIS services.
 */
using Welririx.Core.Business;
using static Welririx.Core.ServerApplication;
using Welririx.GIS;


namespace Welririx.GIS
{
	public static class QAQCExtensions	
	{
		public static ComponentBatchFlags QAQCSetBatchFlags(this IComponent comp) {
			// Captured before the change, so the caller gets the original flags back.
			var result = comp.BatchFlags;
			if (SysConfig.Config.Gis.SuppressWorkflowInGISServices)
				comp.BatchFlags |= ComponentBatchFlags.NoWorkflowRules;
			return result;
		}
	}
}
