/*
 * Renders frames on the shared display and counts screen pixels by colour to check the help and
 * debug overlays and the changes of mode and adapter. Every point is loaded with colour value 0,
 * which the Purple match detects.
 */
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace gex3.Tests
{
	/// <summary> The overlays, F3 / F4 and F2 through GText and GGraphics, on the screen. </summary>
	public class GraphicsTests
	{
		public GraphicsTests()
		{
			Display.Start();
			GData.LoadSet(Display.Write("1.5,2.5,3.5,0\n51.5,12.5,8.5,0\n26.5,7.5,6,0\n"));
		}

		static void Mode(int width, int height)
		{
			Assert.Equal(width + "x" + height, GGraphics.Width + "x" + GGraphics.Height);
			Assert.True(Display.Count(Display.Purple) > 0, "no points drawn at " + width + "x" + height);
		}

		[Fact]
		public void HelpShowsAndHidesAndDebugShowsTheStatusLine()
		{
			int without = Display.Count(Display.Yellow);
			GText.ToggleHelp();
			int help = Display.Count(Display.Yellow);
			GText.ToggleHelp();
			Assert.True(help > without + 1000);
			Assert.Equal(without, Display.Count(Display.Yellow));

			GText.SetDebug(true);
			int debug = Display.Count(Display.Yellow);
			GText.SetDebug(false);
			Assert.True(debug > without + 1000);
		}

		[Fact]
		public void F3AndF4StepThroughTheListedModesAndKeepDrawing()
		{
			// The mode steps stop at both ends: three raises reach 1024×768, two lowerings from
			// 800×600 stay at 640×480, and a third raise from 640×480 stays at 1024×768.
			for(int i = 0; i < 3; i++) GGraphics.IncreaseResolution();
			Mode(1024, 768);
			GGraphics.DecreaseResolution();
			Mode(800, 600);
			GGraphics.DecreaseResolution();
			GGraphics.DecreaseResolution();
			Mode(640, 480);
			GGraphics.IncreaseResolution();
			GGraphics.IncreaseResolution();
			GGraphics.IncreaseResolution();
			Mode(1024, 768);
		}

		[Fact]
		public void F2MovesToTheNextAdapterAndRebuildsTheBufferAndFont()
		{
			// The test needs exactly two screens, since Manager lists one adapter per screen, so a
			// second NextAdapter call comes back to adapter 0.
			Assert.Equal(2, Screen.AllScreens.Length);
			for(int i = 0; i < 3; i++) GGraphics.IncreaseResolution();
			VertexBuffer old = GGalaxy.Vertices;

			GGraphics.NextAdapter();
			Assert.Equal(1, GGraphics.GetDevice().CreationParameters.AdapterOrdinal);
			Mode(640, 480);
			Assert.True(old.Disposed);
			Assert.False(GGalaxy.Vertices.Disposed);
			GText.SetDebug(true);
			Assert.True(Display.Count(Display.Yellow) > 1000);
			GText.SetDebug(false);

			GGraphics.NextAdapter();
			Assert.Equal(0, GGraphics.GetDevice().CreationParameters.AdapterOrdinal);
			Mode(640, 480);
		}
	}
}
