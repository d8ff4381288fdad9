/*
 * Binds the generic searchable list box to DownlinkResult entries and adds nothing else.
 */
using EVRAFEN.UIComponents;

namespace EVRAFEN.Downlinking
{
    public class DownlinkList : UISearchableListBox<DownlinkResult>
    {
    }
}
