using System.Runtime.Serialization;

namespace VELVENIXCommon.Model.Config
{
    /// <summary>
    /// Marked as a data contract, and each value as an enum member, so the enum can be serialized
    /// across the service boundary; renaming members changes what is sent.
    /// </summary>
    [DataContract]
    public enum IntroPromptType
    {
        [EnumMember]
        File = 0,
        [EnumMember]
        Text = 1
    }
}
