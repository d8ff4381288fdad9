using System.Collections.Generic;

/// <summary>
/// Children hold names rather than item references, so lookups must match Name exactly.
/// </summary>
public class HierarchyParent : HierarchyItem
{
    public const string UnknownSystemName = "Unknown";

    public SystemsAndCommandsButton.State ButtonState;

    //Contains the name of the children objects within this system.
    public List<string> Children = new List<string>();
}
