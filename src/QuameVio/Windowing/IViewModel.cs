using System;

namespace QuameVio.Windowing
{
	/// <summary>
	/// A view model tells its view which property changed by the property's key.
	/// </summary>
	public interface IViewModel
	{
		event Action<string> PropertyChanged;
	}
}
