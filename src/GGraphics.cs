/*
 * Creates and manages one full-screen Direct3D device. SetGraphicsMode picks a resolution, builds
 * the device with fallbacks, and waits until it can render. It then applies render states and the
 * projection, world and view matrices. Resolution steps go through GetDisplayList and
 * ChangeGraphicsMode, which resets the device in place, while NextAdapter disposes the device and
 * rebuilds it on the next adapter. Each path recreates the GGalaxy vertex buffer. Render draws
 * points and text each frame, with a fog fade during the first six seconds.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace gex3
{
	/// <summary> This object represents the primary rendering device, and is 
	/// responsible for initializing the graphics adapter, managing the
	/// camera and perspective transforms, and handling the device reset
	/// condition. </summary>
	public class GGraphics
	{
		private static PresentParameters pParam;
		private static Device dev = null;
		public static int Width, Height;
		private static Form frmRef;
		private static int maxPoints;
		public static Size ForceSize;

		/// <summary> Maximum number of points that can be rendered in one call, read only. </summary>
		public static int MaxPoints
		{
			get {return maxPoints;}
		}

		/// <summary> Initialize the GGraphics object. </summary>
		public static void Initialize(Form frm)
		{
			frmRef = frm;

			GMaster.DebugOut(Manager.Adapters.Count + " graphics adapters found.");

			SetGraphicsMode(0, ForceSize.Width, ForceSize.Height);
		}

		/// <summary> Initialize the rendering device. </summary>
		public static void SetGraphicsMode(int adapter, int width, int height)
		{
			AdapterInformation adap = Manager.Adapters[adapter];

			if(width == 0 || height == 0)
			{
				GMaster.DebugOut("Using default resolution.");
				width = adap.CurrentDisplayMode.Width;
				height = adap.CurrentDisplayMode.Height;
			}

			// Width and Height are set before GetMaxResolution because GetDisplayList keeps only
			// modes matching their aspect ratio or 4:3.
			Width = width;
			Height = height;
			Size max = GetMaxResolution(adapter);
			// If either dimension exceeds the largest listed mode, both are replaced by it, e.g. a
			// request for 1600x1200 against a maximum of 1280x960 becomes 1280x960.
			if(max.Width < width || max.Height < height)
			{
				width = max.Width;
				height = max.Height;
			}

			pParam = new PresentParameters();
			pParam.Windowed = false;
			pParam.SwapEffect = SwapEffect.Discard;
			pParam.BackBufferCount = 1;
			pParam.BackBufferFormat = Format.X8R8G8B8;
			pParam.BackBufferWidth = width;
			pParam.BackBufferHeight = height;
				
			Width = pParam.BackBufferWidth;
			Height = pParam.BackBufferHeight;

			GMaster.DebugOut("Using adapter " + adapter);
			GMaster.DebugOut("Screen resolution: " + Width + "x" + Height);

			pParam.EnableAutoDepthStencil = true;
			pParam.AutoDepthStencilFormat = DepthFormat.D16;
			pParam.PresentationInterval = PresentInterval.Immediate;
			pParam.DeviceWindow = frmRef;

			// Creation falls back from hardware vertex processing to software vertex processing on
			// the hardware device, then to a software device, and quits when all three fail.
			try
			{
				dev = new Device(adap.Adapter, DeviceType.Hardware, frmRef, CreateFlags.HardwareVertexProcessing, pParam);
				GMaster.DebugOut("Using hardware vertex processing.");
			}
			catch
			{
				try
				{
					dev = new Device(adap.Adapter, DeviceType.Hardware, frmRef, CreateFlags.SoftwareVertexProcessing, pParam);
					GMaster.DebugOut("Using software vertex processing on hardware device.");
				}
				catch
				{
					try
					{
						dev = new Device(adap.Adapter, DeviceType.Software, frmRef, CreateFlags.SoftwareVertexProcessing, pParam);
						GMaster.DebugOut("Using full software.");
					}
					catch
					{
						GMaster.QuitError("Device initialization failed. Quitting.");
						return;
					}
				}
			}

			if(dev == null)
			{
				GMaster.QuitError("Graphics hardware failed to initialize properly.\nAn unknown error has occured.");
				return;
			}

			// Waits, polling every 100 ms, until the new device can be rendered to; this blocks
			// for as long as TestCooperativeLevel keeps throwing.
			while(true)
			{
				try
				{
					dev.TestCooperativeLevel();
				}
				catch
				{
					Thread.Sleep(100);
					continue;
				}
				break;
			}

			// The handler reapplies render states and the view and rebuilds the vertex buffer
			// whenever Direct3D resets the device.
			dev.DeviceReset += new EventHandler(OnDeviceReset);
			SetRenderStates();
			InitializeView();
		}

		// frees resources and reinitializes device with new settings
		private static void ChangeGraphicsMode(int width, int height)
		{
			// Builds the same present parameters as SetGraphicsMode at the given size, keeping the
			// existing device, adapter and window.
			pParam = new PresentParameters();
			pParam.Windowed = false;
			pParam.SwapEffect = SwapEffect.Discard;
			pParam.BackBufferCount = 1;
			pParam.BackBufferFormat = Format.X8R8G8B8;
			pParam.BackBufferWidth = width;
			pParam.BackBufferHeight = height;
				
			Width = pParam.BackBufferWidth;
			Height = pParam.BackBufferHeight;

			GMaster.DebugOut("Screen resolution: " + Width + "x" + Height);

			pParam.EnableAutoDepthStencil = true;
			pParam.AutoDepthStencilFormat = DepthFormat.D16;
			pParam.PresentationInterval = PresentInterval.Immediate;
			pParam.DeviceWindow = frmRef;

			// A failed reset is retried while the device is lost.
			while(true)
			{
				try
				{
					dev.Reset(new PresentParameters[] {pParam});
				}
				catch
				{
					try
					{
						dev.TestCooperativeLevel();
					}
					catch
					{
						Thread.Sleep(100);
						continue;
					}
				}
				break;
			}

			// A reset drops default-pool resources and device state, so the vertex buffer, render
			// states and matrices are set again afterward.
			GGalaxy.ResetData();
			SetRenderStates();
			InitializeView();
		}

		/// <summary> free resources and shutdown the rendering device </summary>
		public static void Terminate()
		{
			try
			{
				if(dev != null) dev.Dispose();
			}
			catch{}
		}

		private static void SetRenderStates()
		{
			dev.RenderState.CullMode = Cull.None;
			dev.RenderState.ZBufferEnable = true;
			Material mtrl = new Material();
			mtrl.Specular = Color.White;
			mtrl.Ambient = Color.White;
			mtrl.Diffuse = Color.White;
			dev.Material = mtrl;
			dev.RenderState.Lighting = false;

			// The source color is weighted by its own alpha, which GData packs into every vertex,
			// and the target color by the back buffer's alpha.
			dev.RenderState.AlphaBlendEnable = true;
			dev.RenderState.SourceBlend = Blend.SourceAlpha;
			dev.RenderState.DestinationBlend = Blend.DestinationAlpha;

			// In a point list each point is one primitive, so MaxPrimitiveCount is the most points
			// a single DrawPrimitives call may draw.
			maxPoints = dev.DeviceCaps.MaxPrimitiveCount;
			GMaster.DebugOut("Vertices per render call: " + maxPoints);
		}

		private static void InitializeView()
		{
			float fov = (float)Math.PI/4;
			// A far clip of 10000 leaves room for data scaled to 1000 units seen from the camera's
			// reset distance of 1500.
			float aspect = (float)Width/Height;
			float nearClip = 1;
			float farClip = 10000;

			Matrix mat = Matrix.PerspectiveFovLH(fov, aspect, nearClip, farClip);
			
			dev.SetTransform(TransformType.Projection, mat);

			// World and view are device state, so they are reapplied here after every creation or
			// reset.
			GData.ResetMatrix();
			GCamera.Update();
		}

		/// <summary> assign the view matrix </summary>
		public static void SetView(Matrix mat)
		{
			dev.SetTransform(TransformType.View, mat);
		}

		/// <summary> set the world matrix </summary>
		public static void SetWorld(Vector3 offset, float scale)
		{
			// With Direct3D's row vectors, scaling applies before the translation, so offset is in
			// scaled units: scale 2 and offset (10,0,0) map (5,0,0) to the origin.
			Matrix mat = Matrix.Multiply(Matrix.Scaling(scale, scale, scale), Matrix.Translation(-offset));
			dev.SetTransform(TransformType.World, mat);
		}

		private static void OnDeviceReset(object o, EventArgs e)
		{
			SetRenderStates();
			InitializeView();
			GGalaxy.ResetData();
		}

		/// <summary> get a reference to the current device </summary>
		public static Device GetDevice()
		{
			return dev;
		}

		/// <summary> renders the current scene </summary>
		public static void Render()
		{
			try
			{
				dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black.ToArgb(), 1, 0);
				
				dev.BeginScene();

				
				// During the first six seconds, linear vertex fog from 0 to 1000 has a color that
				// rises from black: fogLevel is 0 until 2 s, 132 at 4 s, and clamps to 255 from
				// about 5.9 s. After that fog is off.
				if(GTimer.ElapsedTime < 6)
				{
					int fogLevel = (int)((GTimer.ElapsedTime - 2f) * 66);
					if(fogLevel < 0) fogLevel = 0;
					if(fogLevel > 255) fogLevel = 255;                        // define min and max
					dev.RenderState.FogEnable = true;
					dev.RenderState.FogVertexMode = FogMode.Linear;
					dev.RenderState.FogStart = 0;
					dev.RenderState.FogEnd = 1000f;
					dev.RenderState.FogColor = Color.FromArgb(255, fogLevel, fogLevel, fogLevel);
				}
				else
				{
					dev.RenderState.FogEnable = false;
				}

				//render core
				try
				{
					GGalaxy.Render();
					GText.Render();
				}
				catch
				{
					GMaster.QuitError("Vertex render failed. Exiting...");
					return;
				}

				dev.EndScene();
				dev.Present();
			}
			catch
			{
				GMaster.QuitError("Render call failed, exiting...");
				return;
			}
		}

		/// <summary>
		/// Keeps X8R8G8B8 modes of 640x480 or more and keeps one entry per size, since modes repeat
		/// for each refresh rate. A size is accepted only if its aspect equals the current
		/// Width/Height or exactly 4:3, by float comparison. Entries stay in the adapter's
		/// enumeration order, which IncreaseResolution and DecreaseResolution step through.
		/// </summary>
		private static int[,] GetDisplayList(int adapter)
		{
			AdapterInformation adap = Manager.Adapters[adapter];
			
			int[,] list = new int[adap.SupportedDisplayModes.Count, 2];
			int count = 0;

			bool duplicate = false;
			foreach(DisplayMode m in adap.SupportedDisplayModes)
			{
				if(m.Width >= 640 && m.Height >= 480 && m.Format == Format.X8R8G8B8)
				{
					// don't allow duplicates in modes
					duplicate = false;
					for(int i=0;i<count;i++)
					{
						if(list[i, 0] == m.Width && list[i, 1] == m.Height)
							duplicate = true;
					}

					if(!duplicate)
					{
						if((float)m.Width / m.Height == (float)Width / Height ||
							(float)m.Width / m.Height == 4f / 3f)
						{
							list[count, 0] = m.Width;
							list[count, 1] = m.Height;
							count++;
						}
					}
				}
			}

			// The list was sized for every mode, so only the first count rows are copied out.
			int[,] temp = new int[count, 2];
			for(int i=0; i<count; i++)
			{
				temp[i, 0] = list[i, 0];
				temp[i, 1] = list[i, 1];
			}
			return temp;
		}

		/// <summary> increments resolution to the next setting, valid resolutions
		/// are 640x480 and higher </summary>
		public static void IncreaseResolution()
		{
			// use current adapter
			int adapter = dev.CreationParameters.AdapterOrdinal;

			int[,] list = GetDisplayList(adapter);
			// If the current size is not in the list, or is already its last entry, nothing
			// changes.
			for(int i=0; i<list.GetLength(0); i++)
			{
				if(list[i, 0] == Width && list[i, 1] == Height)
				{
					if(i == list.GetLength(0) - 1)
						return;
					ChangeGraphicsMode(list[i+1, 0], list[i+1, 1]);
					return;
				}
			}

		}

		/// <summary> decrements resolution to next setting below current, fails if
		/// resolution is below 640x480 </summary>
		public static void DecreaseResolution()
		{
			// use current adapter
			int adapter = dev.CreationParameters.AdapterOrdinal;

			int[,] list = GetDisplayList(adapter);
			for(int i=0; i<list.GetLength(0); i++)
			{
				if(list[i, 0] == Width && list[i, 1] == Height)
				{
					if(i == 0)
						return;

					ChangeGraphicsMode(list[i-1, 0], list[i-1, 1]);
					return;
				}
			}
		}

		public static Size GetMaxResolution(int adapter)
		{
			int[,] list = GetDisplayList(adapter);
			Size max = new Size(0, 0);
			for(int i=0; i<list.GetLength(0); i++)
			{
				// An entry replaces the maximum only when it is larger in both dimensions; an
				// empty list yields 0x0.
				if(list[i, 0] > max.Width && list[i, 1] > max.Height)
				{
					max.Width = list[i, 0];
					max.Height = list[i, 1];
				}
			}

			return max;
		}

		/// <summary> returns true or false depending on whether the resolution
		/// passed is supported on this adapter </summary>
		public static bool SupportsResolution(Size sz, int adapter)
		{
			int[,] list = GetDisplayList(adapter);
			GMaster.DebugOut("Enumerating display modes");
			for(int i=0; i<list.GetLength(0); i++)
			{
				GMaster.DebugOut("Foo: " + list[i,0] + "x" + list[i,1]);
				if(list[i, 0] == sz.Width && list[i, 1] == sz.Height)
					return true;
			}
			return false;
		}

		public static void NextAdapter()
		{
			int adapter = dev.CreationParameters.AdapterOrdinal;
			adapter++;
			// The next ordinal wraps to 0 after the last adapter.
			adapter %= Manager.Adapters.Count;
			
			if(Manager.Adapters.Count == 1)
				return;

			int[,] list = GetDisplayList(adapter);

			dev.Dispose();
			while(!dev.Disposed) Thread.Sleep(100);
			dev = null;
			
			// The current size is kept when the new adapter lists it; otherwise the first listed
			// mode is used. A failure falls back to adapter 0 at its default resolution, and an
			// empty list makes list[0, 0] throw into that fallback too.
			for(int i=0; i<list.GetLength(0); i++)
			{
				if(list[i, 0] == Width && list[i, 1] == Height)
				{
					try
					{
						SetGraphicsMode(adapter, Width, Height);
					}
					catch
					{
						GMaster.DebugOut("Adapter change failed. Resetting.");
						SetGraphicsMode(0, 0, 0);
					}
					// The vertex buffer belonged to the disposed device, so it is recreated on the
					// new one.
					GGalaxy.ResetData();
					return;
				}
			}
			GMaster.DebugOut("Correct resolution not found. Trying lower value.");
			try
			{
				SetGraphicsMode(adapter, list[0, 0], list[0, 1]);
			}
			catch
			{
				GMaster.DebugOut("Adapter change failed. Resetting.");
				SetGraphicsMode(0, 0, 0);
			}
			GGalaxy.ResetData();
		}
	}
}
