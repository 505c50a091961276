/*
 * Reads a text file of numbers into a vertex array for point rendering and sets the world scale
 * and camera to match it. LoadSet guesses the column and line delimiters from the first 3000
 * characters and splits the text. It turns each line's first three numbers into a position and an
 * optional fourth into a color through FadeColor. It then rebuilds the GGalaxy vertex buffer,
 * scales the world so the widest extent spans 1000 units, and resets GCamera.
 */
using System;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Text.RegularExpressions;

namespace gex3
{	
	/// <summary> Handles the loading and storage of data points. </summary>
	public class GData
	{
		private static bool ignoreColor = false;
		private static int count;
		private static string fname;
		private static string fpath;
		private static float scale;
		private static byte alpha = 255;
		private static CustomVertex.PositionColored[] data;
		/// <summary> The number of datapoints in this dataset, read only. </summary>
		public static int Count
		{
			get {return count;}
		}
		/// <summary> The base filename of this data set, read only. </summary>
		public static string Filename
		{
			get {return fname;}
		}
		/// <summary> The scale level of the current dataset, read only. </summary>
		public static float Scale
		{
			get {return scale;}
		}
		/// <summary> The vertex data, read only. </summary>
		public static CustomVertex.PositionColored[] Data
		{
			get {return data;}
		}

		/// <summary> Initializes data for a new dataset file. </summary>
		public static void LoadSet(string filename)
		{
			GMaster.DebugOut("Begin read of " + filename);
			StreamReader file = null;
			try
			{
				file = File.OpenText(filename);
			}
			catch
			{
				GMaster.DebugOut("Error opening file " + filename);
				GText.SetDebug(true);
				if(fname == "")
				{
					GText.ShowFileList();
					GText.SelectFile();
				}
				return;
			}

			string str = file.ReadToEnd();
			file.Close();
			GMaster.DebugOut("End read of " + filename);

			string oldPath = fpath;
			fpath = filename;
			fname = filename.Substring(filename.LastIndexOf("\\") + 1);

			// The bounds start inverted, so the first point whose coordinates lie inside ±10000
			// sets both of them.
			Vector3 uBound = new Vector3(-10000, -10000, -10000);
			Vector3 lBound = new Vector3(10000, 10000, 10000);

			string srchStr = @"(((-|)([0-9]*.[0-9]+)|([0-9]+))(E-|E\+|E|)[0-9]*,)+(((-|)([0-9]*.[0-9]+)|([0-9]+))(E-|E\+|E|)[0-9]*)";
			string[] strArr;
			string[] lineArr;

			//find delimeters
			string lineDelim, colDelim, firstChunk;
			try
			{
				// The first match is taken to start at offset 0, since its length is used as its
				// end; fewer than two matches or a bad offset throws, and the defaults below are
				// used.
				firstChunk = str.Substring(0, Math.Min(3000, str.Length));
				Regex reg = new Regex(@"(((-|)([0-9]*.[0-9]+)|([0-9]+))(E-|E\+|E|)[0-9]*)", RegexOptions.IgnoreCase);
				MatchCollection mc = reg.Matches(firstChunk);
				colDelim = firstChunk.Substring(mc[0].Length, mc[1].Index - mc[0].Length + 1);
				// A negative second value brings its sign along, and a sign is no delimiter.
				if(colDelim.Length > 1) colDelim = colDelim.TrimEnd('-');
				// Rebuilding the row pattern with the found column delimiter lets each match span
				// one whole line, so the gap between the first two matches is the line break.
				srchStr = srchStr.Replace(",", colDelim);
				reg = new Regex(srchStr, RegexOptions.IgnoreCase);
				mc = reg.Matches(firstChunk);
				lineDelim = firstChunk.Substring(mc[0].Length, mc[1].Index - mc[0].Length);
				GMaster.DebugOut("Column delimiter: \"" + colDelim + "\"");
				GMaster.DebugOut("Line delimiter: \"" + lineDelim + "\"");
				// Only the last character of the detected line break is kept, so "\r\n" splits
				// on "\n".
				lineDelim = lineDelim.Substring(lineDelim.Length - 1);

			}
			catch
			{
				GMaster.DebugOut("Delimeter detection failed, using defaults...");
				lineDelim = "\n";
				colDelim = ",";
			}

			GMaster.DebugOut("Begin Parse");
			// Split treats every character of the delimiter as a separator. A trailing line break
			// leaves one empty last piece, which is not counted: "1,2,3\n4,5,6\n" gives three
			// pieces and a count of 2.
			strArr = str.Split(lineDelim.ToCharArray());
			str = null;
			GMaster.DebugOut("Continue Parse");
			lineArr = strArr[0].Split(colDelim.ToCharArray());

			count = strArr.GetUpperBound(0) + 1;
			if(strArr[strArr.GetUpperBound(0)] == "")
				count--;
			GMaster.DebugOut("Found " + count + " objects");
			data = new CustomVertex.PositionColored[count];

			int numFails = 0;
			for(int i=0; i<count; i++)
			{
				lineArr = strArr[i].Split(colDelim.ToCharArray());
				try
				{
					data[i].X = Convert.ToSingle(lineArr[0]);
					data[i].Y = Convert.ToSingle(lineArr[1]);
					data[i].Z = Convert.ToSingle(lineArr[2]);
					// A fourth column becomes a color unless IgnoreColor was called before this
					// load; otherwise the point is white with the alpha from SetAlpha.
					if(lineArr.Length > 3 && !ignoreColor)
					{
						data[i].Color = FadeColor(Convert.ToSingle(lineArr[3]));
					}
					else
					{
						data[i].Color = 0x00FFFFFF | (alpha << 24);
					}
					if(data[i].X > uBound.X)
						uBound.X = data[i].X;
					if(data[i].X < lBound.X)
						lBound.X = data[i].X;
					if(data[i].Y > uBound.Y)
						uBound.Y = data[i].Y;
					if(data[i].Y < lBound.Y)
						lBound.Y = data[i].Y;
					if(data[i].Z > uBound.Z)
						uBound.Z = data[i].Z;
					if(data[i].Z < lBound.Z)
						lBound.Z = data[i].Z;
				}
				catch
				{
					// The first 50 failures are logged. The failure met while numFails is 1001,
					// which is the 1002nd, abandons this file and reloads the previous path.
					if(numFails < 50)
						GMaster.DebugOut("Parse error found in line " + i + ", ignoring...");
					if(numFails > 1000)
					{
						GMaster.DebugOut("Too many errors, bad filetype. Reverting to previous data set.");
						LoadSet(oldPath);
						return;
					}
					// A bad line keeps its slot as a point at the origin with color 0, so array
					// indices stay aligned with file lines.
					data[i].Position = new Vector3();
					data[i].Color = 0;
					numFails++;
				}
			}
			
			GMaster.DebugOut(String.Format("Lower Bound: ({0},{1},{2})", lBound.X, lBound.Y, lBound.Z));
			GMaster.DebugOut(String.Format("Upper Bound: ({0},{1},{2})", uBound.X, uBound.Y, uBound.Z));
			GMaster.DebugOut("Loading complete");
			// ResetData copies Data, so it has to run after parsing is complete.
			GGalaxy.ResetData();

			Vector3 center = lBound + uBound;
			center.Scale(0.5f);

			// maxWidth is the widest extent in thousands, e.g. extents of 4000, 2000 and 500 give
			// 4 and a world scale of 0.25; a zero extent falls back to 1.
			float maxWidth = (uBound.X - lBound.X) / 1000f;
			if((uBound.Y - lBound.Y) / 1000f > maxWidth)  maxWidth = (uBound.Y - lBound.Y) / 1000f;
			if((uBound.Z - lBound.Z) / 1000f > maxWidth)  maxWidth = (uBound.Z - lBound.Z) / 1000f;
			if(maxWidth == 0) maxWidth = 1;
			GGraphics.SetWorld(new Vector3(), 1 / maxWidth);

			GCamera.Reset();
			scale = 1 / maxWidth;
			
			strArr = null;
			GC.Collect();
		}

		/// <summary> Enables or disables color information in data set, read function. </summary>
		public static void IgnoreColor()
		{
			ignoreColor = true;
		}

		public static void SetAlpha(byte a)
		{
			alpha = a;
		}

		/// <summary> Resets the absolute rendering matrix. </summary>
		public static void ResetMatrix()
		{
			if(scale != 0)
				GGraphics.SetWorld(new Vector3(), scale);
			else
				GGraphics.SetWorld(new Vector3(), 1);
		}

		/// <summary>
		/// Clamps the value to 0..1 and maps it onto three equal segments, Purple to PowderBlue,
		/// PowderBlue to Green and Green to Gold, blending linearly inside the segment, so 0.5
		/// becomes the midpoint of PowderBlue and Green. The result is packed as ARGB with blue in
		/// the low byte and the current alpha in the top byte.
		/// </summary>
		private static int FadeColor(float c)
		{
			if(c < 0) c = 0;
			if(c > 1) c = 1;
			int[] start = new int[3];
			int[] end = new int[3];
			int[] mixed = new int[3];
			if(c < 1f / 3) {c *= 3;  start = SplitColor(Color.Purple);    end = SplitColor(Color.PowderBlue);}
			else if(c >= 1f / 3 && c < 2f / 3)  {c -= 1f / 3;  c *= 3;  start = SplitColor(Color.PowderBlue);   end = SplitColor(Color.Green);}
			else if(c >= 2f / 3)  {c -= 2f / 3;  c *= 3;  start = SplitColor(Color.Green);     end = SplitColor(Color.Gold);}
						
			if(c < 0) c = 0;
			if(c > 1) c = 1;
			
			for(int i=0;i<3;i++)
			{
				mixed[i] = (int)(start[i]*(1-c) + end[i]*c);
				if(mixed[i] > 255) mixed[i] = 0xFF;
				if(mixed[i] < 0) mixed[i] = 0;
			}
			
			return (mixed[2] + (mixed[1] << 8) + (mixed[0] << 16) + (alpha << 24));
		}

		private static int[] SplitColor(Color c)
		{
			int[] colors = new int[3];
			colors[0] = c.R;
			colors[1] = c.G;
			colors[2] = c.B;
			return colors;
		}
	}
}
