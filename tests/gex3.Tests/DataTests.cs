/*
 * Writes small point files to temporary paths and loads them with GData.LoadSet, checking the
 * count, the scale and the colour set from each line's fourth value. The constructor sets alpha 40
 * before every test. Channels requires that value in the alpha byte but lets each colour channel
 * be off by one for rounding.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using Microsoft.DirectX;
using Xunit;

namespace gex3.Tests
{
	/// <summary> GData.LoadSet on the device of GGraphics, as the program joins them. </summary>
	public class DataTests
	{
		const string Points = "1.5,-2.5,3.5,0\n51.5,12.5,8.5,1\n26.5,7.5,6,0.25\n";

		public DataTests()
		{
			Display.Start();
			GData.SetAlpha(40);
		}

		static void Channels(Color expected, int actual)
		{
			Color c = Color.FromArgb(actual);
			Assert.Equal(40, c.A);
			Assert.InRange(c.R, expected.R - 1, expected.R + 1);
			Assert.InRange(c.G, expected.G - 1, expected.G + 1);
			Assert.InRange(c.B, expected.B - 1, expected.B + 1);
		}

		[Fact]
		public void CommaFileGivesCountScaleAndColours()
		{
			GData.LoadSet(Display.Write(Points));
			Assert.Equal(3, GData.Count);
			// X spans 1.5 to 51.5, the widest of the three axes, and 1000 / 50 = 20.
			Assert.Equal(20, GData.Scale, 0.001);
			Channels(Color.Purple, GData.Data[0].Color);
			Channels(Color.Gold, GData.Data[1].Color);
			// Three quarters of the way from purple to powder blue.
			Channels(Color.FromArgb(164, 168, 204), GData.Data[2].Color);

			GData.IgnoreColor();
			try
			{
				GData.LoadSet(Display.Write(Points));
				Assert.Equal(40 << 24 | 0xFFFFFF, GData.Data[1].Color);
			}
			finally
			{
				// This is restored in finally so that a failed assertion does not leave colours
				// ignored for later tests.
				typeof(GData).GetField("ignoreColor", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			}
		}

		[Fact]
		public void TabSeparatedAndExponentFilesLoadTheSamePoints()
		{
			GData.LoadSet(Display.Write(Points));
			var comma = GData.Data.ToArray();
			string tabs = Points.Replace(",", "\t");
			// The variants are tabs, tabs with CRLF, and the first value written as 15E-1, which
			// Substring(3) puts in place of 1.5.
			foreach(string other in new[] { tabs, tabs.Replace("\n", "\r\n"), "15E-1" + tabs.Substring(3).Replace("\n", "\r\n") })
			{
				GData.LoadSet(Display.Write(other));
				Assert.Equal(comma, GData.Data);
			}
		}

		[Fact]
		public void UnparsableLinesStayAsBlankPointsAtTheOrigin()
		{
			GData.LoadSet(Display.Write("1.5,2.5,3.5\n4.5,5.5\n7.5,8.5,9.5\n"));
			Assert.Equal(3, GData.Count);
			Assert.Equal(new Vector3(), GData.Data[1].Position);
			Assert.Equal(0, GData.Data[1].Color);
			// The expected scale leaves the blank origin point out: every axis spans 6, so 1000 /
			// 6 ≈ 166.67, while counting the origin would stretch Z to 0–9.5 and give 1000 / 9.5.
			Assert.Equal(1000 / 6f, GData.Scale, 0.01);
		}

		[Fact]
		public void AFileThatCannotBeOpenedKeepsTheDataAndTurnsTheDebugOverlayOn()
		{
			GData.LoadSet(Display.Write(Points));
			GData.LoadSet("/nonexistent/points.csv");
			Assert.Contains("Error opening file /nonexistent/points.csv", GMaster.DebugText);
			Assert.Equal(3, GData.Count);
			Assert.True((bool)typeof(GText).GetField("showDebug", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
			GText.SetDebug(false);
		}
	}
}
