using Microsoft.DirectX.DirectInput;

namespace gex3
{
	/// <summary> Primary input class, handles mouse only. </summary>
	public class GMouse
	{
		static Device Mouse = null;

		/// <summary> Initialize the mouse object. </summary>
		public static void Initialize(System.Windows.Forms.Form frm)
		{
			Mouse = new Device(SystemGuid.Mouse);
			Mouse.SetDataFormat(DeviceDataFormat.Mouse);
			// Exclusive foreground access means input arrives only while the window is in front,
			// and the system cursor is not shown.
			Mouse.SetCooperativeLevel(frm, CooperativeLevelFlags.Exclusive | CooperativeLevelFlags.Foreground | CooperativeLevelFlags.NoWindowsKey);

			Mouse.Acquire();
		}

		/// <summary> Releases all resources. </summary>
		public static void Terminate()
		{
			if(Mouse != null) Mouse.Dispose();
		}

		/// <summary> Updates the mouse device, is the primary stateful
		/// operation that triggers camera movements. The mouse device
		/// must be updated regularly for consistant operation. </summary>
		public static void Update()
		{
			// A foreground device is lost while the window is in the background; it is taken back
			// once the window is in front again, and this frame is skipped.
			MouseState state;
			try { state = Mouse.CurrentMouseState; }
			catch(InputException)
			{
				try { Mouse.Acquire(); }
				catch(InputException) { }
				return;
			}
			// The DirectInput mouse reports relative axes by default, so these are movement since
			// the last poll, not positions.
			int dx = state.X, dy = state.Y;
			byte[] buttons = state.GetMouseButtons();
			byte b = 0;
			// b is a bit mask: 1 for button 0, 2 for button 1, and 3 for both.
			if(buttons[0] > 0) b = 1;
			if(buttons[1] > 0) b += 2;
			// Look is only called on movement, so pressing a button without moving does nothing.
			if(dx != 0 || dy != 0) GCamera.Look(b, dx, dy); 
		}
	}
}
