// The Unity player's part (a stand-in): scene 2's science windows, the asteroid catalogue and the star field's constellations, as the scene file holds them.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>The constellations in the order StarFieldCreator makes them (its children), which is the order of StarFieldManager's toggles.</summary>
        const string Constellations = "Andromeda,Antlia,Apus,Aquarius,Aquila,Ara,Aries,Auriga,Bootes,Caelum,Camelopardalis,Cancer,Canes Venatici,Canis Major,"
            + "Canis Minor,Capricornus,Carina,Cassiopeia,Centaurus,Cepheus,Cetus,Chamaeleon,Circinus,Columba,Coma Berenices,Corona Austrina,Corona Borealis,"
            + "Corvus,Crater,Crux,Cygnus,Delphinus,Dorado,Draco,Equuleus,Eridanus,Fornax,Gemini,Grus,Hercules,Horologium,Hydra,Hydrus,Indus,Lacerta,Leo,"
            + "Leo Minor,Lepus,Libra,Lupus,Lynx,Lyra,Mensa,Microscopium,Monoceros,Musca,Norma,Octans,Ophiuchus,Orion,Pavo,Pegasus,Perseus,Phoenix,Pictor,"
            + "Pisces,Piscis Austrinus,Puppis,Pyxis,Reticulum,Sagitta,Sagittarius,Scorpius,Sculptor,Scutum,Serpens,Sextans,Taurus,Telescopium,Triangulum,"
            + "Triangulum Australe,Tucana,Ursa Major,Ursa Minor,Vela,Virgo,Volans,Vulpecula,Misc";

        /// <summary>The science menu's windows: the asteroid catalogue (AsteroidPanel with its search bar, list and buttons; AsteroidManager's
        /// asteroid template) and the star field window (StarFieldManager: all on/off, sky box, star field and one toggle a constellation).</summary>
        static void Science()
        {
            var asteroids = Window<AsteroidPanel>("AsteroidPanel");
            SceneBuilder.Label(asteroids.gameObject, "LoadingMessage", "Please wait...");
            var search = SceneBuilder.Child<UISearchbar>(asteroids.gameObject, "Searchbar");
            search.textComponent = SceneBuilder.Child<TextMeshProUGUI>(search.gameObject, "Text");
            search.placeholder = SceneBuilder.Child<TextMeshProUGUI>(search.gameObject, "Placeholder");
            var list = SceneBuilder.Child<AsteroidSearchList>(asteroids.gameObject, "SearchList");
            list.content = SceneBuilder.Child<RectTransform>(list.gameObject, "Content");
            list.prefabSource.prefabName = SceneBuilder.Prefab("AsteroidItem", typeof(RectTransform), typeof(Image), typeof(Button));
            SceneBuilder.Label(list.prefabSource.prefabName, "Text", "");
            // Rows of 30 px in a list of 300 px: ten rows in view
            ((RectTransform)list.transform).sizeDelta = new Vector2(300, 300);
            ((RectTransform)list.prefabSource.prefabName.transform).sizeDelta = new Vector2(300, 30);
            SceneBuilder.Button(asteroids.gameObject, "ShowOrHideButton", "Show");
            SceneBuilder.Button(asteroids.gameObject, "HideAllButton", "Hide all");

            GameObject asteroid = SceneBuilder.Prefab("AsteroidTemplate", typeof(Asteroid));
            asteroid.layer = 12;
            SceneBuilder.Set(Get<AsteroidManager>(), "template", asteroid);

            var stars = Window<StarFieldManager>("StarFieldManager");
            SceneBuilder.Button(stars.gameObject, "ToggleAllOn", "All on");
            SceneBuilder.Button(stars.gameObject, "ToggleAllOff", "All off");
            stars.SkyboxToggle = Toggle(stars.gameObject, "SkyboxToggle", "Sky box");
            stars.SkyfieldToggle = Toggle(stars.gameObject, "SkyfieldToggle", "Star field");
            stars.SkyfieldToggle.isOn = stars.SkyboxToggle.isOn = true;
            GameObject constellations = SceneBuilder.Child(stars.gameObject, "Constellations");
            stars.Constellations = System.Array.ConvertAll(Constellations.Split(','), name => Toggle(constellations, name, name));
            foreach (Toggle toggle in stars.Constellations)
            {
                toggle.isOn = true;
            }
            // The asteroids' switch (StarsAndAsteroids shows or hides AsteroidManager with its asteroids)
            var asteroidSwitch = SceneBuilder.Child<StarsAndAsteroids>(stars.gameObject, "StarsAndAsteroids");
            asteroidSwitch.AsteroidToggle = Toggle(asteroidSwitch.gameObject, "AsteroidToggle", "Asteroids");
            SceneBuilder.Child(stars.gameObject, "InteractionBlocker", typeof(Image));
            stars.Starcam = mainCamera.transform.Find("StarCamera").GetComponent<Camera>();
            stars.StarCursor = Get<TargetCursor>().gameObject;
        }
    }
}
