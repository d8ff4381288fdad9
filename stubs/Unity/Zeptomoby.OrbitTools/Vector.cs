// Stand-in for the project's fork of Zeptomoby.OrbitTools' Vector: a 3-vector of doubles with lower-case members.
using System;

namespace Zeptomoby.OrbitTools
{
    public class Vector
    {
        public double x;
        public double y;
        public double z;

        public Vector()
        {
        }

        public Vector(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector(Vector v) : this(v.x, v.y, v.z)
        {
        }

        public Vector(UnityEngine.Vector3 v) : this(v.x, v.y, v.z)
        {
        }

        /// <summary>A new zero vector each time, so callers may set its members.</summary>
        public static Vector zero => new Vector();

        public double magnitude => Math.Sqrt(sqrmagnitude);

        public double sqrmagnitude => x * x + y * y + z * z;

        public Vector normalized => Normalize(this);

        public static Vector Normalize(Vector v)
        {
            double m = v.magnitude;
            return m > 0 ? v / m : zero;
        }

        public double Dot(Vector v) => x * v.x + y * v.y + z * v.z;

        /// <summary>The cross product a x b (this vector is left as it is).</summary>
        public Vector Cross(Vector a, Vector b) =>
            new Vector(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        /// <summary>Rotates this vector in place about the z axis by <paramref name="radians"/>.</summary>
        public void RotateZ(double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians), nx = c * x - s * y;
            y = s * x + c * y;
            x = nx;
        }

        public static Vector operator +(Vector a, Vector b) => new Vector(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector operator -(Vector a, Vector b) => new Vector(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector operator -(Vector a) => new Vector(-a.x, -a.y, -a.z);

        public static Vector operator *(Vector a, double k) => new Vector(a.x * k, a.y * k, a.z * k);

        public static Vector operator *(double k, Vector a) => a * k;

        public static Vector operator /(Vector a, double k) => new Vector(a.x / k, a.y / k, a.z / k);

        public static explicit operator UnityEngine.Vector3(Vector v) => new UnityEngine.Vector3((float)v.x, (float)v.y, (float)v.z);
    }
}
