/*
 * Implements a configurable distort effect that remaps each destination pixel to a source position
 * along a perspective or trapezoid warp. The host gets the six settings from
 * OnCreatePropertyCollection and labels them in OnCreateConfigUI. OnSetRenderInfo copies the
 * chosen values into fields, and OnRender then hands each rectangle of interest to Render. Render
 * reads only those fields, the source surface and the primary color. It writes each destination
 * pixel either by nearest-neighbour lookup or by bilinear blending of four source pixels.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;

using PaintDotNet;

using PaintDotNet.Effects;

using PaintDotNet.PropertySystem;

using PaintDotNet.IndirectUI;

namespace PerspectiveEffect
{
	[PluginSupportInfo(typeof(PluginSupportInfo), DisplayName = "Perspective")]
	public class PerspectiveEffectPlugin : PropertyBasedEffect
	{
		/// <summary>
		/// Keys that tie each property, its UI control and its token value together;
		/// OnSetRenderInfo reads the fields back with the same keys.
		/// </summary>
		public enum PropertyNames
		{
			Amount1,
			Amount2,
			Amount3,
			Amount4,
			Amount5,
			Amount6
		}

		/// <summary>
		/// Render-time copies of the settings, overwritten from the token before rendering; Amount4
		/// holds the mode index 0 to 3, Amount5 links coefficient 2 to coefficient 1, and Amount6
		/// chooses bilinear over nearest sampling.
		/// </summary>
		private double Amount1 = 1d;
		private double Amount2 = 1d;
		private double Amount3 = 1d;
		private byte Amount4;
		private bool Amount5;
		private bool Amount6 = true;

		/// <summary>
		/// The position of each option becomes Amount4, and Render's branches test 0 to 3 in this
		/// order, so reordering these members changes which warp runs.
		/// </summary>
		public enum Amount4Options
		{
			Amount4Option1,
			Amount4Option2,
			Amount4Option3,
			Amount4Option4
		}

		public static string StaticName
		{
			get
			{
				return "Perspective (Перспектива)";
			}
		}

		public static Image StaticIcon
		{
			get
			{
				// The Bitmap(Type, string) constructor loads an embedded resource found relative
				// to this type, and a new Bitmap is made on each read.
				return new Bitmap(typeof(PerspectiveEffectPlugin), "perspective.png");
			}
		}

		public PerspectiveEffectPlugin()
			: base(PerspectiveEffectPlugin.StaticName, PerspectiveEffectPlugin.StaticIcon, SubmenuNames.Distort, EffectFlags.Configurable)
		{
		}

		protected override PropertyCollection OnCreatePropertyCollection()
		{
			List<Property> list = new List<Property>();
			// The three coefficients share the range 0.01 to 16 with default 1. Render divides by
			// each of them, so none may be 0.
			list.Add(new DoubleProperty(PropertyNames.Amount1, 1d, 0.01d, 16d));
			list.Add(new DoubleProperty(PropertyNames.Amount2, 1d, 0.01d, 16d));
			list.Add(new DoubleProperty(PropertyNames.Amount3, 1d, 0.01d, 16d));
			// The default is the first option, which Render handles as mode 0.
			list.Add(StaticListChoiceProperty.CreateForEnum<Amount4Options>(PropertyNames.Amount4, Amount4Options.Amount4Option1, false));
			list.Add(new BooleanProperty(PropertyNames.Amount5, false));
			list.Add(new BooleanProperty(PropertyNames.Amount6, true));

			return new PropertyCollection(list);
		}

		protected override ControlInfo OnCreateConfigUI(PropertyCollection props)
		{
			ControlInfo configUI = CreateDefaultConfigUI(props);

			configUI.SetPropertyControlValue(PropertyNames.Amount1, ControlInfoPropertyNames.DisplayName, "Коэффициент 1 - Верх / лево");
			configUI.SetPropertyControlValue(PropertyNames.Amount1, ControlInfoPropertyNames.SliderLargeChange, 0.25d);
			configUI.SetPropertyControlValue(PropertyNames.Amount1, ControlInfoPropertyNames.SliderSmallChange, 0.05d);
			configUI.SetPropertyControlValue(PropertyNames.Amount1, ControlInfoPropertyNames.UpDownIncrement, 0.01d);

			configUI.SetPropertyControlValue(PropertyNames.Amount2, ControlInfoPropertyNames.DisplayName, "Коэффициент 2 - Низ / право");
			configUI.SetPropertyControlValue(PropertyNames.Amount2, ControlInfoPropertyNames.SliderLargeChange, 0.25d);
			configUI.SetPropertyControlValue(PropertyNames.Amount2, ControlInfoPropertyNames.SliderSmallChange, 0.05d);
			configUI.SetPropertyControlValue(PropertyNames.Amount2, ControlInfoPropertyNames.UpDownIncrement, 0.01d);

			configUI.SetPropertyControlValue(PropertyNames.Amount3, ControlInfoPropertyNames.DisplayName, "Коэффициент 3 - Высота / ширина");
			configUI.SetPropertyControlValue(PropertyNames.Amount3, ControlInfoPropertyNames.SliderLargeChange, 0.25d);
			configUI.SetPropertyControlValue(PropertyNames.Amount3, ControlInfoPropertyNames.SliderSmallChange, 0.05d);
			configUI.SetPropertyControlValue(PropertyNames.Amount3, ControlInfoPropertyNames.UpDownIncrement, 0.01d);

			configUI.SetPropertyControlValue(PropertyNames.Amount4, ControlInfoPropertyNames.DisplayName, "Вертикально/горизонтально, перспектива/трапеция");
			// The list control is fetched so that each enum member gets its own caption.
			PropertyControlInfo propertyControlInfo = configUI.FindControlForPropertyName(PropertyNames.Amount4);
			propertyControlInfo.SetValueDisplayName(Amount4Options.Amount4Option1, "Вертикальная перспектива");
			propertyControlInfo.SetValueDisplayName(Amount4Options.Amount4Option2, "Горизонтальная перспектива");
			propertyControlInfo.SetValueDisplayName(Amount4Options.Amount4Option3, "Вертикальная трапеция");
			propertyControlInfo.SetValueDisplayName(Amount4Options.Amount4Option4, "Горизонтальная трапеция");

			// Empty display names leave only the description text beside each checkbox.
			configUI.SetPropertyControlValue(PropertyNames.Amount5, ControlInfoPropertyNames.DisplayName, string.Empty);
			configUI.SetPropertyControlValue(PropertyNames.Amount5, ControlInfoPropertyNames.Description, "Связать Коэффициенты 1 и 2 (Используется значение коэффициента 1)");

			configUI.SetPropertyControlValue(PropertyNames.Amount6, ControlInfoPropertyNames.DisplayName, string.Empty);
			configUI.SetPropertyControlValue(PropertyNames.Amount6, ControlInfoPropertyNames.Description, "Высокое качество");

			return configUI;
		}

		protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs)
		{
			Amount1 = newToken.GetProperty<DoubleProperty>(PropertyNames.Amount1).Value;
			Amount2 = newToken.GetProperty<DoubleProperty>(PropertyNames.Amount2).Value;
			Amount3 = newToken.GetProperty<DoubleProperty>(PropertyNames.Amount3).Value;
			// The choice value is the enum member; casting it through int gives its position, 0 to
			// 3.
			Amount4 = (byte)(int)newToken.GetProperty<StaticListChoiceProperty>(PropertyNames.Amount4).Value;
			Amount5 = newToken.GetProperty<BooleanProperty>(PropertyNames.Amount5).Value;
			Amount6 = newToken.GetProperty<BooleanProperty>(PropertyNames.Amount6).Value;
			base.OnSetRenderInfo(newToken, dstArgs, srcArgs);
		}

		protected override void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
		{
			props[ControlInfoPropertyNames.WindowTitle].Value = "Перспектива v2.1 (Перспектива)";
			base.OnCustomizeConfigUIWindowProperties(props);
		}

		protected override void OnRender(Rectangle[] rois, int startIndex, int length)
		{
			if (length == 0)
				return;
			// Only the slice of rois from startIndex up to startIndex + length - 1 belongs to this
			// call.
			for (int i = startIndex; i < startIndex + length; ++i)
			{
				Render(DstArgs.Surface, SrcArgs.Surface, rois[i]);
			}
		}

		void Render(Surface dst, Surface src, Rectangle rect)
		{
			// The result is 0 when the coefficient is 1; for example, Amount1 = 0.5 gives (1 -
			// 0.5) / 0.5 = 1, and Amount1 = 2 gives -0.5.
			double alpha1 = (1 - Amount1) / Amount1;
			// Linking overwrites the Amount2 field itself, so the linked value stays until
			// OnSetRenderInfo reloads it.
			if (Amount5)
			{
				Amount2 = Amount1;
			}
			double alpha2 = (1 - Amount2) / Amount2;
			double scale;
			double inverseAmount3 = 1 / Amount3;
			double alphaX;
			double alphaY;
			double x = 0;
			double y = 0;
			int x1 = 0;
			int y1 = 0;
			int i, j;
			int x2;
			int x3;
			int y2;
			int y3;
			int width;
			int height;
			int coef;
			double alphaXright;
			double alphaYbottom;
			double frac2_x;
			double frac1_x;
			double frac1_y;
			double frac2_y;
			double red1, red2;
			double green1, green2;
			double blue1, blue2;
			double alpha1_m;
			double alpha2_m;
			ColorBgra u;
			ColorBgra a1;
			ColorBgra a2;
			ColorBgra a3;
			ColorBgra a4;
			ColorBgra c;
			// Right and Bottom serve as width and height, and width / 2 below is integer division,
			// so an odd width of 201 puts the centre at column 100.
			width = dst.Bounds.Right;
			height = dst.Bounds.Bottom;
			coef = 1;

			alphaX = coef * alpha1;
			alphaY = coef * alpha2;
			alphaYbottom = height * (coef + alphaY) / coef;
			alphaXright = width * (coef + alphaY) / coef;
			// Pixels whose source position falls outside the surface get the primary color with
			// alpha 0, so they come out fully transparent.
			u = base.EnvironmentParameters.PrimaryColor;
			c = u;
			c.A = 0;
			for (i = rect.Top; i < rect.Bottom; ++i)
			{
				for (j = rect.Left; j < rect.Right; ++j)
				{
					dst[j, i] = src[j, i];
				}
			}
			for (i = rect.Top; i < rect.Bottom; ++i)
			{
				for (j = rect.Left; j < rect.Right; ++j)
				{
					// Modes 0 and 2 vary the horizontal scale row by row, while modes 1 and 3 vary
					// the vertical scale column by column.
					if (Amount4 == 0)
					{
						// The scale goes from 1/Amount1 at row 0 towards 1/Amount2 near the last
						// row when Amount3 is 1, and x is scaled about the centre column. For
						// example, Amount1 = 1, Amount2 = 2, Amount3 = 1, height 100 and row 50
						// give scale 1/1.5, so with width 200 column 0 samples x = 0.667 * (0 -
						// 100) + 100 ≈ 33.3.
						scale = 1 / (Amount1 + ((Amount2 - Amount1) * inverseAmount3 * i) / height);
						x = scale * (j - width / 2) + width / 2;
						if (Amount1 <= Amount2)
						{
							// At row 0, coef / (i / Amount3) is 1 / 0, which is positive infinity
							// for doubles, so y evaluates to 0 instead of throwing.
							y = ((alphaX + coef) / ((coef / (i / Amount3)) + ((alphaX - alphaY) / alphaYbottom)));
							y = y * height / alphaYbottom;
						}
						if (Amount1 > Amount2)
						{
							// This is the second form of the vertical remapping, used when the top
							// coefficient is the larger one; row 0 maps to y = 0 here as well.
							y = (i / Amount3) * (coef + alphaX) / (coef - (i / Amount3) * (alphaY - alphaX) / alphaYbottom);
							y = y * coef / (coef + alphaY);
						}
					}
					if (Amount4 == 1)
					{
						// This matches mode 0 with rows and columns swapped: the scale varies with
						// column j, y is scaled about the centre row, and column 0 likewise maps
						// to x = 0.
						scale = 1 / (Amount1 + ((Amount2 - Amount1) * inverseAmount3 * j) / width);
						y = scale * (i - height / 2) + height / 2;
						if (Amount1 <= Amount2)
						{
							x = (alphaX + coef) / ((coef / (j / Amount3)) + ((alphaX - alphaY) / alphaXright));
							x = x * width / alphaXright;
						}
						if (Amount1 > Amount2)
						{
							x = (j / Amount3) * (coef + alphaX) / (coef - (j / Amount3) * (alphaY - alphaX) / alphaXright);
							x= x * coef / (coef + alphaY);
						}
					}
					if (Amount4 == 2)
					{
						scale = 1 / (Amount1 + ((Amount2 - Amount1) * inverseAmount3 * i) / height);
						x = scale * (j - width / 2) + width / 2;
						// The trapezoid modes keep the mapping along the warp axis linear,
						// stretched only by 1/Amount3.
						y = inverseAmount3 * i;
					}
					if (Amount4 == 3)
					{
						scale = 1 / (Amount1 + ((Amount2 - Amount1) * inverseAmount3 * j) / width);
						y = scale * (i - height / 2) + height / 2;
						x = inverseAmount3 * j;
					}
					if (Amount6 == false)
					{
						// The upper bound of width - 0.5 keeps the rounded index in range: at
						// width 200, x = 199.4 rounds to 199, while 199.5 is rejected.
						if (x >= 0 && x < width - 0.5 && y >= 0 && y < height - 0.5)
						{
							x1 = (int)(x + 0.5);
							y1 = (int)(y + 0.5);
							dst[j, i] = src[x1, y1];
						}
						else
						{
							dst[j, i] = c;
						}
					}
					if (Amount6 == true)
					{
						// In the bilinear path, the neighbour index x3 or y3 falls back to x2 or
						// y2 on the last column or row, so every read stays inside the surface.
						if (x >= 0 && x < width && y >= 0 && y < height)
						{

							x2 = (int)x;
							if (x2 < 0) { x2 = 0; }
							x3 = x2 + 1;
							if (x3 > width - 1) { x3 = x2; }
							y2 = (int)y;
							if (y2 < 0) { y2 = 0; }
							y3 = y2 + 1;
							if (y3 > height - 1) { y3 = y2; }
							// frac2 is the weight of the right or lower neighbour; x = 10.25 gives
							// x2 = 10, x3 = 11 and weights 0.75 and 0.25.
							frac2_x = x - x2;
							frac1_x = 1.0 - frac2_x;
							frac2_y = y - y2;
							frac1_y = 1.0 - frac2_y;
							u = dst[j, i];
							a1 = src[x2, y2];
							// When either coefficient is below 1, neighbours taken from the outer
							// edge of the source get alpha 0, so the warped border blends towards
							// transparency.
							if (Amount1 < 1.0 || Amount2 < 1.0) { if (x2 == 0) { a1.A = 0; } }
							if (Amount1 < 1.0 || Amount2 < 1.0) { if (y2 == 0) { a1.A = 0; } }
							a2 = src[x3, y2];
							if (Amount1 < 1.0 || Amount2 < 1.0) { if (x2 == width - 1) { a2.A = 0; } }
							if (Amount1 < 1.0 || Amount2 < 1.0) { if (y2 == 0) { a2.A = 0; } }
							a3 = src[x2, y3];
							if (Amount1 < 1.0 || Amount2 < 1.0) { if (x2 == 0) { a3.A = 0; } }
							if (Amount1 < 1.0 || Amount2 < 1.0) { if (y2 == height - 1) { a3.A = 0; } }
							a4 = src[x3, y3];
							if (Amount1 < 1.0 || Amount2 < 1.0) { if (x2 == width - 1) { a4.A = 0; } }
							if (Amount1 < 1.0 || Amount2 < 1.0) { if (y2 == height - 1) { a4.A = 0; } }
							// Each channel is first blended horizontally on the two rows and then
							// vertically, and the byte cast truncates the result.
							red1 = (a1.R * frac1_x) + (a2.R * frac2_x);
							red2 = (a3.R * frac1_x) + (a4.R * frac2_x);
							u.R = (byte)((red1 * frac1_y) + (red2 * frac2_y));
							green1 = (a1.G * frac1_x) + (a2.G * frac2_x);
							green2 = (a3.G * frac1_x) + (a4.G * frac2_x);
							u.G = (byte)((green1 * frac1_y) + (green2 * frac2_y));
							blue1 = (a1.B * frac1_x) + (a2.B * frac2_x);
							blue2 = (a3.B * frac1_x) + (a4.B * frac2_x);
							u.B = (byte)((blue1 * frac1_y) + (blue2 * frac2_y));
							alpha1_m = (a1.A * frac1_x) + (a2.A * frac2_x);
							alpha2_m = (a3.A * frac1_x) + (a4.A * frac2_x);
							u.A = (byte)((alpha1_m * frac1_y) + (alpha2_m * frac2_y));
							dst[j, i] = u;
						}
						else
						{
							dst[j, i] = c;
						}
					}
				}
			}
		}
	}
}
