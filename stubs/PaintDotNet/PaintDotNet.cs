// Stand-in for the host editor's effect API (namespace PaintDotNet): only the members that the
// plug-in and the example host call. It is not the host's own code.
using System;
using System.Drawing;

namespace PaintDotNet
{
	public interface IPluginSupportInfo
	{
		string Author { get; }
		string Copyright { get; }
		string DisplayName { get; }
		Version Version { get; }
		Uri WebsiteUri { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class PluginSupportInfoAttribute : Attribute
	{
		public PluginSupportInfoAttribute(Type pluginSupportInfoProvider)
		{
			this.Type = pluginSupportInfoProvider;
		}

		public Type Type { get; }

		public string DisplayName { get; set; }
	}

	public struct ColorBgra
	{
		public byte B;
		public byte G;
		public byte R;
		public byte A;
	}

	public sealed class Surface
	{
		private readonly ColorBgra[,] pixels;

		public Surface(int width, int height)
		{
			this.pixels = new ColorBgra[width, height];
		}

		public int Width => this.pixels.GetLength(0);

		public int Height => this.pixels.GetLength(1);

		public Rectangle Bounds => new Rectangle(0, 0, this.Width, this.Height);

		public ColorBgra this[int x, int y]
		{
			get { return this.pixels[x, y]; }
			set { this.pixels[x, y] = value; }
		}
	}

	public sealed class RenderArgs
	{
		public RenderArgs(Surface surface)
		{
			this.Surface = surface;
		}

		public Surface Surface { get; }
	}
}
