/*
 * Attribute placed on properties that records a name, a service type and an info type. The
 * two-argument constructor leaves the name as an empty string.
 */
using System;

namespace Miratix.Kernel.Business
{
	[AttributeUsage(AttributeTargets.Property)]
	public class EntityAttribute : Attribute
	{
		public string Name
		{
			get;
			set;
		}

		public Type Service
		{
			get;
			set;
		}

		public Type Info
		{
			get;
			set;
		}

		public EntityAttribute(string name, Type service, Type info)
		{
			Name = name;
			Service = service;
			Info = info;
		}

		public EntityAttribute(Type service, Type info) 
			: this(string.Empty, service, info) { }

	}
}
