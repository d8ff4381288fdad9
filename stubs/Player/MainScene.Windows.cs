// The Unity player's part (a stand-in): scene 2's windows of the areas that later jobs complete, as placeholders the core runs with.
using EVRAFEN.EntityContext;
using EVRAFEN.ObjectCreation.Catalogue;
using EVRAFEN.ObjectCreation.Custom;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// One method per area: each makes the area's objects with their components, their engine-typed fields filled with blank children,
    /// hidden unless the core needs them running. A job that completes an area moves its method into <c>MainScene.&lt;Area&gt;.cs</c>
    /// and builds the window's layout there.
    /// </summary>
    public static partial class MainScene
    {
    }
}
