using System;

namespace Ozeki.Media.MediaHandlers.Video
{
  /// <summary>
  /// Defines supported multimedia types.
  /// </summary>
  [Flags]
  public enum MediaType
  {
    /// <summary>
    /// Indicates that the object can handle audio streams. Simples audio media.
    /// </summary>
    Audio = 1,
    /// <summary>
    /// Indcates that the objecte can handle video streams. Simples video media.
    /// </summary>
    Video = 2,
    /// <summary>
    /// Indicates that the objecte can handle audio with video streams. Audio/video media.
    /// </summary>
    AudioVideo = 3
  }
}
