// Stand-in for the maker's DbShell driver library (not available): the common column types.
using System;

namespace DbShell.Driver.Common.CommonTypeSystem
{
    public abstract class DbTypeBase
    {
        public static DbTypeBase FromClrType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
                return new DbTypeDatetime();
            if (type == typeof(bool))
                return new DbTypeLogical();
            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
                return new DbTypeInt();
            if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
                return new DbTypeNumeric();
            if (type == typeof(byte[]))
                return new DbTypeBlob();
            return new DbTypeString();
        }

        internal static DbTypeBase FromTypeName(string name)
        {
            name = (name ?? "").ToUpperInvariant();
            if (name.Contains("INT"))
                return new DbTypeInt();
            if (name.Contains("DATE") || name.Contains("TIME"))
                return new DbTypeDatetime();
            if (name.Contains("BIT") || name.Contains("BOOL"))
                return new DbTypeLogical();
            if (name.Contains("REAL") || name.Contains("FLOA") || name.Contains("DOUB") || name.Contains("NUM") || name.Contains("DEC") || name.Contains("MONEY"))
                return new DbTypeNumeric();
            if (name.Contains("BLOB") || name.Contains("BINARY") || name == "IMAGE")
                return new DbTypeBlob();
            return new DbTypeString();
        }
    }

    public class DbTypeString : DbTypeBase
    {
    }

    public class DbTypeInt : DbTypeBase
    {
    }

    public class DbTypeNumeric : DbTypeBase
    {
    }

    public class DbTypeDatetime : DbTypeBase
    {
    }

    public class DbTypeLogical : DbTypeBase
    {
    }

    public class DbTypeBlob : DbTypeBase
    {
    }
}
