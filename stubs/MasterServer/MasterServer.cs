// Stand-in for the game's lobby list server (masterServer in MasterServerCommunicator), served on loopback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace MasterServer
{
	class Program
	{
		// ResourceContext.NetVersion, which MainMenu compares the first line of version.txt with.
		const int NetVersion = 7;

		// Hosts report every 45 seconds; a lobby missing two reports in a row is gone.
		static readonly TimeSpan Expiry = TimeSpan.FromSeconds(90);

		class Lobby
		{
			public string[] Lines;
			public string Version;
			public bool Private;
			public DateTime Seen;
		}

		static readonly Dictionary<string, Lobby> lobbies = new Dictionary<string, Lobby>();

		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8480;
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Master server on http://127.0.0.1:" + port + "/");
			while (true)
			{
				HttpListenerContext ctx = listener.GetContext();
				try
				{
					Handle(ctx);
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
					ctx.Response.StatusCode = 500;
					ctx.Response.Close();
				}
			}
		}

		static void Handle(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath;
			string page = path.Substring(path.LastIndexOf('/') + 1);
			string ip = ctx.Request.RemoteEndPoint.Address.ToString();
			Dictionary<string, string> form = ReadForm(ctx.Request);
			Console.WriteLine(ctx.Request.HttpMethod + " " + page + " from " + ip);

			DateTime now = DateTime.UtcNow;
			List<string> expired = new List<string>();
			foreach (KeyValuePair<string, Lobby> pair in lobbies)
				if (now - pair.Value.Seen > Expiry)
					expired.Add(pair.Key);
			foreach (string key in expired)
				lobbies.Remove(key);

			string reply;
			switch (page)
			{
				case "version.txt":
					reply = NetVersion.ToString(CultureInfo.InvariantCulture) + "\n";
					break;
				case "ip.php":
					reply = "s: " + ip + "\n";
					break;
				case "host_game.php":
					lobbies[ip] = new Lobby
					{
						Lines = new string[] { ip, Field(form, "steamid"), Field(form, "name"), Field(form, "host"), Field(form, "players"), Field(form, "map"), Field(form, "state"), Field(form, "act"), Field(form, "level") },
						Version = Field(form, "version"),
						Private = Field(form, "private") == "1",
						Seen = now
					};
					// The host splits this reply on spaces, so nothing may follow the address.
					reply = "s: " + ip;
					break;
				case "remove_game.php":
					lobbies.Remove(ip);
					reply = "s:\n";
					break;
				case "list_games_1.23.php":
					StringBuilder sb = new StringBuilder("s:\n");
					foreach (Lobby lobby in lobbies.Values)
						if (!lobby.Private && lobby.Version == Field(form, "version"))
							foreach (string line in lobby.Lines)
								sb.Append(line).Append('\n');
					reply = sb.ToString();
					break;
				default:
					ctx.Response.StatusCode = 404;
					reply = "";
					break;
			}

			byte[] bytes = new UTF8Encoding(false).GetBytes(reply);
			ctx.Response.ContentType = "text/plain; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}

		static Dictionary<string, string> ReadForm(HttpListenerRequest request)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			if (!request.HasEntityBody)
				return form;
			string body;
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			foreach (string pair in body.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
					form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}

		// Each value is one line of the list, so line breaks inside it become spaces.
		static string Field(Dictionary<string, string> form, string name)
		{
			string value;
			return form.TryGetValue(name, out value) ? value.Replace('\r', ' ').Replace('\n', ' ') : "";
		}
	}
}
