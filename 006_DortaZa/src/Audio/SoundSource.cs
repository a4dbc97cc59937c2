/*
 * Loads uncompressed RIFF/WAVE audio from a stream and uploads its samples into an OpenAL buffer.
 * FromWave parses the RIFF and fmt headers, skips any chunks before the data chunk, and hands the
 * remaining bytes with channel count, bit depth and sample rate to the private constructor. The
 * constructor picks an OpenAL format, computes the play length in milliseconds and creates the
 * buffer. Dispose deletes that buffer once.
 */
using OpenTK.Audio.OpenAL;
using System;
using System.IO;

namespace DortaZa.Audio
{
	internal class SoundSource : IDisposable
	{
		private byte[] SoundData;
		private int SampleRate;
		public float PlayLength;
		public int ALBuffer;

		private SoundSource(byte[] data, int channels, int bitsPerSample, int sampleRate)
		{
			// With no audio context the constructor returns early, so PlayLength and ALBuffer stay
			// 0 and Dispose has nothing to delete.
			if (SoundEngine.context == null)
				return;

			ALFormat soundFormat = GetSoundFormat(channels, bitsPerSample);

			SoundData = data;
			SampleRate = sampleRate;
			// Play length is bytes divided by bytes per second, times 1000: 176400 bytes of
			// 2-channel 16-bit audio at 44100 Hz gives 176400 / (2 * 2 * 44100) * 1000 = 1000 ms.
			PlayLength = (float)SoundData.Length / (channels * (bitsPerSample / 8) * sampleRate) * 1000;

			ALBuffer = AL.GenBuffer();
			AL.BufferData(ALBuffer, soundFormat, SoundData, SoundData.Length, SampleRate);
			// OpenAL errors here are only written to the console and do not stop construction.
			ALError c = AL.GetError();
			if (c != ALError.NoError)
			{
				string error = AL.GetErrorString(c);
				Console.WriteLine("OpenAL Error: " + error);
			}
		}

		public void Dispose()
		{
			if (ALBuffer != 0)
			{
				AL.DeleteBuffer(ALBuffer);
				ALBuffer = 0;
			}
		}

		/// <summary>
		/// Any bit depth other than 8 maps to a 16-bit format, and any channel count other than 1
		/// or 2 throws.
		/// </summary>
		public static ALFormat GetSoundFormat(int channels, int bits)
		{
			switch (channels)
			{
				case 1: return bits == 8 ? ALFormat.Mono8 : ALFormat.Mono16;
				case 2: return bits == 8 ? ALFormat.Stereo8 : ALFormat.Stereo16;
				default: throw new NotSupportedException("The specified sound format is not supported.");
			}
		}

		public static SoundSource FromWave(Stream stream)
		{
			// A null stream yields null rather than an exception.
			if (stream == null) return null;

			using (BinaryReader reader = new BinaryReader(stream))
			{
				// RIFF header
				string signature = new string(reader.ReadChars(4));
				if (signature != "RIFF")
					throw new NotSupportedException("Specified stream is not a wave file.");

				int riff_chunk_size = reader.ReadInt32();

				string format = new string(reader.ReadChars(4));
				if (format != "WAVE")
					throw new NotSupportedException("Specified stream is not a wave file.");

				// WAVE header
				string format_signature = new string(reader.ReadChars(4));
				if (format_signature != "fmt ")
					throw new NotSupportedException("Specified wave file is not supported.");

				int format_chunk_size = reader.ReadInt32();
				int audio_format = reader.ReadInt16();
				int num_channels = reader.ReadInt16();
				int sample_rate = reader.ReadInt32();
				int byte_rate = reader.ReadInt32();
				int block_align = reader.ReadInt16();
				int bits_per_sample = reader.ReadInt16();
				// A fmt chunk longer than the basic 16 bytes carries extra fields, which are
				// skipped along with a pad byte when the size is odd.
				if (format_chunk_size > 16)
					reader.ReadBytes(format_chunk_size - 16 + (format_chunk_size & 1));

				string data_signature = new string(reader.ReadChars(4));

				int data_chunk_size = reader.ReadInt32();
				// Chunks before "data" are skipped whole, and an odd size skips one more pad byte
				// to keep chunks aligned.
				while (data_signature != "data")
				{
					reader.ReadBytes(data_chunk_size + (data_chunk_size & 1));
					data_signature = new string(reader.ReadChars(4));
					data_chunk_size = reader.ReadInt32();
				}

				return new SoundSource(reader.ReadBytes((int)reader.BaseStream.Length), num_channels, bits_per_sample, sample_rate);
			}
		}
	}
}
