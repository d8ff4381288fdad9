// Stand-in for Michsky's Modern UI Pack DropdownMultiSelect: the scripts only hold a reference to it.
using UnityEngine;

namespace Michsky.UI.ModernUIPack
{
    public class DropdownMultiSelect : MonoBehaviour
    {
    }
}
