// Stand-in for LlockhamIndustries' decal ProjectionRenderer: a component that is enabled or not; nothing is projected.
using UnityEngine;

namespace LlockhamIndustries.Decals
{
    public class ProjectionRenderer : MonoBehaviour
    {
    }
}
