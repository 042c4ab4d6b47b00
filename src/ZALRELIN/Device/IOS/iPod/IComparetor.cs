namespace ZALRELIN.Device.IOS.iPod
{
    /// <summary>
    /// An entry that is ordered by its sort name (see CustomComparer).
    /// </summary>
    internal interface IComparetor
    {
        string SortName { get; set; }
    }
}
