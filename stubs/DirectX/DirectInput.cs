// Stand-in for Managed DirectX 1.1's DirectInput (namespace Microsoft.DirectX.DirectInput), which
// runs only on Windows. It is not an input system: only the members that src/ calls, reading the
// keys and the mouse from the events of the window that SetCooperativeLevel names. The devices,
// all foreground ones in src/, are lost while that window is inactive, until Acquire is called again.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
	public static class SystemGuid
	{
		public static readonly Guid Keyboard = Guid.NewGuid(), Mouse = Guid.NewGuid();
	}

	public enum DeviceDataFormat { Keyboard, Mouse }
	[Flags] public enum CooperativeLevelFlags { Exclusive = 1, Foreground = 2, NoWindowsKey = 4 }

	public class InputException : Exception { }

	/// <summary> The keys that src/ reads, as the window's key codes. </summary>
	public enum Key
	{
		W = Keys.W, S = Keys.S, A = Keys.A, D = Keys.D, E = Keys.E, Q = Keys.Q, V = Keys.V, R = Keys.R, H = Keys.H, L = Keys.L,
		Equals = Keys.Oemplus, Add = Keys.Add, Minus = Keys.OemMinus, Back = Keys.Back, Return = Keys.Return,
		Space = Keys.Space, Escape = Keys.Escape, F2 = Keys.F2, F3 = Keys.F3, F4 = Keys.F4
	}

	public struct KeyboardState
	{
		readonly HashSet<Keys> held;

		internal KeyboardState(HashSet<Keys> held) { this.held = held; }

		public bool this[Key key] { get { return held.Contains((Keys)key); } }
	}

	public struct MouseState
	{
		readonly byte[] buttons;
		public readonly int X, Y;

		internal MouseState(int x, int y, byte[] buttons) { X = x; Y = y; this.buttons = buttons; }

		public byte[] GetMouseButtons() { return buttons; }
	}

	public class Device : IDisposable
	{
		readonly Guid device;
		readonly HashSet<Keys> held = new HashSet<Keys>(), pressed = new HashSet<Keys>();
		readonly byte[] buttons = new byte[8];
		Point read, pointer;
		bool moved, acquired;

		public Device(Guid deviceGuid) { device = deviceGuid; }

		public void SetDataFormat(DeviceDataFormat df) { }
		public void Acquire() { acquired = true; }

		public void SetCooperativeLevel(Control control, CooperativeLevelFlags flags)
		{
			if(device == SystemGuid.Keyboard)
			{
				control.KeyDown += OnKeyDown;
				control.KeyUp += OnKeyUp;
			}
			else
			{
				control.MouseMove += OnMouseMove;
				control.MouseDown += OnMouseDown;
				control.MouseUp += OnMouseUp;
			}
			((Form)control).Deactivate += OnDeactivate;
		}

		/// <summary> A device is lost when its window stops being the active one. </summary>
		void OnDeactivate(object sender, EventArgs e)
		{
			acquired = false;
			held.Clear();
			pressed.Clear();
			Array.Clear(buttons, 0, buttons.Length);
		}

		void OnKeyDown(object sender, KeyEventArgs e) { held.Add(e.KeyCode); pressed.Add(e.KeyCode); }
		void OnKeyUp(object sender, KeyEventArgs e) { held.Remove(e.KeyCode); }

		void OnMouseMove(object sender, MouseEventArgs e)
		{
			if(!moved) read = e.Location;
			moved = true;
			pointer = e.Location;
		}

		static int Button(MouseEventArgs e) { return e.Button == MouseButtons.Left ? 0 : e.Button == MouseButtons.Right ? 1 : 2; }
		void OnMouseDown(object sender, MouseEventArgs e) { buttons[Button(e)] = 0x80; }
		void OnMouseUp(object sender, MouseEventArgs e) { buttons[Button(e)] = 0; }

		/// <summary> The frame loop never returns to the message loop, so each read first lets the
		/// window handle its pending messages. A key pressed since the last read counts as held. </summary>
		public KeyboardState GetCurrentKeyboardState()
		{
			Application.DoEvents();
			if(!acquired) throw new InputException();
			HashSet<Keys> state = new HashSet<Keys>(held);
			state.UnionWith(pressed);
			pressed.Clear();
			return new KeyboardState(state);
		}

		/// <summary> X and Y are the pointer's movement since the last read. </summary>
		public MouseState CurrentMouseState
		{
			get
			{
				Application.DoEvents();
				if(!acquired) throw new InputException();
				MouseState state = new MouseState(pointer.X - read.X, pointer.Y - read.Y, (byte[])buttons.Clone());
				read = pointer;
				return state;
			}
		}

		public void Dispose() { }
	}
}
