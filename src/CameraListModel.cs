using System.Collections.ObjectModel;
using System.Linq;

namespace Dorvoza
{
    /// <summary>
    /// The cameras MainWindow lists; the list view binds Cameras.
    /// </summary>
    public class CameraListModel
    {
        public ObservableCollection<Camera> Cameras { get; private set; }

        public CameraListModel()
        {
            Cameras = new ObservableCollection<Camera>();
        }

        /// <summary>
        /// True when a listed camera has this Location.
        /// </summary>
        public bool Contains(string location)
        {
            return Cameras.Any(camera => camera.Location == location);
        }

        public void AddItem(Camera camera)
        {
            Cameras.Add(camera);
        }

        public Camera GetItem(int index)
        {
            return Cameras[index];
        }

        /// <summary>
        /// The camera whose monitor process has this id, null when none has.
        /// </summary>
        public Camera GetItemOf(int monitorProcessId)
        {
            return Cameras.FirstOrDefault(camera => camera.Monitor != null && camera.Monitor.Id == monitorProcessId);
        }

        public void RenameItem(int index, string name)
        {
            Cameras[index].Name = name;
        }

        public void RemoveItem(Camera camera)
        {
            Cameras.Remove(camera);
        }
    }
}
