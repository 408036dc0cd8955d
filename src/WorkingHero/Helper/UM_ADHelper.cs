/*
 * Declares a Helper subclass that adds no members of its own.
 */
namespace WorkingHero.Helper
{
    public class UM_ADHelper : Helper
    {
    }
}
