/*
 * Plays sound effects and music through one shared OpenAL context held in static state. Initialize
 * must run first: it opens the default device, creates the stream helper and reserves pools of
 * sources as sound and music channels. Playing code asks the Allocate methods for a channel, and a
 * new instance can take over a channel still used by another. Update, called regularly, recomputes
 * the volume of positional sounds from the listener position, drops those that ended or lost their
 * channel, and updates music instances. If the device fails to open, context stays null and the
 * public methods that check it do nothing.
 */
using System;
using System.Collections.Generic;
using DortaZa.Drawing;
using OpenTK;
using OpenTK.Audio;
using OpenTK.Audio.OpenAL;

namespace DortaZa.Audio
{
	public static class SoundEngine
	{
		public static float SFXVolume = 1.0f;
		private static float _mVolume = 1.0f;
		private static float _gVolume = 1.0f;
		private static Random rnd;
		internal static AudioContext context;
		internal static MusicInstance currMusic;
		private static List<SoundInstancePosition> posSounds;
		private static List<SoundInstancePosition> posSoundsToRemove;
		private static Vector2 listenerPos;
		private static SoundChannel[] soundChannels;
		private static MusicChannel[] musicChannels;

		public static float MusicVolume
		{
			get
			{
				return _mVolume;
			}
			set
			{
				// A new value also reaches the current music instance at once, so a change takes
				// effect while it plays.
				_mVolume = value;
				if (currMusic != null) currMusic.Volume = value;
			}
		}

		public static float GlobalVolume
		{
			get
			{
				return _gVolume;
			}
			set
			{
				// The value is kept even with no context, but the listener gain is only applied
				// when a context exists; Initialize sets it again after opening the device.
				_gVolume = value;
				if (context == null) return;
				// The listener receives half the stored value, so a global volume of 1.0 gives a
				// gain of 0.5.
				AL.Listener(ALListenerf.Gain, _gVolume * 0.5f);
			}
		}

		public static bool Initialize(float glblVol, float musicVol, float sfxVol)
		{
			try
			{
				ResourceContext.Log("Sound device: " + AudioContext.DefaultDevice);
				Console.WriteLine(AudioContext.DefaultDevice);
				context = new AudioContext();
			}
			catch (Exception)
			{
				context = null;
				// On failure the lists and channel arrays are never created, so callers must check
				// the result before using methods that do not test context.
				return false;
			}

			rnd = new Random();
			// The new object is not kept here; Shutdown reaches it through OggStreamer.Instance.
			new OggStreamer(44100, 10);
			posSounds = new List<SoundInstancePosition>();
			posSoundsToRemove = new List<SoundInstancePosition>();

			List<MusicChannel> musicChnl = new List<MusicChannel>();
			// Up to 8 music sources are reserved, stopping at the first source that cannot be
			// created, so the array may hold fewer.
			for (int i = 0; i < 8; ++i)
			{
				int src = AL.GenSource();
				if (src == 0) break;
				musicChnl.Add(new MusicChannel(src));
			}
			musicChannels = musicChnl.ToArray();

			List<SoundChannel> soundsChnl = new List<SoundChannel>();
			// Up to 80 sources are reserved for effects, again stopping at the first failed
			// creation.
			for (int i = 0; i < 80; ++i)
			{
				int src = AL.GenSource();
				if (src == 0) break;
				soundsChnl.Add(new SoundChannel(src));
			}
			soundChannels = soundsChnl.ToArray();

			// Set after the context exists so the GlobalVolume setter actually applies the
			// listener gain.
			GlobalVolume = glblVol;
			SFXVolume = sfxVol;
			MusicVolume = musicVol;

			return true;
		}

		public static void Shutdown()
		{
			OggStreamer.Instance.Dispose();
		}

		/// <summary>
		/// Picks a channel in order of preference: an empty one, then a stopped one whose last
		/// volume is nearest reqVolume, then a non-looping sound with a PlayLength under 250, and
		/// finally a random one. The chosen channel's Sound is replaced, and any previous instance
		/// on it loses the channel.
		/// </summary>
		internal static SoundChannel AllocateSoundChannel(SoundInstance snd, float reqVolume)
		{
			// Look for a free channel first
			int close = -1;
			float diff = float.MaxValue;
			for (int i = 0; i < soundChannels.Length; ++i)
			{
				if (soundChannels[i].Sound == null)
				{
					soundChannels[i].Sound = snd;
					return soundChannels[i];
				}
				else if (soundChannels[i].Sound.Playing == false)
				{
					float diffLocal = Math.Abs(soundChannels[i].Volume - reqVolume);
					if (diffLocal < diff)
					{
						close = i;
						diff = diffLocal;
					}

					// Once a stopped channel matches within 0.001, the search ends early because
					// no better match is needed.
					if (diff <= 0.001f) break;
				}
			}

			// Look for the one with the closest volume
			if (close != -1)
			{
				soundChannels[close].Sound = snd;
				return soundChannels[close];
			}

			// Look for the ones that are about to end
			for (int i = 0; i < soundChannels.Length; ++i)
			{
				// Every channel holds a sound here, since an empty one would have been returned by
				// the first loop.
				if (soundChannels[i].Sound.sndSrc.PlayLength < 250.0f && !soundChannels[i].Sound.Looping)
				{
					soundChannels[i].Sound = snd;
					return soundChannels[i];
				}
			}

			// Just interrupt a random sound
			int rChanel = rnd.Next(soundChannels.Length);
			soundChannels[rChanel].Sound = snd;
			return soundChannels[rChanel];
		}

		/// <summary>
		/// MusicChannel is a struct, so the assignment goes through the array element; the returned
		/// value is a copy.
		/// </summary>
		internal static MusicChannel AllocateMusicChannel(MusicInstance snd)
		{
			// Look for a free channel first
			for (int i = 0; i < musicChannels.Length; ++i)
			{
				MusicInstance instCurr = musicChannels[i].Sound;
				if (instCurr == null || !instCurr.Playing)
				{
					musicChannels[i].Sound = snd;
					return musicChannels[i];
				}
			}

			// Just interrupt a random music instance
			int rChanel = rnd.Next(musicChannels.Length);
			musicChannels[rChanel].Sound = snd;
			return musicChannels[rChanel];
		}

		public static void SetListener(Vector2 pos)
		{
			listenerPos = pos;
		}

		public static void Update()
		{
			if (context == null) return;

			// Update positional sounds
			foreach (SoundInstancePosition psnd in posSounds)
			{
				// A sound counts as finished if it stopped or if its channel was handed to another
				// instance, which the allocator can do at any time.
				if (psnd.Sound.Playing && psnd.Sound.channel.Sound == psnd.Sound)
				{
					Configure3D(psnd.Position, psnd.Range, psnd.Sound);
				}
				else
				{
					// Removal waits until after the loop, because a list cannot be changed while
					// foreach runs over it.
					posSoundsToRemove.Add(psnd);
				}
			}
			foreach (SoundInstancePosition rspsnd in posSoundsToRemove)
			{
				posSounds.Remove(rspsnd);
			}
			posSoundsToRemove.Clear();

			// Update music
			foreach (MusicChannel chnl in musicChannels)
			{
				if (chnl.Sound != null)
				{
					chnl.Sound.Update();
				}
			}
		}

		public static void StopAllSounds()
		{
			if (context == null) return;
			for (int i = 0; i < soundChannels.Length; ++i)
			{
				if (soundChannels[i].Sound != null)
				{
					soundChannels[i].Sound.Stop();
				}
			}
			foreach (SoundInstancePosition snd in posSounds)
			{
				snd.Sound.Stop();
			}
			posSounds.Clear();
			posSoundsToRemove.Clear();
		}

		public static void StopMusic()
		{
			if (context == null) return;
			foreach (MusicChannel chnl in musicChannels)
			{
				if (chnl.Sound != null) chnl.Sound.Stop();
			}
			currMusic = null;
		}

		internal static void RegisterPositionalSound(SoundInstance snd, float range, Vector2 pos)
		{
			SoundInstancePosition instPos = new SoundInstancePosition(snd, range, pos);
			snd.instancePos = instPos;
			posSounds.Add(instPos);
		}

		internal static float Get3DVolume(Vector2 pos, float range)
		{
			float len = (listenerPos - pos).LengthFast;
			// Full volume within range, then a linear fade over 10 more units: with range 5 and
			// distance 10 the result is 1 - 5/10 = 0.5, and from distance 15 on it is 0.
			float vol = Math.Min(1.0f, 1.0f - ((len - range) / 10.0f));
			// SFXVolume scales the result, and the clamp keeps distant sounds at 0 instead of
			// negative.
			return Math.Max(0.0f, vol * SFXVolume);
		}

		internal static void Configure3D(Vector2 pos, float range, SoundInstance snd)
		{
			snd.Volume = Get3DVolume(pos, range);
		}
	}

	internal class SoundInstancePosition
	{
		public float Range;
		public Vector2 Position;
		public readonly SoundInstance Sound;

		public SoundInstancePosition(SoundInstance snd, float range, Vector2 pos)
		{
			Sound = snd;
			Range = range;
			Position = pos;
		}
	}

	/// <summary>
	/// A class, so changes made through the reference returned by AllocateSoundChannel stay in the
	/// soundChannels array.
	/// </summary>
	internal class SoundChannel
	{
		public readonly int Source;
		/// <summary>
		/// Starts at 1.0; the allocator compares this value with the requested volume when it
		/// reuses a stopped channel.
		/// </summary>
		public float Volume;
		public SoundInstance Sound;

		public SoundChannel(int source)
		{
			Source = source;
			Sound = null;
			Volume = 1.0f;
		}
	}

	internal struct MusicChannel
	{
		public readonly int Source;
		public MusicInstance Sound;

		public MusicChannel(int source)
		{
			Source = source;
			Sound = null;
		}
	}
}
