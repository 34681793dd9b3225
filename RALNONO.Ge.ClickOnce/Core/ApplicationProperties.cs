using System;
using System.IO;
using System.Reflection;

namespace RALNONO.Ge.ClickOnce.Core
{
	/// <summary>
	/// Properties of the running application, read once from the entry assembly's attributes.
	/// </summary>
	public class ApplicationProperties
	{
		private static ApplicationProperties current;

		public static ApplicationProperties Current
		{
			get
			{
				if (current == null)
				{
					current = new ApplicationProperties(Assembly.GetEntryAssembly());
				}
				return current;
			}
		}

		/// <summary>
		/// The Start-menu entry ClickOnce makes on install: Programs \ company \ product.appref-ms.
		/// </summary>
		public string MenuApprefPath { get; }

		private ApplicationProperties(Assembly assembly)
		{
			var company = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute))).Company;
			var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute))).Product;
			this.MenuApprefPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), company, product + ".appref-ms");
		}
	}
}
