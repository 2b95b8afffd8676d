/*
 * Declares a global-namespace contract with settable start and end DTime values.
 */
using Profile;
using System.Xml.Serialization;

public interface IDateItem
{
    DTime StartDate
    {
        get;
        set;
    }
    DTime EndDate
    {
        get;
        set;
    }
}
