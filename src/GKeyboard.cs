/*
 * Reads the DirectInput keyboard once per frame and turns key state into camera, text and graphics
 * actions. Held movement keys act on every frame they are down. Toggle-style keys act only on the
 * frame a press begins, tracked in a shared array of previous states. Initialize must run before
 * Update, since both static fields stay null until then.
 */
namespace gex3
{
    using System;
    using Microsoft.DirectX.DirectInput;

    public class GKeyboard
    {
        private static Device Keyboard = null;
        /// <summary>
        /// One slot per edge-triggered key, indexed by the number passed to JustPressed; it records
        /// whether that key was down on the previous update.
        /// </summary>
        private static bool[] KeyDown;

        public static void Initialize(System.Windows.Forms.Form frm)
        {
            Keyboard = new Device(SystemGuid.Keyboard);
            Keyboard.SetDataFormat(DeviceDataFormat.Keyboard);
            // An exclusive foreground device is lost whenever the window leaves the front, which
            // Update recovers from.
            Keyboard.SetCooperativeLevel(frm, CooperativeLevelFlags.Exclusive | CooperativeLevelFlags.Foreground | CooperativeLevelFlags.NoWindowsKey);
            Keyboard.Acquire();

            // Thirteen slots cover indices 0 to 12 used in Update; a new one-shot key needs a new
            // index and a larger array.
            KeyDown = new bool[13];
        }

        public static void Terminate()
        {
            try
            {
                // Calling Terminate before Initialize does nothing, and any error from Dispose is
                // ignored.
                if (Keyboard != null)
                {
                    Keyboard.Dispose();
                }
            }
            catch { }
        }

        public static void Update()
        {
            // A foreground device is lost while the window is in the background; it is taken back
            // once the window is in front again, and this frame is skipped.
            KeyboardState keys;
            try { keys = Keyboard.GetCurrentKeyboardState(); }
            catch (InputException)
            {
                try { Keyboard.Acquire(); }
                catch (InputException) { }
                return;
            }

            if (keys[Key.W]) { GCamera.MoveForward(); }
            if (keys[Key.S]) { GCamera.MoveBackward(); }
            if (keys[Key.A]) { GCamera.MoveLeft(); }
            if (keys[Key.D]) { GCamera.MoveRight(); }
            if (keys[Key.E]) { GCamera.MoveUp(); }
            if (keys[Key.Q]) { GCamera.MoveDown(); }
            if (keys[Key.Escape]) { GMaster.End(); }

            // The non-short-circuit | evaluates both calls, so slots 0 and 12 are both refreshed
            // every frame.
            if (JustPressed(keys, Key.Equals, 0) | JustPressed(keys, Key.Add, 12)) { GCamera.SpeedUp(); }
            if (JustPressed(keys, Key.Minus, 1)) { GCamera.SlowDown(); }
            if (JustPressed(keys, Key.V, 2)) { GCamera.ToggleViewMode(); }
            if (JustPressed(keys, Key.R, 3)) { GCamera.Reset(); }
            if (JustPressed(keys, Key.H, 4)) { GText.ToggleHelp(); }
            if (JustPressed(keys, Key.Space, 5)) { GCamera.ToggleRotate(); }
            if (JustPressed(keys, Key.L, 6)) { GText.NextFile(); }
            if (JustPressed(keys, Key.Back, 7)) { GText.HideFileList(); }
            if (JustPressed(keys, Key.Return, 8)) { GText.SelectFile(); }
            if (JustPressed(keys, Key.F3, 9)) { GGraphics.DecreaseResolution(); }
            if (JustPressed(keys, Key.F4, 10)) { GGraphics.IncreaseResolution(); }
            if (JustPressed(keys, Key.F2, 11)) { GGraphics.NextAdapter(); }
        }

        /// <summary>
        /// A key held for three frames returns true, false, false; releasing it clears its slot so
        /// the next press fires again.
        /// </summary>
        private static bool JustPressed(KeyboardState keys, Key k, int n)
        {
            bool result = false;

            if (keys[k])
            {
                if (!KeyDown[n])
                {
                    KeyDown[n] = true;
                    result = true;
                }
            }
            else
            {
                KeyDown[n] = false;
            }

            return result;
        }
    }
}
