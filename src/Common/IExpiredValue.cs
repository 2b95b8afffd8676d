/*
 * Declares one method that returns an untyped value for a member string.
 */
namespace Common
{
    public interface IExpiredValue
    {
        object getValue(string member);

    }
}
