/*
 * Whether voice mail uses the default behaviour or a custom one.
 */
namespace VELVENIXCommon.Model.Config
{
    public enum VoiceMailBehaviour
    {
        Default = 0,
        Custom = 1
    }
}
