/*
 * Checks storage and loading. Serializable.StoreAs and Load round-trip a Camera, keep its password
 * out of the file text, and reject truncated XML. SearchCondition handles an adapter index past
 * the end of its list. Sounds.Add puts a copy of a sound file in the sound directory. Load with a
 * URI fetches and parses an Announce served by a local HTTP responder. Configuration.Restrict
 * switches features on or off for a valid or expired Pro licence.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Dorvoza.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreStoredWithoutPlainPasswordAndReadBack()
        {
            var path = Path.GetTempFileName();
            try
            {
                // A non-ASCII name shows the text survives the round trip intact.
                var camera = new Camera("玄関") { Location = "rtsp://127.0.0.1:8554/live", User = "admin", Password = "pa55-word" };
                camera.Configuration.SpotDetection.Layers.Add(new EllipseLayer(new Envelope(1, 2, 30, 40), true));
                Serializable.StoreAs(path, typeof(Camera), camera);
                // The stored text must not contain the password, yet the reload below must restore
                // it.
                Assert.DoesNotContain("pa55-word", File.ReadAllText(path));

                var read = Serializable.Load(path, typeof(Camera)) as Camera;
                // Loading records the file path on the camera. The ellipse layer stored with true
                // comes back as ExcludesEllipse.
                Assert.Equal(new object[] { "玄関", "rtsp://127.0.0.1:8554/live", "admin", "pa55-word", path, Boundary.ExcludesEllipse },
                    new object[] { read.Name, read.Location, read.User, read.Password, read.Path, read.Configuration.SpotDetection.Layers[0].Boundary });
                Assert.NotEqual("", read.Configuration.Record.VideoFolder);
                Assert.Equal(camera.Configuration.Record.VideoFolder, read.Configuration.Record.VideoFolder);

                var search = new SearchCondition() { Port = "65535" };
                // An index equal to Count is one past the last adapter. For that index,
                // SelectedAdapter is expected to be null and NetworkAdapter to be empty.
                search.NetworkAdapterIndex = search.AdapterData.Count;
                Assert.Equal(new object[] { null, "", "65535" }, new object[] { search.SelectedAdapter, search.NetworkAdapter, search.Port });

                // The XML is cut off inside an element, and Load must throw
                // InvalidOperationException rather than return a partial camera.
                File.WriteAllText(path, "<?xml version=\"1.0\"?><Camera><User>cut off");
                Assert.Throws<InvalidOperationException>(() => Serializable.Load(path, typeof(Camera)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AddedSoundJoinsTheSoundList()
        {
            // A unique name keeps this file from clashing with others in the shared sound
            // directory.
            var source = Path.Combine(Path.GetTempPath(), "dorvoza-" + Guid.NewGuid().ToString("N") + ".mp3");
            File.WriteAllText(source, "");
            // The expected copy keeps the source's file name inside
            // ApplicationFolder.SoundDirectory, and Contains is checked against that path.
            var copy = Path.Combine(ApplicationFolder.SoundDirectory, Path.GetFileName(source));
            try
            {
                var sounds = new Sounds();
                sounds.Add(new Sound() { Source = source });
                Assert.True(sounds.Contains(copy));
            }
            finally
            {
                File.Delete(source);
                File.Delete(copy);
            }
        }

        [Fact]
        public async Task AnnounceIsReadOverHttp()
        {
            var body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Announce><LatestVersion><Version>2.3.4</Version></LatestVersion>"
                + "<Messages><Message Level=\"Alert\" Title=\"お知らせ\" Id=\"m1\" Editions=\"Pro Lite\">本文</Message></Messages></Announce>";
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The responder reads the request line and skips the headers. It then answers with
                // an explicit Content-Length and Connection: close, and returns the request line
                // for the assertion below.
                var server = Task.Run(() =>
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        client.ReceiveTimeout = 5000;
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var request = reader.ReadLine();
                        // ReadLine returns an empty string at the blank line that ends the
                        // headers, or null if the stream closes; either ends the loop.
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        var bytes = Encoding.UTF8.GetBytes(body);
                        var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nConnection: close\r\nContent-Length: " + bytes.Length + "\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(bytes, 0, bytes.Length);
                        return request;
                    }
                });
                var uri = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/announce.xml");
                var announce = Serializable.Load(uri, typeof(Announce)) as Announce;

                Assert.Equal("GET /announce.xml HTTP/1.1", await server);
                Assert.Equal("2.3.4", announce.LatestVersion.Version);
                var message = Assert.Single(announce.Messages);
                // Editions "Pro Lite" sets IsForPro and IsForLite and leaves IsForFree false.
                Assert.Equal(new object[] { MessageLevel.Alert, "お知らせ", "本文", true, true, false },
                    new object[] { message.Level, message.Title, message.Contents, message.IsForPro, message.IsForLite, message.IsForFree });
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void RestrictSwitchesOffWhatTheLicenceLacks()
        {
            foreach (var expired in new[] { false, true })
            {
                var lic = new License { Edition = Edition.Pro, ExpirationDate = DateTime.Now.AddDays(expired ? -1 : 30) };
                var config = new Configuration { BeginMonitorOnStartup = true };
                config.Record.SeriesPhoto = true;
                config.Mail.Timing = EventAction.Timing.OnNoMotion;
                config.Line.IsEnabled = config.Line.AttachImage = true;
                config.SpotDetection.IsEnabled = true;
                config.SpotDetection.Layers.Add(new PolygonLayer(new Envelope(0, 0, 10, 10), false));
                // The same settings are restricted once by a valid Pro licence and once by an
                // expired one.
                config.Restrict(lic);

                var on = !expired;
                // With a valid licence, ThumbnailRefresh becomes 10 and every switch is true,
                // including Record.IsEnabled, VideoSubFolder and Mail.AttachImage, which the test
                // never sets. The polygon layer and the OnNoMotion timing are kept. With an
                // expired licence, ThumbnailRefresh is 0, every switch is off, the layer is
                // removed and the timing falls back to OnEventEnd.
                Assert.Equal(new object[] { on ? 10 : 0, on, on, on, on, on, on, on, on, on ? 1 : 0, on ? EventAction.Timing.OnNoMotion : EventAction.Timing.OnEventEnd },
                    new object[] { config.ThumbnailRefresh, config.BeginMonitorOnStartup, config.Record.IsEnabled, config.Record.VideoSubFolder, config.Record.SeriesPhoto,
                        config.Mail.AttachImage, config.Line.IsEnabled, config.Line.AttachImage, config.SpotDetection.IsEnabled, config.SpotDetection.Layers.Count, config.Mail.Timing });
            }
        }
    }
}
