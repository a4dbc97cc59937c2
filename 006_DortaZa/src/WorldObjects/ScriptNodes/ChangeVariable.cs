/*
 * Script node that applies an arithmetic change to each selected Variable object. Its four
 * parameters are the target list, the operation, the rounding mode and an integer operand.
 * OnExecute maps the chosen strings back to indices and applies them, and SerializeParameters
 * stores those same indices.
 */
using System;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class ChangeVariable : BaseScriptNode
    {
        private static readonly string[] modifiers = new string[] { "Set", "Add", "Subtract", "Multiply", "Divide", "Exponent" };
        private static readonly string[] roundings = new string[] {  "Nearest", "Down", "Up" };

        /// <summary>
        /// mod and round are indices into modifiers and roundings, the same numbers
        /// SerializeParameters writes.
        /// </summary>
        public ChangeVariable(Sprite icon, Color color, int mod, int round, int value) : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[] 
                { 
                    new WorldObjectScriptNodeParameter("Variables", ValidParam, int.MaxValue), 
                    new MultiChoiceScriptNodeParameter("Change", modifiers[mod], modifiers, false), 
                    new MultiChoiceScriptNodeParameter("Rounding", roundings[round], roundings, false),
                    new IntegerScriptNodeParameter("Value", value, int.MinValue, int.MaxValue)
                };
        }

        private bool ValidParam(WorldObject obj)
        {
            // Restricts the target list to Variable objects, so the cast in OnExecute holds.
            return obj is Variable;
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
            int op = ToggleElement.StateFromString((string)Parameters[1].Value, modifiers);
            int rounding = ToggleElement.StateFromString((string)Parameters[2].Value, roundings);

            int val = (int)Parameters[3].Value;

            // Rounding matters only for Divide and Exponent; the other operations stay in integer
            // arithmetic.
            Func<double, double> roundFunc;
            switch (rounding)
            {
                case 1:
                    roundFunc = Math.Floor;
                    break;
                case 2:
                    roundFunc = Math.Ceiling;
                    break;
                default:
                    // Math.Round defaults to rounding halves to even, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    roundFunc = Math.Round;
                    break;
            }

            foreach (var obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate())
            {
                var variable = (Variable)obj;

                switch (op)
                {
                    case 0:
                        variable.Value = val;
                        break;
                    case 1:
                        variable.Value += val;
                        break;
                    case 2:
                        variable.Value -= val;
                        break;
                    case 3:
                        variable.Value *= val;
                        break;
                    case 4:
                        // Division is done in double before rounding: 7 / 2 = 3.5 gives 3 with
                        // Down, 4 with Up and 4 with Nearest.
                        variable.Value = (int)roundFunc(variable.Value / (double)val);
                        break;
                    case 5:
                        // For example, value 3 with operand 2 gives 9. A negative operand gives a
                        // fraction that the rounding mode resolves, e.g. 2 to the -1 is 0.5, which
                        // becomes 1 with Up.
                        variable.Value = (int)roundFunc(Math.Pow(variable.Value, val));
                        break;
                }
            }
        }

        public override SValue SerializeParameters()
        {
            var result = new SObject();

            result.Set("vars", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            result.Set("mod", ToggleElement.StateFromString((string)Parameters[1].Value, modifiers));
            result.Set("round", ToggleElement.StateFromString((string)Parameters[2].Value, roundings));
            result.Set("value", (int)Parameters[3].Value);

            return result;
        }
    }
}
