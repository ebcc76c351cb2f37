using Smurfs.MVCS.Model;

namespace QuameVio.Lannodex
{
	public interface IPlacematViewModel
	{
		PlacematPlayerData Model { get; }
	}

	/// <summary>
	/// The placemat as the collection screen edits it: the player's saved placemat positions.
	/// </summary>
	public class PlacematViewModel : IPlacematViewModel
	{
		public PlacematPlayerData Model
		{
			get { return SmurfsSaveService.Instance.playerData.placematPositions; }
		}
	}
}
