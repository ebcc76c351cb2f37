using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using QuameVio.Lannodex;
using QuameVio.ServerService;
using QuameVio.ExampleProject;
using Object = UnityEngine.Object;

/// <summary>
/// The main purpose of the RewardSystemService is to give out rewards.
/// The rewards that can be given is defined in RewardDatabase.
/// The RewardDatabase is loaded from a downloaded file.
/// This service has a few fallback methods as well incase the database fails for some reason.
/// </summary>
public class RewardSystemService : MonoBehaviour
{
	///// Chest Types /////

	/// <summary>
	/// Gift box defines wood chest pool
	/// </summary>
	public const int    woodChestPoolNumber    = 0;

	/// <summary>
	/// Gift box defines silver chest pool
	/// </summary>
	public const int    silverChestPoolNumber  = 1;

	/// <summary>
	/// Gift box defines gold chest pool
	/// </summary>
	public const int    goldChestPoolNumber    = 2;

	/// <summary>
	/// Gift box defines jeweled chest pool
	/// </summary>
	public const int    jeweledChestPoolNumber = 3;

	/// <summary>
	/// Gift box defines rainbow chest pool
	/// </summary>
	public const int    rainbowChestPoolNumber = 4;

	/// <summary>
	/// Gift box defines hefty challenge 1 chest pool
	/// </summary>
	public const int    hefty1ChestPoolNumber = 5; 
	
	/// <summary>
	/// Gift box defines hefty challenge 2 chest pool
	/// </summary>
	public const int    hefty2ChestPoolNumber = 6;	
	
	/// <summary>
	/// Gift box defines hefty challenge 3 chest pool
	/// </summary>
	public const int    hefty3ChestPoolNumber = 7;

	/// <summary>
	/// Both are set only through Init, so every method below that touches the save or download
	/// service needs CreateInstance or Init to have run first.
	/// </summary>
	private SmurfsSaveService        m_saveService;
	private IPriorityDownloadManager m_downloadManager;
	
	/// <summary>
	/// A reference to the RewardSystemService
	/// </summary>
	private static RewardSystemService s_instance;

	/// <summary>
	/// The 'database' of all possible reward chances and rewards.
	/// </summary>
	[SerializeField]
	private RewardDatabase m_rewardDatabase;

    private HeartService m_heartService;

	/// <summary>
	/// This is a shared scratch list. Every lookup clears and refills it, so anything read from it
	/// must be used before the next lookup runs.
	/// </summary>
	private List<RewardData> options = new List<RewardData>();
	/// <summary>
	/// This table is reused by every hefty chest roll and is cleared at the start of each one.
	/// </summary>
	private Dictionary<BoosterType,int> s_heftyRewardsTable = new Dictionary<BoosterType, int>(10);
    /// <summary>
    /// Hefty chests draw their random boosters from this list, each entry with equal chance.
    /// UnlimitedHearts must stay out of it, because GetRewardForHeftyChest adds that key with Add,
    /// which throws on a duplicate key.
    /// </summary>
    private BoosterType[] m_boosterTypePool = new BoosterType[]
    {
        BoosterType.StarShower,
        BoosterType.SuperFill,
        BoosterType.MoreBubbles,
        BoosterType.RainbowBubble,
        BoosterType.HorizontalZap,
        BoosterType.VerticalZap,
        BoosterType.ColorClear
    };

	/// <summary>
	/// This loads the prefab named "RewardSystemService" from Resources. Calling it again replaces
	/// s_instance with a new object and leaves the old one alive.
	/// </summary>
	public static void CreateInstance(SmurfsSaveService saveService, IPriorityDownloadManager downloadManager)
	{
		RewardSystemService prefab = Resources.Load<RewardSystemService>("RewardSystemService");
		s_instance = Object.Instantiate<RewardSystemService>( prefab );
		s_instance.Init(saveService, downloadManager);
		// The instance survives scene loads, so the sceneLoaded handler keeps refreshing the heart
		// service reference.
		DontDestroyOnLoad(Instance.gameObject);
	}

	/// <summary>
	/// This stays null until CreateInstance has run.
	/// </summary>
	public static RewardSystemService Instance
	{
		get { return s_instance; }
	}

	/// <summary>
	/// Gets the cohort ID from GameConstants
	/// </summary>
	/// <value>The cohort.</value>
	public string cohort
	{
		// The cohort decides which set of rows GetRewards returns from the database.
		get { return GameConstants.GetString("CHEST_REWARD_SHEET_GROUP"); }
	}

	public void Init(SmurfsSaveService saveService, IPriorityDownloadManager downloadManager)
	{
		m_saveService = saveService;
		m_downloadManager = downloadManager;

		// This can be null when called early; SceneManagerOnSceneLoaded replaces it once a scene
		// with a HeartService loads.
		m_heartService = FindObjectOfType<HeartService>();

		TryLoadRewardDatabaseFromCDN();

		// The handler is added on every Init call, so calling Init twice adds it twice.
		SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
	}

	private void SceneManagerOnSceneLoaded(Scene sceneObject, LoadSceneMode loadSceneMode)
	{
		// try to update heart service with actual instance of newly loaded scene
		// RewardSystemService doesn't know about heart service when loading early in PreloadScene
		// RewardSystemService needs heart service reference for hearts rewards
		if (sceneObject.name != "EmptyScene") 
		{
			// EmptyScene is skipped on purpose, so it neither replaces the current reference nor
			// logs an error.
			HeartService heartService = FindObjectOfType<HeartService>();
			if(heartService != null)
			{
				m_heartService = heartService;
			}
			else
			{
				LogIt.Error(this, "Not able to find heart service on this scene. Reward database wont update heart related rewards properly");
			}
		}
	}

	/// <summary>
	/// Returns false when no local path is available, and m_rewardDatabase is then left as it was.
	/// Lookups that find nothing suitable fall back to the built-in defaults.
	/// </summary>
	private bool TryLoadRewardDatabaseFromCDN()
	{
		string rewardDatabasePath = m_downloadManager.GenerateLocalPath("RewardDatabaseV2.json");
		if (string.IsNullOrEmpty(rewardDatabasePath))
		{
			return false;
		}
		
		bool success = m_rewardDatabase.LoadFromJsonFile(rewardDatabasePath);
		return success;
	}
	
	/// <summary>
	/// Returns null when no row fits both the pool and the level. The level passed on is one
	/// higher, so a player whose highest level is 12 can get rewards that require level 13.
	/// </summary>
	private RewardData GetWeightedRandomRewardFromPool(int highestLevel, int pool)
	{
		options.Clear();
		options.AddRange(m_rewardDatabase.GetRewards(cohort));
		GetRefinedRewards(highestLevel + 1, pool);

		Raffle<RewardData> gacha = new Raffle<RewardData>();
		for (int i = 0; i < options.Count; i++)
		{
			gacha.SetWeight(options[i], options[i].weight);
		}

		if (options.Count == 0)
		{
			return null;
		}

		RewardData reward = options[0];
		
		// With a single option the raffle is skipped and that option is taken outright.
		if (options.Count > 1)
		{
			reward = gacha.PickWinner();
		}
		
		if (reward == null)
		{
			return null;
		}
		
		// The entry is copied before rolling, so the database row keeps its ranges and is not
		// changed by the roll.
		reward = new RewardData(reward);
		reward.Roll();
		
		return reward;
	}

	/// <summary>
	/// Streak days repeat in a cycle of 7. Day 9 gives (8 % 7) + 1 = 2, which is Wood, and day 14
	/// gives 7, which is Gold. Day 0 or a negative day becomes 0 or less, goes to the default
	/// branch, logs an error and returns None.
	/// </summary>
	public ChestType GetBoxTypeForDay(int streakDay)
	{
		streakDay--; //convert from [1, N] to [0, N)
		streakDay %= 7;
		streakDay++; //convert from [0, N) to [1, N]
   
        // Takes the Streak Day that you are on and look up what type of chest you should be given
		switch (streakDay)
		{
		case 1:
		case 2:
		case 3:
		case 4:
			return ChestType.Wood;
					
		case 5:
		case 6:
			return ChestType.Silver;
					
		case 7:
			return ChestType.Gold;
					
		default:
			LogIt.Error("DailyGiveCalculator", "GetBoxTypeForDay(" + streakDay + ") got a bad streak");
			return ChestType.None;
		}
	}

	/// <summary>
	/// The two numbers passed for each hefty chest are the booster count and the unlimited-heart
	/// hours. They must stay in step with the fixed bounds in GetPossibleRewardsForChestType.
	/// </summary>
	public RewardData GetRewardForChestType(int highestLevel, ChestType chestType)
	{
		RewardData data = null;
        // There is specific logic for the Hefty Chest Type
		if (chestType == ChestType.Hefty3)
		{
			data = GetRewardForHeftyChest(4, 2);
		}
		else if (chestType == ChestType.Hefty2)
		{
			data = GetRewardForHeftyChest(5, 5);
		}
		else if (chestType == ChestType.Hefty1)
		{
			data = GetRewardForHeftyChest(6, 9);
		}
		else
		{
			// Chest types without a pool map to -1, match no row and so end up with the default
			// reward.
			int pool = GetPoolForChestType(chestType);
			data = GetWeightedRandomRewardFromPool(highestLevel, pool);
			if (data == null)
			{
				data = GetDefaultRewardForChestType(chestType);
			}
		}
		
		// The caller always receives its own copy, which it can change without touching shared
		// data.
		data = new RewardData( data );
		data.Roll();
		
		return data;
	}

	/// <summary>
	/// Boosters are drawn with replacement and repeats are merged into counts. For example, 4 draws
	/// might give StarShower x2, SuperFill x1 and ColorClear x1, so the number of entries can be
	/// lower than randomBoosterCount.
	/// </summary>
	private RewardData GetRewardForHeftyChest(int randomBoosterCount, int unlimitedHeartsHours)
	{
		s_heftyRewardsTable.Clear();

		// Randomly give some boosters.
		for(int i = 0; i < randomBoosterCount; i++)
		{
			// The integer Range excludes its upper bound, so the index always falls inside the
			// array.
			int         boosterTypeIdx = UnityEngine.Random.Range( 0,  m_boosterTypePool.Length );
			BoosterType boosterType    = m_boosterTypePool[boosterTypeIdx];

			if(s_heftyRewardsTable.ContainsKey(boosterType))
			{
				s_heftyRewardsTable[boosterType] += 1;
			}
			else
			{
				s_heftyRewardsTable.Add( boosterType, 1 );
			}
		}

		s_heftyRewardsTable.Add( BoosterType.UnlimitedHearts, unlimitedHeartsHours );

		RewardData result = new RewardData();
		result.boosters = new List<BoosterTouple>( s_heftyRewardsTable.Count );
		foreach (KeyValuePair<BoosterType, int> pair in s_heftyRewardsTable)
		{
			BoosterType boosterType = pair.Key;
			int         boosterCount = pair.Value;
			var         bt           = new BoosterTouple(boosterType, boosterCount, null);

			result.boosters.Add(bt);
		}

		return result;
    }

	/// <summary>
	/// Used as a fallback for when the RewardDatabase fails.
	/// </summary>
	/// <returns>The default reward for chest type.</returns>
	/// <param name="chestType">Chest type.</param>
	private RewardData GetDefaultRewardForChestType(ChestType chestType)
	{
		// These ranges are the only reward source for a chest when no database row fits. Wood,
		// Silver and Gold use rising coin and berry ranges.
		RewardData data = new RewardData();
	
		if (chestType == ChestType.Wood)
		{
			BoosterTouple coins = new BoosterTouple();
			coins.booster = BoosterType.CoinsSingle;
			coins.isQuantityRandom = true;
			coins.minQuantity = 25;
			coins.maxQuantity = 50;
			data.boosters.Add(coins);

			BoosterTouple berry = new BoosterTouple();
			berry.booster = BoosterType.SmurfberrySingle;
			berry.isQuantityRandom = true;
			berry.minQuantity = 20;
			berry.maxQuantity = 50;
			data.boosters.Add(berry);
		}
		else if (chestType == ChestType.Silver)
		{
			BoosterTouple coins = new BoosterTouple();
			coins.booster = BoosterType.CoinsSingle;
			coins.isQuantityRandom = true;
			coins.minQuantity = 51;
			coins.maxQuantity = 100;
			data.boosters.Add(coins);

			BoosterTouple berry = new BoosterTouple();
			berry.booster = BoosterType.SmurfberrySingle;
			berry.isQuantityRandom = true;
			berry.minQuantity = 51;
			berry.maxQuantity = 80;
			data.boosters.Add(berry);
		}
		else if (chestType == ChestType.Gold)
		{
			BoosterTouple coins = new BoosterTouple();
			coins.booster = BoosterType.CoinsSingle;
			coins.isQuantityRandom = true;
			coins.minQuantity = 101;
			coins.maxQuantity = 150;
			data.boosters.Add(coins);

			BoosterTouple berry = new BoosterTouple();
			berry.booster = BoosterType.SmurfberrySingle;
			berry.isQuantityRandom = true;
			berry.minQuantity = 81;
			berry.maxQuantity = 100;
			data.boosters.Add(berry);
		}
		else if (chestType == ChestType.Jeweled)
		{
			BoosterTouple starShower = new BoosterTouple();
			starShower.booster = BoosterType.StarShower;
			starShower.quantity = 3;
			data.boosters.Add(starShower);

			BoosterTouple unlimitedHearts = new BoosterTouple();
			unlimitedHearts.booster = BoosterType.UnlimitedHearts;
			unlimitedHearts.quantity = 1;
			data.boosters.Add(unlimitedHearts);

			BoosterTouple berry = new BoosterTouple();
			berry.booster = BoosterType.SmurfberrySingle;
			berry.isQuantityRandom = true;
			berry.minQuantity = 101;
			berry.maxQuantity = 150;
			data.boosters.Add(berry);
		}
		else if (chestType == ChestType.Rainbow)
		{
			BoosterTouple coins = new BoosterTouple();
			coins.booster = BoosterType.CoinsSingle;
			coins.isQuantityRandom = false;
			coins.quantity = 100;
			data.boosters.Add(coins);
		}
		else
		{
			// Any other chest type, hefty or None included, falls back to a single coin.
			BoosterTouple coins = new BoosterTouple();
			coins.booster = BoosterType.CoinsSingle;
			coins.quantity = 1;

			data.boosters.Add(coins);
		}
		
		// Rolling here picks concrete quantities from the random ranges above.
		data.Roll();
		
		return data;
	}

	/// <summary>
	/// Gets the Integer value that specifies the pool for the specified chest type. Currently, a chest type is the same as its pool.
	/// </summary>
	/// <returns>pool #</returns>
	/// <param name="chestType">Chest type.</param>
	private int GetPoolForChestType(ChestType chestType)
	{
		// Each listed chest type uses its own pool number. The hefty types and None get -1.
		switch (chestType)
		{
		case ChestType.Wood:
			return woodChestPoolNumber;
			
		case ChestType.Silver:
			return silverChestPoolNumber;
			
		case ChestType.Gold:
			return goldChestPoolNumber;
			
		case ChestType.Jeweled:
			return jeweledChestPoolNumber;
			
		case ChestType.Rainbow:
			return rainbowChestPoolNumber;
			
		default:
			return -1;
		}
	}

	/// <summary>
	/// Gets the possible rewards for chest type. This is used in the tooltips for chests.
	/// </summary>
	/// <returns>The possible rewards for chest type.</returns>
	/// <param name="chestType">Chest type.</param>
	public PossibleRewards GetPossibleRewardsForChestType(ChestType chestType)
	{
		// The hefty bounds below repeat the fixed counts passed to GetRewardForHeftyChest and must
		// be changed together with them.
		PossibleRewards rewardBounds = new PossibleRewards();

		// just a quick early-out
		if ( chestType == ChestType.Hefty3 )
		{
			rewardBounds.minCoins            = 0;
			rewardBounds.maxCoins            = 0;
			rewardBounds.minAnyBooster       = 4;
			rewardBounds.maxAnyBooster       = 4;
			rewardBounds.minUnlimitedHearts  = 2;
			rewardBounds.maxUnlimitedHearts  = 2;
			rewardBounds.hasNpc              = false;
			
			return rewardBounds;
		}
		
		if (chestType == ChestType.Hefty2)
		{
			rewardBounds.minCoins            = 0;
			rewardBounds.maxCoins            = 0;
			rewardBounds.minAnyBooster       = 5;
			rewardBounds.maxAnyBooster       = 5;
			rewardBounds.minUnlimitedHearts  = 5;
			rewardBounds.maxUnlimitedHearts  = 5;
			rewardBounds.hasNpc              = false;
			
			return rewardBounds;
		}
		
		if (chestType == ChestType.Hefty1)
		{
			rewardBounds.minCoins            = 0;
			rewardBounds.maxCoins            = 0;
			rewardBounds.minAnyBooster       = 6;
			rewardBounds.maxAnyBooster       = 6;
			rewardBounds.minUnlimitedHearts  = 9;
			rewardBounds.maxUnlimitedHearts  = 9;
			rewardBounds.hasNpc              = false;
			
			return rewardBounds;
		}
		
		// Each minimum starts at MaxValue and each maximum at MinValue, so the first value seen
		// replaces both. The has* flags keep these seeds from ever being reported.
		bool hasCoins     = false;
		int minCoins      = int.MaxValue;
		int maxCoins      = int.MinValue;
		
		bool hasOther     = false;
		int minOther      = int.MaxValue;
		int maxOther      = int.MinValue;

		bool hasHours     = false;
		int minHours      = int.MaxValue;
		int maxHours      = int.MinValue;

		// No level filter is applied here, so the tooltip covers every reward in the pool whatever
		// the player's level.
		options.Clear();
		options.AddRange( m_rewardDatabase.GetRewards( cohort ) );

		int pool = GetPoolForChestType( chestType );
		RemoveRewardsOutsidePool( pool );

		// There is no Reward Type for this Chest Type so we should fall back on a default
		if ( options.Count <= 0 )
		{
			options.Add( GetDefaultRewardForChestType (chestType) );
		}

		// Go through all possible Rewards and Boosters for this Chest Type.
		// This is just so we can get a min/max concrete count for the tooltips. This doesn't actually Grant any Rewards.
		foreach ( RewardData rewardData in options )
		{
			// Other boosters are added up within one reward, and then the min and max are taken
			// across rewards. A reward with StarShower 3 plus SuperFill 1–2 counts as 4 to 5
			// boosters.
			int minOtherTemp = 0;
			int maxOtherTemp = 0;
			
			foreach ( BoosterTouple booster in rewardData.boosters )
			{
				BoosterType boosterType = booster.booster;
				
				//Test for points
				if ( boosterType == BoosterType.CoinsSingle )
				{
					hasCoins = true;
					if ( booster.isQuantityRandom )
					{
						minCoins = Mathf.Min( minCoins, booster.minQuantity );
						maxCoins = Mathf.Max( maxCoins, booster.maxQuantity );
					}
					else
					{
						minCoins = Mathf.Min( minCoins, booster.quantity );
						maxCoins = Mathf.Max( maxCoins, booster.quantity );
					}
				}
				else if ( boosterType == BoosterType.UnlimitedHearts )
				{
					hasHours = true;
					if ( booster.isQuantityRandom )
					{
						minHours = Mathf.Min( minHours, booster.minQuantity );
						maxHours = Mathf.Max( maxHours, booster.maxQuantity );
					}
					else
					{
						minHours = Mathf.Min( minHours, booster.quantity );
						maxHours = Mathf.Max( maxHours, booster.quantity );
					}
				}
				else if ( boosterType != BoosterType.NPCUnlock )
				{
					hasOther = true;
					if ( booster.isQuantityRandom )
					{
						minOtherTemp += booster.minQuantity;
						maxOtherTemp += booster.maxQuantity;
					}
					else
					{
						minOtherTemp += booster.quantity;
						maxOtherTemp += booster.quantity;
					}
				}
			}
			
			// A reward with no other boosters still adds 0 here, which pulls minOther down to 0.
			minOther = Mathf.Min( minOther, minOtherTemp );
			maxOther = Mathf.Max( maxOther, maxOtherTemp );
		}

		rewardBounds.minCoins           = (!hasCoins) ? 0 : minCoins;
		rewardBounds.maxCoins           = (!hasCoins) ? 0 : maxCoins;

		rewardBounds.minAnyBooster      = (!hasOther) ? 0 : minOther;
		rewardBounds.maxAnyBooster      = (!hasOther) ? 0 : maxOther;

		rewardBounds.minUnlimitedHearts = (!hasHours) ? 0 : minHours;
		rewardBounds.maxUnlimitedHearts = (!hasHours) ? 0 : maxHours;
		
		// The NPC flag comes from the chest type alone, not from the rows.
		rewardBounds.hasNpc             = (chestType == ChestType.Rainbow);

		return rewardBounds;
	}
	
	/// <summary>
	/// Adds every booster of the given reward data to the player's inventory.
	/// </summary>
	/// <param name="data">The reward data.</param>
	/// <param name="rewardSequenceType">The sequence that gave out the rewards.</param>
	public void UpdateRewardDataInInventory(RewardData data, RewardSequenceType rewardSequenceType)
	{
		// Boosters are granted in list order. A null data throws before anything is granted.
		for( int i = 0; i < data.boosters.Count; i++ )
		{
			BoosterTouple booster = data.boosters[i];
			UpdateInventory(booster, rewardSequenceType);
		}
	}
	
	/**
	* Updates the player's inventory with the rewards depending on what sequence was used
	* @param reward the reward to add
	* @param type the rewardSequenceType for what was used to give out the rewards
	*/
	public void UpdateInventory(BoosterTouple reward, RewardSequenceType type)
	{   
		// Can happen if the player closes the popups before everything brings back - e.g. opening chest in offline mode
		if(reward == null)
		{
			Debug.LogError("null reward");			
			return;
		}
		
		// Every grant uses the rolled quantity, so the booster must have been rolled before it
		// reaches this point.
		switch( reward.booster )
		{
		case BoosterType.CoinsSingle:
			if(type == RewardSequenceType.HEFTYSCHALLENGE)
			{
				SmurfInventory.AddCoins( reward.GetRolledQuantity(), CoinEffector.HEFTYCHALLENGE);
			}
			else if(type == RewardSequenceType.SEASONAL)
			{
				SmurfInventory.AddCoins( reward.GetRolledQuantity(), CoinEffector.GIFTSEASONAL);
			}
			else if(type == RewardSequenceType.DAILYWHEEL)
			{
				SmurfInventory.AddCoins( reward.GetRolledQuantity(), CoinEffector.DAILYGIFT);
			}
			else if(type == RewardSequenceType.PAPAQUEST)
			{
				SmurfInventory.AddCoins( reward.GetRolledQuantity(), CoinEffector.NORMALPAPAQUESTV2REWARD);
			}
			else if(type == RewardSequenceType.MINIMAP)
			{
				SmurfInventory.AddCoins( reward.GetRolledQuantity(), CoinEffector.MINIMAP);
			}
			else if(type == RewardSequenceType.IAP)
			{
				SmurfInventory.AddCoins( reward.GetRolledQuantity(), CoinEffector.BUYCOINS);
			}
			else if(type == RewardSequenceType.VIDEO_AD)
			{
				SmurfInventory.AddCoins( reward.GetRolledQuantity(), CoinEffector.VIDEO_AD);
			}
			else
			{
				SmurfInventory.AddCoins( reward.GetRolledQuantity(), CoinEffector.OTHER);
			}
			break;
			
		case BoosterType.SmurfberrySingle:
			if(type == RewardSequenceType.HEFTYSCHALLENGE)
			{
				SmurfInventory.AddBerries(reward.GetRolledQuantity(), BerryEffector.HEFTYCHALLENGE);
			}
			else if(type == RewardSequenceType.SEASONAL)
			{
				SmurfInventory.AddBerries(reward.GetRolledQuantity(), BerryEffector.GIFTSEASONAL);
			}
			else if(type == RewardSequenceType.DAILYWHEEL)
			{
				SmurfInventory.AddBerries( reward.GetRolledQuantity(), BerryEffector.DAILYGIFT);
			}
			else if(type == RewardSequenceType.PAPAQUEST)
			{
				SmurfInventory.AddBerries( reward.GetRolledQuantity(), BerryEffector.NORMALPAPAQUESTV2REWARD);
			}
			else if(type == RewardSequenceType.MINIMAP)
			{
				SmurfInventory.AddBerries( reward.GetRolledQuantity(), BerryEffector.MINIMAP);
			}
			else if(type == RewardSequenceType.IAP)
			{
				SmurfInventory.AddBerries( reward.GetRolledQuantity(), BerryEffector.BUYBERRIES);
			}
			else if(type == RewardSequenceType.VIDEO_AD)
			{
				SmurfInventory.AddBerries( reward.GetRolledQuantity(), BerryEffector.VIDEO_AD);
			}
			else
			{
				SmurfInventory.AddBerries( reward.GetRolledQuantity(), BerryEffector.OTHER);
			}
			break;
			
		case BoosterType.MoreBubbles:
			m_saveService.playerData.boosterInventory.Add(BoosterType.MoreBubbles, reward.GetRolledQuantity());
			break;
			
		case BoosterType.RainbowBubble:
			m_saveService.playerData.boosterInventory.Add(BoosterType.RainbowBubble, reward.GetRolledQuantity());
			break;
			
		case BoosterType.SuperFill:
			m_saveService.playerData.boosterInventory.Add(BoosterType.SuperFill, reward.GetRolledQuantity());
			break;
			
        case BoosterType.UnlimitedHearts:
			// The quantity is read as hours. This needs m_heartService to have been found; it
			// stays null if no scene has provided one.
			m_heartService.GrantUnlimitedHeartsBooster(TimeSpan.FromHours(reward.GetRolledQuantity()));
			break;
			
		case BoosterType.ExtraHearts:
			m_heartService.AddExtraHeart(reward.GetRolledQuantity());
			break;
			
		case BoosterType.NPCUnlock:
			// The check stops an NPC already unlocked from being added again.
			if(!m_saveService.playerData.unlockedNPCs.Contains(reward.NPCID))
			{
				m_saveService.playerData.unlockedNPCs.Add(reward.NPCID);
			}
			break;
			
		case BoosterType.None:
			Debug.LogError("Unexpected BoosterType.None");
			break;
			
		case BoosterType.HorizontalZap:
			m_saveService.playerData.boosterInventory.Add( BoosterType.HorizontalZap, reward.GetRolledQuantity() );
			break;
			
		case BoosterType.VerticalZap:
			m_saveService.playerData.boosterInventory.Add( BoosterType.VerticalZap, reward.GetRolledQuantity() );
			break;
			
		case BoosterType.ColorClear:
			m_saveService.playerData.boosterInventory.Add( BoosterType.ColorClear, reward.GetRolledQuantity() );
			break;
			
		case BoosterType.StarShower:
			m_saveService.playerData.boosterInventory.Add( BoosterType.StarShower, reward.GetRolledQuantity() );
			break;			

		case BoosterType.SuperFillInLevel:
			// Very Special Reward Type
			// No immediate world benefit, except registering the reward in table so it can be applied in game.
			break;
			
		default:
			Debug.LogError ("Did not recognize award " + reward); 
			break;
		}
	}

	/// <summary>
	/// Refines the rewards that are possible from the original list of 'options' from RewardDatabase.
	/// Instead of instantiating new RewardType instances, this is 'cached' and reused.
	/// </summary>
	/// <param name="highestLevel">The highest level reached by the player.</param>
	/// <param name="pool">The Pool of rewards to remove out of option list.</param>
	private void GetRefinedRewards(int highestLevel, int pool)
	{
		options.AddRange(m_rewardDatabase.GetRewards(cohort));

		RemoveRewardsOutsidePool(pool);
		RemoveRewardsAboveLevel(highestLevel);
	}
	
	/// <summary>
	/// Removes the RewardTypes that are above the specified level.
	/// </summary>
	/// <param name="level">The level.</param>
	private void RemoveRewardsAboveLevel(int level)
	{
		for (int i = options.Count - 1; i >= 0; i--)
		{
			// If a player has completed the highest level, then all rewards can be unlocked
			if (options[i].GetRequiredLevel() > level)
			{
				options.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Removes any reward not on current reward pool out of option list.
	/// </summary>
	/// <param name="pool">The Pool of rewards to keep on option list.</param>
	private void RemoveRewardsOutsidePool(int pool)
	{
		for (int i = options.Count - 1; i >= 0; i--)
		{
			if (options[i].pool != pool)
			{
				options.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Ranks 1 to 1000 map to hefty chests, which are built without the database. Any other rank
	/// uses the Wood path.
	/// </summary>
	public RewardData GetRewardBasedOnRankForHeftysChallenge(int rank)
	{
		RewardData reward;
		ChestType type = GetChestTypeForHeftyRank(rank);
		
		// Every level is allowed; one below the maximum, as the pool lookup adds one to it.
		reward = GetRewardForChestType(int.MaxValue - 1, type);
		
		// Fall back on the default reward for in-game currency
		if(reward == null)
		{
			reward = GetDefaultRewardForChestType(type);
		}
		
		return reward;
	}
	
	/// <summary>
	/// All ranges include both ends. Rank 0, negative ranks and ranks above 1000 get Wood.
	/// </summary>
	public ChestType GetChestTypeForHeftyRank(int rank)
	{
		ChestType type;
		if(rank >= 1 && rank <= 100)
		{
			type = ChestType.Hefty1;
		}
		else if(rank >= 101 && rank <= 500)
		{
			type = ChestType.Hefty2;
		}
		else if(rank >= 501 && rank <= 1000)
		{
			type = ChestType.Hefty3;
		}
		else
		{
			type = ChestType.Wood;
		}
		return type;
	}
}
