/*
 * Provides a base for device data items whose Save does no work and returns a DummyAsyncTask built
 * with false.
 */
namespace ZALRELIN.Device.WinPhone {
    using System;

    class DeviceObject {
    }

    abstract class DeviceObject<T> : DataItem<T> where T : class, ICloneable, new() {
        public DeviceObject() {
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) {
            return new DummyAsyncTask(false, completed, userState);
        }
    }
}
