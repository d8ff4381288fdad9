/*
 * Builds a radio link budget between two antennas. LinkBudgetProvider checks at construction that
 * both antennas have parents and the same modulation and polarization, then points each antenna at
 * the other. CalcLinkBudget sums decibel terms for a given UTC into a LinkBudget snapshot, which
 * carries the epoch, path length, EIRP, Eb/N0, margin and BER; its loss fields are left out of
 * JSON. The threshold properties pass through validating setters, and after each calculation the
 * provider raises its events when the margin exceeds, or the BER falls below, the stored
 * thresholds.
 */
using Astro.Simulation;
using Astro.Simulation.Utils.Exceptions;
using MathNet.Spatial.Euclidean;
using Newtonsoft.Json;
using System;

namespace Astro.Communications
{
    /// <summary>
    /// Value snapshot of one calculation. The JSON names record the units (km, dB, Hz) that the
    /// provider's arithmetic assumes.
    /// </summary>
    [Serializable]
    public struct LinkBudget
    {
        [JsonProperty("epoch")]
        public DateTime EpochUtc { get; set; }

        [JsonProperty("propagation_path_length_km")]
        public double PropPathLength { get; set; }

        [JsonProperty("eirp_dB")]
        public double EIRP { get; set; }

        [JsonProperty("bandwidth_Hz")]
        public double Bandwidth { get; set; }

        [JsonProperty("ebn0_required_dB")]
        public double RequiredEbNo { get; set; }

        [JsonProperty("ebn0_dB")]
        public double EbN0 { get; set; }

        [JsonProperty("link_margin_dB")]
        public double LinkMargin { get; set; }

        [JsonProperty("ber")]
        public double BER { get; set; }

        /// <summary>
        /// Added, not subtracted, into both EIRP and Eb/N0 as a signed decibel term, so a loss has
        /// to be given as a negative value.
        /// </summary>
        [JsonIgnore]
        public double TransmitterLineLoss { get; set; }

        [JsonIgnore]
        public double PropPolarizationLoss { get; set; }

        /// <summary>
        /// Added to LinkMargin only, after Eb/N0 is computed, so it shifts the margin without
        /// changing Eb/N0.
        /// </summary>
        [JsonIgnore]
        public double ImplementationLoss { get; set; }
    }

    [Serializable]
    public class LinkBudgetProvider
    {
        /// <summary>
        /// Both thresholds start at 0, and only the validating setters below change them.
        /// </summary>
        private double _lmthresh;
        private double _berthresh;

        /// <summary>
        /// CalcLinkBudget raises this only inside the matching if-test, so the bool it passes is
        /// always true.
        /// </summary>
        public event Action<bool> LinkMarginAboveThreshold;

        public event Action<bool> BERBelowThreshold;

        public LinkBudgetProvider(
            Antenna transmitter, Antenna receiver, double requiredEbN0)
        {
            // Parents are required because PropPathLength and the attitude lookups go through the
            // parent objects' positions.
            if (transmitter.Parent == null || receiver.Parent == null)
                throw new SimObjectException(
                    "Both antennas must have parent objects.");

            // assert that the tx/rx environment is configured properly
            if (transmitter.Modulation != receiver.Modulation)
                throw new ArgumentException(
                    "Transmitter and receiver must have the same modulation");

            if (transmitter.Polarization != receiver.Polarization)
                throw new ArgumentException(
                    "Transmitter and receiver must have the same polarization");

            // get objects
            Transmitter = transmitter;
            Receiver = receiver;
            RequiredEbNo = requiredEbN0;

            // point them at each other
            Transmitter.PointToTarget(Receiver);
            // Mutual pointing is set once here; CalcLinkBudget later measures the remaining
            // attitude mismatch at each epoch as pointing error.
            Receiver.PointToTarget(Transmitter);
        }

        /// <summary>
        /// Distance between the two parent positions, recomputed on every read. CalcLinkBudget
        /// multiplies it by 1000 to get metres, so it is taken to be in km.
        /// </summary>
        [JsonProperty("propagation_path_length_km")]
        public double PropPathLength =>
            (Transmitter.Parent.SimPosition - Receiver.Parent.SimPosition).Length;

        [JsonIgnore]
        public Antenna Transmitter { get; }

        [JsonIgnore]
        public Antenna Receiver { get; }

        [JsonProperty("ebn0_required_dB")]
        public double RequiredEbNo { get; set; }

        [JsonIgnore]
        public double LinkMarginThreshold
        {
            get => _lmthresh; set => SetLinkMarginThreshold(value);
        }

        [JsonIgnore]
        public double BERThreshold
        {
            get => _berthresh; set => SetBERThreshold(value);
        }

        /// <summary>
        /// Calculates the link budget and BER of this scenario.
        /// </summary>
        /// <param name="utc">The dateimte in UTC at which to calculate the 
        /// parameters.</param>
        /// <returns>A <see cref="LinkBudget"/> instance.</returns>
        public LinkBudget CalcLinkBudget(DateTime utc)
        {
            // init new struct
            var line = new LinkBudget()
            {
                PropPathLength = PropPathLength,
                EpochUtc = utc,
                Bandwidth = Transmitter.Bandwidth,
                RequiredEbNo = RequiredEbNo,
            };

            // set antenna pointing errors at utc 

            Antenna tx = Transmitter;
            // Pointing error is the angle between this antenna's attitude and the reverse of the
            // other antenna's attitude, both in the transmitter's frame; two antennas facing
            // exactly at each other give 0.
            tx.PointingError = tx.GetAttitude(utc, tx.SimFrame)
                .AngleTo(Receiver.GetAttitude(utc, tx.SimFrame).Negate());

            Antenna rx = Receiver;
            // The receiver's error uses the transmitter's frame as well, so both angles are
            // measured in one frame.
            rx.PointingError = rx.GetAttitude(utc, tx.SimFrame)
                .AngleTo(Transmitter.GetAttitude(utc, tx.SimFrame).Negate());

            // transmitter equation ----------------------------------------

            // power to decibel
            double pout_w = Transmitter.Power;
            // Watts to dBW: 10 W gives 10·log10(10) = 10 dBW, and a power of 0 gives negative
            // infinity.
            double rpout_w = 10.0 * Math.Log10(pout_w);

            
            // transmitter antenna gain
            var dia_t = Transmitter.Diameter;
            // Beamwidth in degrees from 21/(f·D). The 1E+9 scaling below implies frequency is in
            // GHz, with diameter in metres; e.g. 2 GHz and 0.5 m give 21/2/0.5 = 21 degrees.
            var pgain_tm = 21.0 / Transmitter.Frequency / Transmitter.Diameter;

            // Ideal dish gain in dBi. For D = 1 m, f = 10 GHz (1E10 Hz) and efficiency 0.55:
            // -159.59 + 0 + 200 - 2.60 ≈ 37.8 dBi.
            double rgt_ideal = -159.59 + 20 * Math.Log10(dia_t) + 20 * Math.Log10(Transmitter.Frequency * 1E+9) + 10 * Math.Log10(Transmitter.Efficiency);
            // Pointing loss is -12·(error/beamwidth)² dB, so an error of half the beamwidth costs
            // 12·0.25 = 3 dB.
            double rgt_offset = -12 * Math.Pow(Transmitter.PointingError.Degrees / pgain_tm, 2);

            double rgain_t = rgt_ideal + rgt_offset;

            // effective isotropic radiating power
            line.EIRP = rpout_w + line.TransmitterLineLoss + rgain_t;

            // receiver equation ------------------------------------------

            // receiver antenna gain
            var dia_r = Receiver.Diameter;
            var pgain_rm = 21.0 / Receiver.Frequency / Receiver.Diameter;
            double rgr_ideal = -159.59 + 20 * Math.Log10(dia_r)
                + 20 * Math.Log10(Receiver.Frequency * 1E+9)
                + 10 * Math.Log10(Receiver.Efficiency);


            
            // Same gain and pointing-loss formulas as the transmitter, using the receiver's own
            // frequency, diameter and efficiency.
            double rgr_offset = -12 * Math.Pow(Receiver.PointingError.Degrees / pgain_rm, 2);
            
            double rgain_r = rgr_ideal + rgr_offset;

            // free space path loss
            double rloss_fs = 147.55
                - 20 * Math.Log10(line.PropPathLength * 1000)
                - 20 * Math.Log10(Transmitter.Frequency * 1E+9);

            // calculate Eb/N0, link margin and BER
            line.EbN0 = rpout_w              // transmit power
                + line.TransmitterLineLoss   // transmitter coax loss
                + rgt_ideal                  // transmitter ideal gain
                + rgt_offset                 // transmitter pointing loss
                + rgr_offset                 // receiver pointing loss
                + rloss_fs                   // free space path loss
                + line.PropPolarizationLoss  // polarization loss
                + rgr_ideal                  // receiver ideal antenna gain
                + 228.6                      // Boltzmann's constant
                - 10 * Math.Log10(Receiver.SystemNoiseTemp) // noise temp
                - 10 * Math.Log10(Transmitter.Bandwidth) // bandwidth
                ;

            // Eb/N0 above is a pure dB sum: 228.6 is -10·log10 of Boltzmann's constant, and noise
            // temperature and bandwidth are subtracted. The path-loss term 147.55 - 20log d(m) -
            // 20log f(Hz) is negative, e.g. about -158.5 dB for 1000 km at 2 GHz. The margin is
            // then Eb/N0 minus the requirement: 12 dB against 9.6 dB required gives 2.4 dB.
            line.LinkMargin = line.EbN0 - line.RequiredEbNo +
                              line.ImplementationLoss;
            line.BER = 0.0;

            // do events
            if (line.LinkMargin > LinkMarginThreshold)
                LinkMarginAboveThreshold?.Invoke(
                    line.LinkMargin > LinkMarginThreshold);

            if (line.BER < BERThreshold)
                BERBelowThreshold?.Invoke(line.BER < BERThreshold);

            return line;
        }

        protected void SetLinkMarginThreshold(double threshold)
        {
            // !(x > 0) is also true for NaN, so zero, negative and NaN thresholds all throw.
            if (!(threshold > 0))
                throw new ArgumentException(
                    "Threshold must be greater than 0");

            _lmthresh = threshold;
        }

        protected void SetBERThreshold(double threshold)
        {
            if (!(threshold > 0))
                throw new ArgumentException(
                    "Threshold must be greater than 0");

            _berthresh = threshold;
        }
    }
}
