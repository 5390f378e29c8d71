using System;
using System.Collections.Generic;
using System.Text;

namespace BririTor.Common.DataModel
{
    /// <summary>
    /// The history file of recent LNVR servers, written with XmlSerializer.
    /// </summary>
    public class LNVRServerConnectionInfo
    {
        public List<LNVRServer> LNVRServerList { get; set; }
    }

    public class LNVRServer
    {
        public string Address { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// The password in its stored form, not the plain text; SetPlainPassword and
        /// GetPlainPassword convert.
        /// </summary>
        public string Password { get; set; }

        public DateTime LastUpdated { get; set; }

        public void SetPlainPassword(string plainPassword)
        {
            Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(plainPassword));
        }

        public string GetPlainPassword()
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(Password));
        }
    }
}
