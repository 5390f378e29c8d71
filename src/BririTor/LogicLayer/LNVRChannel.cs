using System.Collections.Generic;
using System.Xml.Linq;

namespace BririTor.LogicLayer
{
    /// <summary>
    /// One channel of the LNVR server, as its channel list sent it.
    /// </summary>
    public class LNVRChannel
    {
        public LNVRChannel(LNVRChannelInfo channelInfo)
        {
            ChannelInfo = channelInfo;
        }

        public LNVRChannelInfo ChannelInfo { get; private set; }
    }

    public class LNVRChannelInfo
    {
        public int ChannelID { get; set; }

        public int InputNumber { get; set; }

        public string ChannelType { get; set; }

        /// <summary>
        /// How many detection areas the channel has.
        /// </summary>
        public int RegionSet { get; set; }

        /// <summary>
        /// The channel's element as the server sent it.
        /// </summary>
        public string ChannelXML { get; set; }
    }

    /// <summary>
    /// Motion detection configuration of a channel.
    /// </summary>
    public class LNVRChannelMDConfig
    {
        /// <summary>
        /// The channel's detection areas, each an Area element as the server sent it.
        /// </summary>
        public List<XElement> DetectArea { get; set; }
    }
}
