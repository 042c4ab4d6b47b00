namespace ZALRELIN.Device
{
    /// <summary>
    /// 提交批量写入的便捷方法。
    /// </summary>
    public static class IMobileTransactionHelper
    {
        /// <summary>
        /// 按事务自己的每批项数提交。
        /// </summary>
        public static IAsyncTask Commit(IMobileTransaction transaction, SyncCompletedHandler completed, object userState)
        {
            return transaction.Commit(transaction.BatchCount, completed, userState);
        }

        /// <summary>
        /// 按所给的每批项数提交，不带完成回调。
        /// </summary>
        public static IAsyncTask Commit(this IMobileTransaction transaction, int batchCount)
        {
            return transaction.Commit(batchCount, null, null);
        }
    }
}
