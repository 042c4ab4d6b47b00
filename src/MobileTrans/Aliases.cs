// The macOS program's files spell some device enums as another version did; these aliases name
// the device layer's enums for every file of the MobileTrans assembly (the enums carry the members
// under both spellings).

global using SyncMethod = ZALRELIN.Device.MobileSyncMethods;
global using SyncMethods = ZALRELIN.Device.MobileSyncMethods;
global using SyncSupport = ZALRELIN.Device.MobileSyncSupports;
global using MediaCapacitabilities = ZALRELIN.Device.MediaCapacitability;
global using AppCapacitabilities = ZALRELIN.Device.MediaCapacitability;
global using MobileCapacitabilities = ZALRELIN.Device.DeviceCapacitabilities;
global using DeviceAppAttributes = ZALRELIN.Device.AppAttributes;
global using USBExpectInterface = ZALRELIN.Device.DeviceNodeStatus;
global using PhotoState = ZALRELIN.Device.IOSPhotoState;
