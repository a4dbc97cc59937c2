/*
 * Registry of script node kinds, keyed by producer name and filled once in the constructor. Each
 * producer gets an icon cut from one shared texture atlas and a category colour. Some producers
 * also receive the resource bank, and SpawnObjectProducer receives the collection itself. GetType
 * finds one producer by name, and GetTypes enumerates them all.
 */
using System;
using System.Collections.Generic;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.Drawing;


namespace DortaZa.WorldObjects.ScriptNodes {
	public class ScriptNodeTypeCollection {
		Dictionary<string, BaseScriptProducer> types;
		Texture2D icons;

		public ScriptNodeTypeCollection(Texture2D icons, ResourceBank res) {
			types = new Dictionary<string, BaseScriptProducer>();
			this.icons = icons;

			// Category tints handed to the producers. Which tint a producer gets is set per call,
			// not by the section comment above it.
			Color globalEventColor = Color.Chocolate;
			Color logicColor = Color.LightSteelBlue;
			Color togglesColor = Color.PaleGoldenrod;
			Color structureColor = Color.DarkSeaGreen;
			Color criticalColor = Color.Red;
			Color mediaColor = Color.MediumOrchid;

			// Triggers
			AddType(new GlobalEventTriggerProducer(GetScriptNodeIcon(12, 1), globalEventColor));
			AddType(new ObjectEventTriggerProducer(GetScriptNodeIcon(1, 2), globalEventColor));
			AddType(new AreaTriggerProducer(GetScriptNodeIcon(12, 5), globalEventColor));
			AddType(new TimerTriggerProducer(GetScriptNodeIcon(3, 0), globalEventColor));

			// Logic
			AddType(new ScriptLinkProducer(GetScriptNodeIcon(13, 4), logicColor));
			AddType(new CounterProducer(GetScriptNodeIcon(10, 6), logicColor));
			AddType(new IncrementCounterProducer(GetScriptNodeIcon(0, 7), logicColor));
			AddType(new ToggleElementProducer(GetScriptNodeIcon(11, 11), togglesColor));
			AddType(new TogglePhysicsProducer(GetScriptNodeIcon(8, 0), togglesColor));
			AddType(new HideObjectProducer(GetScriptNodeIcon(7, 9), togglesColor));

			// Structure
			AddType(new PathNodeProducer(GetScriptNodeIcon(7, 2), structureColor));
			AddType(new RectangleShapeProducer(GetScriptNodeIcon(12, 3), structureColor));
			AddType(new CircleShapeProducer(GetScriptNodeIcon(13, 7), structureColor));

			// Critical gameplay actions
			AddType(new DangerAreaProducer(GetScriptNodeIcon(0, 3), criticalColor, res));
			// Receives this collection while it is still being filled, so at this moment only the
			// producers added above it are registered.
			AddType(new SpawnObjectProducer(GetScriptNodeIcon(13, 0), togglesColor, res, this));
			AddType(new DestroyObjectProducer(GetScriptNodeIcon(8, 3), criticalColor));
			AddType(new ChangeDoodadStateProducer(GetScriptNodeIcon(9, 11), togglesColor));

			// Sound and media
			AddType(new PlaySoundProducer(GetScriptNodeIcon(0, 4), togglesColor, res));
			AddType(new StopSoundProducer(GetScriptNodeIcon(2, 4), togglesColor));
			AddType(new PlayMusicProducer(GetScriptNodeIcon(0, 4), mediaColor, res));
			AddType(new PlayEffectProducer(GetScriptNodeIcon(11, 1), mediaColor, res));

			// Gambling
			AddType(new RandomProducer(GetScriptNodeIcon(7, 9), criticalColor));

			// Variables
			AddType(new SetGlobalFlagProducer(GetScriptNodeIcon(4, 1), structureColor));
			AddType(new CheckGlobalFlagProducer(GetScriptNodeIcon(4, 1), logicColor));
			AddType(new VariableProducer(GetScriptNodeIcon(0, 12), structureColor));
			AddType(new ChangeVariableProducer(GetScriptNodeIcon(1, 12), logicColor));
			AddType(new CheckVariableProducer(GetScriptNodeIcon(2, 12), logicColor));

			// Visual effects
			AddType(new AddParallaxLayerProducer(GetScriptNodeIcon(2, 9), mediaColor, res));
			AddType(new RemoveParallaxLayerProducer(GetScriptNodeIcon(2, 9), criticalColor));
			AddType(new CameraShakeProducer(GetScriptNodeIcon(3, 12), mediaColor));

		}


		protected void AddType(BaseScriptProducer type) {
			// Dictionary.Add throws ArgumentException when two producers share a Name, so a
			// duplicate aborts the constructor.
			types.Add(type.Name, type);
		}

		protected Sprite GetScriptNodeIcon(int x, int y) {
			// The atlas is a grid of 43-pixel cells, and (x, y) selects column x and row y. For
			// example, (12, 5) cuts a 43-by-43 rectangle whose corner is at pixel (516, 215). Each
			// icon is a one-frame sprite over the shared texture, so several producers can reuse
			// the same cell.
			return new Sprite(icons, new SpriteFrames(new[] { new Tuple<int, System.Drawing.Point, System.Drawing.Rectangle>(100, new System.Drawing.Point(21, 21), new System.Drawing.Rectangle(x * 43, y * 43, 43, 43)) }), 1f / 32, false, null);
		}


		public BaseScriptProducer GetType(string name) {
			// An unregistered name throws KeyNotFoundException rather than returning null.
			return types[name];
		}

		public Dictionary<string, BaseScriptProducer>.ValueCollection GetTypes() {
			// Returns a live view of the dictionary's values, not a copy; its order is not
			// guaranteed.
			return types.Values;
		}
	}
}
