/*
 * World object that shows a style's text as a bubble for a limited time, with no sprite, light,
 * shadow or physics body. It follows an attached object at a fixed offset; without one, it treats
 * the offset as an absolute position. The countdown starts in the constructor. Update reports
 * expiry, Stop forces it, and OnDestroy unhooks from the attached object and then runs the finish
 * callback.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DortaZa;
using DortaZa.BitmapText;
using DortaZa.WorldObjects;

namespace ARPGGame.ScriptNodes
{
    public class SpeechBubble : WorldObject
    {
        private RectangleF size;

        private int layer;

        private WorldObject attachTo;

        private Vector2 offset;

        /// <summary>
        /// Remaining milliseconds; a negative starting value such as -1 never counts down.
        /// </summary>
        private int ttl;
        /// <summary>
        /// Id returned by AddEventCallback, kept so OnDestroy can remove the destroy handler.
        /// </summary>
        private int evntClbk;

        private string text;
        private Action onFinished;
        public override ShadowShape[] Shadows
        {
            get { return null; }
        }
        public override FarseerPhysics.Dynamics.Body PhysicsBody
        {
            get { return null; }
        }
        public override DortaZa.Color SpriteColor
        {
            get { return DortaZa.Color.White; }
        }

        public override DortaZa.WorldObjects.Light Light
        {
            get { return null; }
        }
        public override RectangleF Size
        {
            get { return size; }
        }
        public override RectangleF Bounds
        {
            get { return size; }
        }
        public override int Layer
        {
            get
            {
                return layer;
            }
        }
        public override Vector2 Position
        {
            get
            {
                // When unattached, the offset is the absolute position. The setter writes offset,
                // so for an attached bubble a set value is taken as relative to the target.
                if (attachTo == null) return offset;
                else return attachTo.Position + offset;
            }
            set
            {
                offset = value;
            }
        }
        public override DortaZa.Sprite Sprite
        {
            get { return null; }
        }
        public Vector2 Offset
        {
            get { return offset; }
        }
        public WorldObject AttachedTo
        {
            get { return attachTo; }
        }
        public BitmapString Text { get; private set; }
        public SpeechStyle SpeechStyle { get; private set; }

        public SpeechBubble(WorldObject attachTo, Vector2 offset, string text, SpeechStyle style, int time, int width, int layer, Action onFinished)
        {
            this.attachTo = attachTo;
            this.offset = offset;
            this.text = LanguageManager.Get(text);
            this.layer = layer;
            this.SpeechStyle = style;
            if(time == 0)
            {
                // Automatic time is 650 ms plus 60 ms per character of the translated text, with
                // that per-character part at least 500 ms: 5 characters give 1150, and 20 give
                // 1850.
                this.ttl = 650 + Math.Max(500,(this.text.Length * 60));
            }
            else
            {
                this.ttl = time;
            }
            this.Text = style.Font.MakeText(width, this.text);
            DortaZa.Sprite ns = style.GetSprite(SpeechStyleSpritePos.TopLeft);
            // Scale is menu scale over camera scale times the top-left sprite's scale, so the
            // style needs a top-left sprite. With a scale of 0.5 and text 100 by 20, the rectangle
            // is (25, 10, 50, 10).
            float ss =  Menus.GameMenu.MenuScale / GameBase.Instance.cam.ScaleFact * ns.Scale;
            this.size = new RectangleF((Text.Width * ss) / 2f, (Text.Height * ss), (Text.Width * ss), (Text.Height * ss));
            this.onFinished = onFinished;

            if (attachTo != null)
                evntClbk = attachTo.AddEventCallback(WorldObjectEvent.Destroyed, x => { Stop(); });
        }

        public override void Activate()
        {

        }

       

        public override void Deactivate()
        {

        }

        public override void Dispose()
        {

        }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if(attachTo != null) attachTo.RemoveEventCallback(evntClbk);
            onFinished();
            base.OnDestroy(worldNode);
        }

        

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Expiry is reported once ttl drops below zero; from 0, as Stop sets it, the first
            // Update with ms above zero reports it.
            if(ttl >= 0)
            {
                ttl -= ms;

                return (ttl < 0);
            }
            return false;
        }

        public void Stop()
        {
            // Also ends a bubble with infinite time, since 0 enters the countdown branch in
            // Update.
            ttl = 0;
            
        }
    }
}
