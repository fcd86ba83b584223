using System.Collections.Generic;

namespace Dorvoza
{
    /// <summary>
    /// One camera a finder found. Location is the text stored in Camera.Location, which cameras
    /// are matched by; User and Password are never null.
    /// </summary>
    public abstract class FindResult
    {
        public string Name { get; private set; }
        public string Location { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public CameraType CameraType { get; set; }
        public List<VideoProfile> Profiles { get; private set; }
        public int ProfileCount { get { return Profiles.Count; } }

        protected FindResult(string name, string location, string user, string password)
        {
            Name = name;
            Location = location;
            User = user ?? "";
            Password = password ?? "";
            Profiles = new List<VideoProfile>();
        }

        public void AddProfile(VideoProfile profile)
        {
            Profiles.Add(profile);
        }

        /// <summary>
        /// A new creator for the camera's thumbnail.
        /// </summary>
        public abstract SnapshotCreator GetSnapshotCreator();
    }
}
