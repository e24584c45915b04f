// Example host: does the host editor's part for the plug-in through the stand-in API of
// stubs/PaintDotNet. It loads the plug-in, prints its menu entry, info and dialog, takes the
// NAME=VALUE settings and renders IN.png into OUT.png in horizontal bands.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace PerspectiveHost
{
	internal static class Program
	{
		/// <summary>
		/// Returns 2 when either file name is missing, 1 when a setting is refused, and 0 after the
		/// output file is written.
		/// </summary>
		private static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: PerspectiveHost.exe IN.png OUT.png [NAME=VALUE ...]");
				return 2;
			}
			// The plug-in is loaded from the folder the host runs from, not from the working
			// directory.
			Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PerspectiveEffect.dll"));
			// The first exported subclass of PropertyBasedEffect is used; if there is none, First
			// throws.
			Type type = plugin.GetExportedTypes().First(t => t.IsSubclassOf(typeof(PropertyBasedEffect)));
			PropertyBasedEffect effect = (PropertyBasedEffect)Activator.CreateInstance(type);
			Console.WriteLine("Menu: {0} > {1}, icon {2}x{3}", effect.SubMenuName, effect.Name, effect.Image.Width, effect.Image.Height);
			// The info class comes from the type named in the effect's PluginSupportInfoAttribute
			// and is built with its parameterless constructor.
			IPluginSupportInfo info = (IPluginSupportInfo)Activator.CreateInstance(type.GetCustomAttribute<PluginSupportInfoAttribute>().Type);
			Console.WriteLine("Info: {0}; {1}; {2}; version {3}; {4}", info.DisplayName, info.Author, info.Copyright, info.Version, info.WebsiteUri);

			PropertyCollection props = effect.CreatePropertyCollection();
			Console.WriteLine("Dialog: {0}", effect.CreateWindowProperties()[ControlInfoPropertyNames.WindowTitle].Value);
			foreach (PropertyControlInfo control in effect.CreateConfigUI(props).Controls)
			{
				object label;
				// A control's Description is preferred as its label. DisplayName is the fallback,
				// and the PropertyControlInfo constructor sets it for every control.
				if (!control.ControlProperties.TryGetValue(ControlInfoPropertyNames.Description, out label))
				{
					label = control.ControlProperties[ControlInfoPropertyNames.DisplayName];
				}
				DoubleProperty number = control.Property as DoubleProperty;
				// Only double properties print a range.
				string range = number == null ? string.Empty : string.Format(CultureInfo.InvariantCulture, ", {0} to {1}", number.MinValue, number.MaxValue);
				Console.WriteLine("  {0}: {1}{2}, default {3}", control.Property.Name, label, range, control.Property.DefaultValue);
				// ValueDisplayNames holds the captions of list choices and is empty for other
				// controls.
				foreach (var choice in control.ValueDisplayNames)
				{
					Console.WriteLine("    {0}: {1}", choice.Key, choice.Value);
				}
			}

			try
			{
				// Each setting is split at its first '=' only. An unknown name, a missing '=' or a
				// refused value throws here, so the host exits with 1 before it reads any image.
				foreach (string setting in args.Skip(2))
				{
					string[] pair = setting.Split(new[] { '=' }, 2);
					Property property = props[pair[0]];
					Type valueType = property.DefaultValue.GetType();
					// The target type comes from the default value. Enum settings are parsed by
					// member name; others are converted with the invariant culture, so a decimal
					// setting must be written as 0.5, not 0,5.
					property.Value = valueType.IsEnum ? Enum.Parse(valueType, pair[1]) : Convert.ChangeType(pair[1], valueType, CultureInfo.InvariantCulture);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Refused: {0}", e.Message);
				return 1;
			}

			Surface src;
			using (Bitmap input = new Bitmap(args[0]))
			{
				src = new Surface(input.Width, input.Height);
				for (int y = 0; y < src.Height; ++y)
				{
					for (int x = 0; x < src.Width; ++x)
					{
						Color color = input.GetPixel(x, y);
						src[x, y] = new ColorBgra { B = color.B, G = color.G, R = color.R, A = color.A };
					}
				}
			}
			Surface dst = new Surface(src.Width, src.Height);
			// The environment's primary colour is set to opaque black before rendering.
			effect.EnvironmentParameters.PrimaryColor = new ColorBgra { A = 255 };
			// This must come before Render, because it hands over the token and the surfaces that
			// Render works on.
			effect.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(src));
			// The band height is rounded up so that at most four bands cover every row. For a
			// height of 10 the band is 3 rows, the tops are 0, 3, 6 and 9, and the last band is 1
			// row. For a height of 0 the band is 0 and the loop does not run.
			int band = (dst.Height + 3) / 4;
			for (int top = 0; top < dst.Height; top += band)
			{
				effect.Render(new[] { new Rectangle(0, top, dst.Width, Math.Min(band, dst.Height - top)) }, 0, 1);
			}

			using (Bitmap output = new Bitmap(dst.Width, dst.Height, PixelFormat.Format32bppArgb))
			{
				for (int y = 0; y < dst.Height; ++y)
				{
					for (int x = 0; x < dst.Width; ++x)
					{
						ColorBgra pixel = dst[x, y];
						output.SetPixel(x, y, Color.FromArgb(pixel.A, pixel.R, pixel.G, pixel.B));
					}
				}
				output.Save(args[1], ImageFormat.Png);
			}
			// The count is the height divided by the band, rounded up, and can be under four: for
			// a height of 5 the band is 2, which gives 3 bands.
			Console.WriteLine("Rendered {0} in {1} bands into {2}", args[0], (dst.Height + band - 1) / band, args[1]);
			return 0;
		}
	}
}
