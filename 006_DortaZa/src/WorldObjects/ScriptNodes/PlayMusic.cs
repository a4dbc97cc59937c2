/*
 * Script node that starts a music resource chosen by name, with a loop flag, when executed. The
 * resource is looked up once in Initialize and played without keeping the instance. Through
 * IPlayableScriptNode, Play and Stop look the resource up again and keep the started instance so
 * it can be stopped later. The producer builds nodes either with defaults or from saved
 * parameters.
 */
using System;
using System.Drawing;

using OpenTK;

using DortaZa.Audio;

namespace DortaZa.WorldObjects.ScriptNodes
{
	public class PlayMusic : BaseScriptNode, IPlayableScriptNode
	{
		private ResourceBank res;
		private Music snd;
		private MusicInstance playing;

		public PlayMusic(Sprite icon, Color color, ResourceBank res, string sound, bool loop):
			base(icon, color, true)
		{
			this.res = res;
			Parameters = new IScriptNodeParameter[]
				{
					new MultiChoiceScriptNodeParameter("Music", sound, res.GetAllResourceNames<Music>(), false),
					new BooleanScriptNodeParameter("Loop", loop),
				};
        }

		public override void Initialize(WorldNode world)
		{
			// The name is resolved here, so OnExecute does nothing if Initialize was not called or
			// the name matches no Music resource.
			snd = res.GetResource<Music>((string)Parameters[0].Value);
		}

		public override bool SyncExecution
		{
			get { return true; }
		}

		public override void OnExecute()
		{
			if (snd == null) return;
			// The returned instance is dropped, so this path cannot be stopped through Stop.
			snd.Play((bool)Parameters[1].Value);
		}

		public override void OnClientExecute()
		{
			OnExecute();
		}

		public override SValue SerializeParameters()
		{
			SObject param = new SObject();
			param.Set("sound", (string)Parameters[0].Value);
			param.Set("loop", (bool)Parameters[1].Value);
			return param;
		}

		public void Play(WorldNode node, bool looping)
		{
			Music snd = res.GetResource<Music>((string)Parameters[0].Value);
			if (snd != null)
			{
				playing = snd.Play(true);
			}
		}

		public void Stop(WorldNode node)
		{
			if (playing != null)
			{
				playing.Stop();
			}
			// Cleared in every case, so repeated calls are harmless.
			playing = null;
		}
    }

	public class PlayMusicProducer : BaseScriptProducer
	{
		private ResourceBank res;

		public override string Name
		{
			get { return "PlayMusic"; }
		}

		public PlayMusicProducer(Sprite sprite, Color color, ResourceBank res)
			: base(sprite, color)
		{
			this.res = res;
		}

		public override WorldObject DoProduce()
		{
			return new PlayMusic(icon, color, res, "", true);
		}

		/// <summary>
		/// A bare string is taken as the music name with looping on; otherwise the object must
		/// carry both "sound" and "loop".
		/// </summary>
		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			string snd;
			bool loop = true;
			if (param.Type == SValueType.String)
			{
				snd = param.GetString();
			}
			else
			{
				snd = param.GetObject().Get("sound").GetString();
				loop = param.GetObject().Get("loop").GetBoolean();
			}

			return new PlayMusic(icon, color, res, snd, loop);
		}
	}
}
