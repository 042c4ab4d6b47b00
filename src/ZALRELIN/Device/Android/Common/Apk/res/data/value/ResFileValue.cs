/*
 * A value that refers to a file path inside the package, created by ResValueFactory for strings
 * that start with res/.
 */
namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    public class ResFileValue : ResValue
    {
        private string mPath;

        public ResFileValue(string path)
        {
            mPath = path;
        }

        public string getPath()
        {
            return mPath;
        }
    }
}
