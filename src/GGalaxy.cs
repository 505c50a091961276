/*
 * Owns the Direct3D vertex buffer that holds GData.Data and draws it as a point list. ResetData
 * replaces the buffer from the current data and device, and Render binds it and issues draws no
 * larger than GGraphics.MaxPoints.
 */
using System;
using Microsoft.DirectX.Direct3D;

namespace gex3
{
	public class GGalaxy
	{
		private static VertexBuffer vertices;
		public static VertexBuffer Vertices
		{
			get {return vertices;}
		}

		public static void ResetData()
		{
			if(vertices != null)
			{
				vertices.Dispose();
				while(!vertices.Disposed) System.Threading.Thread.Sleep(100);
			}
			vertices = null;
			// The buffer sits in the default pool and belongs to the current device, so it is
			// rebuilt after a load, a device reset or a device change.
			vertices = new VertexBuffer(typeof(CustomVertex.PositionColored), GData.Data.Length, GGraphics.GetDevice(), Usage.None, CustomVertex.PositionColored.Format, Pool.Default);
			vertices.SetData(GData.Data, 0, LockFlags.None);
			GMaster.DebugOut("Vertex data set");
		}
	
		public static void Terminate()
		{
			try
			{
				if(vertices != null) vertices.Dispose();
			}
			catch{}
		}

		public static void Render()
		{
			if(vertices == null)
				GMaster.QuitError("Vertex buffer improperly initialized, exiting...");

			Device dev = GGraphics.GetDevice();
			dev.VertexFormat = CustomVertex.PositionColored.Format;
			dev.SetStreamSource(0, vertices, 0);

			if(GData.Count < GGraphics.MaxPoints)
			{
				dev.DrawPrimitives(PrimitiveType.PointList, 0, GData.Count);
				return;
			}

			// Larger sets are drawn in chunks: Count 2500 with MaxPoints 1000 draws 1000 from 0,
			// 1000 from 1000, then 500 from 2000.
			float numCalls = (float)GData.Count / GGraphics.MaxPoints;
			for(int i=0; i<(int)Math.Floor(numCalls); i++)
				dev.DrawPrimitives(PrimitiveType.PointList, i*GGraphics.MaxPoints, GGraphics.MaxPoints);
			dev.DrawPrimitives(PrimitiveType.PointList, (int)Math.Floor(numCalls) * GGraphics.MaxPoints, GData.Count % GGraphics.MaxPoints);
		}
	}
}
