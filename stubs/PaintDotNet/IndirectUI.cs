// Stand-in for the host editor's dialog description (namespace PaintDotNet.IndirectUI): it only
// records what an effect sets, so that a host can show it; it builds no dialog. It is not the
// host's own code.
using System.Collections.Generic;
using System.Linq;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.IndirectUI
{
	public enum ControlInfoPropertyNames
	{
		DisplayName,
		Description,
		SliderLargeChange,
		SliderSmallChange,
		UpDownIncrement,
		WindowTitle
	}

	public sealed class PropertyControlInfo
	{
		public PropertyControlInfo(Property property)
		{
			this.Property = property;
			this.ControlProperties[ControlInfoPropertyNames.DisplayName] = property.Name;
		}

		public Property Property { get; }

		public Dictionary<ControlInfoPropertyNames, object> ControlProperties { get; } = new Dictionary<ControlInfoPropertyNames, object>();

		public Dictionary<object, string> ValueDisplayNames { get; } = new Dictionary<object, string>();

		public void SetValueDisplayName(object value, string displayName)
		{
			this.ValueDisplayNames[value] = displayName;
		}
	}

	public sealed class ControlInfo
	{
		public ControlInfo(PropertyCollection props)
		{
			this.Controls = props.Properties.Select(p => new PropertyControlInfo(p)).ToList();
		}

		public List<PropertyControlInfo> Controls { get; }

		public PropertyControlInfo FindControlForPropertyName(object propertyName)
		{
			return this.Controls.Find(c => c.Property.Name == propertyName.ToString());
		}

		public void SetPropertyControlValue(object propertyName, ControlInfoPropertyNames controlPropertyName, object value)
		{
			this.FindControlForPropertyName(propertyName).ControlProperties[controlPropertyName] = value;
		}
	}
}
