/*
 * Script node that shows a language-keyed text for a set time, either as a HUD announcement or as
 * pickup text floating above each player. The type is stored as one of four names in a choice
 * parameter and converted back to its index on execution and serialization.
 */
using System;
using DortaZa.WorldObjects.ScriptNodes;
using ARPGGame.Menus;

namespace ARPGGame.ScriptNodes
{
	public class AnnounceText : BaseScriptNode
	{
        /// <summary>
        /// Order matters: positions 0–3 are the type indices used by the constructor, OnExecute and
        /// serialization.
        /// </summary>
        static string[] txtTypes = { "Title", "Subtitle", "Text", "Pickup" };

		/// <summary>
		/// The type argument is an index into txtTypes, so it must be 0–3. Time is a parameter
		/// limited to 500–60000.
		/// </summary>
		public AnnounceText(DortaZa.Sprite icon, DortaZa.Color color, string text, int time, int type)
			: base(icon, color, true)
		{
			Parameters = new IScriptNodeParameter[]
			{
				new StringScriptNodeParameter("Text", text),
				new IntegerScriptNodeParameter("Time", time, 500, 60000),
				new MultiChoiceScriptNodeParameter("Type", txtTypes[type], txtTypes),
			};
		}
		public override bool SyncExecution
		{
			get { return true; }
		}

		public override void OnExecute()
		{
			string txt = LanguageManager.Get((string)Parameters[0].Value);
			int time = (int)Parameters[1].Value;
			// Converts the chosen name back to its index. Index 3 (Pickup) takes the per-player
			// path.
			int type = ToggleElement.StateFromString((string)Parameters[2].Value, txtTypes);

			if (type == 3)
			{
				if (GameBase.Instance.Players != null)
				{
					foreach (PlayerInfo pi in GameBase.Instance.Players)
					{
						if (pi.Actor != null)
							WorldDrawer.AddHitText((pi.Actor.Position + new OpenTK.Vector2(0, -0.5f)), LanguageManager.Get(txt), HitTextType.PlayerPickup, time);
					}
				}
			}
			else
			{
				GameHUD h = GameBase.Instance.GetMenu<GameHUD>();
				if(h != null)
					h.SetAnnounceText(txt, time, (AnnounceTextType)type);
			}
		}

		public override void OnClientExecute()
		{
			OnExecute();
		}

        public override DortaZa.SValue SerializeParameters()
        {
            DortaZa.SObject obj = new DortaZa.SObject();

            obj.Set("text", (String)Parameters[0].Value);
            obj.Set("time", (Int32)Parameters[1].Value);
            // The type is serialized as its index rather than its name.
            obj.Set("type", ToggleElement.StateFromString((string)Parameters[2].Value, txtTypes));

            return obj;
        }
	}
}
