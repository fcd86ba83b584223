// TEMPORARY build scaffold: stands for App.xaml.cs while App is not in the build (see README).
// It goes when App.xaml.cs comes into the build.
namespace Dorvoza
{
    public partial class App
    {
        public static License License { get; set; }
        public static bool IsRegisterStartup() { return false; }
        public static bool UnRegisterStartup(bool login = true) { return false; }
    }
}
