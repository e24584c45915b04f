using System;
using System.Reflection;

using PaintDotNet;

namespace PerspectiveEffect
{
	public class PluginSupportInfo : IPluginSupportInfo
	{
		public string Author
		{
			get
			{
				return "J. Sample";
			}
		}

		public string Copyright
		{
			get
			{
				// Indexing [0] throws if the assembly carries no such attribute, and DisplayName
				// below behaves the same way.
				return ((AssemblyCopyrightAttribute)this.GetType().Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright;
			}
		}

		public string DisplayName
		{
			get
			{
				return ((AssemblyProductAttribute)this.GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0]).Product;
			}
		}

		public Version Version
		{
			get
			{
				return this.GetType().Assembly.GetName().Version;
			}
		}

		public Uri WebsiteUri
		{
			get
			{
				return new Uri("http://plugins.example/");
			}
		}
	}
}
