namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// Called for each object filled from a database row, before the row reader hands it on.
    /// </summary>
    public delegate void DeserializationCallback<T>(T item);
}
