using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace gex3.Tests
{
	/// <summary> The program's graphics on a form of the tests' own, started once as
	/// GMaster.Initialize starts them, and what a frame of it shows on the screen. </summary>
	static class Display
	{
		static Form form;
		public static Form Form { get { return form; } }

		public static void Start()
		{
			if(form != null) return;
			form = new Form();
			GGraphics.Initialize(form);
			GText.Initialize();
		}

		public static string Write(string text)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary> Renders a frame and counts the pixels of the window that match. </summary>
		public static int Count(Func<Color, bool> match)
		{
			GGraphics.Render();
			Thread.Sleep(200);
			return Count(new Rectangle(form.Location, new Size(GGraphics.Width, GGraphics.Height)), match);
		}

		/// <summary> Counts the pixels of that part of the screen that match. </summary>
		public static int Count(Rectangle area, Func<Color, bool> match)
		{
			using(Bitmap shot = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb))
			{
				using(Graphics g = Graphics.FromImage(shot))
					g.CopyFromScreen(area.Location, Point.Empty, shot.Size);
				BitmapData bits = shot.LockBits(new Rectangle(Point.Empty, shot.Size), ImageLockMode.ReadOnly, shot.PixelFormat);
				int[] pixels = new int[shot.Width * shot.Height];
				Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
				shot.UnlockBits(bits);
				return pixels.Count(p => match(Color.FromArgb(p)));
			}
		}

		public static bool Yellow(Color c) { return c.R > 200 && c.G > 200 && c.B < 60; }
		public static bool Purple(Color c) { return c.R > 100 && c.G < 30 && c.B > 100; }
		public static bool White(Color c) { return c.R > 240 && c.G > 240 && c.B > 240; }
	}
}
