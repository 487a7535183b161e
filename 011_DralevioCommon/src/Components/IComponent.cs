using System;

namespace Dralevio.Common.Components
{
	/// <summary>Finds a service by the type it is known as; null if there is none.</summary>
	public interface IServiceLocator
	{
		object FindService(Type ak_Type);
	}

	/// <summary>
	/// A part the component loader creates (with its default constructor), initializes with the
	/// service locator and its arguments, asks for services and disposes at the end.
	/// </summary>
	public interface IComponent : IServiceLocator, IDisposable
	{
		void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments);
	}

	/// <summary>A component that the loader activates with its set and deactivates before disposing it.</summary>
	public interface IActivatable
	{
		bool IsActive { get; }
		void Activate();
		void Deactivate();
	}

	/// <summary>Names the type the loader deserializes a component's &lt;Arguments&gt; element into.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ComponentConfigurationTypeAttribute : Attribute
	{
		public ComponentConfigurationTypeAttribute(Type ak_Type)
		{
			Type = ak_Type;
		}

		public Type Type { get; }
	}
}
