/*
 * Produces a camera offset that glides between random points within half the x and y amounts
 * either way, adding into the caller's shake vector until time runs out or Stop is called.
 */
using System;
using System.Linq;
using OpenTK;

namespace DortaZa
{
	public class CameraShake
	{
		private int ttl;
		private float xamnt;
		private float yamnt;
		private int speed;

		private Vector2 a;
		private Vector2 b;
		private int toTarget;
		private int toTargetMax;

		public CameraShake(int time, float xamnt, float yamnt, int speed)
		{
			this.ttl = time;
			this.xamnt = xamnt;
			this.yamnt = yamnt;
			this.speed = speed;
		}

		public bool Update(int ms, ref Vector2 shake)
		{
			ttl -= ms;
			toTarget -= ms;

			if (toTarget <= 0)
			{
				a = b;
				b.X = ((float)EnemyHiveMind.Random.NextDouble() - 0.5f) * xamnt;
				b.Y = ((float)EnemyHiveMind.Random.NextDouble() - 0.5f) * yamnt;
				// Travel time is distance times speed, at least 1 so the Lerp ratio below never
				// divides by zero.
				toTarget = Math.Max(1, (int)((a - b).Length * speed));
				toTargetMax = toTarget;
			}

			shake += Vector2.Lerp(b, a, (toTarget) / (float)toTargetMax);

			return ttl > 0;
		}

		public void Stop()
		{
			ttl = 0;
		}
	}
}
