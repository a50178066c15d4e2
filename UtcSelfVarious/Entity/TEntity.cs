/*
 * Declares an empty internal class with no members.
 */
namespace UtcSelfVarious.Entity
{
    class TEntity
    {
    }
}
