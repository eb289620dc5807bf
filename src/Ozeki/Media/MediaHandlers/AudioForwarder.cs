/*
 * Re-sends each received audio packet unchanged through SendData.
 */
using Ozeki.Media.Audio;

namespace Ozeki.Media.MediaHandlers
{
	public class AudioForwarder : AudioHandler
	{
		public override void OnDataReceived(object sender, AudioData data)
		{
			SendData(data);
		}
	}
}
