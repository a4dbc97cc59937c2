/*
 * Script node that plays a sound resource, either flat or positioned at the node with a given
 * range, and can loop it. Each execution stops the instance it started before and starts a new
 * one, so one node plays at most one instance this way. Play and Stop from IPlayableScriptNode
 * always play flat and track their own instance apart from the execution path. The producer fills
 * in defaults for parameters missing from saved data.
 */
using System;
using System.Drawing;

using OpenTK;

using DortaZa.Audio;

namespace DortaZa.WorldObjects.ScriptNodes
{
	public class PlaySound : BaseScriptNode, IPlayableScriptNode
	{
		private ResourceBank res;
		private Sound snd;
		/// <summary>
		/// Instance started by OnExecute; kept apart from playing, which belongs to the Play/Stop
		/// pair.
		/// </summary>
		private SoundInstance sndInstance;
		private SoundInstance playing;

		public PlaySound(Sprite icon, Color color, ResourceBank res, string sound, bool loop, bool play3d, float range3d) :
			base(icon, color, true)
		{
			this.res = res;
			Parameters = new IScriptNodeParameter[]
				{
					new MultiChoiceScriptNodeParameter("Sound", sound, res.GetAllResourceNames<Sound>(), false),
					new BooleanScriptNodeParameter("Loop", loop),
					new BooleanScriptNodeParameter("Play as 3D", play3d),
					new FloatScriptNodeParameter("3D Range", range3d, 0.0f, 100.0f),
				};
        }

		public override void Initialize(WorldNode world)
		{
			snd = res.GetResource<Sound>((string)Parameters[0].Value);
		}

		public override bool SyncExecution
		{
			get { return true; }
		}

		public override void OnExecute()
		{
			if (snd == null) return;
			// Stopping first keeps a looping sound from piling up a new copy on each execution.
			Stop();
			if ((bool)Parameters[2].Value)
			{
				// The node's own position is the source point, and the range comes from the "3D
				// Range" parameter, bounded 0 to 100.
				sndInstance = snd.Play3D(Position, (bool)Parameters[1].Value, (float)Parameters[3].Value);
			}
			else
			{
				sndInstance = snd.Play2D((bool)Parameters[1].Value);
			}
		}

		public override void OnClientExecute()
		{
			OnExecute();
		}

		public void Stop()
		{
			if (sndInstance != null)
			{
				sndInstance.Stop();
				sndInstance = null;
			}
		}

		public override SValue SerializeParameters()
		{
			SObject param = new SObject();
			param.Set("sound", (string)Parameters[0].Value);
			param.Set("loop", (bool)Parameters[1].Value);
			param.Set("play3d", (bool)Parameters[2].Value);
			param.Set("range3d", (float)Parameters[3].Value);
			return param;
		}

		/// <summary>
		/// Always flat playback, whatever the node's 3D setting; looping comes from the caller, not
		/// the Loop parameter.
		/// </summary>
		public void Play(WorldNode node, bool looping)
		{
			Sound snd = res.GetResource<Sound>((string)Parameters[0].Value);
			if (snd != null)
			{
				playing = snd.Play2D(looping);
			}
		}

		public void Stop(WorldNode node)
		{
			if (playing != null)
			{
				playing.Stop();
			}
			playing = null;
		}
    }

	public class PlaySoundProducer : BaseScriptProducer
	{
		private ResourceBank res;

		public override string Name
		{
			get { return "PlaySound"; }
		}

		public PlaySoundProducer(Sprite sprite, Color color, ResourceBank res)
			: base(sprite, color)
		{
			this.res = res;
		}

		public override WorldObject DoProduce()
		{
			// Editor default: no sound, no loop, flat, range 5.
			return new PlaySound(icon, color, res, "", false, false, 5.0f);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			// The parameters must be an object; missing loop and play3d mean false, and a missing
			// range3d becomes 7.
			SObject prm = param.GetObject();
			bool loop = !prm.Get("loop").IsNull() && prm.Get("loop").GetBoolean();
			bool play3d = !prm.Get("play3d").IsNull() && prm.Get("play3d").GetBoolean();
			float range = prm.Get("range3d").IsNull() ? 7.0f : prm.Get("range3d").GetFloat();

			return new PlaySound(icon, color, res, prm.Get("sound").GetString(), loop, play3d, range);
		}
	}
}
