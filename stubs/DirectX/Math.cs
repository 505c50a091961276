// Stand-in for the math of Managed DirectX 1.1 (namespace Microsoft.DirectX): only the members that
// src/ calls, with Direct3D's left-handed, row-vector conventions, handed on to System.Numerics.
using System;
using Numerics = System.Numerics;

namespace Microsoft.DirectX
{
	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
		Vector3(Numerics.Vector3 v) : this(v.X, v.Y, v.Z) { }

		internal Numerics.Vector3 ToNumerics() { return new Numerics.Vector3(X, Y, Z); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.ToNumerics() + b.ToNumerics()); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.ToNumerics() - b.ToNumerics()); }
		public static Vector3 operator -(Vector3 v) { return new Vector3(-v.ToNumerics()); }

		public void Scale(float s) { this = new Vector3(ToNumerics() * s); }
		public void Normalize() { this = new Vector3(Numerics.Vector3.Normalize(ToNumerics())); }
		public float Length() { return ToNumerics().Length(); }
		public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(Numerics.Vector3.Cross(a.ToNumerics(), b.ToNumerics())); }

		/// <summary> Transforms (X, Y, Z, 1) and divides by the resulting w. </summary>
		public void TransformCoordinate(Matrix m)
		{
			Numerics.Vector4 v = Numerics.Vector4.Transform(new Numerics.Vector4(ToNumerics(), 1), m.Value);
			this = new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
		}
	}

	public struct Matrix
	{
		internal Numerics.Matrix4x4 Value;

		Matrix(Numerics.Matrix4x4 value) { Value = value; }

		public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
		{
			Numerics.Vector3 e = eye.ToNumerics();
			Numerics.Vector3 z = Numerics.Vector3.Normalize(at.ToNumerics() - e);
			Numerics.Vector3 x = Numerics.Vector3.Normalize(Numerics.Vector3.Cross(up.ToNumerics(), z));
			Numerics.Vector3 y = Numerics.Vector3.Cross(z, x);
			return new Matrix(new Numerics.Matrix4x4(
				x.X, y.X, z.X, 0,
				x.Y, y.Y, z.Y, 0,
				x.Z, y.Z, z.Z, 0,
				-Numerics.Vector3.Dot(x, e), -Numerics.Vector3.Dot(y, e), -Numerics.Vector3.Dot(z, e), 1));
		}

		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
		{
			float h = 1 / (float)Math.Tan(fieldOfViewY / 2);
			float q = zfarPlane / (zfarPlane - znearPlane);
			return new Matrix(new Numerics.Matrix4x4(
				h / aspectRatio, 0, 0, 0,
				0, h, 0, 0,
				0, 0, q, 1,
				0, 0, -znearPlane * q, 0));
		}

		public static Matrix RotationY(float angle) { return new Matrix(Numerics.Matrix4x4.CreateRotationY(angle)); }
		public static Matrix RotationAxis(Vector3 axisRotation, float angle)
		{
			return new Matrix(Numerics.Matrix4x4.CreateFromAxisAngle(Numerics.Vector3.Normalize(axisRotation.ToNumerics()), angle));
		}
		public static Matrix Scaling(float x, float y, float z) { return new Matrix(Numerics.Matrix4x4.CreateScale(x, y, z)); }
		public static Matrix Translation(Vector3 v) { return new Matrix(Numerics.Matrix4x4.CreateTranslation(v.ToNumerics())); }
		public static Matrix Multiply(Matrix left, Matrix right) { return new Matrix(left.Value * right.Value); }
	}
}
