/*
 * Plays one randomly chosen variant of a sound, either flat at the engine's SFX volume or placed
 * in the world with a volume computed from a position. Looping or long 3D sounds are handed to the
 * engine together with their range and position.
 */
using System;
using OpenTK;
using OpenTK.Audio.OpenAL;

namespace DortaZa.Audio
{
    public class Sound
    {
        /// <summary>
        /// One static generator shared by all sounds picks which variant plays.
        /// </summary>
        static Random Random = new Random();

        float pitchVariation;
        SoundSource[] sndSrcs;
        bool ignoreLoop;
        float volume;


        internal Sound(SoundSource[] sources, float pitchVariation,
                       bool ignoreLoop, float volume)
        {
            this.sndSrcs = sources;
            this.pitchVariation = pitchVariation;
            this.ignoreLoop = ignoreLoop;
            this.volume = volume;
        }

        public SoundInstance Play2D(bool loop = false)
        {
            if (SoundEngine.context == null)
                return null;
            if (sndSrcs.Length <= 0)
                return null;
            // When ignoreLoop is set, any loop request is dropped.
            if (ignoreLoop)
                loop = false;

            var src = sndSrcs[Random.Next(sndSrcs.Length)];
            SoundInstance sndInst = new SoundInstance(src, SoundEngine.SFXVolume, volume,
                                                      loop, pitchVariation);
            sndInst.Play();

            return sndInst;
        }
        /// <summary>
        /// A negative range, including the default of -1, means 7.
        /// </summary>
        public SoundInstance Play3D(Vector2 pos, bool loop = false,
                                    float range = -1)
        {
            if (SoundEngine.context == null)
                return null;
            if (sndSrcs.Length <= 0)
                return null;
            if (range < 0)
                range = 7f;
            if (ignoreLoop)
                loop = false;

            var src = sndSrcs[Random.Next(sndSrcs.Length)];
            // This position-based volume is passed where Play2D passes the global SFX volume.
            float calcVol = SoundEngine.Get3DVolume(pos, range);

            // A one-shot with volume under 0.01 and PlayLength of at most 500 is skipped and null
            // is returned. A looping sound, or one longer than 500, still starts even when
            // inaudible.
            if (calcVol < 0.01f && !loop && !(src.PlayLength > 500f))
                return null;

            SoundInstance sndInst = new SoundInstance(src, calcVol, volume, loop, pitchVariation);
            sndInst.Play();

            if (loop || src.PlayLength > 500f)
                SoundEngine.RegisterPositionalSound(sndInst, range, pos);

            return sndInst;
        }
    }
}
