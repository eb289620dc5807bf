/*
 * Parses a hexadecimal profile string into its H264Profile enum value; for example, "42" becomes
 * 66.
 */
using System;

namespace Ozeki.Media.Codec.H264
{
    public static class H264ProfileEx
    {
        public static H264Profile FromHexProfileId(string hexProfile) {
    		int result = Convert.ToInt32(hexProfile, 16);
    		return (H264Profile) result;
    	}
    }
}
