// Stand-in for the Welririx platform: namespaces that the QAQC module imports but whose types it
// does not use. They are declared empty so that the module's using lines stand.
namespace Welririx.Diagnostics { }
namespace Welririx.Core.Data.Vendor { }
namespace Welririx.Core.UI { }
namespace Welririx.Core.Utility { }
namespace Welririx.Core.ETL { }
namespace Welririx.Core.ETL.Mapping { }
namespace Welririx.Core.ETL.Extension { }
namespace Welririx.Core.LogService { }
namespace Welririx.Core.CoreService { }
namespace Welririx.AssetManagement.Shared { }
