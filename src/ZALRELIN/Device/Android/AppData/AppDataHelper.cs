/*
 * Chooses a root directory on a device for app data, starting with the requested storage medium
 * and falling back to the other two in a fixed order. A candidate is used only if its storage info
 * exists and reports Available above zero. An empty string comes back when none qualifies.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.AppData;

namespace ZALRELIN.Device.Android.AppData
{
    /// <summary>
    /// 应用程序数据辅助类
    /// </summary>
    class AppDataHelper
    {
        /// <summary>
        /// 已经存在路径
        /// </summary>
        public static Dictionary<string, ZALRELIN.Device.StoreMedium> CreatedDir = new Dictionary<string, ZALRELIN.Device.StoreMedium>();

        /// <summary>
        /// 从外部存储获取根路径
        /// </summary>
        /// <param name="storeMedium"></param>
        /// <returns></returns>
        public static string GetRootPath(ZALRELIN.Device.IMobileDevice destDevice, ZALRELIN.Device.StoreMedium storeMedium)
        {
            string rootPath = string.Empty;
            ZALRELIN.Device.IStorageSpaceInfo mainSpaceInfo = null;
            ZALRELIN.Device.IStorageSpaceInfo spare1SpaceInfo = null;
            ZALRELIN.Device.IStorageSpaceInfo spare2SpaceInfo = null;
            // Fallback order per requested medium: Memory tries Card, then ExternalCard. Card
            // tries ExternalCard, then Memory. ExternalCard tries Card, then Memory. Any other
            // medium value leaves all three null and yields an empty string.
            switch (storeMedium)
            {
                case ZALRELIN.Device.StoreMedium.Memory:
                    {
                        mainSpaceInfo = destDevice.StorageInfos.Memory;
                        spare1SpaceInfo = destDevice.StorageInfos.Card;
                        spare2SpaceInfo = destDevice.StorageInfos.ExternalCard;
                    }
                    break;
                case ZALRELIN.Device.StoreMedium.Card:
                    {
                        mainSpaceInfo = destDevice.StorageInfos.Card;
                        spare1SpaceInfo = destDevice.StorageInfos.ExternalCard;
                        spare2SpaceInfo = destDevice.StorageInfos.Memory;
                    }
                    break;
                case ZALRELIN.Device.StoreMedium.ExternalCard:
                    {
                        mainSpaceInfo = destDevice.StorageInfos.ExternalCard;
                        spare1SpaceInfo = destDevice.StorageInfos.Card;
                        spare2SpaceInfo = destDevice.StorageInfos.Memory;
                    }
                    break;
            }

            // Example: Card is requested, its info is null, and ExternalCard reports Available 0,
            // so the Memory root path is returned.
            if (null != mainSpaceInfo && mainSpaceInfo.Available > 0)
            {
                rootPath = mainSpaceInfo.RootPath;
            }
            else if (null != spare1SpaceInfo && spare1SpaceInfo.Available > 0)
            {
                rootPath = spare1SpaceInfo.RootPath;
            }
            else if (null != spare2SpaceInfo && spare2SpaceInfo.Available > 0)
            {
                rootPath = spare2SpaceInfo.RootPath;
            }
            else
            {
                // An empty string, not null, is the result when no candidate exists or has free
                // space.
                rootPath = string.Empty;
            }

            return rootPath;
        }
    }
}
