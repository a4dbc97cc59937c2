/*
 * Plays background music from a set of streaming sources, with at most one piece registered as the
 * engine's current music at a time. Music.Play reuses the current instance if it is already
 * playing the same source array, and otherwise stops it and creates a new MusicInstance. Each
 * instance takes a music channel and starts a clip at once. When a clip starts, the instance
 * writes itself into SoundEngine.currMusic. Update must be called repeatedly for looping to work.
 */
using System;

namespace DortaZa.Audio
{
    public class Music
    {
        StreamingSoundSource[] sndSrcs;

        internal Music(StreamingSoundSource[] sources)
        {
            this.sndSrcs = sources;
        }

        /// <summary>
        /// Returns null when there is no audio context or no sources. Comparing the source array by
        /// reference means repeated calls for the same music keep the running instance rather than
        /// restarting it.
        /// </summary>
        public MusicInstance Play(bool loop = true)
        {
            if (SoundEngine.context == null)
                return null;
            if (sndSrcs.Length <= 0)
                return null;

            var currMusic = SoundEngine.currMusic;

            if (currMusic != null && currMusic.sndSrc == sndSrcs && currMusic.Playing)
                return currMusic;

            if (currMusic != null)
                currMusic.Stop();

            return new MusicInstance(sndSrcs, SoundEngine.MusicVolume, loop);

        }
    }

    public class MusicInstance : IDisposable
    {
        float vol;
        internal readonly StreamingSoundSource[] sndSrc;
        StreamingSoundSource currSndSrc;

        readonly MusicChannel mChnl;

        OggStream currClip;

        bool looping;

        /// <summary>
        /// Taken modulo the source count to rotate through the sources; with 3 sources, successive
        /// plays use indices 0, 1, 2, 0 and so on.
        /// </summary>
        uint playNum;

        /// <summary>
        /// The value is kept in vol so each clip started later gets it, and it is also applied to
        /// the clip playing now.
        /// </summary>
        public float Volume
        {
            set
            {
                vol = value;
                if (currClip != null)
                    currClip.Volume = value;
            }
        }
        public bool Playing
        {
            get
            {
                if (currClip == null)
                    return false;
                return OggStreamer.Instance.StreamPlaying(currClip);
            }
        }


        internal MusicInstance(StreamingSoundSource[] sndSrc, float volume, bool looping)
        {
            this.sndSrc = sndSrc;
            this.mChnl = SoundEngine.AllocateMusicChannel(this);
            this.Volume = volume;

            playNum = 0;

            this.looping = looping;

            Play();
        }

        public void Dispose()
        {
            Stop();
        }
        /// <summary>
        /// Clears currMusic only while it still points here, so stopping an old instance leaves a
        /// newer one registered.
        /// </summary>
        public void Stop()
        {
            if (currClip != null)
            {
                if (SoundEngine.currMusic == this)
                    SoundEngine.currMusic = null;

                currClip.Stop();
                currClip.Dispose();
            }
            currClip = null;
        }

        void Play()
        {
            Stop();

            currSndSrc = sndSrc[playNum++ % sndSrc.Length];
            // Rewinds the channel's source before the next stream is attached, because Stop above
            // has just ended the previous clip.
            OpenTK.Audio.OpenAL.AL.SourceRewind(mChnl.Source);
            Play(currSndSrc.Instantiate(mChnl));
        }
        void Play(OggStream clip)
        {
            SoundEngine.currMusic = this;
            currClip = clip;
            currClip.Play();
            currClip.Volume = vol;
        }

        /// <summary>
        /// After Stop, currClip is null, so a stopped instance is never restarted here; only a
        /// looping clip that finished on its own moves on to the next source.
        /// </summary>
        public void Update()
        {
            if (currClip != null && looping && !Playing)
                Play();
        }
    }
}
