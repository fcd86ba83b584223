/*
 * Declares the Enter and Leave pair that a configuration page implements.
 */
namespace Dorvoza
{
    public interface IConfigPage
    {
        void Leave();
        void Enter();
    }
}
