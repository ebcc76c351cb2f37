using System.Collections.Generic;
using QuameVio.Windowing;

/// <summary>
/// The minimap event's play screen: its prizes (id, quantity) and the play button.
/// </summary>
public interface IMinimapViewModel : IViewModel
{
	List<KeyValuePair<string, int>> Prizes { get; }

	void HandlePlayButtonClicked();
}
