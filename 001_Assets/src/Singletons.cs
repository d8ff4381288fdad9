/*
 * Gives one static access point to scene objects. Awake stores this component in Instance, and
 * each property reads through MainCanvas.Instance or OverPassController.Instance every time it is
 * called, so nothing is cached.
 */
using UnityEngine;

namespace EVRAFEN
{
    /// <summary>
    /// Hands on the scene's single objects: those MainCanvas holds, and the other managers' instances.
    /// </summary>
    public class Singletons : MonoBehaviour
    {
        public static Singletons Instance;

        public MainCanvas MainCanvas => global::MainCanvas.Instance;
        public CameraControl CameraControl => MainCanvas.CameraControl;
        public SatelliteManager SatelliteManager => MainCanvas.SatelliteManager;
        public GroundStationManager GroundStationManager => MainCanvas.GroundStationManager;
        public ControlPanel ControlPanel => MainCanvas.ControlPanel;
        public OverPassController OverPassController => OverPassController.Instance;
        public ExplodedView ExplodedView => CameraControl.ExplodedView;

        private void Awake()
        {
            // Instance stays null until Awake has run, and whichever Singletons wakes last
            // replaces it.
            Instance = this;
        }
    }
}
