/*
 * Webphone variants: one with a keypad, or a developer-friendly one.
 */
namespace VELVENIXCommon.Model.Config
{
    public enum WebphoneExtensionType
    {
        WebphoneWithKeypad = 0,
        DeveloperFriendly = 1
    }
}
