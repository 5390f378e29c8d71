using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using BririTor.LogicLayer;
using LNVRServer;
using Xunit;

namespace BririTor.Tests
{
    /// <summary>
    /// The logic layer against the stand-in LNVR server, started here on a free port with a copy
    /// of its data file. The tests share LNVRChannelManager.Instance, so they run one at a time.
    /// </summary>
    public class LNVRChannelManagerTests : IDisposable
    {
        private readonly int port = FreePort();
        private readonly string dataFile = Path.GetTempFileName();
        private readonly StandInLNVRServer server;
        private readonly LNVRChannelManager manager = LNVRChannelManager.Instance;

        public LNVRChannelManagerTests()
        {
            // GetTempFileName has already created an empty file at this path, so the copy must be
            // allowed to overwrite it.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "lnvr-server.xml"), dataFile, true);
            server = new StandInLNVRServer(port, dataFile);
        }

        public void Dispose()
        {
            server.Dispose();
            File.Delete(dataFile);
        }

        [Fact]
        public void RefreshListsTheServersChannels()
        {
            manager.RefreshLNVRChannelList("localhost:" + port, string.Empty, "admin", "lnvr");

            var channels = manager.ChannelList.Select(channel => channel.ChannelInfo)
                .Select(info => $"{info.ChannelID} {info.InputNumber} {info.ChannelType} {info.RegionSet}");
            // Each entry is ID, input, type and the count of Area elements, compared with the
            // values in the bundled data file.
            Assert.Equal(new[] { "1 1 Analog 1", "2 2 Analog 2", "3 3 IP 0" }, channels);
            Assert.StartsWith("<Channel ID=\"2\"", manager.ChannelList[1].ChannelInfo.ChannelXML);
        }

        [Fact]
        public void RefreshThrowsOnAWrongPasswordOrAMissingServer()
        {
            manager.RefreshLNVRChannelList("localhost:" + port, string.Empty, "admin", "lnvr");

            // A wrong password gets a 401, which EnsureSuccessStatusCode raises as an exception
            // whose message holds the code; a newly freed port has no listener at all.
            Assert.Contains("401", Assert.ThrowsAny<Exception>(() => manager.RefreshLNVRChannelList("localhost:" + port, string.Empty, "admin", "wrong")).Message);
            Assert.ThrowsAny<Exception>(() => manager.RefreshLNVRChannelList("localhost", FreePort().ToString(), "admin", "lnvr"));
            // ChannelList is replaced only after the read succeeds, so both failures leave the
            // three channels from the first refresh.
            Assert.Equal(3, manager.ChannelList.Count);
        }

        [Fact]
        public void ChannelListIsOutOfDateOnceTheServersChannelsChange()
        {
            manager.RefreshLNVRChannelList("localhost:" + port, string.Empty, "admin", "lnvr");
            Assert.False(manager.IsChannelListOutOfDate());

            // Removing the last channel shortens the server's ID/input/type sequence, so it no
            // longer equals the list.
            EditData(data => data.Element("Channels").Elements("Channel").Last().Remove());

            Assert.True(manager.IsChannelListOutOfDate());
        }

        [Fact]
        public void CurrentChannelsMDConfigIsReadFreshFromTheServer()
        {
            manager.RefreshLNVRChannelList("localhost:" + port, string.Empty, "admin", "lnvr");
            manager.SetCurrentLNVRChannel(3);
            Assert.Equal(3, manager.GetCurrentLNVRChannel().ChannelInfo.ChannelID);

            EditData(data => data.Descendants("Channel").Single(channel => (int)channel.Attribute("ID") == 3)
                .Element("DetectArea").Add(new XElement("Area", new XAttribute("X", 5), new XAttribute("Y", 5), new XAttribute("Width", 20), new XAttribute("Height", 20))));

            // Channel 3 had no areas; the configuration is read from the server, so it shows the
            // area just added.
            Assert.Single(manager.GetCurrentChannelMDConfig().DetectArea);
            // The area count is not part of the compared identity, so the list still counts as
            // current.
            Assert.False(manager.IsChannelListOutOfDate());
        }

        private void EditData(Action<XElement> edit)
        {
            XElement data = XElement.Load(dataFile);
            edit(data);
            data.Save(dataFile);
        }

        private static int FreePort()
        {
            // Port 0 asks the system for an unused port, which is released again on Stop for the
            // server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
