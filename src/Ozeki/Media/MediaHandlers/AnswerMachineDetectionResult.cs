namespace Ozeki.Media.MediaHandlers
{
    /// <summary>
    /// The type of the answer
    /// </summary>
    public enum AnswerMachineDetectionResult
    {
        /// <summary>
        /// Human is zero, so a default-initialized result reads as Human.
        /// </summary>
        Human = 0,
        Machine = 1,
    }
}
