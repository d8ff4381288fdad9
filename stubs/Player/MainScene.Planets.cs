// The Unity player's part (a stand-in): scene 2's solar system: the Sun and the planets, as the scene file holds them.
using UnityEngine;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>
        /// The solar system under PlanetManager, children in planet-number order (the scripts find a planet by
        /// <c>GetChild(PlanetNumber)</c>): the Sun, then Mercury to Pluto. Each body's child 0 is its model, scaled to its diameter
        /// (one unit is 20 000 km); a planet's orbit is the J2000 mean elements and their rates per century (JPL, Standish).
        /// </summary>
        static void Planets()
        {
            GameObject sun = SceneBuilder.Child(solarSystem, "Sun", typeof(Sun));
            sun.AddComponent<BoxCollider>();
            Model(sun, 696340, "SunModel");
            SceneBuilder.Set(solarSystem.GetComponent<PlanetManager>(), "sun", sun.transform);

            //      name    equatorial, polar radius km, mass kg, a AU        e           I deg        L deg          peri deg      node deg      a/cy         e/cy         I/cy         L/cy               peri/cy      node/cy      tilt    day h
            Planet("Mercury", 2440.5, 2438.3, 3.3011e23m, 0.38709927, 0.20563593, 7.00497902, 252.25032350, 77.45779628, 48.33076593, 0.00000037, 0.00001906, -0.00594749, 149472.67411175, 0.16047689, -0.12534081, 0.03f, 1407.6);
            Planet("Venus", 6051.8, 6051.8, 4.8675e24m, 0.72333566, 0.00677672, 3.39467605, 181.97909950, 131.60246718, 76.67984255, 0.00000390, -0.00004107, -0.00078890, 58517.81538729, 0.00268329, -0.27769418, 177.4f, 5832.6);
            // Earth's mass gives, with the code's G, the GM of WGS-72 (398600.8 km³/s²), by which the orbit tools move the TLEs
            GameObject earth = Planet("Earth", 6378.137, 6356.752, 5.97237072e24m, 1.00000261, 0.01671123, -0.00001531, 100.46457166, 102.93768193, 0.0, 0.00000562, -0.00004392, -0.01294668, 35999.37244981, 0.32327364, 0.0, 23.44f, 23.9345);
            GameObject clouds = SceneBuilder.Child(earth.transform.GetChild(0).gameObject, "Clouds", typeof(MeshFilter), typeof(MeshRenderer));
            SceneBuilder.Set(solarSystem.GetComponent<PlanetManager>(), "earthClouds", clouds);
            // The clouds drift over the surface
            clouds.AddComponent<FakePlanetRotation>().Direction = Vector3.up;
            Planet("Mars", 3396.2, 3376.2, 6.4171e23m, 1.52371034, 0.09339410, 1.84969142, -4.55343205, -23.94362959, 49.55953891, 0.00001847, 0.00007882, -0.00813131, 19140.30268499, 0.44441088, -0.29257343, 25.19f, 24.6229);
            Planet("Jupiter", 71492, 66854, 1.8982e27m, 5.20288700, 0.04838624, 1.30439695, 34.39644051, 14.72847983, 100.47390909, -0.00011607, -0.00013253, -0.00183714, 3034.74612775, 0.21252668, 0.20469106, 3.13f, 9.925);
            Planet("Saturn", 60268, 54364, 5.6834e26m, 9.53667594, 0.05386179, 2.48599187, 49.95424423, 92.59887831, 113.66242448, -0.00125060, -0.00050991, 0.00193609, 1222.49362201, -0.41897216, -0.28867794, 26.73f, 10.656);
            Planet("Uranus", 25559, 24973, 8.6810e25m, 19.18916464, 0.04725744, 0.77263783, 313.23810451, 170.95427630, 74.01692503, -0.00196176, -0.00004397, -0.00242939, 428.48202785, 0.40805281, 0.04240589, 97.77f, 17.24);
            Planet("Neptune", 24764, 24341, 1.02413e26m, 30.06992276, 0.00859048, 1.77004347, -55.12002969, 44.96476227, 131.78422574, 0.00026291, 0.00005105, 0.00035372, 218.45945325, -0.32241464, -0.00508664, 28.32f, 16.11);
            Planet("Pluto", 1188.3, 1188.3, 1.303e22m, 39.48211675, 0.24882730, 17.14001206, 238.92903833, 224.06891629, 110.30393684, -0.00031596, 0.00005170, 0.00004818, 145.20780515, -0.04062942, -0.01183482, 122.53f, 153.29);
            Axes();
            StarField();
            Sunlight(sun, earth);
        }

        /// <summary>The sunlight, which stays at the Sun and turns to the camera's target; Earth's atmosphere, a shell around its model lit
        /// from that light; the ring of the geostationary orbit around Earth.</summary>
        static void Sunlight(GameObject sun, GameObject earth)
        {
            GameObject light = SceneBuilder.Child(world, "SunLight", typeof(FollowTarget), typeof(SunLightRotation));
            light.GetComponent<FollowTarget>().pos = sun;
            var atmosphere = SceneBuilder.Child(earth.transform.GetChild(0).gameObject, "Atmosphere", typeof(MeshFilter), typeof(MeshRenderer), typeof(Atmosphere)).GetComponent<Atmosphere>();
            atmosphere.transform.localScale = Vector3.one * atmosphere.atmosphereScale;
            atmosphere.Sun = light.transform;
            SceneBuilder.Child<GeoOrbitLine>(world, "GeoOrbitLine").Earth = earth.transform;
        }

        /// <summary>The reference axes and the equatorial plane, which the camera moves to its target.</summary>
        static void Axes()
        {
            mainCanvas.AxisObject = SceneBuilder.Child(world, "Axis", typeof(AxisControl)).gameObject;
            mainCanvas.EquatorialPlane = SceneBuilder.Child(world, "EquatorialPlane", typeof(MeshFilter), typeof(MeshRenderer), typeof(EquatorialPlane));
        }

        /// <summary>The star field: StarFieldCreator makes a child per constellation (from the empty prefab) and, once the star catalogue
        /// opens, a star per line of DataFiles/Starfield (StarInfo prefab), merged into billboards (StarBillboard prefab).</summary>
        static void StarField()
        {
            var creator = SceneBuilder.Child<StarFieldCreator>(world, "Starfield");
            creator.gameObject.layer = 17;
            creator.EmptyObject = SceneBuilder.Prefab("Constellation", typeof(MeshFilter), typeof(MeshRenderer));
            creator.StarInfo = SceneBuilder.Prefab("Star", typeof(BoxCollider), typeof(StarParameters));
            creator.StarBillboard = SceneBuilder.Prefab("StarBillboard", typeof(MeshFilter), typeof(MeshRenderer));
        }

        static GameObject Planet(string name, double radiusKm, double polarKm, decimal massKg, double a, double e, double i, double l, double peri, double node,
            double aDot, double eDot, double iDot, double lDot, double periDot, double nodeDot, float tilt, double dayHours)
        {
            var planet = SceneBuilder.Child<Planet>(solarSystem, name);
            planet.gameObject.layer = PlanetLayer;
            Model(planet.gameObject, radiusKm, "Model");
            planet.Name = name;
            planet.PlanetNumber = planet.transform.GetSiblingIndex();
            planet.a = a;
            planet.e = e;
            planet.I = i;
            planet.L = l;
            planet.long_peri = peri;
            planet.long_node = node;
            planet.a_dot = aDot;
            planet.e_dot = eDot;
            planet.I_dot = iDot;
            planet.L_dot = lDot;
            planet.long_peri_dot = periDot;
            planet.long_node_dot = nodeDot;
            planet.Tilt = tilt;
            // About 360 points on the orbit line
            planet.OrbitSteps = (float)(365.25 * System.Math.Pow(a, 1.5) / 360);
            planet.Initialize(massKg, radiusKm, polarKm, dayHours);
            // The planet's texture is a single 1×1 texture that carries only the planet's name.
            planet.Tex = new Texture2D(1, 1) { name = name };
            return planet.gameObject;
        }

        /// <summary>A body's model, child 0: a sphere scaled to the body's diameter.</summary>
        static GameObject Model(GameObject body, double radiusKm, string name)
        {
            GameObject model = SceneBuilder.Child(body, name, typeof(MeshFilter), typeof(MeshRenderer));
            model.transform.localScale = Vector3.one * (float)(radiusKm / 10000);
            model.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { name = name };
            return model;
        }
    }
}
