namespace Zeptomoby.OrbitTools
{
    public interface IEciObject
    {
        /// <summary>
        /// Gets the object name.
        /// </summary>
        string Name           { get; }

        /// <summary>
        /// Returns the Earth Centered Inertial position at a given time.
        /// </summary>
        /// <param name="utc">UTC time to propagate.</param>
        /// <returns>Cartesian position and velocity of the satellite in TEME coordinates.</returns>
        EciTime PositionEci(System.DateTime utc);
    }
}
