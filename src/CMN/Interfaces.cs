/*
 * Declares three contracts: a settable uint identifier, a settable DateTime, and four accessors
 * describing a history entry.
 */
using System;

namespace CMN
{
    public interface IIdItem
    {
        uint Id
        {
            get;
            set;
        }
    }

    public interface IHistoryObject
    {
        string GetHistoryValue();

        uint GetHistoryId();

        uint GetHistoryType();

        int GetHistoryRefValue();
    }

    public interface IDateItem
    {
        DateTime Date
        {
            get;
            set;
        }
    }
}
