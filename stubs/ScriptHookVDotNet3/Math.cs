// Stand-in for the game's script hook (GTA.Math), not the real library: a plain 3D vector
// with the arithmetic that the mod uses.
using System;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float DistanceTo(Vector3 position)
        {
            float dx = position.X - X, dy = position.Y - Y, dz = position.Z - Z;
            return (float)System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static Vector3 operator +(Vector3 left, Vector3 right)
            => new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

        public override string ToString() => FormattableString.Invariant($"{X:F2} {Y:F2} {Z:F2}");
    }
}
