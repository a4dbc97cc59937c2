/*
 * Loads game resources from XML files into two lists, one for base data and one for mod data, and
 * answers lookups by preferring the mod entry over the base one. The currResources field points at
 * the list being filled, and every helper here that registers a texture, sprite, sound or music
 * entry writes into it. LoadModResources points it back at the base list once parsing ends. Files
 * are routed by their XML root name, either to the sprite and sound bank parsers here or to the
 * first registered loader claiming that root. After each load, every initializable resource in the
 * loaded list is initialized against this bank.
 */
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DortaZa.Audio;
using DortaZa.ResourceLoading;
using OpenTK;

namespace DortaZa
{
   public class ResourceBank
   {
      public ResourceContext Context { get; private set; }
      private IWorldObjectBehaviorFactory objBehaviorFactory;
      private ResourceList baseResources;
      private ResourceList modResources;
      /// <summary>
      /// The list that registrations go to during a load. It is unset until LoadBaseResources runs,
      /// so LoadTexture and the loaders that call it need that call first.
      /// </summary>
      private ResourceList currResources;
      /// <summary>
      /// Cleared at the start of each load, so GetAllErrors reports only messages logged since the
      /// latest load began, including those from later lazy loads.
      /// </summary>
      internal ErrorLogger loadErrors;
		private List<ResourceLoader> loaders;

		internal ResourceList GetCurrentResourceList()
		{
			return currResources;
		}
		internal IWorldObjectBehaviorFactory GetObjectBehaviorFactory()
		{
			return objBehaviorFactory;
		}

      public ResourceBank(IWorldObjectBehaviorFactory objBehaviorFactory, ResourceContext context)
      {
			Context = context;
         loadErrors = new ErrorLogger();
         this.objBehaviorFactory = objBehaviorFactory;
         baseResources = new ResourceList();
         modResources = new ResourceList();
			loaders = new List<ResourceLoader>();
			loaders.Add(new DoodadLoader(this));
			loaders.Add(new TilesetLoader(this));
			loaders.Add(new ActorLoader(this));
			loaders.Add(new ItemLoader(this));
			loaders.Add(new ProjectileLoader(this));
			loaders.Add(new FontLoader(this));
			loaders.Add(new BuffLoader(this));
			loaders.Add(new PrefabLoader(this));
      }

		/// <summary>
		/// Appended loaders come after the built-in ones, and LoadXML uses the first loader whose
		/// XMLRootName matches. A custom loader with the same root name as a built-in one is
		/// therefore never reached.
		/// </summary>
		public void AddCustomResourceLoader(ResourceLoader loader)
		{
			loaders.Add(loader);
		}

		/// <summary>
		/// Rebuilds the base list from scratch: it clears errors and old entries, makes the base
		/// list current, parses every listed XML file, then initializes what was loaded.
		/// </summary>
		public void LoadBaseResources()
      {
         loadErrors.Clear();

         baseResources.Clear();
         currResources = baseResources;
         var resourceList = Context.LoadBaseResources();
         // The extension test is case-sensitive, so a file named "Items.XML" is skipped.
         foreach (var file in resourceList)
            if (file.Substring(file.Length - 3) == "xml")
               LoadXML(file);

         // Initialization runs only after every file is parsed, so each InitializeResource call
         // sees the complete base list.
         var dict = new Dictionary<string, IInitializableResource>();
         baseResources.GetAllResources(dict);
         foreach (var kvp in dict)
            kvp.Value.InitializeResource(this);
      }
      /// <summary>
      /// Mirrors LoadBaseResources for the mod list, but leaves the base list current afterwards.
      /// </summary>
      public void LoadModResources()
      {
			loadErrors.Clear();

			modResources.Clear();
         currResources = modResources;
         var resourceList = Context.LoadModResources();
			// A null list leaves the mod list empty, so lookups fall through to base entries.
			if (resourceList != null)
			{
					foreach (var file in resourceList)
						if (file.Substring(file.Length - 3) == "xml")
							LoadXML(file);
			}
			// Restoring the base list before initialization means any texture or bank loaded
			// lazily by a mod resource's InitializeResource is registered in, and looked up from,
			// the base list.
			currResources = baseResources;

         var dict = new Dictionary<string, IInitializableResource>();
         modResources.GetAllResources(dict);
         foreach (var kvp in dict)
            kvp.Value.InitializeResource(this);
      }

      public string[] GetAllErrors() { return loadErrors.GetAllErrors(); }

      /// <summary>
      /// Collects base entries first and mod entries second into one dictionary keyed by name.
      /// </summary>
      public IEnumerable<T> GetAllResources<T>() where T : class
      {
         var resources = new Dictionary<string, T>();
         baseResources.GetAllResources(resources);
         modResources.GetAllResources(resources);
         return resources.Values;
      }
      /// <summary>
      /// The set merges names present in both lists, so each name appears once.
      /// </summary>
      public string[] GetAllResourceNames<T>() where T : class
      {
         var resources = new HashSet<string>();
         baseResources.GetAllResourceNames<T>(resources);
         modResources.GetAllResourceNames<T>(resources);
         return resources.ToArray();
      }
      /// <summary>
      /// A name found in the mod list stops the search even if its entry is not a T. The as-cast
      /// then yields null rather than falling back to a matching base entry.
      /// </summary>
      public T GetResource<T>(string name) where T : class
      {
         object res;
         if (!modResources.TryGetValue(name, out res))
            baseResources.TryGetValue(name, out res);

         if (res == null)
            return null;

         return res as T;
      }
      public T GetResource<T>(uint id) where T : class
      {
         object res;
	      if (!modResources.TryGetValue(id, out res))
		      baseResources.TryGetValue(id, out res);

         if (res == null)
            return null;

         return res as T;
      }

		/// <summary>
		/// Parses one file and dispatches on its root element name. Errors logged while it runs are
		/// tagged with the file name through SetContext.
		/// </summary>
		private void LoadXML(string name)
      {
         loadErrors.SetContext(name);
         var xmlFile = Context.LoadXML(name, loadErrors);
			if (xmlFile == null)
				return;
         switch (xmlFile.Root.Name.LocalName)
         {
            case "spritebank":
               LoadSpritebank(xmlFile.Root, name);
               break;
            case "soundbank":
               LoadSoundbank(xmlFile.Root, name);
               break;
				// A root name no loader claims is skipped without logging an error.
				default:
					foreach (var loader in loaders)
					{
						if (loader.XMLRootName == xmlFile.Root.Name.LocalName)
						{
							loader.LoadResource(xmlFile.Root, name);
							break;
						}
					}
            break;
         }
      }
      /// <summary>
      /// Searches the mod list only when the name is mod data and a mod load is running. Otherwise
      /// it searches only the base list, so it never returns a mod entry outside a mod load.
      /// </summary>
      internal object GetAlreadyLoaded(string name)
      {
         if (Context.IsModData(name) && currResources == modResources)
         {
            object ret;
            if (modResources.TryGetValue(name, out ret))
               return ret;
         }
         else
         {
            object ret;
            if (baseResources.TryGetValue(name, out ret))
               return ret;
         }
         return null;
      }
      /// <summary>
      /// Names take the form "bank:sprite". For "sprites.xml:hero" it parses all of sprites.xml,
      /// registering every sprite in it, then returns the entry "sprites.xml:hero", or null if the
      /// bank had none by that name.
      /// </summary>
      public Sprite LoadSpriteFromSpritebank(string name)
      {
         Sprite spr = GetAlreadyLoaded(name) as Sprite;
         if (spr != null)
            return spr;

         var split = name.Split(':');
         var xmlFile = Context.LoadXML(split[0], loadErrors);
			if (xmlFile == null)
				return null;
         LoadSpritebank(xmlFile.Root, split[0]);
         return GetResource<Sprite>(name);
      }
      /// <summary>
      /// Same scheme as LoadSpriteFromSpritebank, but for sounds.
      /// </summary>
      internal Sound LoadSoundFromSoundbank(string name)
      {
         Sound snd = GetAlreadyLoaded(name) as Sound;
         if (snd != null)
            return snd;

         var split = name.Split(':');
         var xmlFile = Context.LoadXML(split[0], loadErrors);
			if (xmlFile == null)
				return null;
         LoadSoundbank(xmlFile.Root, split[0]);
         return GetResource<Sound>(name);
      }
      /// <summary>
      /// Returns a cached texture when possible, otherwise loads it through the context and
      /// registers it under its path in the current list.
      /// </summary>
      public Texture2D LoadTexture(string name)
      {
         Texture2D tex = GetAlreadyLoaded(name) as Texture2D;
         if (tex != null)
            return tex;

         // Reached when the current list holds something under this name that GetAlreadyLoaded did
         // not return as a texture. This can be an entry of another type, which the cast turns
         // into null, or a texture in a list it did not search.
         object other;
         if (currResources.TryGetValue(name, out other))
         {
            loadErrors.Add("Already loaded texture");
            return other as Texture2D;
         }

         // Passes 1 while the base list is current and 2 otherwise. The result is registered even
         // when it is null.
         tex = Context.LoadTexture(currResources == baseResources ? 1 : 2, name, loadErrors);
         currResources.Add(name, tex);

         return tex;
      }
      /// <summary>
      /// Builds a sprite from a sprite or glow element and reports its name attribute through name.
      /// It returns null, with an error logged, when the texture or frames are missing.
      /// </summary>
      internal Sprite LoadSprite(string file, XElement sprite, out string name)
      {
         XAttribute nameAtt = sprite.Attribute("name");
         name = nameAtt != null ? nameAtt.Value : null;
         // The scale attribute is an integer divisor, so scale="4" gives 0.25 and an absent
         // attribute gives 0.125.
         float scale = (1.0f / 8.0f);
         XAttribute scaleAtt = sprite.Attribute("scale");
         if (scaleAtt != null)
            scale = 1.0f / int.Parse(scaleAtt.Value, CultureInfo.InvariantCulture);
         XAttribute randomStart = sprite.Attribute("random-start");
         // Only the exact lowercase value "true" enables a random start.
         bool randStart = randomStart != null ? randomStart.Value == "true" : false;
         XElement textureEle = sprite.Element("texture");
         var frames = new List<Tuple<int, Point, Rectangle>>();
         if (textureEle == null)
         {
            loadErrors.Add("No texture specified in sprite");
            return null;
         }
         // The texture is loaded and registered before the frames are checked, so it stays
         // registered even if the sprite is rejected later.
         var texture = LoadTexture(textureEle.Value);
         if (texture == null)
         {
            loadErrors.Add("Couldn't load texture specified in sprite");
            return null;
         }
         Point origin = new Point(0, 0);
         XElement originNode = sprite.Element("origin");
         if (originNode != null)
         {
            string[] orig = originNode.Value.Split(' ');
            origin = new Point(int.Parse(orig[0], CultureInfo.InvariantCulture),
                               int.Parse(orig[1], CultureInfo.InvariantCulture));
         }
         foreach (var node in sprite.Elements())
            if (node.Name == "frame")
            {
               XAttribute timeAtt = node.Attribute("time");
               // Frame time defaults to 100 when the attribute is absent. The frame text is "x y
               // width height".
               int time = timeAtt != null ? int.Parse(timeAtt.Value, CultureInfo.InvariantCulture) : 100;
               string[] rect = node.Value.Split(' ');
               Rectangle r = new Rectangle(int.Parse(rect[0], CultureInfo.InvariantCulture), int.Parse(rect[1], CultureInfo.InvariantCulture), int.Parse(rect[2], CultureInfo.InvariantCulture), int.Parse(rect[3], CultureInfo.InvariantCulture));
               // Without an origin element, each frame is centred on its own rectangle: "0 0 32
               // 16" gives (16, 8). With one, every frame shares that origin.
               if (originNode == null)
                  origin = new Point(r.Width / 2, r.Height / 2);
               // An empty frame is logged but still kept.
               if (r.Width <= 0 || r.Height <= 0)
                  loadErrors.Add("Frames in sprites need to be at least 1x1");
               frames.Add(Tuple.Create(time, origin, r));
            }

         if (frames.Count <= 0)
         {
            loadErrors.Add("No frames specified in sprite");
            return null;
         }

         XElement glowNode = sprite.Element("glow");
         Sprite glow = null;
         string glowName;
         // The glow is parsed recursively with no file name, so it is never registered on its own.
         // If it fails, the glow is null and the parent sprite is still built.
         if (glowNode != null)
            glow = LoadSprite(null, glowNode, out glowName);
         var ret = new Sprite(texture, new SpriteFrames(frames.ToArray()), scale, randStart, glow);

         // The key is "bank:name", or "bank:" when the sprite has no name. An existing key is not
         // replaced, so the first sprite with a given name wins.
         if (file != null)
         {
            string spriteName = file + ":" + (name ?? "");
            if (!currResources.Contains(spriteName))
               currResources.Add(spriteName, ret);
         }

         return ret;
      }
      /// <summary>
      /// The origin and both ranges are multiplied by scale. The add and mul elements must each
      /// hold range, color1, color2 and color3; the texture element is optional.
      /// </summary>
      internal Light LoadLight(XElement light, float scale)
      {
         Vector2 origin = new Vector2(0, 0);
         XElement orig = light.Element("origin");
         if (orig != null)
         {
            string[] pos = orig.Value.Split(' ');
            origin = new Vector2(int.Parse(pos[0], CultureInfo.InvariantCulture) * scale,
                                 int.Parse(pos[1], CultureInfo.InvariantCulture) * scale);
         }

         XElement mul = light.Element("mul");
         XElement add = light.Element("add");

         float addRange = scale * float.Parse(add.Element("range").Value, CultureInfo.InvariantCulture);
         Color addColor1 = ParseColor(add.Element("color1").Value);
         Color addColor2 = ParseColor(add.Element("color2").Value);
         Color addColor3 = ParseColor(add.Element("color3").Value);

         float mulRange = scale * float.Parse(mul.Element("range").Value, CultureInfo.InvariantCulture);
         Color mulColor1 = ParseColor(mul.Element("color1").Value);
         Color mulColor2 = ParseColor(mul.Element("color2").Value);
         Color mulColor3 = ParseColor(mul.Element("color3").Value);

         Light newLight = new Light(origin, mulRange, mulColor1, mulColor2, mulColor3, addRange, addColor1, addColor2, addColor3);
         XElement tex = light.Element("texture");
         if (tex != null)
            newLight.Texture = LoadTexture(tex.Value);
         return newLight;
      }
      /// <summary>
      /// Parses space-separated integers: "255 128 0" gives alpha 255, while "255 128 0 64" gives
      /// alpha 64. Values past the fourth are ignored.
      /// </summary>
      public static Color ParseColor(string color)
      {
         string[] cols = color.Split(' ');
         int r = int.Parse(cols[0], CultureInfo.InvariantCulture);
         int g = int.Parse(cols[1], CultureInfo.InvariantCulture);
         int b = int.Parse(cols[2], CultureInfo.InvariantCulture);
         int a = 255;
         if (cols.Length >= 4)
            a = int.Parse(cols[3], CultureInfo.InvariantCulture);
         return new Color(r, g, b, a);
      }
      /// <summary>
      /// Point coordinates are integers multiplied by scale. Shadow length defaults to 1, and the
      /// shadow and collision flags are on only for the exact value "true".
      /// </summary>
      internal Vector2[] LoadPolygon(XElement node, float scale, out bool shadow, out float shadowLen, out bool collision)
      {
         XAttribute shadowAtt = node.Attribute("shadow");
         shadow = shadowAtt != null ? shadowAtt.Value == "true" : false;
         XAttribute shadowLenAtt = node.Attribute("shadow-length");
         shadowLen = shadowLenAtt != null ? float.Parse(shadowLenAtt.Value, CultureInfo.InvariantCulture) : 1.0f;
         XAttribute collisionAtt = node.Attribute("collision");
         collision = collisionAtt != null ? collisionAtt.Value == "true" : false;
         var polygon = new List<Vector2>();
         foreach (var point in node.Elements())
            if (point.Name == "point")
            {
               string[] pos = point.Value.Split(' ');
               polygon.Add(new Vector2(int.Parse(pos[0], CultureInfo.InvariantCulture) * scale,
                                       int.Parse(pos[1], CultureInfo.InvariantCulture) * scale));
            }
         // Fewer than three points cannot form a polygon, so the error is logged and null is
         // returned.
         if (polygon.Count < 3)
         {
            loadErrors.Add("Less than three points specified in polygon");
            return null;
         }
         return polygon.ToArray();
      }
      /// <summary>
      /// Returns null when there is no collision element. aoOrigin is the lowest Y reached by any
      /// shape, starting from 0, so it is never positive.
      /// </summary>
      internal CollisionModel GetCollision(XElement root, float scale, out float aoOrigin)
      {
         aoOrigin = 0;
         var collNode = root.Element("collision");
         if (collNode != null)
         {
            XAttribute collStaticAtt = collNode.Attribute("static");
            // Static and collision-response default to true, and shoot-through defaults to false.
            // The comparisons ignore case.
            bool collStatic = collStaticAtt == null || collStaticAtt.Value.ToLower() == "true";
            XAttribute collShootThAtt = collNode.Attribute("shoot-through");
            bool collShootTh = collShootThAtt != null && collShootThAtt.Value.ToLower() == "true";
            XAttribute collCollResAtt = collNode.Attribute("collision-response");
            bool collCollRes = collCollResAtt == null || collCollResAtt.Value.ToLower() == "true";
            var coll = new CollisionModel(collCollRes, collStatic, collShootTh);
            foreach (var node in collNode.Elements())
            {
               if (node.Name == "polygon")
               {
                  bool shadow; float shadowLen; bool collision;
                  var points = LoadPolygon(node, scale, out shadow, out shadowLen, out collision);
                  // Any exception from AddPolygon is logged, and parsing moves on to the next
                  // shape.
                  try
                  {
                     coll.AddPolygon(points);
                  }
                  catch (Exception ex)
                  {
                     loadErrors.Add(ex.Message);
                  }
                  // Polygon points with Y values -3 and 2 lower aoOrigin to -3.
                  if (points != null)
                     foreach (var p in points)
                        if (p.Y < aoOrigin)
                           aoOrigin = p.Y;
               }
               else if (node.Name == "circle")
               {
                  // A circle needs both an offset and a radius attribute.
                  XAttribute offset = node.Attribute("offset");
                  XAttribute radius = node.Attribute("radius");
                  var offs = offset.Value.Split(' ');
                  var off = new Vector2(int.Parse(offs[0], CultureInfo.InvariantCulture) * scale, int.Parse(offs[1], CultureInfo.InvariantCulture) * scale);
                  var rad = float.Parse(radius.Value, CultureInfo.InvariantCulture) * scale;
                  coll.AddCircle(off, rad);
                  // A circle contributes off.Y + rad. At scale 0.125, offset "0 -16" and radius
                  // "8" give -2 + 1 = -1.
                  if (off.Y + rad < aoOrigin)
                     aoOrigin = off.Y + rad;
               }
            }
            return coll;
         }
         else
            return null;
      }

		/// <summary>
		/// Reads the behavior name from the root attribute and the behavior element's children. A
		/// child without a name attribute becomes the init object, and the last one wins. Named
		/// children go into data, where a repeated name makes Dictionary.Add throw.
		/// </summary>
		internal WorldObjects.WorldObjectProducers.BehaviorData LoadBehavior(XElement root)
		{
			var behavior = root.Attribute("behavior");
			var first = root.Element("behavior");
			SObject init = null;
			var data = new Dictionary<string, SObject>();
			if (first != null)
			{
				foreach (var e in first.Elements())
				{
					var name = e.Attribute("name");
					if (name == null)
						init = SValue.FromXMLString(e.ToString()).GetObject();
					else
						data.Add(name.Value, SValue.FromXMLString(e.ToString()).GetObject());
				}
			}
			return new WorldObjects.WorldObjectProducers.BehaviorData(behavior != null ? behavior.Value : null, init, data);
		}

      /// <summary>
      /// Registers each sprite under "bank:sprite", where bank is the file name.
      /// </summary>
      private void LoadSpritebank(XElement root, string name)
      {
         foreach (var node in root.Elements())
            if (node.Name == "sprite")
            {
               string spriteName;
               LoadSprite(name, node, out spriteName);
            }
      }

      /// <summary>
      /// Sounds and music are keyed "bank:name". A key already present is skipped, so re-parsing a
      /// bank through LoadSoundFromSoundbank adds nothing twice.
      /// </summary>
      private void LoadSoundbank(XElement root, string name)
      {
         foreach (var node in root.Elements())
         {
            if (node.Name == "sound")
            {
               string soundName = node.Attribute("name").Value;
               string soundbankName = name + ":" + soundName;

               if (!currResources.Contains(soundbankName))
               {
                  var sources = new List<SoundSource>();
                  float pitchVariation = 0;
                  var pitchVarAtt = node.Attribute("pitch-var");
                  if (pitchVarAtt != null)
                     pitchVariation = float.Parse(pitchVarAtt.Value, CultureInfo.InvariantCulture);
                  // Volume defaults to 1 and pitch variation to 0. no-loop is on only for "true",
                  // in any case.
                  float volume = 1;
                  var volumeAtt = node.Attribute("volume");
                  if (volumeAtt != null)
                     volume = float.Parse(volumeAtt.Value, CultureInfo.InvariantCulture);
                  var noLoopAtt = node.Attribute("no-loop");
                  bool noLoop = noLoopAtt != null && noLoopAtt.Value.ToLower() == "true";
                  foreach (var source in node.Elements("source"))
                  {
                     string file = source.Attribute("res").Value;
                     // Sources are chosen by their last three characters. Anything but "wav" is
                     // ignored here, just as anything but "ogg" is for music.
                     string extension = file.Substring(file.Length - 3);
                     if (extension == "wav")
                     {
                        // Decoded files are registered under their own path, so sounds that name
                        // the same file share one source.
                        object loadedSound = GetAlreadyLoaded(file);
                        if (loadedSound == null)
                        {
									using (var stream = Context.LoadCustom(file, loadErrors))
										loadedSound = SoundSource.FromWave(stream);
                           if (loadedSound == null)
                           {
                              loadErrors.Add("Failed to load wav " + file);
                              // A failed decode stops the whole bank. This sound and every later
                              // element are left unregistered.
                              return;
                           }
                           else
                              currResources.Add(file, loadedSound);
                        }
								sources.Add((SoundSource)loadedSound);
                     }
                  }
                  // A sound is registered even with no usable sources, holding an empty array.
                  currResources.Add(soundbankName, new Sound(sources.ToArray(), pitchVariation, noLoop, volume));
               }
            }
            else if (node.Name == "music")
            {
               string songName = node.Attribute("name").Value;
               string songbankName = name + ":" + songName;

               if (!currResources.Contains(songbankName))
               {
                  var streams = new List<StreamingSoundSource>();
                  foreach (var source in node.Elements("source"))
                  {
                     string file = source.Attribute("res").Value;
                     string extension = file.Substring(file.Length - 3);
                     if (extension == "ogg")
                     {
                        object loadedSound = GetAlreadyLoaded(file);
                        if (loadedSound == null)
                        {
									using (var stream = Context.LoadCustom(file, loadErrors))
										loadedSound = StreamingSoundSource.FromOgg(stream);
                           if (loadedSound == null)
                           {
                              loadErrors.Add("Failed to load ogg " + file);
                              return;
                           }
                           else
                              currResources.Add(file, loadedSound);
                        }
                        streams.Add((StreamingSoundSource)loadedSound);
                     }
                  }
                  currResources.Add(songbankName, new Music(streams.ToArray()));
               }
            }
         }
      }

      /// <summary>
      /// Computes the sdbm string hash: each step equals c + hash × 65599, wrapping modulo 2^32.
      /// For "ab": 97, then 98 + 97 × 65599 = 6363201.
      /// </summary>
      public static uint PathHash(string str)
      {
         uint hash = 0;
         foreach (char c in str)
            hash = (uint)c + (hash << 6) + (hash << 16) - hash;
         return hash;
      }
   }
}
