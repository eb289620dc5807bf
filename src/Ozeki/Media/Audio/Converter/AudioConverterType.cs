namespace Ozeki.Media.Audio.Converter
{
    /// <summary>
    /// The kind of converter that turns audio into a format.
    /// </summary>
    public enum AudioConverterType
    {
        ACM = 0,
        DMO = 1
    }
}
