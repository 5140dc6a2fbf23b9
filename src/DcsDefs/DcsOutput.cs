/*
 * Declares an internal class with no members.
 */
namespace AaoDcsBridge.DcsDefs
{
    class DcsOutput
    {
    }
}
