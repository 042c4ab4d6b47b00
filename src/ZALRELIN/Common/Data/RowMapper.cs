using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// Fills objects from the rows of one reader: each column goes to the field or writable
    /// property of the same name (an exact match first, then ignoring case). Columns without a
    /// member and NULL values leave the member as it is.
    /// </summary>
    internal sealed class RowMapper
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly MemberInfo[] members;
        private readonly SQLiteDateFormats dateFormat;
        private readonly DateTimeKind dateKind;

        public RowMapper(Type type, IDataRecord reader, SQLiteDateFormats dateFormat, DateTimeKind dateKind)
        {
            this.dateFormat = dateFormat;
            this.dateKind = dateKind;
            members = new MemberInfo[reader.FieldCount];
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                members[i] = Find(type, name, flags) ?? Find(type, name, flags | BindingFlags.IgnoreCase);
            }
        }

        private static MemberInfo Find(Type type, string name, BindingFlags flags)
        {
            FieldInfo field = type.GetField(name, flags);
            if (field != null && !field.IsInitOnly)
            {
                return field;
            }
            PropertyInfo property = type.GetProperty(name, flags);
            if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
            {
                return property;
            }
            return null;
        }

        public void Fill(object item, IDataRecord reader)
        {
            for (int i = 0; i < members.Length; i++)
            {
                MemberInfo member = members[i];
                if (member == null || reader.IsDBNull(i))
                {
                    continue;
                }
                object value = reader.GetValue(i);
                FieldInfo field = member as FieldInfo;
                if (field != null)
                {
                    field.SetValue(item, ConvertValue(value, field.FieldType));
                }
                else
                {
                    PropertyInfo property = (PropertyInfo)member;
                    property.SetValue(item, ConvertValue(value, property.PropertyType), null);
                }
            }
        }

        /// <summary>
        /// Converts a value read from SQLite to the member's type. Numbers become enums, bools
        /// (non-zero is true) and DateTimes (seconds since 1970 under UnixEpoch); text becomes
        /// DateTimes and Guids by parsing, byte arrays and strings turn into each other as UTF-8.
        /// </summary>
        public object ConvertValue(object value, Type target)
        {
            if (value == null || value is DBNull)
            {
                return target.IsValueType ? Activator.CreateInstance(target) : null;
            }
            Type underlying = Nullable.GetUnderlyingType(target);
            if (underlying != null)
            {
                target = underlying;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target.IsEnum)
            {
                if (value is string)
                {
                    return Enum.Parse(target, (string)value, true);
                }
                return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (target == typeof(bool))
            {
                if (value is string)
                {
                    string s = (string)value;
                    long n;
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                    {
                        return n != 0;
                    }
                    return bool.Parse(s);
                }
                return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
            }
            if (target == typeof(DateTime))
            {
                if (value is string)
                {
                    DateTime parsed = DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None);
                    return DateTime.SpecifyKind(parsed, dateKind);
                }
                double seconds = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                DateTime utc = dateFormat == SQLiteDateFormats.UnixEpoch ? UnixEpoch.AddSeconds(seconds) : new DateTime((long)seconds, DateTimeKind.Utc);
                return dateKind == DateTimeKind.Local ? utc.ToLocalTime() : DateTime.SpecifyKind(utc, dateKind == DateTimeKind.Unspecified ? DateTimeKind.Unspecified : DateTimeKind.Utc);
            }
            if (target == typeof(string))
            {
                byte[] bytes = value as byte[];
                if (bytes != null)
                {
                    return Encoding.UTF8.GetString(bytes);
                }
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (target == typeof(byte[]))
            {
                if (value is string)
                {
                    return Encoding.UTF8.GetBytes((string)value);
                }
                if (value is Guid)
                {
                    return ((Guid)value).ToByteArray();
                }
            }
            if (target == typeof(Guid))
            {
                byte[] bytes = value as byte[];
                if (bytes != null)
                {
                    return new Guid(bytes);
                }
                return new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
