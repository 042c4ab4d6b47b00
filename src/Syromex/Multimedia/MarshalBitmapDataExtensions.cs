using System.Drawing;

namespace Syromex.Multimedia
{
    /// <summary>
    /// Conversions of marshalled bitmap data as instance calls.
    /// </summary>
    public static class MarshalBitmapDataExtensions
    {
        /// <summary>
        /// The data as a Bitmap (see MarshalBitmapData.ToBitmap); null for null data.
        /// </summary>
        public static Bitmap ToBitmap(this IMarshalBitmapData data)
        {
            return MarshalBitmapData.ToBitmap(data);
        }
    }
}
