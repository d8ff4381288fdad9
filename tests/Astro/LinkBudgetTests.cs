/*
 * Places a satellite at rest in ITRF, 42164.17 km out over 0 N 10 E, with a ground site directly
 * below it, and hangs a transmitting antenna on the satellite and a receiving one on the site.
 * LinkBudgetProvider is then checked against the link equation worked out in decibels. The
 * LinkMarginAboveThreshold handler is attached before CalcLinkBudget runs, so the test sees
 * whether the margin over 9.6 dB was reported as positive.
 */
using System;
using Astro.Communications;
using Astro.DataTypes;
using Astro.Simulation;
using Astro.Utils.Enums;
using Xunit;

namespace Tests.Astro
{
    using Satellite = global::Astro.Simulation.Satellite;
    // A 12 GHz downlink from a geostationary satellite to a dish straight below it.
    public class LinkBudgetTests
    {
        /// <summary>
        /// Power ratio to decibels; Db(20) is about 13.01.
        /// </summary>
        private static double Db(double x) => 10 * Math.Log10(x);

        [Fact]
        public void DownlinkEbN0FollowsTheLinkEquation()
        {
            var epoch = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);
            var sim = new SolarSystemSimulation(epoch);
            double lon = 10 * Math.PI / 180, geo = 42164.17;
            var sat = new Satellite(new StateVector(geo * Math.Cos(lon), geo * Math.Sin(lon), 0, 0, 0, 0, epoch, ReferenceFrame.ITRF).TransformTo(ReferenceFrame.J2000));
            var site = new GroundSite(0, 10, 0);
            sim.Earth.AddChild(sat, site);

            var tx = new Antenna { Power = 20, Diameter = 1, Frequency = 12, Efficiency = 0.55, SystemNoiseTemp = 800, Bandwidth = 1e6 };
            var rx = new Antenna { Diameter = 3.7, Frequency = 12, Efficiency = 0.6, SystemNoiseTemp = 150, Bandwidth = 1e6 };
            sat.AddChild(tx);
            site.AddChild(rx);
            var provider = new LinkBudgetProvider(tx, rx, 9.6);
            bool aboveThreshold = false;
            provider.LinkMarginAboveThreshold += above => aboveThreshold = above;

            var budget = provider.CalcLinkBudget(epoch);

            double range = geo - 6378.137, c = 299792458, f = 12e9, k = 1.380649e-23;
            // Dish gain eta (pi D f / c)^2. For 3.7 m at 12 GHz with eta = 0.6 it is about 51.1
            // dBi.
            double gain(double d, double eta) => Db(eta * Math.Pow(Math.PI * d * f / c, 2));
            // The free-space loss is (4 pi R f / c)^2, hence twice Db of the ratio. Noise is k T B
            // with the receiver's 150 K, so the transmitter's 800 K plays no part.
            double ebn0 = Db(20) + gain(1, 0.55) + gain(3.7, 0.6) - 2 * Db(4 * Math.PI * range * 1000 * f / c) - Db(k) - Db(150) - Db(1e6);
            Assert.Equal(range, budget.PropPathLength, 0.01);
            Assert.Equal(ebn0, budget.EbN0, 0.01);
            Assert.Equal(ebn0 - 9.6, budget.LinkMargin, 0.01);
            Assert.True(aboveThreshold);
        }
    }
}
