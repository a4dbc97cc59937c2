/*
 * Registers the game's own script node producers on top of those in the base collection. Each
 * producer gets an icon from GetScriptNodeIcon and a colour. Some producers also get the resource
 * bank passed into the constructor. Several producers share the same icon arguments, such as (13,
 * 12) for the player count, all-players area and respawn nodes, and (6, 9) for both level exit
 * nodes, so those nodes share an icon.
 */
using DortaZa;
using DortaZa.Drawing;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects;
using ARPGGame.Menus;

namespace ARPGGame.ScriptNodes
{
	public class ARPGScriptNodeTypeCollection : ScriptNodeTypeCollection
	{
		public ARPGScriptNodeTypeCollection(Texture2D icons, ResourceBank res)
			: base(icons, res)
		{
			// col is used for the level start and exit nodes. col2 is used only by the projectile
			// shooter.
			Color col = Color.DarkKhaki;
			Color col2 = Color.Red;
            AddType(new LevelStartProducer(GetScriptNodeIcon(3, 1), col));
            AddType(new LevelExitProducer(GetScriptNodeIcon(6, 9), col));
			AddType(new LevelExitAreaProducer(GetScriptNodeIcon(6, 9), col));
			// Only producers whose nodes need game resources, such as projectiles, effects, speech
			// bubbles, AI behaviours and gibs, take the resource bank.
			AddType(new ProjectileShooterProducer(GetScriptNodeIcon(13, 6), col2, res));
			AddType(new ProjectileSpewerProducer(GetScriptNodeIcon(13, 6), Color.OrangeRed, res));
			AddType(new AnnounceTextProducer(GetScriptNodeIcon(6, 10), Color.PaleGoldenrod));
			AddType(new ShopAreaProducer(GetScriptNodeIcon(12, 10), Color.PaleGoldenrod));
			AddType(new PlayAttachedEffectProducer(GetScriptNodeIcon(11, 1), Color.MediumOrchid, res));
			AddType(new ChangeDoodadLayerProducer(GetScriptNodeIcon(0, 11), Color.PaleGoldenrod));
			AddType(new DifficultyFilterProducer(GetScriptNodeIcon(2, 9), Color.LightSteelBlue));
			AddType(new PlayerCountProducer(GetScriptNodeIcon(13, 12), Color.LightSteelBlue));
			AddType(new AllPlayersAreaTriggerProducer(GetScriptNodeIcon(13, 12), Color.Chocolate));
			AddType(new MoveAIProducer(GetScriptNodeIcon(1, 6), Color.PaleGoldenrod, res));
			AddType(new ChangeMoneyProducer(GetScriptNodeIcon(7, 4), Color.PaleGoldenrod));
			AddType(new ChangeUpgradesProducer(GetScriptNodeIcon(6, 1), Color.PaleGoldenrod));
			AddType(new RespawnPlayersProducer(GetScriptNodeIcon(13, 12), Color.PaleGoldenrod));
			AddType(new GameEndProducer(GetScriptNodeIcon(2, 10), Color.DarkKhaki));
            AddType(new ToggleImmortalityProducer(GetScriptNodeIcon(2, 2), Color.DarkGray));
			AddType(new ShowSpeechBubbleProducer(GetScriptNodeIcon(8, 11), Color.DarkGray, res));
            AddType(new HideSpeechBubbleProducer(GetScriptNodeIcon(8, 11), Color.OrangeRed));
			AddType(new CheckpointProducer(GetScriptNodeIcon(0, 8), Color.MediumOrchid));
            AddType(new PlayGibsProducer(GetScriptNodeIcon(13, 2), Color.MediumOrchid, res));
            // Inspect is registered with white, a colour no other node here uses.
            AddType(new InspectProducer(GetScriptNodeIcon(1, 2), Color.White));
		}
	}
}
