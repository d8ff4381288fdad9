// Library example: a few Astro jobs end to end (run: dotnet run --project 002_Astro/Example).
using System;
using System.Linq;
using Astro.Communications;
using Astro.DataTypes;
using Astro.Maneuvers;
using Astro.Propagation;
using Astro.Simulation;
using Astro.Utils.Enums;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // TLE: parse, elements, SGP4 (the SGP4Lib stand-in) one hour on
            var tle = new TLE("1 25544U 98067A   08264.51782528 -.00002182  00000-0 -11606-4 0  2927",
                              "2 25544  51.6416 247.4627 0006703 130.5360 325.0288 15.72125391563537", "ISS");
            // The elset is built from the parsed TLE lines and supplies the semi-major axis and
            // inclination printed next, while the period is read from the TLE itself.
            var elset = tle.ToElset();
            Console.WriteLine($"TLE {tle.Name} #{tle.SatNo} epoch {tle.Epoch:u}: a = {elset.SemiMajorAxisKm:F1} km, i = {elset.Inclination.Degrees:F2} deg, period {tle.Period.TotalMinutes:F2} min");
            var sgp4 = new SGP4(tle);
            // The state is asked for in J2000 at epoch plus one hour, and the ITRF speed printed
            // below is that same state transformed to the Earth-fixed frame.
            var later = sgp4.Propagate(tle.Epoch.AddHours(1), ReferenceFrame.J2000);
            var lla = later.ToLLA();
            Console.WriteLine($"+1 h J2000 r = ({later.Position.X:F1}, {later.Position.Y:F1}, {later.Position.Z:F1}) km; ITRF |v| = {later.TransformTo(ReferenceFrame.ITRF).Velocity.Length:F3} km/s");
            Console.WriteLine($"+1 h over lat {lla.Latitude.Degrees:F2} lon {lla.Longitude.Degrees:F2} alt {lla.AltitudeKm:F1} km");

            // Hohmann transfer from a 300 km circular orbit to GEO
            var leo = new Elset(6678.137, 0, 28.5, 0, 0, 0, tle.Epoch).ToStateVector();
            // The leo state above comes from a 6678.137 km semi-major axis, which is the 6378.137
            // km equatorial radius plus 300 km, with zero eccentricity at 28.5 deg. 42164.17 km is
            // the target radius passed as the GEO orbit.
            var hohmann = Transfers.HohmannTransfer(leo, 42164.17);
            Console.WriteLine($"Hohmann LEO->GEO: dv = {hohmann.TotalDv:F3} km/s in {hohmann.TotalTime.TotalHours:F2} h");

            // passes of the ISS over a ground site in the next day
            var sim = new SolarSystemSimulation(tle.Epoch);
            var sat = new Satellite(tle);
            var site = new GroundSite(38.9, -77.0, 0.1);
            // The satellite and site are added under the simulation's Earth before the overpass
            // search runs over them.
            sim.Earth.AddChild(sat, site);
            var passes = site.GetOverpasses(tle.Epoch, tle.Epoch.AddDays(1), TimeSpan.FromSeconds(30), sat);
            // Picks the pass whose highest sampled elevation is largest. First throws if the day
            // has no pass, and Max throws if a pass has no look angles.
            var best = passes.OrderByDescending(p => p.LookAngles.Max(l => l.Item2.Elevation.Degrees)).First();
            // Within that pass this is the peak-elevation sample: Item1 is its time and Item2 its
            // look angles. The time is reused to move the simulation and to evaluate the link
            // budget.
            var top = best.LookAngles.OrderByDescending(l => l.Item2.Elevation.Degrees).First();
            Console.WriteLine($"{passes.Count} passes over 38.9N 77.0W in 24 h; highest {best.AOS:HH:mm}-{best.LOS:HH:mm} UTC, max elevation {top.Item2.Elevation.Degrees:F1} deg at {top.Item2.RangeKm:F0} km");

            // S-band downlink at the top of that pass
            sim.UpdateTime(top.Item1);
            // Both antennas share the same Frequency and Bandwidth, and only the transmitter is
            // given a Power.
            var tx = new Antenna { Power = 5, Diameter = 0.5, Frequency = 2.2, Efficiency = 0.55, SystemNoiseTemp = 500, Bandwidth = 1e6 };
            var rx = new Antenna { Diameter = 5, Frequency = 2.2, Efficiency = 0.6, SystemNoiseTemp = 200, Bandwidth = 1e6 };
            // tx is attached to the satellite and rx to the ground site, the two ends linked by
            // the budget below.
            sat.AddChild(tx);
            site.AddChild(rx);
            // The budget is evaluated at the same peak instant the simulation was moved to by
            // UpdateTime.
            var budget = new LinkBudgetProvider(tx, rx, 9.6).CalcLinkBudget(top.Item1);
            Console.WriteLine($"Link budget at {budget.PropPathLength:F0} km: EIRP {budget.EIRP:F1} dBW, Eb/N0 {budget.EbN0:F1} dB, margin {budget.LinkMargin:F1} dB");
        }
    }
}
