/*
 * String ids of the default admin and standard user access profiles.
 */
namespace VELVENIXCommon.Model
{
    public class DefaultAccessProfileIds
    {
        public const string AdminProfile = "007";
        public const string StandardUserProfile = "008";
    }
}
