namespace Ozeki.Media.Session
{
  /// <summary>
  /// Encryption algoritms of SRTP(Secure RTP) connection.
  /// </summary>
  public enum SRTPEncryptAlogirthm
  {
    /// <summary>
    /// No encryption. Simple RTP connection.
    /// </summary>
    NullEncryption,
    /// <summary>
    /// AES counter mode.
    /// </summary>
    Aes_CM,
    /// <summary>
    /// Unsupported encryption algoritm.
    /// </summary>
    UnSupported
  }

  /// <summary>
  /// Authentication algoritms of SRTP(Secure RTP) connection.
  /// </summary>
  public enum SRTPAuthentication
  {
    /// <summary>
    /// No authentication. Simple RTP connection.
    /// </summary>
    Null_Authentication,
    /// <summary>
    /// SHA-1 HMAC algoritm.
    /// </summary>
    HMAC_SHA1_Authentication,
    /// <summary>
    /// Unsupported authentication algoritm.
    /// </summary>
    UnSupported
  }
}
