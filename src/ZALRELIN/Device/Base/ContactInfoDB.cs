/*
 * Declares a disposable contact-database contract. Contact, group and account reads are filtered
 * by SelectDataKind. Per-contact property reads are split by value shape into group, normal, date,
 * IM and address. Each of these takes the contact item, and all but the group read also take a
 * PropertyKind.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// All is 0, so a default-initialised field selects every row.
    /// </summary>
    public enum SelectDataKind
    {
        All = 0,
        ExcludeLocal = 1,
        OnlyLocal = 2
    }

    /*new contact sql*/
    public interface IContactDB : IDisposable
    {
        bool Exists { get; }
        bool AccountExists { get; }
        int GetContactCount(SelectDataKind kind);
        IEnumerable<DBContactAccount> GetAccounts(SelectDataKind kind);
        IEnumerable<DBContactGroupItem> GetGroups(SelectDataKind kind);
        IEnumerable<DBContactItem> GetContacts(SelectDataKind kind);
        IEnumerable<DBContactGroupPropertyItem> GetGroupProperties(DBContactItem contactItem);
        IEnumerable<DBContactNormalPropertyItem> GetNormalProperties(DBContactItem contactItem, PropertyKind kind);
        IEnumerable<DBContactDatePropertyItem> GetDateProperties(DBContactItem contactItem, PropertyKind kind);
        IEnumerable<DBContactIMPropertyItem> GetIMProperties(DBContactItem contactItem, PropertyKind kind);
        IEnumerable<DBContactAddressPropertyItem> GetAddressProperties(DBContactItem contactItem, PropertyKind kind);
    }
}
