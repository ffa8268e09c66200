using System;

namespace ELLEDEX.Framework.Common
{
    // Interface that reports information about a DataBinder attribute for use by database proxies
    public interface IFieldInfo
    {
        // read-only properties reporting the state of the DataBinder-derived field attribute
        string AttributeName { get; }
        /// <summary>
        /// Describes one database column for a field: its name, nullability, uniqueness, maximum
        /// size and type.
        /// </summary>
        string ColumnName { get; }
        bool AllowNull { get; }
        bool IsUnique { get; }
        int MaxSize { get; }
        Type Type { get; }
    }
}
