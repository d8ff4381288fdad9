using System;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using Astro.DataTypes;
using Astro.OrbitDetermination.Utils;
using Astro.Utils;

namespace Astro.OrbitDetermination
{
    /// <summary>
    /// Methods for performing initial orbit determination. The "Gibbs"
    /// method is generally used for sparser data while "HerrickGibbs"
    /// requires greater data density.
    /// </summary>
    public static class IOD
    {
        /// <summary>
        /// Compute a velocity vector using three observations by Herrick Gibbs (density data).
        /// If the three observations are separated by more than 5 degrees the "Gibbs" method
        /// should be used. If the data is not coplanar, use the "LambertUniversal" or
        /// "LambertBattin" method.
        /// </summary>
        /// <param name="ob1">Observation at time 1.</param>
        /// <param name="ob2">Observation at time 2.</param>
        /// <param name="ob3">Observation at time 3.</param>
        /// <param name="mu">(km^3/s^2). The gravitational parameter of the central body, default is Earth.</param>
        public static StateVector HerrickGibbs(Observation ob1, Observation ob2, Observation ob3, double mu = Constants.MuKm)
        {
            Vector3D r1 = ob1.Position;
            Vector3D r2 = ob2.Position;
            Vector3D r3 = ob3.Position;

            // coplanarity
            Vector3D num1 = r2.CrossProduct(r3);
            // The angle is 90° minus the angle between r1 and the normal of the (r2, r3) plane, so
            // it is 0° when all three vectors share a plane. More than 1° out of plane is
            // rejected.
            Angle theta = Angle.FromDegrees(90) - Angle.FromRadians(Math.Acos(num1.DotProduct(r1) / (num1.Length * r1.Length)));
            if (Math.Abs(theta.Degrees) > 1)
                throw new ArgumentException("Position vectors must be coplanar.");
            // check size
            Angle theta12 = Angle.FromRadians(Math.Acos(r1.DotProduct(r2) / (r1.Length * r2.Length)));
            Angle theta23 = Angle.FromRadians(Math.Acos(r2.DotProduct(r3) / (r2.Length * r3.Length)));
            // The Taylor-series velocity is only accepted when each adjacent pair of positions is
            // at most 5° apart. Gibbs takes the opposite case (below 1°), so 1° to 5° suits both.
            if (theta12.Degrees > 5 || theta23.Degrees > 5)
                throw new ArgumentException("Observations are too sparse. Use Gibbs instead.");

            // Seconds between epochs. The inputs are expected in time order, so dt13 = dt12 +
            // dt23. All three are divisors below, so the three epochs must differ.
            double
                dt12 = ob2.DateTimeUtc.Subtract(ob1.DateTimeUtc).TotalSeconds,
                dt13 = ob3.DateTimeUtc.Subtract(ob1.DateTimeUtc).TotalSeconds,
                dt23 = ob3.DateTimeUtc.Subtract(ob2.DateTimeUtc).TotalSeconds;

            // computation
            Vector3D v2 = (
                    r1.ScaleBy(-dt23 * ((1 / dt12 / dt13) + (mu / 12 / Math.Pow(r1.Length, 3)))) +
                    r2.ScaleBy((dt23 - dt12) * ((1 / dt12 / dt23) + (mu / 12 / Math.Pow(r2.Length, 3)))) +
                    r3.ScaleBy(dt12 * ((1 / dt23 / dt13) + (mu / 12 / Math.Pow(r3.Length, 3))))
                );
            // The velocity belongs to the middle observation, so the state takes ob2's position,
            // epoch and frame.
            return new StateVector(ob2.Position, v2, ob2.DateTimeUtc, ob2.Frame);
        }

        /// <summary>
        /// Compute a velocity vector using three observations by Gibbs (sparser data).
        /// The three observations must not be closely spaced (within 1 degree). If they are, use
        /// the "HerrickGibbs" method.
        /// </summary>
        /// <param name="ob1">Observation at time 1.</param>
        /// <param name="ob2">Observation at time 2.</param>
        /// <param name="ob3">Observation at time 3.</param>
        /// <param name="mu">(km^3/s^2). The gravitational parameter of the central body, default is Earth.</param>
        public static StateVector Gibbs(Observation ob1, Observation ob2, Observation ob3, double mu = Constants.MuKm)
        {
            Vector3D r1 = ob1.Position;
            Vector3D r2 = ob2.Position;
            Vector3D r3 = ob3.Position;

            // coplanarity
            Vector3D num10 = r1.CrossProduct(r2);
            Vector3D num20 = r2.CrossProduct(r3);
            Vector3D num30 = r3.CrossProduct(r1);
            // This is the same out-of-plane angle as in HerrickGibbs: the asin of r1 against the
            // unit normal of r2×r3 equals 90° minus the acos of it.
            Angle theta = Angle.FromRadians(Math.Asin(num20.DotProduct(r1) / (num20.Length * r1.Length)));
            if (Math.Abs(theta.Degrees) > 1)
                throw new ArgumentException("Position vectors must be coplanar.");

            // check size
            Angle theta12 = Angle.FromRadians(Math.Acos(r1.DotProduct(r2) / (r1.Length * r2.Length)));
            Angle theta23 = Angle.FromRadians(Math.Acos(r2.DotProduct(r3) / (r2.Length * r3.Length)));
            // Below 1° separation the cross products below shrink toward zero and the Gibbs result
            // loses precision, hence the switch to HerrickGibbs.
            if (theta12.Degrees < 1 || theta23.Degrees < 1)
                throw new ArgumentException("Observations are too closely spaced. Use HerrickGibbs instead.");

            // computation with derivation simplification
            Vector3D num1 = (num20.ScaleBy(r1.Length) + num30.ScaleBy(r2.Length) + num10.ScaleBy(r3.Length));
            // The sum of the three pairwise cross products. It is normal to the orbit plane when
            // the positions are coplanar, and its cross with r2 below lies in the plane.
            Vector3D num2 = num10 + num20 + num30;
            Vector3D D = r1.ScaleBy(r2.Length - r3.Length) + r2.ScaleBy(r3.Length - r1.Length) + r3.ScaleBy(r1.Length - r2.Length);
            Vector3D S = num2.CrossProduct(r2);
            // Common scale sqrt(mu / (|num1|·|num2|)). Zero-length num1 or num2 makes this
            // infinite.
            double num3 = Math.Sqrt(mu / (num1.Length * num2.Length));
            // v2 = num3·((num2×r2)/|r2| + D). The first term points along the orbit at r2, and the
            // second corrects for the differences in radius.
            Vector3D v2 = ((S.ScaleBy(num3 / r2.Length)) + (D.ScaleBy(num3)));
            return new StateVector(r2, v2, ob2.DateTimeUtc, ob2.Frame);
        }

        /// <summary>
        /// Compute a velocity vector using three observations by Herrick Gibbs (density data).
        /// </summary>
        /// <param name="obset">Observation set containing at least three observations.</param>
        /// <param name="mu">(km^3/s^2). The gravitational parameter of the central body, default is Earth.</param>
        public static StateVector HerrickGibbs(ObservationSet obset, double mu = Constants.MuKm)
        {
            obset.CheckSize(true);
            // The set keeps itself sorted by time, so these are the three most recent epochs in
            // ascending order.
            var (ob1, ob2, ob3) = obset.GetLatestThreeObs();

            return HerrickGibbs(ob1, ob2, ob3, mu);
        }

        /// <summary>
        /// Compute a velocity vector using three observations by Gibbs (sparser data).
        /// </summary>
        /// <param name="obset">Observation set containing at least three observations.</param>
        /// <param name="mu">(km^3/s^2). The gravitational parameter of the central body, default is Earth.</param>
        public static StateVector Gibbs(ObservationSet obset, double mu = Constants.MuKm)
        {
            obset.CheckSize(true);
            var (ob1, ob2, ob3) = obset.GetLatestThreeObs();

            return Gibbs(ob1, ob2, ob3, mu);
        }

        /// <summary>
        /// Solve Lambert's problem using universal variables to find the velocity vector
        /// of the two given positions.
        /// </summary>
        /// <param name="start">Start time for the new object.</param>
        /// <param name="rf">Reference frame the new object.</param>
        /// <param name="r0">(kilometers). Inertial starting position.</param>
        /// <param name="r1">(kilometers). Inertial ending position.</param>
        /// <param name="dt">(seconds). Duration from start to end.</param>
        /// <param name="nrev">(revolutions). Number of revolutions to perform.</param>
        /// <param name="shortWay">Travel short or long way.</param>
        /// <param name="minimizeDv">Minimize or maximize delta velocity.</param>
        /// <param name="waitTime">(seconds). Minimum wait time in between revolutions.</param>
        /// <param name="minAltitudeKm">(kilometers). Minimum flight height of the trajectory(if applicable).</param>
        public static (StateVector vi, StateVector vf) LambertUniversal(
            DateTime start,
            Astro.Utils.Enums.ReferenceFrame rf,
            Vector3D r0,
            Vector3D r1,
            double dt,
            int nrev,
            bool shortWay = true,
            bool minimizeDv = true,
            double waitTime = 0,
            double minAltitudeKm = 200)
        {
            // handle aggregate options
            char path = shortWay == true ? 'S' : 'L';
            // The solver takes one-letter codes rather than booleans. These letters must stay in
            // step with the codes LambertUtils checks.
            char pathchoice = minimizeDv == true ? 'L' : 'H';

            // solve
            LambertUtils.Lambertuniv(
                r0, r1, path, pathchoice, nrev, waitTime,
                dt, -50, minAltitudeKm, 'n',
                out Vector3D v1vect, out Vector3D v2vect, out char errorFlag,
                out string psi, out string psiorig);

            // check
            if (errorFlag == 'y')
                throw new Propagation.Utils.PropagatorExeption("The trajectory will crash into the earth. " +
                    "Increasing 'dt' and using 'shortWay = false' might fix this.");

            // return
            var sv0 = new StateVector(r0, v1vect, start, rf);
            // Both states share the frame rf. The arrival epoch is start plus dt seconds, so dt
            // must fit DateTime.AddSeconds.
            var sv1 = new StateVector(r1, v2vect, start.AddSeconds(dt), rf);
            return (sv0, sv1);
        }

        /// <summary>
        /// Solve Lambert's problem using Battin's method to find the velocity vector
        /// of the two given positions.
        /// </summary>
        /// <param name="start">Start time for the new object.</param>
        /// <param name="rf">Reference frame the new object.</param>
        /// <param name="r0">(kilometers). Inertial starting position.</param>
        /// <param name="r1">(kilometers). Inertial ending position.</param>
        /// <param name="dt">(seconds). Duration from start to end.</param>
        /// <param name="nrev">(revolutions). Number of revolutions to perform.</param>
        /// <param name="shortWay">Travel short or long way.</param>
        /// <param name="minimizeDv">Minimize or maximize delta velocity.</param>
        /// <param name="waitTime">(seconds). Minimum wait time in between revolutions.</param>
        /// <param name="minAltitudeKm">(kilometers). Minimum flight height of the trajectory(if applicable).</param>
        public static (StateVector vi, StateVector vf) LambertBattin(
            DateTime start,
            Astro.Utils.Enums.ReferenceFrame rf,
            Vector3D r0,
            Vector3D r1,
            double dt,
            int nrev,
            bool shortWay = true,
            bool minimizeDv = true,
            double waitTime = 0,
            double minAltitudeKm = 200)
        {
            // handle aggregate options
            char path = shortWay == true ? 'S' : 'L';
            // Uses the same letter codes as LambertUniversal.
            char pathchoice = minimizeDv == true ? 'L' : 'H';

            // solve
            LambertUtils.Lambertbattin(
                r0, r1, new Vector3D(),
                path, pathchoice, nrev,
                dt, waitTime, minAltitudeKm, 'n',
                out Vector3D v1vect, out Vector3D v2vect,
                out char errorFlag, out string psi, out string psiorig);

            // check
            if (errorFlag == 'y')
                throw new Propagation.Utils.PropagatorExeption("The trajectory will crash into the earth. " +
                    "Increasing 'dt' and using 'shortWay = false' might fix this.");

            // return
            var sv0 = new StateVector(r0, v1vect, start, rf);
            // The arrival epoch is start plus dt seconds, in the same frame as the departure
            // state.
            var sv1 = new StateVector(r1, v2vect, start.AddSeconds(dt), rf);
            return (sv0, sv1);
        }
    }
}
