// Stand-in for the host editor's property system (namespace PaintDotNet.PropertySystem): only the
// members that the plug-in and the example host call. It is not the host's own code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PaintDotNet.PropertySystem
{
	public class Property
	{
		private object value;

		public Property(object name, object defaultValue)
		{
			this.Name = name.ToString();
			this.DefaultValue = defaultValue;
			this.value = defaultValue;
		}

		public string Name { get; }

		public object DefaultValue { get; }

		public object Value
		{
			get
			{
				return this.value;
			}
			set
			{
				if (!this.IsValid(value))
				{
					throw new ArgumentOutOfRangeException(this.Name, value, "The property " + this.Name + " refuses this value.");
				}
				this.value = value;
			}
		}

		protected virtual bool IsValid(object value) => true;
	}

	public class Property<T> : Property
	{
		public Property(object name, T defaultValue)
			: base(name, defaultValue)
		{
		}

		public new T Value
		{
			get { return (T)base.Value; }
			set { base.Value = value; }
		}

		protected override bool IsValid(object value) => value is T;
	}

	public sealed class DoubleProperty : Property<double>
	{
		public DoubleProperty(object name, double defaultValue, double minValue, double maxValue)
			: base(name, defaultValue)
		{
			this.MinValue = minValue;
			this.MaxValue = maxValue;
		}

		public double MinValue { get; }

		public double MaxValue { get; }

		protected override bool IsValid(object value) => base.IsValid(value) && (double)value >= this.MinValue && (double)value <= this.MaxValue;
	}

	public sealed class BooleanProperty : Property<bool>
	{
		public BooleanProperty(object name, bool defaultValue)
			: base(name, defaultValue)
		{
		}
	}

	public sealed class StaticListChoiceProperty : Property
	{
		private StaticListChoiceProperty(object name, object[] valueChoices, int defaultChoiceIndex)
			: base(name, valueChoices[defaultChoiceIndex])
		{
			this.ValueChoices = valueChoices;
		}

		public object[] ValueChoices { get; }

		public static StaticListChoiceProperty CreateForEnum<T>(object name, T defaultValue, bool reverseOrder) where T : struct
		{
			object[] choices = Enum.GetValues(typeof(T)).Cast<object>().ToArray();
			if (reverseOrder)
			{
				Array.Reverse(choices);
			}
			return new StaticListChoiceProperty(name, choices, Array.IndexOf(choices, defaultValue));
		}

		protected override bool IsValid(object value) => this.ValueChoices.Contains(value);
	}

	public sealed class PropertyCollection
	{
		private readonly List<Property> properties;

		public PropertyCollection(IEnumerable<Property> properties)
		{
			this.properties = properties.ToList();
		}

		public IEnumerable<Property> Properties => this.properties;

		public Property this[object name]
		{
			get
			{
				string key = name.ToString();
				Property property = this.properties.Find(p => p.Name == key);
				if (property == null)
				{
					throw new KeyNotFoundException("No property is named " + key + ".");
				}
				return property;
			}
		}
	}
}
