/*
 * Wraps one playback of a loaded sound on an OpenAL source, taken from a channel that SoundEngine
 * allocates for it. The constructor binds the buffer, the looping flag and a randomized pitch,
 * then applies the volume. Play, Stop and Playing act directly on that source, and Dispose only
 * stops it.
 */
using System;

using OpenTK;
using OpenTK.Audio.OpenAL;

namespace DortaZa.Audio
{
    public class SoundInstance : IDisposable
    {
        public readonly bool Looping;

        private float coreVolume;

        public float Volume
        {
            set
            {
                // Both the OpenAL gain and the channel's stored volume get the product, e.g. value
                // 0.5 with coreVolume 0.8 gives 0.4.
                AL.Source(channel.Source, ALSourcef.Gain, value * coreVolume);
                channel.Volume = value * coreVolume;
            }
        }

        internal readonly SoundSource sndSrc;

        internal SoundChannel channel;
        internal SoundInstancePosition instancePos;

        public bool Playing
        {
            get
            {
                int state;
                AL.GetSource(channel.Source, ALGetSourcei.SourceState, out state);

                return state == (int)ALSourceState.Playing;
            }
        }

        public Vector2 Position
        {
            get { return instancePos == null ? Vector2.Zero : instancePos.Position; }
            set { if (instancePos != null) instancePos.Position = value; }
        }

        internal SoundInstance(SoundSource sndSrc, float volume, float coreVolume, bool loop, float pitchVariation)
        {
            this.sndSrc = sndSrc;

            channel = SoundEngine.AllocateSoundChannel(this, volume);

            Looping = loop;

            AL.Source(channel.Source, ALSourcei.Buffer, sndSrc.ALBuffer);
            AL.Source(channel.Source, ALSourceb.Looping, loop);
            // Pitch is 1 plus a uniform offset in [-0.5, 0.5) scaled by pitchVariation, so a
            // variation of 0.2 gives a pitch in [0.9, 1.1).
            AL.Source(channel.Source, ALSourcef.Pitch, 1f + ((float)rnd.NextDouble() - 0.5f) * pitchVariation);

            // Assigned before Volume is set below, because the setter multiplies by this field.
            this.coreVolume = coreVolume;

            this.Volume = volume;
        }

        public void Play()
        {
            AL.SourcePlay(channel.Source);
        }

        public void Stop()
        {
            AL.SourceStop(channel.Source);
        }

        public void Dispose()
        {
            Stop();
        }

        static Random rnd = new Random();
    }
}
