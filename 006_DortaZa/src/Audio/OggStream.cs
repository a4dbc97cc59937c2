using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NVorbis;
using OpenTK.Audio.OpenAL;

namespace DortaZa.Audio
{
	/// <summary>
	/// Decodes an Ogg Vorbis stream piece by piece into a few OpenAL buffers queued on a music
	/// channel's source; the OggStreamer refills them as they are played.
	/// </summary>
	public class OggStream : IDisposable
	{
		const int BufferCount = 3;

		private VorbisReader reader;
		private int source;
		private int[] buffers;
		private float[] samples;
		private short[] pcm;
		private float volume;

		internal OggStream(Stream stream, MusicChannel chnl)
		{
			reader = new VorbisReader(stream, true);
			source = chnl.Source;
			buffers = AL.GenBuffers(BufferCount);
			samples = new float[OggStreamer.Instance.BufferSize];
			pcm = new short[samples.Length];
			volume = 1f;
		}

		public float Volume
		{
			get { return volume; }
			set
			{
				volume = value;
				AL.Source(source, ALSourcef.Gain, value);
			}
		}

		public void Play()
		{
			lock (OggStreamer.Instance.Sync)
			{
				Unqueue();
				foreach (int buffer in buffers)
				{
					if (!Fill(buffer))
						break;
					AL.SourceQueueBuffer(source, buffer);
				}
				AL.SourcePlay(source);
				OggStreamer.Instance.Streams.Add(this);
			}
		}

		public void Stop()
		{
			lock (OggStreamer.Instance.Sync)
			{
				OggStreamer.Instance.Streams.Remove(this);
				Unqueue();
			}
		}

		public void Dispose()
		{
			Stop();
			AL.DeleteBuffers(buffers);
			reader.Dispose();
		}

		private void Unqueue()
		{
			AL.SourceStop(source);
			// A stopped source drops its whole queue when its buffer is set to none.
			AL.Source(source, ALSourcei.Buffer, 0);
		}

		/// <summary> Decodes the next piece into the buffer; false once the stream has ended.
		/// </summary>
		private bool Fill(int buffer)
		{
			int read = reader.ReadSamples(samples, 0, samples.Length);
			if (read <= 0)
				return false;
			for (int i = 0; i < read; i++)
				pcm[i] = (short)(Math.Max(-1f, Math.Min(1f, samples[i])) * short.MaxValue);
			AL.BufferData(buffer, reader.Channels == 1 ? ALFormat.Mono16 : ALFormat.Stereo16, pcm, read * sizeof(short), reader.SampleRate);
			return true;
		}

		/// <summary> Refills the buffers the source has played; false once everything queued
		/// has played. </summary>
		internal bool Update()
		{
			int processed;
			AL.GetSource(source, ALGetSourcei.BuffersProcessed, out processed);
			for (; processed > 0; processed--)
			{
				int buffer = AL.SourceUnqueueBuffer(source);
				if (Fill(buffer))
					AL.SourceQueueBuffer(source, buffer);
			}
			int queued;
			AL.GetSource(source, ALGetSourcei.BuffersQueued, out queued);
			if (queued == 0)
				return false;
			// The source stops by itself when decoding falls behind; it is started again.
			if (AL.GetSourceState(source) != ALSourceState.Playing)
				AL.SourcePlay(source);
			return true;
		}
	}

	/// <summary>
	/// Keeps the playing OggStreams fed from a background thread that wakes updateRate times a
	/// second; each refill decodes bufferSize samples.
	/// </summary>
	public class OggStreamer : IDisposable
	{
		public static OggStreamer Instance { get; private set; }

		internal readonly object Sync = new object();
		internal readonly List<OggStream> Streams = new List<OggStream>();
		internal readonly int BufferSize;
		private readonly int updateRate;
		private Thread thread;
		private volatile bool running;

		public OggStreamer(int bufferSize, int updateRate)
		{
			Instance = this;
			BufferSize = bufferSize;
			this.updateRate = updateRate;
			running = true;
			thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Start();
		}

		public bool StreamPlaying(OggStream stream)
		{
			lock (Sync)
				return Streams.Contains(stream);
		}

		private void Run()
		{
			while (running)
			{
				lock (Sync)
					Streams.RemoveAll(s => !s.Update());
				Thread.Sleep(1000 / updateRate);
			}
		}

		public void Dispose()
		{
			running = false;
			thread.Join();
		}
	}
}
