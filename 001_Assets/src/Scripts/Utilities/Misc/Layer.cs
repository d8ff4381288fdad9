namespace EVRAFEN.Utilities
{
    /// <summary>
    /// The scene's object layers, compared with GameObject.layer.
    /// Satellite and GroundStation are the numbers the scripts test (9, 10); ECI, ECEF and GroundTrack take numbers no script uses.
    /// </summary>
    public enum Layer
    {
        Satellite = 9,
        GroundStation = 10,
        ECI = 18,
        ECEF = 19,
        GroundTrack = 20
    }
}
