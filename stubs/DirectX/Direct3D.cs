// Stand-in for Managed DirectX 1.1's Direct3D and Direct3DX Font (namespace
// Microsoft.DirectX.Direct3D), which run only on Windows on graphics hardware. It is not a
// renderer: only the members that src/ calls. A software device draws its points and text into a
// System.Drawing back buffer and shows it on its window; render states are only kept.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>
	/// 97: MaxPrimitiveCount is fixed at 65535 here, unlike Direct3D, which reports the limit of
	/// the device's own hardware.
	/// </summary>
	public enum DeviceType { Hardware, Software }
	[Flags] public enum CreateFlags { SoftwareVertexProcessing = 1, HardwareVertexProcessing = 2 }
	public enum SwapEffect { Discard }
	public enum Format { X8R8G8B8 }
	public enum DepthFormat { D16 }
	public enum PresentInterval { Immediate }
	public enum Cull { None }
	public enum Blend { SourceAlpha, DestinationAlpha }
	public enum FogMode { Linear }
	public enum TransformType { World, View, Projection }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	public enum PrimitiveType { PointList }
	public enum Usage { None }
	public enum Pool { Default }
	public enum LockFlags { None }
	[Flags] public enum VertexFormats { Position = 1, Diffuse = 2 }
	[Flags] public enum DrawTextFormat { Center = 1, VerticalCenter = 2, NoClip = 4 }

	public struct DisplayMode
	{
		public int Width, Height;
		public Format Format;
	}

	/// <summary> One adapter per screen, listing the 4:3 modes that fit it and its own mode. </summary>
	public class AdapterInformation
	{
		static readonly Size[] modes = { new Size(640, 480), new Size(800, 600), new Size(1024, 768), new Size(1280, 960), new Size(1600, 1200) };

		public int Adapter;
		public DisplayMode CurrentDisplayMode;
		public List<DisplayMode> SupportedDisplayModes = new List<DisplayMode>();

		internal AdapterInformation(int adapter, Size screen)
		{
			Adapter = adapter;
			CurrentDisplayMode = new DisplayMode { Width = screen.Width, Height = screen.Height, Format = Format.X8R8G8B8 };
			foreach(Size s in modes)
				if(s.Width <= screen.Width && s.Height <= screen.Height && s != screen)
					SupportedDisplayModes.Add(new DisplayMode { Width = s.Width, Height = s.Height, Format = Format.X8R8G8B8 });
			SupportedDisplayModes.Add(CurrentDisplayMode);
			SupportedDisplayModes.Sort((a, b) => (a.Width * a.Height).CompareTo(b.Width * b.Height));
		}
	}

	public static class Manager
	{
		public static readonly List<AdapterInformation> Adapters = new List<AdapterInformation>();

		static Manager()
		{
			for(int i = 0; i < Screen.AllScreens.Length; i++)
				Adapters.Add(new AdapterInformation(i, Screen.AllScreens[i].Bounds.Size));
		}
	}

	public class PresentParameters
	{
		public bool Windowed, EnableAutoDepthStencil;
		public SwapEffect SwapEffect;
		public int BackBufferCount, BackBufferWidth, BackBufferHeight;
		public Format BackBufferFormat;
		public DepthFormat AutoDepthStencilFormat;
		public PresentInterval PresentationInterval;
		public Control DeviceWindow;
	}

	public class RenderStates
	{
		public Cull CullMode;
		public bool ZBufferEnable, Lighting, AlphaBlendEnable, FogEnable;
		public Blend SourceBlend, DestinationBlend;
		public FogMode FogVertexMode;
		public float FogStart, FogEnd;
		public Color FogColor;
	}

	public struct Material
	{
		public Color Specular, Ambient, Diffuse;
	}

	public struct Caps
	{
		public int MaxPrimitiveCount { get { return 65535; } }
	}

	public struct DeviceCreationParameters
	{
		public int AdapterOrdinal;
	}

	public class Device : IDisposable
	{
		readonly Control window;
		readonly Dictionary<TransformType, Matrix> transforms = new Dictionary<TransformType, Matrix>();
		VertexBuffer stream;
		internal Bitmap BackBuffer;

		public readonly RenderStates RenderState = new RenderStates();
		public Material Material;
		public VertexFormats VertexFormat;
		public readonly Caps DeviceCaps = new Caps();
		public readonly DeviceCreationParameters CreationParameters;
		public bool Disposed { get; private set; }
		public event EventHandler DeviceReset;

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			if(deviceType == DeviceType.Hardware)
				throw new NotSupportedException("No hardware device in this stand-in.");
			CreationParameters.AdapterOrdinal = adapter;
			window = renderWindow;
			SetBackBuffer(presentationParameters[0]);
			if(!presentationParameters[0].Windowed)
			{
				((Form)window).FormBorderStyle = FormBorderStyle.None;
				// The device is made before the window is first mapped; hiding and showing maps it.
				window.Hide();
				window.Show();
			}
		}

		void SetBackBuffer(PresentParameters p)
		{
			BackBuffer = new Bitmap(p.BackBufferWidth, p.BackBufferHeight);
			if(!p.Windowed)
				window.Bounds = new Rectangle(Screen.AllScreens[CreationParameters.AdapterOrdinal].Bounds.Location, BackBuffer.Size);
		}

		/// <summary>
		/// This throws only once the device is disposed, whereas Direct3D throws
		/// DeviceLostException or DeviceNotResetException for a lost device, which this never
		/// reports.
		/// </summary>
		public void TestCooperativeLevel()
		{
			if(Disposed) throw new ObjectDisposedException("Device");
		}

		public void Reset(params PresentParameters[] presentationParameters)
		{
			SetBackBuffer(presentationParameters[0]);
			if(DeviceReset != null) DeviceReset(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			Disposed = true;
		}

		public void SetTransform(TransformType state, Matrix matrix)
		{
			transforms[state] = matrix;
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
			stream = streamData;
		}

		public void Clear(ClearFlags flags, int color, float zdepth, int stencil)
		{
			// Every flag, the depth value and the stencil value are ignored, and only the colour
			// target is cleared, unlike Direct3D, which also clears the depth buffer when ZBuffer
			// is given.
			using(Graphics g = Graphics.FromImage(BackBuffer)) g.Clear(Color.FromArgb(color));
		}

		/// <summary>
		/// BeginScene and EndScene do nothing here, so drawing outside a scene is not refused as
		/// Direct3D refuses it.
		/// </summary>
		public void BeginScene() { }
		public void EndScene() { }

		/// <summary> Sets the pixel of each vertex inside the view volume to its colour; the back
		/// buffer format X8R8G8B8 has no alpha. </summary>
		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
			// A transform that was never set throws KeyNotFoundException here, where Direct3D
			// starts every transform as the identity.
			Matrix m = Matrix.Multiply(Matrix.Multiply(transforms[TransformType.World], transforms[TransformType.View]), transforms[TransformType.Projection]);
			for(int i = startVertex; i < startVertex + primitiveCount; i++)
			{
				Vector3 p = stream.Vertices[i].Position;
				p.TransformCoordinate(m);
				if(p.X < -1 || p.X > 1 || p.Y < -1 || p.Y > 1 || p.Z < 0 || p.Z > 1)
					continue;
				int x = (int)((p.X + 1) / 2 * (BackBuffer.Width - 1)), y = (int)((1 - p.Y) / 2 * (BackBuffer.Height - 1));
				BackBuffer.SetPixel(x, y, Color.FromArgb(255, Color.FromArgb(stream.Vertices[i].Color)));
			}
		}

		public void Present()
		{
			using(Graphics g = window.CreateGraphics()) g.DrawImageUnscaled(BackBuffer, 0, 0);
		}
	}

	public class VertexBuffer : IDisposable
	{
		internal CustomVertex.PositionColored[] Vertices;
		public bool Disposed { get; private set; }

		/// <summary>
		/// Every argument is ignored: the buffer holds whatever array SetData last gave it, whole
		/// and from index 0, unlike Direct3D, which allocates numVerts vertices and writes the data
		/// at the given offset.
		/// </summary>
		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool) { }

		public void SetData(object data, int lockAtOffset, LockFlags flags)
		{
			Vertices = (CustomVertex.PositionColored[])((CustomVertex.PositionColored[])data).Clone();
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}

	public class CustomVertex
	{
		public struct PositionColored
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
			public float X, Y, Z;
			/// <summary> ARGB, blue in the lowest byte. </summary>
			public int Color;

			public Vector3 Position
			{
				get { return new Vector3(X, Y, Z); }
				set { X = value.X; Y = value.Y; Z = value.Z; }
			}
		}
	}

	public class Sprite { }

	/// <summary> Direct3DX font: draws with a System.Drawing font into its device's back buffer. </summary>
	public class Font
	{
		readonly System.Drawing.Font font;
		public Device Device { get; private set; }

		public Font(Device device, System.Drawing.Font font)
		{
			Device = device;
			this.font = font;
		}

		public void DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, int color)
		{
			using(Graphics g = Graphics.FromImage(Device.BackBuffer))
			using(Brush brush = new SolidBrush(Color.FromArgb(color)))
			using(StringFormat layout = new StringFormat())
			{
				if((format & DrawTextFormat.Center) != 0) layout.Alignment = StringAlignment.Center;
				if((format & DrawTextFormat.VerticalCenter) != 0) layout.LineAlignment = StringAlignment.Center;
				g.DrawString(text, font, brush, rect, layout);
			}
		}

		public void Dispose() { font.Dispose(); }
	}
}
