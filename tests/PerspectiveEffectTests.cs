using System;
using System.Drawing;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using PerspectiveEffect;
using Xunit;
using Names = PerspectiveEffect.PerspectiveEffectPlugin.PropertyNames;
using Modes = PerspectiveEffect.PerspectiveEffectPlugin.Amount4Options;

public class PerspectiveEffectTests
{
	private const int Size = 100;

	// Each source pixel holds its own column in R and row in G, on a checkerboard of B.
	private static Surface Source()
	{
		Surface src = new Surface(Size, Size);
		for (int y = 0; y < Size; ++y)
		{
			for (int x = 0; x < Size; ++x)
			{
				src[x, y] = new ColorBgra { R = (byte)x, G = (byte)y, B = (byte)((x + y) % 2 * 200), A = 255 };
			}
		}
		return src;
	}

	// Renders the source as a host does, in the given bands of rows.
	private static Surface Render(Modes mode, double amount1, double amount2, double amount3, bool link, bool highQuality, params int[] bandTops)
	{
		PerspectiveEffectPlugin effect = new PerspectiveEffectPlugin();
		PropertyCollection props = effect.CreatePropertyCollection();
		props[Names.Amount1].Value = amount1;
		props[Names.Amount2].Value = amount2;
		props[Names.Amount3].Value = amount3;
		props[Names.Amount4].Value = mode;
		props[Names.Amount5].Value = link;
		props[Names.Amount6].Value = highQuality;
		Surface dst = new Surface(Size, Size);
		effect.EnvironmentParameters.PrimaryColor = new ColorBgra { B = 30, G = 20, R = 10, A = 255 };
		effect.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(Source()));
		Rectangle[] rois = new Rectangle[bandTops.Length];
		for (int k = 0; k < bandTops.Length; ++k)
		{
			int bottom = k + 1 < bandTops.Length ? bandTops[k + 1] : Size;
			rois[k] = new Rectangle(0, bandTops[k], Size, bottom - bandTops[k]);
		}
		effect.Render(rois, 0, rois.Length);
		return dst;
	}

	private static void AssertSame(Surface expected, Surface actual)
	{
		for (int y = 0; y < Size; ++y)
		{
			for (int x = 0; x < Size; ++x)
			{
				Assert.Equal(expected[x, y], actual[x, y]);
			}
		}
	}

	[Fact]
	public void EqualCoefficientsRenderTheImageUnchanged()
	{
		AssertSame(Source(), Render(Modes.Amount4Option1, 1, 1, 1, false, false, 0, 40));
	}

	[Fact]
	public void DialogShowsTheLabelsAndWindowTitle()
	{
		PerspectiveEffectPlugin effect = new PerspectiveEffectPlugin();
		ControlInfo configUI = effect.CreateConfigUI(effect.CreatePropertyCollection());
		Assert.Equal("Коэффициент 1 - Верх / лево", configUI.FindControlForPropertyName(Names.Amount1).ControlProperties[ControlInfoPropertyNames.DisplayName]);
		Assert.Equal("Высокое качество", configUI.FindControlForPropertyName(Names.Amount6).ControlProperties[ControlInfoPropertyNames.Description]);
		Assert.Equal("Горизонтальная трапеция", configUI.FindControlForPropertyName(Names.Amount4).ValueDisplayNames[Modes.Amount4Option4]);
		Assert.Equal("Перспектива v2.1 (Перспектива)", effect.CreateWindowProperties()[ControlInfoPropertyNames.WindowTitle].Value);
	}

	[Fact]
	public void PluginInfoComesFromTheAssembly()
	{
		PluginSupportInfoAttribute attribute = (PluginSupportInfoAttribute)Attribute.GetCustomAttribute(typeof(PerspectiveEffectPlugin), typeof(PluginSupportInfoAttribute));
		IPluginSupportInfo info = (IPluginSupportInfo)Activator.CreateInstance(attribute.Type);
		Assert.Equal("Perspective", info.DisplayName);
		Assert.Contains("J. Sample", info.Copyright);
		Assert.Equal(new Version(2, 1, 0, 0), info.Version);
	}

	// Nearest-neighbour renders, read back as the source column and row each pixel took. Row 50
	// of 100 has the horizontal scale 1/1.5, so column 0 takes column 16.67; the perspective rows
	// bunch toward the edge with the larger coefficient, the trapezoid rows stay.
	[Theory]
	[InlineData(Modes.Amount4Option1, 1, 2, 0, 50, 17, 67)]
	[InlineData(Modes.Amount4Option1, 2, 1, 0, 50, 17, 33)]
	[InlineData(Modes.Amount4Option2, 1, 2, 50, 0, 67, 17)]
	[InlineData(Modes.Amount4Option2, 2, 1, 50, 0, 33, 17)]
	[InlineData(Modes.Amount4Option3, 1, 2, 0, 50, 17, 50)]
	[InlineData(Modes.Amount4Option4, 1, 2, 50, 0, 50, 17)]
	public void EachModeFollowsItsGeometry(Modes mode, double amount1, double amount2, int x, int y, int sourceX, int sourceY)
	{
		ColorBgra pixel = Render(mode, amount1, amount2, 1, false, false, 0)[x, y];
		Assert.Equal(sourceX, pixel.R);
		Assert.Equal(sourceY, pixel.G);
	}

	// Render divides by each coefficient, so none takes 0: at 0 the whole image came out blank.
	[Theory]
	[InlineData(0, 1, 1)]
	[InlineData(1, 0, 1)]
	[InlineData(1, 1, 0)]
	public void CoefficientsRefuseZero(double amount1, double amount2, double amount3)
	{
		Assert.Throws<ArgumentOutOfRangeException>(() => Render(Modes.Amount4Option1, amount1, amount2, amount3, false, false, 0));
	}

	[Fact]
	public void BilinearBlendsWhereNearestNeighbourPicksOne()
	{
		// With coefficient 3 at 2, row 3 takes source row 1.5.
		ColorBgra bilinear = Render(Modes.Amount4Option3, 1, 1, 2, false, true, 0)[10, 3];
		ColorBgra nearest = Render(Modes.Amount4Option3, 1, 1, 2, false, false, 0)[10, 3];
		Assert.Equal(100, bilinear.B);
		Assert.Equal(2, nearest.G);
		Assert.Equal(0, nearest.B);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void UncoveredPixelsArePrimaryColorWithAlphaZero(bool highQuality)
	{
		// With coefficient 3 at 0.5, row 50 takes source row 100, past the image.
		ColorBgra pixel = Render(Modes.Amount4Option3, 1, 1, 0.5, false, highQuality, 0)[0, 50];
		Assert.Equal(new ColorBgra { B = 30, G = 20, R = 10, A = 0 }, pixel);
	}

	[Fact]
	public void BorderSamplesLoseAlphaBelowCoefficientOne()
	{
		// At 0.5 the scale is 2, so column 25 takes source column 0 and column 26 column 2.
		Surface dst = Render(Modes.Amount4Option3, 0.5, 0.5, 1, false, true, 0);
		Assert.Equal(0, dst[25, 50].A);
		Assert.Equal(255, dst[26, 50].A);
	}

	[Fact]
	public void LinkedCoefficientsUseCoefficientOneInEveryBand()
	{
		AssertSame(Render(Modes.Amount4Option1, 0.5, 0.5, 1, false, true, 0, 50), Render(Modes.Amount4Option1, 0.5, 2, 1, true, true, 0, 50));
	}
}
