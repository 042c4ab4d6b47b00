/*
 * Event contract for switching to another product kind, optionally exiting the current one; each
 * kind's numeric value is fixed.
 */
namespace IDevicePage
{
    public delegate void CallHanler(ProductKind kind, bool exitCurrent);
    public interface IProductCaller
    {
        event CallHanler OnCallProduct;
    }
    public enum ProductKind
    {
        Recovery = 0,
        AndroidFix = 1,
        iOSFix = 2,
        Eraser = 3,
        BackupRestore = 4
    }
}
