// Stand-in for WshShortcut of Windows Script Host's COM library (IWshRuntimeLibrary): a shortcut
// to a local file, saved as a shell link (.lnk) in the plainest form of MS-SHLLINK.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// A shortcut to a local file, written to its .lnk path by Save.
    /// </summary>
    public class WshShortcut
    {
        private const int HasLinkInfo = 0x02, HasName = 0x04, HasWorkingDir = 0x10, IsUnicode = 0x80;

        private readonly string m_Path;

        internal WshShortcut(string path)
        {
            m_Path = path;
        }

        public string TargetPath { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";
        public string Description { get; set; } = "";

        /// <summary>
        /// Writes the header, a LinkInfo with the target as local base path, the description and
        /// working directory as Unicode StringData, and the terminal block.
        /// </summary>
        public void Save()
        {
            byte[] basePath = Encoding.Default.GetBytes(TargetPath + "\0");
            const int volumeIdSize = 17;
            int linkInfoSize = 0x1C + volumeIdSize + basePath.Length + 1;
            int flags = HasLinkInfo | IsUnicode | (string.IsNullOrEmpty(Description) ? 0 : HasName)
                | (string.IsNullOrEmpty(WorkingDirectory) ? 0 : HasWorkingDir);

            using (var w = new BinaryWriter(File.Create(m_Path)))
            {
                // ShellLinkHeader: size, CLSID, flags; attributes, times, size, icon stay 0; SW_SHOWNORMAL.
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(flags);
                w.Write(new byte[36]);
                w.Write(1);
                w.Write(new byte[12]);

                // LinkInfo: VolumeIDAndLocalBasePath, a fixed-drive VolumeID with no label, the path, an empty suffix.
                w.Write(linkInfoSize);
                w.Write(0x1C);
                w.Write(1);
                w.Write(0x1C);
                w.Write(0x1C + volumeIdSize);
                w.Write(0);
                w.Write(0x1C + volumeIdSize + basePath.Length);
                w.Write(volumeIdSize);
                w.Write(3);
                w.Write(0);
                w.Write(0x10);
                w.Write((byte)0);
                w.Write(basePath);
                w.Write((byte)0);

                // StringData in the order NAME_STRING, WORKING_DIR; then the TerminalBlock.
                if ((flags & HasName) != 0) WriteString(w, Description);
                if ((flags & HasWorkingDir) != 0) WriteString(w, WorkingDirectory);
                w.Write(0);
            }
        }

        private static void WriteString(BinaryWriter w, string s)
        {
            w.Write((ushort)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }
    }
}
