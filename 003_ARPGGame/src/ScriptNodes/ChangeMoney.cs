/*
 * Changes every player's money with one of five operations (set, add, subtract, multiply or
 * divide) using the Value parameter. Each case passes a lambda that maps old money to new money to
 * Players.ChangeMoney.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class ChangeMoney : BaseScriptNode
    {
        /// <summary>
        /// The array order decides the index that the switch uses and that is saved as "mod". The
        /// constructor indexes into it, so mod must be from 0 to 4.
        /// </summary>
        static readonly string[] modifiers = { "Set", "Add", "Subtract", "Multiply", "Divide" };

		public ChangeMoney(Sprite icon, Color color, int mod, float value)
			: base(icon, color)
		{
            Parameters = new IScriptNodeParameter[]
			{
				new MultiChoiceScriptNodeParameter("Change", modifiers[mod], modifiers, false),
				new FloatScriptNodeParameter("Value", value, -100000, 100000)
			};
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
            int mod = ToggleElement.StateFromString((string)Parameters[0].Value, modifiers);
            float value = (float)Parameters[1].Value;

            switch (mod)
            {
                // Set, Add and Subtract truncate Value to int first, so 2.7 adds 2. Multiply and
                // Divide compute in float and then truncate, so 100 × 1.5 gives 150 and 100 / 3
                // gives 33. Dividing by a Value of 0 gives an infinite or NaN float, and C# leaves
                // its conversion to int unspecified.
                case 0: GameBase.Instance.Players.ChangeMoney((int money) => { return (int)value; }); break;
                case 1: GameBase.Instance.Players.ChangeMoney((int money) => { return money + (int)value; }); break;
                case 2: GameBase.Instance.Players.ChangeMoney((int money) => { return money - (int)value; }); break;
                case 3: GameBase.Instance.Players.ChangeMoney((int money) => { return (int)(money * value); }); break;
                case 4: GameBase.Instance.Players.ChangeMoney((int money) => { return (int)(money / value); }); break;
            }
        }

        public override SValue SerializeParameters()
        {
            SObject res = new SObject();
            // The mode is saved as its index rather than its text.
            res.Set("mod", (SValue)ToggleElement.StateFromString((string)Parameters[0].Value, modifiers));
            res.Set("value", (float)Parameters[1].Value);
            return res;
        }
    }
}
