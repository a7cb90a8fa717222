/*
 * Declares an empty marker interface with no members.
 */
namespace MidaLia.json
{
    public interface IJson
    {
    }
}
