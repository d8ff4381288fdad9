// The Unity player's part (a stand-in): scene 2's camera parts: the star camera, the right-click context menu, the relative orbit line and the footprint of the targeted satellite.
using EVRAFEN.EntityContext;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>The star camera under the main camera, the context menu (ContextMenuHandler, whose child 0 is the menu) with its item prefabs,
        /// and the objects the camera drives for a targeted satellite: the relative orbit line and the ground footprint (FOV).</summary>
        static void CameraParts()
        {
            var star = SceneBuilder.Child(mainCamera, "StarCamera", typeof(Camera), typeof(StarCamera));
            star.GetComponent<StarCamera>().maincamera = mainCamera.GetComponent<Camera>();
            SceneBuilder.Child(world, "RelativeOrbitLine", typeof(RelativeOrbitline));
            // The footprint's satellite and planet are the camera's target's, set when one is targeted
            var footprint = SceneBuilder.Child(world, "SatFov", typeof(LlockhamIndustries.Decals.ProjectionRenderer), typeof(FOV)).GetComponent<FOV>();
            SceneBuilder.Unset(footprint, "Satellite", "Planet");

            var handler = SceneBuilder.Child<ContextMenuHandler>(canvas, "ContextMenu");
            var menu = SceneBuilder.Window<EntityContextMenu>(handler.gameObject, "EntityContextMenu", false);
            SceneBuilder.Child<TextMeshProUGUI>(menu.gameObject, "Title");
            ContextMenuButton button = ContextItem<ContextMenuButton, Button>("ContextMenuButton");
            SceneBuilder.Set(menu, "ContextMenuButtonPrefab", button);
            SceneBuilder.Set(menu, "ContextMenuSubmenuButtonPrefab", ContextItem<ContextMenuButton, Button>("ContextMenuSubmenuButton"));
            SceneBuilder.Set(menu, "ContextMenuTogglePrefab", ContextItem<ContextMenuToggle, Toggle>("ContextMenuToggle"));
        }

        /// <summary>A context menu item prefab: its control, text and icon.</summary>
        static TItem ContextItem<TItem, TControl>(string name) where TItem : Component where TControl : Selectable
        {
            GameObject item = SceneBuilder.Prefab(name, typeof(RectTransform), typeof(Image), typeof(TControl), typeof(TItem));
            SceneBuilder.Set(item.GetComponent<TItem>(), "SelectableComponent", item.GetComponent<TControl>());
            SceneBuilder.Child<TextMeshProUGUI>(item, "ItemText");
            SceneBuilder.Child<Image>(item, "itemIcon");
            return item.GetComponent<TItem>();
        }
    }
}
