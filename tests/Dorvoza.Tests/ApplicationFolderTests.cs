/*
 * Checks that HasWriteAccessToFolder tries a real write: true for a writable temp folder, false
 * where the path runs through a file.
 */
using System.IO;
using Xunit;

namespace Dorvoza.Tests
{
    public class ApplicationFolderTests
    {
        [Fact]
        public void HasWriteAccessToFolderTriesAWrite()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "file");
                File.WriteAllText(file, "");
                Assert.True(ApplicationFolder.HasWriteAccessToFolder(dir));
                // Only the test's own file remains, so the probe write removed what it created.
                Assert.Single(Directory.GetFiles(dir));
                Assert.False(ApplicationFolder.HasWriteAccessToFolder(Path.Combine(file, "sub")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
