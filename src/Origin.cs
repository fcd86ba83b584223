/*
 * Six origin categories numbered zero to five, ending with Others.
 */
namespace Dorvoza
{
    public enum Origin
    {
        Person = 0,
        Company = 1,
        School = 2,
        Research = 3,
        Admin = 4,
        Others = 5,
    }
}
