/*
 * Callback signature that receives one line of text at a time.
 */
namespace ZALRELIN.Device.Android
{
    internal delegate void NewLineHandler(string line);
}
