/*
 * Holds the state of one NPC on the placemat for its view. Its identity comes from the saved
 * NpcPlacematData, the view or controller code sets the rest, and each setter reports a string key
 * through PropertyChanged, which BaseView hands to RefreshProperty. The constructor works out the
 * starting local position from the tile and reads any pending decoration request. When the storing
 * animation is reported finished, the NPC's saved location becomes the inventory, the save is
 * written, and the view is told to destroy itself.
 */
using System;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using Smurfs.MVCS.Model;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// What a placemat NPC view may read and set; PlacematNpcViewModel chooses the key raised for
	/// each setter, not the property name.
	/// </summary>
	public interface IPlacematNpcViewModel : IViewModel
	{
		string UniqueNpcId { get; }
		string NpcTypeId { get; }
		Transform ScalerParent { get; }
		Vector3 PlacematLocalPosition { get; set; }
		Vector2 Direction { get; set; }
		bool IsWalking { get; set; }
		bool ShouldNotWalk { get; set; }
		float EarliestWalkTime { get; set; }
		string DoAnimationName { get; set; }
		bool IsPickedUp { get; set; }
		bool IsGettingStored { get; set; }
		bool BlockedFromDropping { get; set; }
		bool PickUpAndStorageEnabled { get; set; }
		bool FtueFlag { get; set; }
		string DecorationRequest { get; set; }
		bool DecorationRequestComplete { get; set; }
		bool NpcFinishedStorageAnimation { get; set; }
		CollectNpcAnimController ExistingAnimController { get; set; }
	}

	/// <summary>
	/// One NPC standing on the placemat. Every setter raises the key the view listens to.
	/// </summary>
	public class PlacematNpcViewModel : IPlacematNpcViewModel
	{
		/// <summary>
		/// Size of a placemat tile in the placemat's local units.
		/// </summary>
		private const float TileSize = 20F;

		/// <summary>
		/// Written into the NPC's location, both on the held data and on its entry in the saved
		/// placemat array, when it is stored.
		/// </summary>
		private const string InventoryLocation = "INVENTORY";

		public event Action<string> PropertyChanged;

		/// <summary>
		/// The saved entry this NPC was made from; the ids are read through it, and MoveToInventory
		/// writes its location.
		/// </summary>
		private NpcPlacematData m_npc;
		private Vector3 m_placematLocalPosition;
		private Vector2 m_direction;
		private bool m_isWalking;
		private bool m_shouldNotWalk;
		private float m_earliestWalkTime;
		private string m_doAnimationName;
		private bool m_isPickedUp;
		private bool m_isGettingStored;
		private bool m_blockedFromDropping;
		private bool m_ftueFlag;
		private string m_decorationRequest;
		private bool m_decorationRequestComplete;
		private bool m_npcFinishedStorageAnimation;
		private CollectNpcAnimController m_existingAnimController;

		public PlacematNpcViewModel(NpcPlacematData npc, Transform scalerParent)
		{
			m_npc = npc;
			ScalerParent = scalerParent;
			PickUpAndStorageEnabled = true;
			// Tile coordinates are scaled by TileSize into local units, with z at 0: tile (3, 2)
			// starts at (60, 40, 0).
			m_placematLocalPosition = new Vector3(npc.tilePosition.x * TileSize, npc.tilePosition.y * TileSize, 0F);

			SmurfsRequestService requests = SmurfsRequestService.Instance;
			string requestedDecorId;
			// Without the request service, or with no request for this NPC, DecorationRequest
			// stays null and DecorationRequestComplete stays false.
			if (requests != null && requests.TryGetSmurfDecorRequest(npc.uniqueNpcId, out requestedDecorId))
			{
				m_decorationRequest = requestedDecorId;
				m_decorationRequestComplete = requests.HasFulfilledSmurfDecorRequest(npc.uniqueNpcId);
			}
		}

		public string UniqueNpcId
		{
			get { return m_npc.uniqueNpcId; }
		}

		public string NpcTypeId
		{
			get { return m_npc.npcId; }
		}

		public Transform ScalerParent { get; private set; }

		/// <summary>
		/// Not announced: the view reads it on every touch.
		/// </summary>
		public bool PickUpAndStorageEnabled { get; set; }

		public Vector3 PlacematLocalPosition
		{
			get { return m_placematLocalPosition; }
			set { m_placematLocalPosition = value; Raise("PlacematPosition"); }
		}

		public Vector2 Direction
		{
			get { return m_direction; }
			set { m_direction = value; Raise("Direction"); }
		}

		public bool IsWalking
		{
			get { return m_isWalking; }
			set { m_isWalking = value; Raise("IsWalking"); }
		}

		public bool ShouldNotWalk
		{
			get { return m_shouldNotWalk; }
			set { m_shouldNotWalk = value; Raise("ShouldNotWalk"); }
		}

		public float EarliestWalkTime
		{
			get { return m_earliestWalkTime; }
			set { m_earliestWalkTime = value; Raise("EarliestWalkTime"); }
		}

		public string DoAnimationName
		{
			get { return m_doAnimationName; }
			set { m_doAnimationName = value; Raise("DoAnimationName"); }
		}

		public bool IsPickedUp
		{
			get { return m_isPickedUp; }
			// Unlike the other setters, this one raises nothing when the value is unchanged, so
			// repeated pick-ups notify the view once.
			set { if (m_isPickedUp == value) return; m_isPickedUp = value; Raise("IsPickedUp"); }
		}

		public bool IsGettingStored
		{
			get { return m_isGettingStored; }
			set { m_isGettingStored = value; Raise("IsGettingStored"); }
		}

		public bool BlockedFromDropping
		{
			get { return m_blockedFromDropping; }
			// The key raised here, like SetFtueFlag and IsRequestingDecoration below, differs from
			// the property name, so a view must switch on these strings.
			set { m_blockedFromDropping = value; Raise("BlockedFromDropped"); }
		}

		public bool FtueFlag
		{
			get { return m_ftueFlag; }
			set { m_ftueFlag = value; Raise("SetFtueFlag"); }
		}

		public string DecorationRequest
		{
			get { return m_decorationRequest; }
			set { m_decorationRequest = value; Raise("IsRequestingDecoration"); }
		}

		public bool DecorationRequestComplete
		{
			get { return m_decorationRequestComplete; }
			set { m_decorationRequestComplete = value; Raise("IsRequestDecorationFulfilled"); }
		}

		public CollectNpcAnimController ExistingAnimController
		{
			get { return m_existingAnimController; }
			set { m_existingAnimController = value; Raise("ExistingAnimController"); }
		}

		/// <summary>
		/// Set true once the storing animation has ended: the NPC goes to the inventory in the save,
		/// and its view is told to go away ("TriggerDestroy").
		/// </summary>
		public bool NpcFinishedStorageAnimation
		{
			get { return m_npcFinishedStorageAnimation; }
			set
			{
				// Only a change from false to true moves the NPC and asks for destruction; setting
				// true again, or false, only raises the property key.
				bool justFinished = value && !m_npcFinishedStorageAnimation;
				m_npcFinishedStorageAnimation = value;
				Raise("NpcFinishedStorageAnimation");

				if (justFinished)
				{
					MoveToInventory();
					Raise("TriggerDestroy");
				}
			}
		}

		private void MoveToInventory()
		{
			m_npc.location = InventoryLocation;

			SmurfsSaveService saveService = SmurfsSaveService.Instance;
			PlacematPlayerData model = saveService.playerData.placematPositions;
			// The saved array is cloned, edited and assigned back through the Npcs setter, not
			// changed in place.
			NpcPlacematData[] npcs = (NpcPlacematData[])model.Npcs.Clone();
			int index = Array.FindIndex(npcs, x => x.uniqueNpcId == m_npc.uniqueNpcId);
			// An NPC with no saved entry gets an error log and no save, and the held data keeps
			// the inventory location set above.
			if (index < 0)
			{
				LogIt.Error("PlacematNpcViewModel", "Stored NPC " + m_npc.uniqueNpcId + " is not in the player's placemat");
				return;
			}

			npcs[index].location = InventoryLocation;
			model.Npcs = npcs;
			saveService.Save();
		}

		private void Raise(string key)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(key);
			}
		}
	}
}
