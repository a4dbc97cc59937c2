/*
 * Ends the game when executed. It opens the end menu locally with the End text parameter, an empty
 * string and the statistics data, and sends "EndGame" with the same three values to everyone.
 */
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects.ScriptNodes;
using ARPGGame.Menus;
using ARPGGame.Networking;

namespace ARPGGame.ScriptNodes
{
    public class GameEnd : BaseScriptNode
    {
        public GameEnd(Sprite icon, Color color, string endString)
			: base(icon, color)
		{
            Parameters = new IScriptNodeParameter[]
			{
				new StringScriptNodeParameter("End text", endString),
			};
        }

        public override SValue SerializeParameters()
        {
            SObject res = new SObject();
            res.Set("text", SValue.FromString((string)Parameters[0].Value));
            return SValue.FromObject(res);
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
            string text = (string)Parameters[0].Value;
            SValue statisticsData = SystemHandler.GetStatisticsData();
            // The menu arguments and the network message have the same order: text, empty string,
            // statistics.
            GameBase.Instance.SetMenu(MenuType.END, new object[] { text, "", statisticsData});
            Network.SendToAll("EndGame", text, "", statisticsData);
        }
    }
}
