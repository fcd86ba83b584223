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
        // Camera (and Configuration) can't be serialized under Mono: RectangleLayer overrides
        // Draw(Canvas), so the type does not load there. SearchCondition is a settings file with a password.
        [Fact]
        public void SettingsAreStoredWithoutPlainPasswordAndReadBack()
        {
            var path = Path.GetTempFileName();
            try
            {
                var condition = new SearchCondition { FindH264 = true, User = "admin", Password = "pa55-word", IPAddress = "192.168.0.10", Port = "8080" };
                Serializable.StoreAs(path, typeof(SearchCondition), condition);
                Assert.DoesNotContain("pa55-word", File.ReadAllText(path));

                var read = Serializable.Load(path, typeof(SearchCondition)) as SearchCondition;
                Assert.Equal(new object[] { true, "admin", "pa55-word", "192.168.0.10", 8080, path },
                    new object[] { read.FindH264, read.User, read.Password, read.IPAddress, read.PortNumber, read.Path });

                File.WriteAllText(path, "<?xml version=\"1.0\"?><SearchCondition><User>cut off");
                Assert.Throws<InvalidOperationException>(() => Serializable.Load(path, typeof(SearchCondition)));
            }
            finally
            {
                File.Delete(path);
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
                var server = Task.Run(() =>
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        client.ReceiveTimeout = 5000;
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var request = reader.ReadLine();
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
                Assert.Equal(new object[] { MessageLevel.Alert, "お知らせ", "本文", true, true, false },
                    new object[] { message.Level, message.Title, message.Contents, message.IsForPro, message.IsForLite, message.IsForFree });
            }
            finally
            {
                listener.Stop();
            }
        }

        // Configuration.Restrict itself can't run under Mono (SpotDetection.Restrict names RectangleLayer,
        // see above); these are the restrictions it calls.
        [Fact]
        public void RestrictSwitchesOffWhatTheLicenceLacks()
        {
            foreach (var expired in new[] { false, true })
            {
                var lic = new License { Edition = Edition.Pro, ExpirationDate = DateTime.Now.AddDays(expired ? -1 : 30) };
                var record = new Record { SeriesPhoto = true };
                var mail = new Mail { Timing = EventAction.Timing.OnNoMotion };
                var line = new Line { IsEnabled = true, AttachImage = true };
                Assert.Equal(new[] { expired, expired, expired }, new[] { record.Restrict(lic), mail.Restrict(lic), line.Restrict(lic) });

                var on = !expired;
                Assert.Equal(new object[] { on, on, on, on, on, on, on ? EventAction.Timing.OnNoMotion : EventAction.Timing.OnEventEnd },
                    new object[] { record.IsEnabled, record.VideoSubFolder, record.SeriesPhoto, mail.AttachImage, line.IsEnabled, line.AttachImage, mail.Timing });
            }
        }
    }
}
