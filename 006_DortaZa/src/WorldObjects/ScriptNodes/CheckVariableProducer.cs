/*
 * Builds CheckVariable script nodes, either blank with zero comparison function and value, or from
 * a saved object whose integer "cmp-func" and "cmp-val" go to the constructor and whose "vars",
 * "on-true" and "on-false" entries fill parameter slots 0, 3 and 4.
 */
using System;

namespace DortaZa.WorldObjects.ScriptNodes
{

public class CheckVariableProducer : BaseScriptProducer
{

    public override String Name
    {
        get
        {
            return "CheckVariable";
        }
    }
    
    public CheckVariableProducer(Sprite sprite, Color color) : base(sprite, color)
    {
    }
    
    public override WorldObject DoProduce()
    {
        return new CheckVariable(icon, color, 0, 0);
    }
    
    public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
    {
        SObject o = param.GetObject();
        CheckVariable cv = new CheckVariable(icon, color, o.Get("cmp-func").GetInteger(), o.Get("cmp-val").GetInteger());
        // Slots 1 and 2 are not restored here; each cast assumes its slot holds a
        // WorldObjectScriptNodeParameter.
        WorldObjectScriptNodeParameter.Deserialize(o.Get("vars"), loader, (WorldObjectScriptNodeParameter)cv.Parameters[0]);
        WorldObjectScriptNodeParameter.Deserialize(o.Get("on-true"), loader, (WorldObjectScriptNodeParameter)cv.Parameters[3]);
        WorldObjectScriptNodeParameter.Deserialize(o.Get("on-false"), loader, (WorldObjectScriptNodeParameter)cv.Parameters[4]);
        return cv;
    }
}

}
