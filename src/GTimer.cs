/*
 * Wraps the Win32 performance counter to give seconds since the last Reset, the interval between
 * the last two ticks and a frames-per-second count. Tick is meant to be called once per frame; the
 * static constructor calls Reset so the frequency is known before the first Tick.
 */
namespace gex3
{
	
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// A class that acts as an interface to the Win32 high performance
	/// timer (QueryPerformanceCounter).
	/// </summary>
	public class GTimer
	{
		static float fscale;
		static int framesPerSecond;

		static long t0, freq;
		static double elapsedTime;
		/// <summary>
		/// LastTick is on the same clock as elapsedTime, and Reset does not clear it.
		/// </summary>
		static double LastInterval=0, LastTick=0;
		static double Second = 0;
		static int Frames = 0;
		
		[DllImport("Kernel32.dll")] 
		private static extern int QueryPerformanceFrequency(ref long lpFrequency);
		[DllImport("Kernel32.dll")] 
		private static extern int QueryPerformanceCounter(ref Int64 lpPerformanceCount);

		static GTimer(){Reset();}

		/// <summary>
		/// Updates the FPS
		/// </summary>
		public static void Tick()
		{
			elapsedTime=GetTime();
			LastInterval = elapsedTime - LastTick;
			fscale = (float)LastInterval;
			Second += LastInterval;
			Frames++;
			// Ticks 0.6 and 0.5 seconds apart bring Second to 1.1, so two frames become the rate
			// and 0.1 carries over.
			if (Second > 1.0)
			{
				framesPerSecond = Frames;
				Frames = 0;
				Second %= 1;
			}
			LastTick = elapsedTime;
		}

		private static double GetTime()
		{
			long ticks=0;
			QueryPerformanceCounter(ref ticks);
			// With a frequency of 10,000,000 and 25,000,000 ticks since t0, this gives 2.5
			// seconds.
			return (double)(ticks-t0)/freq;
		}
		/// <summary>
		/// Resets time counting.
		/// </summary>
		public static void Reset()
		{
			QueryPerformanceFrequency(ref freq);
			QueryPerformanceCounter(ref t0);
			// Second, Frames and LastTick are kept, so the next Tick's interval is measured from
			// the last pre-reset tick.
			elapsedTime=0.0;
		}

		public static int FramesPerSecond{get{return framesPerSecond;}}
		public static float FScale{get{return fscale;}}
		public static float ElapsedTime{get{return (float)elapsedTime;}}
	}
}
