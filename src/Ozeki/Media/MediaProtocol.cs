namespace Ozeki.Media
{
	/// <summary>
	/// Defines the protocols supported by operator.
	/// </summary>
	public enum MediaProtocol
	{
		/// <summary>
		/// RTP Audio Visual Profile.
		/// </summary>
		RTP_AVP,
		/// <summary>
		/// RTP/SAVP
		/// </summary>
		RTP_SAVP,
		/// <summary>
		/// RTP/AVPF
		/// </summary>
		RTP_AVPF,
		/// <summary>
		/// TCP
		/// </summary>
		TCP,
		/// <summary>
		/// TLS/TCP
		/// </summary>
		TCP_TLS,
		/// <summary>
		/// TCP/BFCP
		/// </summary>
		TCP_BFCP,
		/// <summary>
		/// TLS/TCP/BFCP
		/// </summary>
		TCP_TLS_BFCP
	}
}
