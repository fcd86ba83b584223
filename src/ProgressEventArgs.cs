using System;

namespace Dorvoza
{
    /// <summary>
    /// A finder's progress: Work of Duty done, Name the item it is looking at.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public int Duty { get; private set; }
        public int Work { get; private set; }
        public string Name { get; private set; }

        public ProgressEventArgs(int duty, int work, string name)
        {
            Duty = duty;
            Work = work;
            Name = name;
        }
    }
}
