// Stand-in for the host editor's effect base (namespace PaintDotNet.Effects): only the members that
// the plug-in overrides or calls, and the public calls by which a host drives it. It is not the
// host's own code.
using System;
using System.Drawing;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.Effects
{
	[Flags]
	public enum EffectFlags
	{
		Configurable = 1
	}

	public static class SubmenuNames
	{
		public const string Distort = "Distort";
	}

	public sealed class EffectEnvironmentParameters
	{
		public ColorBgra PrimaryColor { get; set; }
	}

	public sealed class PropertyBasedEffectConfigToken
	{
		private readonly PropertyCollection properties;

		public PropertyBasedEffectConfigToken(PropertyCollection props)
		{
			this.properties = props;
		}

		public T GetProperty<T>(object propertyName) where T : Property
		{
			return (T)this.properties[propertyName];
		}
	}

	public abstract class PropertyBasedEffect
	{
		/// <summary>
		/// The flags argument is dropped here. Paint.NET keeps an effect's flags, and Configurable
		/// is what makes it offer the effect's dialog.
		/// </summary>
		protected PropertyBasedEffect(string name, Image image, string subMenuName, EffectFlags flags)
		{
			this.Name = name;
			this.Image = image;
			this.SubMenuName = subMenuName;
		}

		public string Name { get; }

		public Image Image { get; }

		public string SubMenuName { get; }

		public EffectEnvironmentParameters EnvironmentParameters { get; } = new EffectEnvironmentParameters();

		protected RenderArgs SrcArgs { get; private set; }

		protected RenderArgs DstArgs { get; private set; }

		public PropertyCollection CreatePropertyCollection() => this.OnCreatePropertyCollection();

		public ControlInfo CreateConfigUI(PropertyCollection props) => this.OnCreateConfigUI(props);

		public PropertyCollection CreateWindowProperties()
		{
			PropertyCollection props = new PropertyCollection(new[] { new Property(ControlInfoPropertyNames.WindowTitle, this.Name) });
			this.OnCustomizeConfigUIWindowProperties(props);
			return props;
		}

		public void SetRenderInfo(PropertyBasedEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs)
		{
			this.OnSetRenderInfo(token, dstArgs, srcArgs);
		}

		public void Render(Rectangle[] rois, int startIndex, int length)
		{
			this.OnRender(rois, startIndex, length);
		}

		protected abstract PropertyCollection OnCreatePropertyCollection();

		protected virtual ControlInfo OnCreateConfigUI(PropertyCollection props) => CreateDefaultConfigUI(props);

		protected static ControlInfo CreateDefaultConfigUI(PropertyCollection props) => new ControlInfo(props);

		protected virtual void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
		{
		}

		protected virtual void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs)
		{
			this.DstArgs = dstArgs;
			this.SrcArgs = srcArgs;
		}

		protected abstract void OnRender(Rectangle[] rois, int startIndex, int length);
	}
}
