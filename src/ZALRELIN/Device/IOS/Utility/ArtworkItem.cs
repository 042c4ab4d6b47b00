/*
 * Plain mutable record for one artwork image: its dimensions and padding, offset, image size, file
 * path and several identifiers, all set by callers through auto-properties.
 */
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Utility;
using ZALRELIN.Common;

namespace  ZALRELIN.Device.IOS.Utility
{
    class ArtworkItem
    {
        /// <summary>
        /// Leaves every property at its default: zero for the numbers and null for ArtworkFilePath.
        /// </summary>
        public ArtworkItem()
        { 
        }

        public int Width
        {
            get;
            set;
        }

        public int Height
        {
            get;
            set;
        }

        public int WidthPading
        {
            get;
            set;
        }

        public int HeigthPading
        {
            get;
            set;
        }

        public int Offset
        {
            get;
            set;
        }
        /// <summary>
        /// 插入库中的pid，如果没有插入Artwork库，那么是0，使用前需要判断
        /// </summary>
        public long Artworkpid
        {
            get;
            set;
        }
        public int ArtworkID
        {
            get;
            set;
        }

        public int ImageSize
        {
            get;
            set;
        }

        public string ArtworkFilePath
        {
            get;
            set;
        }

        public int CollerationID
        {
            get;
            set;
        }
    }
}
