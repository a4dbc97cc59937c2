/*
 * Keeps an entire Ogg stream's bytes in memory so each instance can replay it independently.
 */
using SDL2;
using NVorbis;
using System.IO;

namespace DortaZa.Audio {
	internal class StreamingSoundSource {
		private byte[] data;

		private StreamingSoundSource(byte[] data) {
			if(SoundEngine.context == null) { return; }
			this.data = data;
		}

		internal OggStream Instantiate(MusicChannel chnl) {
			// A new MemoryStream per call gives each OggStream its own read position over the
			// shared bytes.
			return new OggStream(new MemoryStream(data), chnl);
		}

		public static StreamingSoundSource FromOgg(Stream stream) {
			if(stream == null) {
				return null;
			}
			var data = new byte[stream.Length];
			stream.Read(data, 0, data.Length);
			return new StreamingSoundSource(data);
		}
	}
}
