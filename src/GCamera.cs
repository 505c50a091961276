/*
 * Drives one static view camera in two modes: in polar mode the eye sits at center plus the polar
 * offset and looks back toward center, and otherwise pos and dir move freely. Move methods shift
 * pos, and also center unless auto-rotation runs, by speed times GTimer.FScale. Update spins the
 * offset while rotating, then SetView rebuilds pos and dir from it in polar mode and hands a
 * LookAtLH matrix to GGraphics.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace gex3
{
	/// <summary>
	/// Summary description for Camera.
	/// </summary>
	public class GCamera
	{
		private static bool viewPolar = true;
		private static bool isRotating = false;
		private static float speed = 200f, sens = 0.003f;
		private static Vector3 polar, center;
		private static Vector3 pos, dir;

		public static void MoveForward()
		{
			Vector3 v = dir;
			v.Scale(GTimer.FScale * speed);
			pos += v;
			if(!isRotating) center += v;
		}
		public static void MoveBackward()
		{
			Vector3 v = dir;
			v.Scale(GTimer.FScale * speed);
			pos -= v;
			if(!isRotating) center -= v;
		}

		public static void MoveLeft()
		{
			// Crossing dir with up gives the left vector in this left-handed system, e.g. dir
			// (0,0,1) yields (-1,0,0); it is not normalized, so strafing slows as dir tilts up or
			// down.
			Vector3 v = Vector3.Cross(dir, new Vector3(0, 1, 0));
			v.Scale(GTimer.FScale * speed);
			pos += v;
			if(!isRotating) center += v;
		}
		public static void MoveRight()
		{
			Vector3 v = Vector3.Cross(dir, new Vector3(0, 1, 0));
			v.Scale(GTimer.FScale * speed);
			pos -= v;
			if(!isRotating) center -= v;
		}

		public static void MoveUp()
		{
			Vector3 v = new Vector3(0, 1, 0);
			v.Scale(GTimer.FScale * speed);
			pos += v;
			if(!isRotating) center += v;
		}
		public static void MoveDown()
		{
			Vector3 v = new Vector3(0, 1, 0);
			v.Scale(GTimer.FScale * speed);
			pos -= v;
			if(!isRotating) center -= v;
		}

		/// <summary>
		/// dir always turns; the polar offset changes only without auto-rotation: code 0 turns it
		/// with dir, and code 2 scales its length by 1.002^dy, e.g. dy 100 gives a factor of about
		/// 1.22.
		/// </summary>
		public static void Look(int but, int dx, int dy)
		{
			float xsens, ysens;
			xsens = dx * sens;
			ysens = dy * sens;

			dir = RotateVector(dir, xsens, ysens);
			dir.Normalize();
			if(isRotating) return;

			if(but == 0) polar = RotateVector(polar, xsens, ysens);
			//right
			if(but == 2) polar.Scale((float)Math.Pow(1.002, dy));
		}

		public static void SpeedUp()
		{
			speed *= 1.25f;
		}
		public static void SlowDown()
		{
			speed *= 0.8f;
		}

		public static void ToggleViewMode()
		{
			viewPolar = !viewPolar;
			if(viewPolar) SetCartToPolar();
			else          SetPolarToCart();
		}

		public static void ToggleRotate()
		{
			isRotating = !isRotating;
			// Rotation only spins the polar offset, so turning it on also switches to polar mode.
			if(isRotating && !viewPolar) ToggleViewMode();
		}

		/// <summary>
		/// Puts the orbit centre at the origin and the camera on -Z, far enough back that the
		/// 1000-unit extent of a loaded data set fits the view.
		/// </summary>
		public static void Reset()
		{
			center = new Vector3(0, 0, 0);
			polar = new Vector3(0, 0, -1500);
			SetPolarToCart();
		}

		/// <summary>
		/// Places the orbit centre the current orbit distance ahead of the eye along dir, then
		/// stores the eye's offset from it, so the view itself does not change.
		/// </summary>
		private static void SetCartToPolar()
		{
			center = dir;
			center.Normalize();
			center.Scale(polar.Length());
			center += pos;

			polar = pos - center;
		}
		private static void SetPolarToCart()
		{
			pos = center + polar;
			dir = -polar;
			dir.Normalize();
		}

		public static void Update()
		{
			if(isRotating)
			{
				polar = RotateVector(polar, -0.005f * speed * GTimer.FScale, 0);
			}

			SetView();
		}

		private static void SetView()
		{
			if(viewPolar)  SetPolarToCart();

			Matrix mat = Matrix.LookAtLH(pos, pos + dir, new Vector3(0, 1, 0));
			GGraphics.SetView(mat);
			
		}

		private static Vector3 RotateVector(Vector3 v, float x, float y)
		{
			v.TransformCoordinate(Matrix.RotationY(x));

			Vector3 pitched = v;
			Matrix mat = Matrix.RotationAxis(Vector3.Cross(new Vector3(0, 1, 0), v), y);
			pitched.TransformCoordinate(mat);
			
			// Cross(v, up).X equals -v.Z, so the pitch is dropped and only the yaw kept whenever
			// pitching would change the sign of Z.
			if(Math.Sign(Vector3.Cross(pitched, new Vector3(0, 1, 0)).X) != Math.Sign(Vector3.Cross(v, new Vector3(0, 1, 0)).X))
				return v;

			return pitched;
		}
	}
}
