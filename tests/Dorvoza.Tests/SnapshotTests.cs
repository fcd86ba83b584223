/*
 * Checks camera thumbnails. Snap assigns a snapshot creator to a camera, starts BeginUpdateIcon
 * and blocks until SnapshotEnd fires. It returns the last bitmap from IconChanged and whether
 * ErrorOccured fired. The tests cover a reachable H264 camera, an MJPG camera whose port refuses
 * connections, and a capture device taken at its configured size. They also cover VCapFinder
 * reading devices from the LORBETIA5_VCAP_DEVICES environment variable. That variable is
 * process-wide, so each test clears it in a finally block.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Dorvoza.Tests
{
    /// <summary>
    /// Thumbnails through the snapshot creators and the native library's stand-in
    /// (stubs/Lorbetia5DLL). The collection keeps the device list variable to one test at a time.
    /// </summary>
    [Collection("Lorbetia5DLL")]
    public class SnapshotTests
    {
        /// <summary>
        /// Starts the thumbnail as MainWindow.FindAction does and waits for SnapshotEnd.
        /// </summary>
        private static (Bitmap icon, bool error) Snap(Camera camera, SnapshotCreator creator)
        {
            Bitmap icon = null;
            bool error = false;
            var end = new ManualResetEventSlim();
            // The creator and all three handlers are in place before BeginUpdateIcon, so no event
            // fires before it is observed.
            camera.SnapshotCreator = creator;
            creator.IconChanged += (o, e) => icon = e.Bitmap;
            creator.ErrorOccured += (o, e) => error = true;
            creator.SnapshotEnd += (o, e) => end.Set();
            camera.BeginUpdateIcon();
            // The icon and error values are read only after SnapshotEnd, and the test fails if
            // that takes longer than 15 seconds.
            Assert.True(end.Wait(15000));
            return (icon, error);
        }

        [Fact]
        public void H264SnapshotOfAReachableCameraSetsTheThumbnailAndProfile()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var camera = new Camera("cam") { Type = CameraType.H264Camera, Location = $"rtsp://127.0.0.1:{port}/stream" };
                var (icon, error) = Snap(camera, new H264SnapshotCreator());
                Assert.False(error);
                // The listener is never accepted, but Pending shows the creator did open a
                // connection to the RTSP port.
                Assert.True(listener.Pending());
                Assert.Same(icon, camera.Snapshot);
                Assert.Equal(new Size(640, 480), icon.Size);
                Assert.Equal("640x480 30fps", camera.ProfileDescription);
                Assert.True(camera.IsAccessible);
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void MJPGSnapshotOfAnUnreachableCameraReportsAnError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The port is released again at once, so the MJPG creator's connection is refused. The
            // camera's existing Snapshot must stay unchanged.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var camera = new Camera("cam") { Type = CameraType.MJPGCamera, Location = $"http://127.0.0.1:{port}/video.mjpg" };
            var before = camera.Snapshot;
            var (icon, error) = Snap(camera, new MJPGSnapshotCreator());
            Assert.True(error);
            Assert.Null(icon);
            Assert.Same(before, camera.Snapshot);
            Assert.False(camera.IsAccessible);
        }

        [Fact]
        public void VcapSnapshotIsTakenAtTheCamerasSize()
        {
            const string path = @"\\?\usb#vid_1234&pid_5678#cam";
            // Each device entry is a name, a path and comma-separated profiles written as width x
            // height @ frame rate. The camera asks for 320x240, which is the second profile.
            Environment.SetEnvironmentVariable("LORBETIA5_VCAP_DEVICES", "USB Camera|" + path + "|640x480@30,320x240@15");
            try
            {
                var camera = new Camera("usb") { Type = CameraType.VideoCaptureDevice, Location = path, VideoWidth = 320, VideoHeight = 240 };
                var (icon, error) = Snap(camera, new VcapSnapshotCreator());
                Assert.False(error);
                Assert.Same(icon, camera.Snapshot);
                Assert.Equal(new Size(320, 240), icon.Size);
            }
            finally { Environment.SetEnvironmentVariable("LORBETIA5_VCAP_DEVICES", null); }
        }

        [Fact]
        public void VCapFinderFindsEachDeviceWithItsReadableProfiles()
        {
            // Entries are split on ';'. The "bad" profile is dropped, the "/MJPG" suffix sets
            // SubType, and the entry with no path yields no device. That leaves a Duty of 2.
            Environment.SetEnvironmentVariable("LORBETIA5_VCAP_DEVICES", "Cam A|pathA|640x480@30,bad,320x240@15/MJPG;Cam B|pathB|1280x720@25;No path");
            try
            {
                var finder = new VCapFinder();
                var found = new System.Collections.Generic.List<FindResult>();
                finder.Found += (o, e) => found.Add(e.Result);
                finder.Find();
                Assert.Equal(2, finder.Duty);
                // Each result is flattened to its name, its location and its profile sizes, with "
                // MJPG" appended only where SubType is MJPG.
                Assert.Equal(new[] { "Cam A pathA 640x480 320x240 MJPG", "Cam B pathB 1280x720" }, found.ConvertAll(r =>
                    r.Name + " " + r.Location + string.Concat(r.Profiles.ConvertAll(p => " " + p.VideoWidth + "x" + p.VideoHeight + (p.SubType == "MJPG" ? " MJPG" : "")))));
                Assert.All(found, r => Assert.Equal(CameraType.VideoCaptureDevice, r.CameraType));
            }
            finally { Environment.SetEnvironmentVariable("LORBETIA5_VCAP_DEVICES", null); }
        }
    }
}
