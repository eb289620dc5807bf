using System.Runtime.Serialization;

namespace VELVENIXCommon.Model.Config
{
    /// <summary>
    /// Marked as a data contract so the enum can be serialized across the service boundary;
    /// renaming members changes what is sent.
    /// </summary>
    [DataContract]
    public enum IntroPromptType
    {
        File = 0,
        Text = 1
    }
}
