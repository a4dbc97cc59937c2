/*
 * Starts the game: it moves the working directory next to the executable, opens the log and reads
 * display settings from a config file one level up. Command-line options then override those
 * settings and fill a StartParameters, and the game is built and run from both. Any exception is
 * logged, shown in a message box and rethrown, and the finally block shuts down the audio,
 * networking and SteamManager and closes the log either way.
 */
using System;
using DortaZa;
using System.Reflection;
using System.IO;
using DortaZa.Drawing;
using DortaZa.Networking;
using DortaZa.Audio;
using System.Xml.Linq;
using System.Globalization;
using OpenTK;

namespace ARPGGame
{
  class Program
  {
    [STAThread]
    static void Main(string[] args)
    {
      try
      {
        // Relative paths such as the log file and "../config.xml" then resolve against the
        // executable's folder, not the launch folder.
        Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

        ResourceContext.InitializeLog("game.log");
        ResourceContext.Log("Game " + ResourceContext.Version);
        ResourceContext.Log("WorkingDirectory set to: " + Directory.GetCurrentDirectory());

        XElement root = null;
        bool fullscreen = false;
        int xres = 800, yres = 600;
        // Any failure here is only logged, whether from a missing file, a missing element (whose
        // null result throws on the next call) or a bad number. Values assigned before the failure
        // stay, so if Fullscreen parses but Width fails, the game gets that flag with an 800x600
        // window.
        try
        {
          string configPath = "../config.xml";
          root = XDocument.Load(configPath).Root;

          XElement graphics = root.Element("Graphics");
          XElement resolution = graphics.Element("Resolution");
          fullscreen = bool.Parse(resolution.Element("Fullscreen").Value);
          xres = int.Parse(resolution.Element("Width").Value, CultureInfo.InvariantCulture);
          yres = int.Parse(resolution.Element("Height").Value, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
          ResourceContext.Log("Failed loading config.xml");
        }

        StartParameters startParams = new StartParameters();
        {
          int i = 0;
          // Each option except "f" consumes the next token, so using one of them as the last
          // argument reads past args and throws into the outer catch. Unknown tokens are skipped
          // one at a time, and later options override both the config and earlier options.
          while (i < args.Length)
          {
            string arg = args[i];

            switch (arg)
            {
              case "l": startParams.Level = args[i + 1]; i += 2; ResourceContext.Log("Start with level: " + startParams.Level); break;
              case "m": startParams.Modficiation = args[i + 1]; i += 2; ResourceContext.Log("Start with map: " + startParams.Modficiation); break;
              case "c":
                {
                  switch (args[i + 1])
                  {
                    case "knight": startParams.PlayerClass = PlayerClass.KNIGHT; break;
                    case "wizard": startParams.PlayerClass = PlayerClass.WIZARD; break;
                    case "ranger": startParams.PlayerClass = PlayerClass.RANGER; break;
                    case "warlock": startParams.PlayerClass = PlayerClass.WARLOCK; break;

                    case "thief": startParams.PlayerClass = PlayerClass.THIEF; break;
                    case "priest": startParams.PlayerClass = PlayerClass.PRIEST; break;
                  }
                  // An unrecognised class name leaves PlayerClass unchanged but still consumes
                  // both tokens.
                  i += 2;
                } break;
              case "r":
                {
                  // Expects WIDTHxHEIGHT, so "1280x720" gives xres 1280 and yres 720.
                  string[] res = args[i + 1].Split('x');
                  xres = int.Parse(res[0], CultureInfo.InvariantCulture);
                  yres = int.Parse(res[1], CultureInfo.InvariantCulture);

                  i += 2;
                } break;
              case "f": fullscreen = true; i++; break;
              case "sp":
                {
                  // Uses the same XxY form parsed as invariant floats, so "12.5x40" gives (12.5,
                  // 40).
                  string[] pos = args[i + 1].Split('x');
                  startParams.SpawnPos = new Vector2(float.Parse(pos[0], CultureInfo.InvariantCulture), float.Parse(pos[1], CultureInfo.InvariantCulture));
                  i += 2;
                }
                break;
              case "j": startParams.Join = args[i + 1]; i += 2; break;
              case "js": startParams.JoinSteam = ulong.Parse(args[i + 1], CultureInfo.InvariantCulture); i += 2; break;
              default: i++; break;
            }
          }
        }

        ResourceContext.Log("Initializing game");
        using (ARPGGame game = new ARPGGame(root, xres, yres, fullscreen, startParams))
        {
          ResourceContext.Log("Starting game");
          game.Run();
        }
      }
      catch (Exception e)
      {
        ResourceContext.OutputError("UNHANDLED EXCEPTION", e.ToString());
        SDL2.SDL.SDL_ShowSimpleMessageBox(SDL2.SDL.SDL_MessageBoxFlags.SDL_MESSAGEBOX_ERROR, "Crash! :(", "The game just crashed and created an error file, please send this file to error@crashreports.example to help us fix it.", IntPtr.Zero);
        // Rethrowing still lets the finally block shut everything down before the exception leaves
        // Main.
        throw;
      }
      finally
      {
        SoundEngine.Shutdown();
        Network.ShutDown(true);
        SteamManager.Shutdown();

        ResourceContext.CloseLog();
      }
    }
  }
}
