/*
 * Always available, using Record's default video base folder without any lookup.
 */
namespace Dorvoza
{
    public class LocalStorage
    {

        public static bool IsAvailable
        { get { return true; } }

        public static string LocalFolder
        {get { return Record.DefaultVideoBaseFolder; } }


    }

}
