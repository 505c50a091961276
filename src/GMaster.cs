/*
 * Reads command-line switches into settings on other static classes, picks the data file to open,
 * starts a fresh log file and runs the main form. Initialize then sets up graphics, input and
 * text, loads the chosen set and enters Loop. Loop ticks the timer, polls input, moves the camera
 * and renders until End switches the shared state to End, then tears the subsystems down. The form
 * title carries the chosen file name from Main to Initialize.
 */
namespace gex3
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Threading;
	using System.IO;


	public class GMaster
	{
		static bool demo = false;
		static Form frm;
		static AppState state;
		static string debugText;

		public static bool Demo{get{return demo;}}
		public static string DebugText{get{return debugText;}}
		public static AppState State{get{return state;}}

		[STAThread]
		static void Main(string[] args)
		{
			// Default data file, replaced when an argument names a file that exists in the data
			// folder.
			String s="objXYZ.csv";

			// Set before parsing so an alpha switch can override it.
			GData.SetAlpha(75);

			for(int i=0;i<args.Length;i++)
			{
				// Switches match as substrings anywhere in an argument, so one argument can set
				// several of them.
				if(args[i].IndexOf("debug")!=-1)
					GText.SetDebug(true);
				if(args[i].IndexOf("demo")!=-1)
					demo=true;	
				if(args[i].IndexOf("nocolor")!=-1)
					GData.IgnoreColor();
				// The value is the next argument; the bound check keeps i+1 in range. That value
				// is also tested as a switch on the next pass.
				if(args[i].IndexOf("alpha")!=-1 && i<args.Length-1)
				{
					// A value that is not a number from 0 to 255 keeps the default.
					try{
						GData.SetAlpha(Convert.ToByte(args[i+1]));
					}catch{}
				}
				if(args[i].IndexOf("resolution")!=-1 && i<args.Length-1){
					Size res=new Size();
					// "1024x768" gives 1024 by 768; a value with no 'x' or a non-number throws,
					// and 0x0 is stored instead.
					string[] parts = args[i+1].Split(new char[]{'x'},2);
					try{
						res.Width=Convert.ToInt32(parts[0]);
						res.Height=Convert.ToInt32(parts[1]);
					}catch{
						res=new Size(0,0);
					}
					
					GGraphics.ForceSize=res;
				}
				// The last argument that names an existing data file wins.
				if(File.Exists(Application.StartupPath+"\\data\\"+args[i]))
					s = args[i];
			}

			debugText="";
			// Empties or creates the log so DebugOut appends to a fresh file each run; closing
			// releases the handle.
			File.Create(Application.StartupPath+"\\log.txt").Close();

			state=AppState.Run;

			frm = new frmMain();
			frm.Text=s;

			Application.Run(frm);
		}

		public static void Initialize()
		{
			GGraphics.Initialize(frm); 

			// If graphics setup left the state at End, nothing else is set up.
			if(State==AppState.End) return;

			try
			{
				GMouse.Initialize(frm); 
				GKeyboard.Initialize(frm);
			}
			catch
			{
				QuitError("Failed to acquire input. Exiting.");
				return;
			}
			
			GText.Initialize();
  
			// Reads the file name from the title, so this must come before the title is replaced.
			GData.LoadSet(Application.StartupPath+"\\data\\"+frm.Text);

			frm.Text="Galaxy Explorer 3";
			GCamera.Reset();
			GTimer.Reset();
			// Does not return until the loop ends.
			Loop();
		}

		public static void Loop()
		{
			// Priming tick so the timer's previous-tick time matches the clock just reset.
			GTimer.Tick();
			if(demo)
				GCamera.ToggleRotate();
			while(State!=AppState.End)
			{				
				GTimer.Tick();
				GMouse.Update();
				GKeyboard.Update();
				GCamera.Update();
				GGraphics.Render();
			}

			DebugOut("Beginning cleanup");
			GGalaxy.Terminate();
			GGraphics.Terminate();
			GKeyboard.Terminate();
			GMouse.Terminate();

			DebugOut("Exiting...");
			frm.Close();
		}

		public static void End()
		{
			state=AppState.End;
		}

		/// <summary>
		/// Writes to the console, to the text the debug overlay draws, and to the log, which is
		/// opened and closed on every call.
		/// </summary>
		public static void DebugOut(String s)
		{
			Console.WriteLine(s);
			debugText += s +"\n";

			//add to logfile
			TextWriter tw=File.AppendText(Application.StartupPath+"\\log.txt");
			tw.Write(s+"\n");
			tw.Close();
		}

		public static void QuitError(String s)
		{
			DebugOut(s);
			End();
			if(frm!=null)
				frm.Close();
				
			Thread.Sleep(500);
			
		}
	}
	public enum AppState{Run, End}
}
