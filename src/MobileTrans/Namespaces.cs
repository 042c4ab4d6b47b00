// Namespaces that the macOS program's files import but that hold no types they use; declared here,
// in the MobileTrans assembly, so the using directives compile (empty namespaces of another assembly
// are not visible). One line per namespace.

namespace ZALRELIN.Configuration.Web { } // imported by BaseListItem.Transfer*.cs
namespace ZALRELIN.Tasks.Transfer { } // imported by BaseListItem.Transfer*.cs
namespace ZALRELIN.Conversion.Core { } // imported by BaseListItem.Transfer.ListItem*.cs
namespace ZALRELIN.Device.SimpleFile { } // imported by DeviceConnectController
namespace Syromex.Exception { } // imported by DeviceConnectController (outside code; no type of it is used)
namespace Syromex.IO { } // imported by DeviceConnectController (outside code; no type of it is used)
namespace MobileTrans.Foundation { } // imported by DeviceConnectController
namespace BaseConnection { } // imported by MainClass (another version's name)
namespace ZALRELIN.Utilities { } // imported by MainController
namespace ZALRELIN.Utilities.Language { } // imported by Utils
namespace ZALRELIN.Device.BlackBerry { } // imported by MainController
namespace ZALRELIN.Device.BlackBerry.Restore { } // imported by MainController
namespace ZALRELIN.Filters { } // imported by MainController
namespace ZALRELIN.Helper { } // imported by MobileTransController, WipeListItem
namespace RegisterMgr { } // imported by RestoreListItem (outside code; no type of it is used)
namespace IOSDevice { } // imported by RestoreListItem (another version's name)
namespace MobileTrans.UW { } // imported by TransferContactListItem
namespace ZALRELIN.MobileSync { } // imported by TransferContactListItem
namespace iCloudDevice { } // imported by TransferItemController (another version's name)
namespace Tasks { } // imported by TransferItemController (another version's name)
namespace BackupDevice { } // imported by TransferItemController (another version's name)
namespace MobilePlatform.Utility { } // imported by TransferItemController (outside code; no type of it is used)
namespace MobileDevice { } // imported by TransferItemController (another version's name)
namespace MobileHelper { } // imported by TransferItemController (another version's name)
namespace ZALRELIN.Device.Database { } // imported by TransferItemList
namespace ZALRELIN.Device.Multimedia { } // imported by TransferItemList
namespace ZALRELIN.Device.Calendar { } // imported by TransferItemList
namespace ZALRELIN.Device.Apple { } // imported by Utils
namespace ZALRELIN.Model { } // imported by Utils
namespace ZALRELIN.CleanWipe { } // imported by WipeListItem
