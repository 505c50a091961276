/*
 * Draws the text overlays with a Direct3D font on the graphics device: help, debug statistics, the
 * data file list, and an intro for the first four seconds. Toggle and show methods set flags that
 * Render reads every frame; demo mode hides everything but the intro. The file list is built as
 * two strings with the same line count, one holding every name except the selected one and one
 * holding only the selected one, drawn over each other so the selection shows in its own colour.
 * Initialize needs the graphics device to exist.
 */
namespace gex3
{
	using System;
	using System.Drawing;
	using Microsoft.DirectX.Direct3D; 
	using Font = Microsoft.DirectX.Direct3D.Font;
	using System.IO;
	using System.Windows.Forms;

	public class GText
	{
		/// <summary>
		/// Bound to the graphics device, and rebuilt in Render when that device is lost.
		/// </summary>
		static Font outFont;

		static bool showHelp;
		static bool showDebug;
		static bool showFileList;
		/// <summary>
		/// An empty string means nothing is selected; ShowFileList then starts from the loaded
		/// file.
		/// </summary>
		static string selFile="";
		static string fileList;
		static string fileListSel;

  public static void Initialize()
  {
   outFont = new Font(GGraphics.GetDevice(),new System.Drawing.Font("Arial",9,FontStyle.Bold));
  }
		public static void Render()
		{
			// Rebuilds the font when the device reports it is not usable, releasing the old one.
			try
			{  outFont.Device.TestCooperativeLevel();}
			catch
			{outFont.Dispose(); Initialize();}

			if(!GMaster.Demo)
			{
				if(showHelp)
					DrawHelp();
				if(showDebug)
					DrawDebug();
				if(showFileList)
					DrawFileList();
			}
			// Seconds since the timer was last reset, which Initialize does just before the loop.
			if(GTimer.ElapsedTime<4)
				DrawIntro();
		}
		private static void DrawDebug()
		{
			// The log runs below the statistics line, and NoClip lets a long log go past the
			// rectangle.
			outFont.DrawText(null,GMaster.DebugText, new Rectangle(0,30,400,800),DrawTextFormat.NoClip,Color.Yellow.ToArgb());
			string text=
				GTimer.FramesPerSecond+" FPS | "+
				GData.Count+" Objects | "+
				GGraphics.Width+"x"+GGraphics.Height+" Pixels"+
				" | File: "+GData.Filename;
			outFont.DrawText(null,text, new Rectangle(0,0,400,20),0,Color.Yellow.ToArgb());
		}
		/// <summary>
		/// Draws Help
		/// </summary>
		private static void DrawHelp()
		{
			String text="Help:\n\n";
			text+="Press Escape at any time to exit.\n";
			text+="There are two view modes: Polar and Rectangular.\n";
			text+="In rectangular mode, you use the mouse to look and the keys below to move.\n";
			text+="In polar mode, you use the mouse to rotate the camera about a single point\n";
			text+="and the keys below to shift the point around which you rotate.\n";
			text+="You can also zoom in and out by holding down the Right mouse button and moving the mouse up and down.\n";
			text+="V - Toggle view mode\n";
			text+="R - Reset view\n\n";
			text+="Movement:\n";
			text+="W - Forward\n";
			text+="S - Backwards\n";
			text+="A - Left\n";
			text+="D - Right\n";
			text+="E - Up\n";
			text+="Q - Down\n";
			text+="+ - Increase Speed\n";
			text+="- - Decrease Speed\n\n";
			text+="Spacebar - Toggle rotation\n\n";
			text+="File Commands:\n";
			text+="L - Show list/Select file\n";
			text+="Backspace - Close list\n";
			text+="Enter - Load selected file\n\n";
			text+="Graphics Commands:\n";
			text+="F2 - Next device\n";
			text+="F3 - Decrease resolution\n";
			text+="F4 - Increase resolution\n";

			// Starts 300 pixels left of centre; at 1024 wide, left is 212 and width 724.
			Rectangle rect=new Rectangle(GGraphics.Width/2-300,0,GGraphics.Width-300,GGraphics.Height);
			
			// Drawn black, then yellow two pixels up and left, so the black shows as a shadow.
			outFont.DrawText(null,text,rect,DrawTextFormat.VerticalCenter,Color.Black.ToArgb());
			rect.Offset(-2,-2);
			outFont.DrawText(null,text,rect,DrawTextFormat.VerticalCenter,Color.Yellow.ToArgb());
		}
		/// <summary>
		/// Draws file list when necessary
		/// </summary>
		private static void DrawFileList()
		{ 
			Rectangle rect=new Rectangle(GGraphics.Width/2-300,0,GGraphics.Width-300,GGraphics.Height);
			
			outFont.DrawText(null,fileList,rect,DrawTextFormat.VerticalCenter,Color.Black.ToArgb());

			// Same rectangle and line count, so the selected name fills the blank line left for it
			// in the list.
			outFont.DrawText(null,fileListSel,rect,DrawTextFormat.VerticalCenter,Color.Black.ToArgb());

			rect.Offset(-2,-2);
			outFont.DrawText(null,fileList,rect,DrawTextFormat.VerticalCenter,Color.Yellow.ToArgb());

			// The selected name gets its own colour over the yellow list.
			outFont.DrawText(null,fileListSel,rect,DrawTextFormat.VerticalCenter,Color.LightBlue.ToArgb());

		}

		private static void DrawIntro()
		{
			int left = GGraphics.Width/2;
			int top = GGraphics.Height/2;
			String text;
			// A 240 by 80 box centred on the screen.
			Rectangle rect=new Rectangle(left-120,top-40,240,80);



			text="Galaxy Explorer 3.0\n\nBy Jordan Sample";
			if(!GMaster.Demo)
				text+="\nPress \"H\" for help.\nViewing: "+GData.Filename;

			outFont.DrawText(null,text,rect,DrawTextFormat.VerticalCenter|DrawTextFormat.Center,Color.Black.ToArgb());
			// A one-pixel shadow, smaller than the one under the help text.
			rect.Offset(-1,-1);
			outFont.DrawText(null,text,rect,DrawTextFormat.VerticalCenter|DrawTextFormat.Center,Color.Yellow.ToArgb());

		}

		/// <summary>
		/// Hides help and rebuilds both strings from the data folder on each call.
		/// </summary>
		public static void ShowFileList()
		{
			showHelp=false;
			if(selFile=="")
				selFile=GData.Filename;
			
			string list="Use L to select, then press Enter to load.\nPress Backspace to cancel.\n\n";
			// Three line breaks, matching the three header lines of the list so both strings stay
			// line-aligned.
			string listSel=" \n\n\n";

			string[] files=Directory.GetFiles(Application.StartupPath+"\\data");
			
			for(int i=0;i<files.Length;i++)
			{
				//Strip path
				files[i]=FileOnly(files[i]);
				// With a.csv and b.csv and b.csv selected, the list has a.csv then a blank line,
				// and the selection string has a blank line then "  b.csv".
				if(files[i]==selFile)
				{
					listSel+="  "+files[i]+"\n";
					list+=" \n";
				}
				else
				{
					list+=files[i]+"\n";
					listSel+=" \n";
				}
			}
			fileList=list;
			fileListSel=listSel;
			showFileList=true;		
		}

		public static void NextFile()
		{
			if(selFile=="")
			{
				ShowFileList();
				return;
			}

			int index=0;
			// Uses the same folder listing order as ShowFileList, so the step matches what is
			// displayed.
			string[] files=Directory.GetFiles(Application.StartupPath+"\\data");

			for(int i=0;i<files.Length;i++)
			{
				//Strip path
				files[i]=FileOnly(files[i]);
				if(files[i]==selFile)
					index=i; //if so, this is the index of the current file
			}
			// Steps to the next entry and wraps to the first. If the selection is missing, index
			// stays 0 and the second file is chosen. An empty data folder divides by zero.
			index++;//increment
			index%=files.Length;

			selFile=files[index];
			ShowFileList();
		}

		public static void HideFileList()
		{
			showFileList=false;
			// Clearing the selection makes the next list start again at the loaded file.
			selFile="";
		}

		public static void SelectFile()
		{
			// Loads only while the list is shown; the selection is cleared either way.
			if(showFileList) //if it is visible
				GData.LoadSet(Application.StartupPath+"\\data\\"+selFile);
			HideFileList();
		}

		private static string FileOnly(string s)
		{
			// The bare file name, whichever separator the path uses.
			return Path.GetFileName(s);
		}

		public static void ToggleHelp()
		{
			showHelp=!showHelp;
		}

		public static void SetDebug(bool val)
		{
			showDebug=val;
		}

  }
}
