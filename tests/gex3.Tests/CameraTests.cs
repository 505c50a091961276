/*
 * Checks GCamera's pose by driving its static calls and reading its private static fields through
 * reflection. That state outlives each test, so the constructor starts the shared display once and
 * forces polar view on and rotation off through their toggles. It then resets and updates the
 * camera. Tick calls GTimer.Tick twice, 20 ms apart, so the frame time that scales movement is
 * above zero.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Xunit;

namespace gex3.Tests
{
	/// <summary> GCamera as GKeyboard and GMouse call it. </summary>
	public class CameraTests
	{
		public CameraTests()
		{
			Display.Start();
			if(!Field<bool>("viewPolar")) GCamera.ToggleViewMode();
			if(Field<bool>("isRotating")) GCamera.ToggleRotate();
			GCamera.Reset();
			GCamera.Update();
		}

		/// <summary>
		/// GetField gives null for a wrong name, which fails here as a NullReferenceException; a
		/// wrong T fails the cast.
		/// </summary>
		static T Field<T>(string name) { return (T)typeof(GCamera).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }

		static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.Equal(expected.X, actual.X, 0.01);
			Assert.Equal(expected.Y, actual.Y, 0.01);
			Assert.Equal(expected.Z, actual.Z, 0.01);
		}

		static void Raise(string handler, EventArgs e)
		{
			// Calls the form's protected On handler by reflection, which raises the event, so
			// handlers attached to the form run without real input.
			typeof(Form).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Display.Form, new object[] { e });
		}

		static void Tick()
		{
			GTimer.Tick();
			Thread.Sleep(20);
			GTimer.Tick();
		}

		[Fact]
		public void ResetPutsTheCameraOnMinusZLookingAtTheOrigin()
		{
			Near(new Vector3(0, 0, -1500), Field<Vector3>("pos"));
			Near(new Vector3(0, 0, 1), Field<Vector3>("dir"));

			Tick();
			GCamera.MoveLeft();
			GCamera.Look(0, 100, 50);
			GCamera.ToggleViewMode();
			GCamera.MoveForward();
			GCamera.Reset();
			GCamera.Update();
			Near(new Vector3(0, 0, -1500), Field<Vector3>("pos"));
			Near(new Vector3(0, 0, 1), Field<Vector3>("dir"));
		}

		[Fact]
		public void ForwardMovesTowardTheCentreBySpeedTimesFrameTime()
		{
			Tick();
			GCamera.MoveForward();
			GCamera.Update();
			// The centre moves with the camera: for a step of 3, pos goes from z -1500 to -1497
			// and center goes from 0 to 3.
			float step = Field<float>("speed") * GTimer.FScale;
			Assert.True(step > 0);
			Near(new Vector3(0, 0, -1500 + step), Field<Vector3>("pos"));
			Near(new Vector3(0, 0, step), Field<Vector3>("center"));
		}

		[Fact]
		public void KeysAndMouseAreReadAgainAfterTheWindowLosesFocus()
		{
			GMouse.Initialize(Display.Form);
			GKeyboard.Initialize(Display.Form);
			Raise("OnDeactivate", EventArgs.Empty);
			// The input devices now refuse reads until they are acquired again; the test expects
			// these Updates not to throw and the next frame to read keys again.
			GMouse.Update();
			GKeyboard.Update();

			Raise("OnKeyDown", new KeyEventArgs(Keys.W));
			Tick();
			GMouse.Update();
			GKeyboard.Update();
			Raise("OnKeyUp", new KeyEventArgs(Keys.W));
			GCamera.Update();
			Assert.True(Field<Vector3>("pos").Z > -1500, "W not read after the window came back");
		}

		[Fact]
		public void ViewModesKeepTheViewAndRotationTurnsPolarBackOn()
		{
			GCamera.Look(0, 100, 50);
			GCamera.Update();
			Vector3 pos = Field<Vector3>("pos"), dir = Field<Vector3>("dir");
			GCamera.ToggleViewMode();
			GCamera.Update();
			GCamera.ToggleViewMode();
			GCamera.Update();
			Near(pos, Field<Vector3>("pos"));
			Near(dir, Field<Vector3>("dir"));

			GCamera.ToggleViewMode();
			GCamera.ToggleRotate();
			Assert.True(Field<bool>("viewPolar"));
		}

		[Fact]
		public void MouseTurnsAboutTheCentreAndTheRightButtonZooms()
		{
			GCamera.Look(0, 100, 0);
			GCamera.Update();
			Vector3 offset = Field<Vector3>("pos") - Field<Vector3>("center");
			Assert.Equal(1500, offset.Length(), 0.1);
			Assert.True(offset.X < -100);

			GCamera.Look(2, 0, 100);
			GCamera.Update();
			offset = Field<Vector3>("pos") - Field<Vector3>("center");
			// 1500 × 1.002^100 ≈ 1832: the test expects the third argument, 100, to scale the
			// distance by 1.002 per unit.
			Assert.Equal(1500 * System.Math.Pow(1.002, 100), offset.Length(), 0.1);
		}
	}
}
