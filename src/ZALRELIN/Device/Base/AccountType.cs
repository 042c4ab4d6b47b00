/*
 * Names kinds of WeChat account field; no values are assigned, so WeChatId is 0 and Unknown is 8.
 */
using System.Data.SQLite;
using ZALRELIN.Device.Base;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    public enum AccountType
    {
        WeChatId,
        Name,
        NamePinyin,
        AliasFirst,
        AliasUpperFirst,
        Alias,
        Description,
        Tag,
        Unknown
    }
}
