/*
 * Declares an empty internal class with no members or behavior.
 */
namespace QueryCilent
{
    class ActionResult
    {
    }
}
