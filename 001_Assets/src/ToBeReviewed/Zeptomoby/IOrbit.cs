namespace Zeptomoby.OrbitTools
{
    public interface IOrbit
    {
        /// <summary>
        /// Gets the epoch.
        /// </summary>
        Julian Epoch        { get; }

        /// <summary>
        /// Gets the epoch.
        /// </summary>
        System.DateTime EpochTime   { get; }

        /// <summary>
        /// Gets the semi-major axis (Km).
        /// </summary>
        double SemiMajor    { get; }

        /// <summary>
        /// Gets the semi-minor axis (Km).
        /// </summary>
        double SemiMinor    { get; }

        /// <summary>
        /// Gets the epoch mean motion (revs/day).
        /// </summary>
        double MeanMotion   { get; }

        /// <summary>
        /// Gets the major axis (Km).
        /// </summary>
        double Major        { get; }

        /// <summary>
        /// Gets the minor axis (Km).
        /// </summary>
        double Minor        { get; }

        /// <summary>
        /// Gets the perigee (Km).
        /// </summary>
        double Perigee      { get; }

        /// <summary>
        /// Gets the apogee (Km).
        /// </summary>
        double Apogee       { get; }

        /// <summary>
        /// Gets the orbit inclination (radians).
        /// </summary>
        double Inclination  { get; }

        /// <summary>
        /// Gets the eccentricity.
        /// </summary>
        double Eccentricity { get; }

        /// <summary>
        /// Gets the right-ascension of the ascending node (radians).
        /// </summary>
        double RAAN         { get; }

        /// <summary>
        /// Gets the argument of perigee (radians).
        /// </summary>
        double ArgPerigee   { get; }

        /// <summary>
        /// Gets the BSTAR drag term.
        /// </summary>
        double BStar        { get; }

        /// <summary>
        /// Gets the first deritative of mean motion (revs/day/day) divided by two.
        /// </summary>
        double Drag         { get; }

        /// <summary>
        /// Gets the revolutions since epoch.
        /// </summary>
        int RevAtEpoch      { get; }

        /// <summary>
        /// Gets the element number.
        /// </summary>
        int TleSetNumber    { get; }

        /// <summary>
        /// Gets the Norad object ID.
        /// </summary>
        string SatNoradId   { get; }

        /// <summary>
        /// Gets the satellite name (h Prec).
        /// </summary>
        string SatName      { get; }

        /// <summary>
        /// Gets the satellite name (h Prec) with unit e.g. Sputnik 1 (E).
        /// </summary>
        string SatNameLong      { get; }

        /// <summary>
        /// Gets the orbit period.
        /// </summary>
        System.TimeSpan Period  { get; }

        /// <summary>
        /// Gets the WGS model.
        /// </summary>
        WgsModel WgsModel       { get; }

        [System.Obsolete("Use PositionEci()")]
        void GetPosition(double minutesPastEpoch, EciTime coordsToModify);

        [System.Obsolete("Use PositionEci()")]
        void GetPosition(System.DateTime utc, EciTime coordsToModify);

        void Propagate(double minutesPastEpoch, EciTime coordsToModify);
        void Propagate(System.DateTime utc, EciTime coordsToModify);
    }
}
