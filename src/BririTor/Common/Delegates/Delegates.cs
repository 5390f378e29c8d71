/*
 * Handler signatures for a channel status check and for a connection failure.
 */
using System;

namespace BririTor.Common.Delegates
{
    public delegate void ValidateChannelStatusHandler(object sender);

    public delegate void ConnectingErrorHandler(Exception e);
}
