/*
 * Declares read-only id and date contracts, a date contract extended with a settable DTime end,
 * and contracts exposing string arrays of indexed and unique properties.
 */
using System;

namespace Profile
{
    public interface IIdItem
    {
        uint Id
        { get; }
    }

    public interface IDateItem
    {
        DateTime Date
        {
            get;
        }
    }

    public interface IDateToItem : IDateItem
    {
         DTime DateTo
        {
            get;
            set;
        }
    }

    public interface IPropertyIndex
    {
        string[] IndexedProperties { get; }
    }

    public interface IPropertyUniqueIndex
    {
        string[] UniqueProperties { get; }
    }
}
