using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;

namespace BririTor.LogicLayer
{
    /// <summary>
    /// Holds the channel list of the LNVR server last refreshed and the channel currently shown.
    /// The server, user name and password of the last successful refresh are kept for the later
    /// calls. Errors of the server or the transport reach the caller as exceptions.
    /// </summary>
    public class LNVRChannelManager
    {
        private static readonly LNVRChannelManager instance = new LNVRChannelManager();

        private readonly HttpClient httpClient = new HttpClient();

        private string channelsUrl;

        private AuthenticationHeaderValue credentials;

        private int currentChannelID;

        private LNVRChannelManager()
        {
            ChannelList = new List<LNVRChannel>();
        }

        public static LNVRChannelManager Instance
        {
            get { return instance; }
        }

        public List<LNVRChannel> ChannelList { get; private set; }

        /// <summary>
        /// Logs in to the server and replaces ChannelList with its channels. With an empty port the
        /// address alone names the server, so "host:8080" holds its own port.
        /// </summary>
        public void RefreshLNVRChannelList(string address, string port, string userName, string password)
        {
            string url = String.IsNullOrEmpty(port) ? "http://" + address + "/channels" : "http://" + address + ":" + port + "/channels";
            AuthenticationHeaderValue login = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
            ChannelList = ReadChannels(url, login).Select(ToChannel).ToList();
            channelsUrl = url;
            credentials = login;
        }

        /// <summary>
        /// Asks the server again and says whether its channels (ID, input and type) differ from
        /// ChannelList.
        /// </summary>
        public bool IsChannelListOutOfDate()
        {
            var onServer = ReadChannels(channelsUrl, credentials).Select(ToChannel).Select(Identity);
            return !onServer.SequenceEqual(ChannelList.Select(Identity));
        }

        public void SetCurrentLNVRChannel(int channelID)
        {
            currentChannelID = channelID;
        }

        public LNVRChannel GetCurrentLNVRChannel()
        {
            return ChannelList.FirstOrDefault(channel => channel.ChannelInfo.ChannelID == currentChannelID);
        }

        /// <summary>
        /// Reads the current channel's detection areas fresh from the server.
        /// </summary>
        public LNVRChannelMDConfig GetCurrentChannelMDConfig()
        {
            XElement channel = ReadChannels(channelsUrl, credentials).First(element => (int)element.Attribute("ID") == currentChannelID);
            return new LNVRChannelMDConfig { DetectArea = channel.Elements("DetectArea").Elements("Area").ToList() };
        }

        private List<XElement> ReadChannels(string url, AuthenticationHeaderValue login)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = login;
            using (HttpResponseMessage response = httpClient.SendAsync(request).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                return XElement.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()).Elements("Channel").ToList();
            }
        }

        private static LNVRChannel ToChannel(XElement channel)
        {
            return new LNVRChannel(new LNVRChannelInfo
            {
                ChannelID = (int)channel.Attribute("ID"),
                InputNumber = (int)channel.Attribute("InputNumber"),
                ChannelType = (string)channel.Attribute("Type"),
                RegionSet = channel.Elements("DetectArea").Elements("Area").Count(),
                ChannelXML = channel.ToString(SaveOptions.DisableFormatting)
            });
        }

        private static string Identity(LNVRChannel channel)
        {
            return channel.ChannelInfo.ChannelID + "/" + channel.ChannelInfo.InputNumber + "/" + channel.ChannelInfo.ChannelType;
        }
    }
}
