/*
 * Declares a single Restrict check that takes a License and returns a bool.
 */
namespace Dorvoza
{
    public interface IFunction
    {
        bool Restrict(License lic);
    }
}
