/*
 * Animates a sprite from a list of frames, each with a duration in milliseconds, an origin point
 * and a source rectangle. SpriteFrames maps a time within the loop to a frame index. Sprite keeps
 * its own loop time, moves it forward in Update and exposes the current frame's rectangle and
 * origin. A sprite can carry a glow sprite, which is updated, reset and copied along with it.
 */
using System;
using System.Drawing;
using DortaZa.Drawing;

namespace DortaZa
{
    public class SpriteFrames
    {
        Tuple<int, Point, Rectangle>[] frames;

        public int TotalTime { get; private set; }
        public int NumFrames { get; private set; }

        public SpriteFrames(params Tuple<int, Point, Rectangle>[] frames)
        {
            this.frames = frames;
            this.NumFrames = frames.Length;

            TotalTime = 0;
            for (int i = 0; i < this.frames.Length; i++)
            {
                TotalTime += this.frames[i].Item1;
            }
        }

        /// <summary>
        /// Subtracts durations until the remainder reaches zero or below, so a time that falls on a
        /// boundary stays on the earlier frame. With durations [100, 200], time 100 gives frame 0,
        /// time 150 gives frame 1, and time 300 wraps to frame 0.
        /// </summary>
        public int GetFrameIndex(int time)
        {
            time %= TotalTime;
            for (int i = 0; i < NumFrames; i++)
            {
                time -= frames[i].Item1;
                if (time <= 0)
                {
                    return i;
                }
            }
            return 0;
        }

        public Tuple<int, Point, Rectangle> Get(int frameIndex)
        {
            return frames[frameIndex];
        }
    }

    public class Sprite
    {
        Tuple<int, Point, Rectangle> currFrame;
        int _frameIndex;
        SpriteFrames frames;
        int totTime;
        int time;
        bool firstUpdate;
        bool randomStart;

        public Texture2D Texture { get; private set; }

        public Rectangle Frame
        {
            get { return currFrame.Item3; }
        }

        public Point Origin
        {
            get { return currFrame.Item2; }
        }

        public float Scale { get; set; }

        public int FrameIndex
        {
            get { return _frameIndex; }
            // Setting the index also replaces the cached frame tuple that Frame and Origin read.
            set { _frameIndex = value; currFrame = frames.Get(_frameIndex); }
        }

        public Tuple<int, Point, Rectangle> this[int index]
        {
            get { return frames.Get(index); }
        }

        public int Time
        {
            get { return time; }
        }

        public int FrameCount
        {
            get
            {
                return frames.NumFrames;
            }
        }

        public int Length
        {
            get { return totTime; }
        }

        public Sprite Glow { get; private set; }

        public Sprite(Texture2D texture, SpriteFrames frames, float scale, bool randomStart, Sprite glowSprite = null)
        {
            firstUpdate = true;
            Texture = texture;
            this.frames = frames;
            Scale = scale;
            totTime = this.frames.TotalTime;
            this.randomStart = randomStart;
            // A random start picks a time within the loop and the frame that goes with it, and the
            // glow is moved forward by the same time.
            if (randomStart)
            {
                time = random.Next(totTime);
                FrameIndex = frames.GetFrameIndex(time);
                if (glowSprite != null)
                {
                    glowSprite.Update(time);
                }
            }
            else
            {
                time = 0;
                FrameIndex = 0;
            }
            this.Glow = glowSprite;
        }

        public Sprite Copy()
        {
            // A copy shares the texture and the frame list but gets a new time, chosen at random
            // again when randomStart is set.
            return new Sprite(this.Texture, this.frames, this.Scale, this.randomStart, this.Glow != null ? this.Glow.Copy() : null);
        }

        public void Reset()
        {
            firstUpdate = true;
            FrameIndex = 0;
            time = 0;
            if (Glow != null)
            {
                Glow.Reset();
            }
        }

        /// <summary>
        /// Returns true on the first call after construction or Reset, or when the frame index
        /// changed, and false otherwise. With no frames it reports only the first-call flag and
        /// leaves the time unchanged.
        /// </summary>
        public bool Update(int ms)
        {
            if (Glow != null)
            {
                Glow.Update(ms);
            }

            bool retVal = firstUpdate;
            firstUpdate = false;
            if (frames.NumFrames == 0) { return retVal; }
            int frameIdx = FrameIndex;
            time = (time + ms) % totTime;
            FrameIndex = frames.GetFrameIndex(time);
            if (FrameIndex == frameIdx) { return retVal; }
            return true;
        }

        /// <summary>
        /// One generator, shared by all sprites, for the random start times.
        /// </summary>
        static Random random = new Random();
    }

}
