/*
 * Tracks a 2D view position and size in world units, from which X and Y are read with the current
 * shake offset added. A behaviour object moves the camera on each Update, followed by per-frame
 * updates of the parallax layers and shakes, each dropped once its own Update returns false. The
 * parallax list is kept sorted by layer number with at most one entry per number. Shakes add into
 * an offset that is rebuilt from zero every frame, so a shake's effect ends as soon as it is
 * removed.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using DortaZa.WorldObjects.ScriptNodes;

namespace DortaZa
{
    public class Camera
    {
        private Vector2 pos;
        private Vector2 shakeOffset;
        public float W;
        public float H;
        public float ScaleFact;

        public float X
        {
            get { return pos.X + shakeOffset.X; }
        }

        public float Y
        {
            get { return pos.Y + shakeOffset.Y; }
        }

        public ICameraBehaviour Behaviour
        {
            get;
            private set;
        }

        /// <summary>
        /// A list of Parallax Layers that are sorted by their layer.
        /// </summary>
        private List<ParallaxLayer> parallaxLayers;
        private List<CameraShake> cameraShakes;

        /// <summary>
        /// Width and height are divided by scaleFact, so W and H are in world units; for example
        /// 800 by 600 at scale 2 gives W 400 and H 300.
        /// </summary>
        public Camera(int width, int height, float scaleFact, ICameraBehaviour behaviour)
        {
            this.ScaleFact = scaleFact;
            this.W = width / ScaleFact;
            this.H = height / ScaleFact;
            pos = Vector2.Zero;
            shakeOffset = Vector2.Zero;
            Behaviour = behaviour;
            parallaxLayers = new List<ParallaxLayer>();
            cameraShakes = new List<CameraShake>();
        }

        public void MoveTopLeftTo(float x, float y)
        {
            pos.X = x;
            pos.Y = y;
        }

        /// <summary>
        /// Positions the top-left corner so the point lands in the centre; with W 400, LookAt(0, 0)
        /// puts pos.X at -200.
        /// </summary>
        public void LookAt(float x, float y)
        {
            pos.X = x - (W / 2f);
            pos.Y = y - (H / 2f);
        }

        public void Move(float dx, float dy)
        {
            pos.X += dx;
            pos.Y += dy;
        }

        public void Reset(ICameraBehaviour behaviour, bool resetPosition = true)
        {
            this.Behaviour = behaviour;
            if (resetPosition)
            {
                this.LookAt(0, 0);
            }
            this.parallaxLayers.Clear();
            this.cameraShakes.Clear();
        }

        public void SetSize(int w, int h)
        {
            this.W = w / ScaleFact;
            this.H = h / ScaleFact;
        }

        private static Comparison<ParallaxLayer> layerComparison = new Comparison<ParallaxLayer>(delegate (ParallaxLayer a, ParallaxLayer b) {
            return a.Layer.CompareTo(b.Layer);
        });
        /// <summary>
        /// Both lists are walked backwards so that RemoveAt does not shift entries that have not
        /// been visited yet.
        /// </summary>
        public void Update(int ms)
        {
            Behaviour.Update(ms, this);
            for (int i = parallaxLayers.Count - 1; i >= 0; i--)
            {
                if (!parallaxLayers[i].Update(ms))
                {
                    parallaxLayers.RemoveAt(i);
                }
            }

            // Update CameraShake
            shakeOffset = Vector2.Zero;
            for (int i = cameraShakes.Count - 1; i >= 0; i--)
            {
                if (!cameraShakes[i].Update(ms, ref shakeOffset))
                {
                    cameraShakes.RemoveAt(i);
                }
            }
        }

        public void AddCameraShake(CameraShake shake)
        {
            this.cameraShakes.Add(shake);
        }

        public void AddParallaxLayer(ParallaxLayer layer)
        {
            // An entry with the same layer number is replaced, and its elapsed time is rescaled by
            // the ratio of old to new scroll speed so the scroll position carries over.
            if (layer == null) { return; }
            //Search based on layer because we want to override it
            for (int i = 0, max = parallaxLayers.Count; i < max; i++)
            {
                if (parallaxLayers[i].Layer == layer.Layer)
                {
                    //Get old PL and use the time to update new layer time if it is different
                    ParallaxLayer old = parallaxLayers[i];
                    // Example: old Time 1000 with Scroll.X 0.5 and new Scroll.X 0.25 gives st
                    // 2000.
                    float st = old.Time * (old.Scroll.X / layer.Scroll.X);
                    float vt = old.Time * (old.Scroll.Y / layer.Scroll.Y);

                    if (float.IsNaN(st))
                    {
                        layer.Time = (int)vt;
                    }
                    else if (float.IsNaN(vt))
                    {
                        layer.Time = (int)st;
                    }
                    else
                    {
                        // The cast applies before the division, so this is integer division; st
                        // 2000 and vt 1000 give 1500.
                        layer.Time = (int)(st + vt) / 2;
                    }
                    parallaxLayers.RemoveAt(i);
                    break;
                }
            }
            parallaxLayers.Add(layer);
            // Sorting after each add keeps layers ordered by number for the range lookups.
            parallaxLayers.Sort(new Comparison<ParallaxLayer>(delegate(ParallaxLayer a, ParallaxLayer b) {
                return a.Layer.CompareTo(b.Layer);
            }));
        }

        public void RemoveParallaxLayer(int layer, int fadeOut)
        {
            for (int i = 0, max = parallaxLayers.Count; i < max; i++)
            {
                if (parallaxLayers[i].Layer == layer)
                {
                    parallaxLayers.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Rounds a point down onto a grid whose cell size is 1/scale; at scale 2, x 1.3 becomes
        /// 1.0.
        /// </summary>
        public static Vector2 Snap(float x, float y, float scale)
        {
            float size = 1f / scale;
            // The % operator keeps the sign of the dividend, so negative values are pushed one
            // cell lower first; x -1.3 becomes -1.8 and then -1.5.
            if (x < 0) { x -= size; } //Add the scaling size
            if (y < 0) { y -= size; } //Add for negative y values
            x = x - (x % size);
            y = y - (y % size);
            return new Vector2(x, y);
        }

        /// <summary>
        /// The range excludes minLayer and includes maxLayer, and the result is null rather than an
        /// empty list when nothing matches.
        /// </summary>
        public List<ParallaxLayer> GetParallaxLayers(int minLayer, int maxLayer)
        {
            List<ParallaxLayer> layers = null;
            foreach (ParallaxLayer layer in parallaxLayers)
            {
                if (layer.Layer > minLayer && layer.Layer <= maxLayer)
                {
                    if (layers == null)
                    {
                        layers = new List<ParallaxLayer>();
                    }
                    layers.Add(layer);
                }
            }
            return layers;
        }

        public ParallaxLayer GetParallaxLayer(int layer)
        {
            foreach (ParallaxLayer l in parallaxLayers)
            {
                if (l.Layer == layer)
                {
                    return l;
                }
            }
            return null;
        }
    }
}
