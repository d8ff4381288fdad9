/*
 * Shared record for list entries: name, parent link, alert flag and bound button.
 */
using UnityEngine.UI;

public class HierarchyItem
{
    public HierarchyItem ParentItem;
    public string Name;
    public bool HasAlert;

    public Button Button;
}
