using System;

namespace VELVENIXCommon.Model.Call
{
    /// <summary>
    /// Type of the call. 
    /// □<see cref="Audio"/> - audio only call.
    /// □<see cref="Video"/> - video only call.
    /// □<see cref="AudioVideo"/> - audio and video call.
    /// </summary>
    public enum CallType
    {
        Audio = 0,
        Video = 1,
        AudioVideo = 2
    }
}
