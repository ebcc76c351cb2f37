/*
 * Assigns decoration requests to FREE-type NPCs taken from the saved placemat data, storing each
 * in playerData.smurfDecorRequests keyed by NPC id and saving through the injected save service. A
 * request run picks a requester and location, builds a filtered candidate list that is split by a
 * berry-price border, picks one decoration by location and then by theme, records it, stamps
 * smurfLastRequestTime and saves. TryRunSmurfDecorationRequest first passes progress, cooldown and
 * chance gates; ForceSmurfDecorationRequest skips them and may move the chosen NPC onto the
 * current location. CreateInstance must run before any other member is used, because it sets
 * Instance and the save service. The remaining public methods query, fulfill or remove the stored
 * requests.
 */
using UnityEngine;
using System.Collections.Generic;
using QuameVio.Lannodex.Collection;
using QuameVio.Lannodex;

public class SmurfsRequestService : MonoBehaviour
{
    /// <summary>
    /// Set only by CreateInstance; it stays null until that runs.
    /// </summary>
    public static SmurfsRequestService Instance { private set; get; }
    [SerializeField] private SmurfDatabase m_smurfDatabase;

    /// <summary>
    /// Assigned only in CreateInstance; every method below reads and saves playerData through it.
    /// </summary>
    private SmurfsSaveService m_saveService;

    /// <summary>
    /// Provides createInstance to use for initializations
    /// </summary>
    public static void CreateInstance(SmurfsSaveService saveService)
    {
        // Loads the prefab from Resources, instantiates it, injects the save service and keeps it
        // across scene loads; a second call points Instance at a new object and leaves the first
        // one alive.
        SmurfsRequestService prefab = Resources.Load<SmurfsRequestService>("SmurfsRequestService");
        Instance = GameObject.Instantiate(prefab);
        Instance.m_saveService = saveService;
        GameObject.DontDestroyOnLoad(Instance.gameObject);
    }

    /// <summary>
    /// Forced path with no level, cooldown or chance gate. The requester is chosen around the
    /// player's current location, while the theme and the stored request use the locationId
    /// argument. Returns false when no requester or no decoration can be found.
    /// </summary>
    public bool ForceSmurfDecorationRequest(string locationId, out string smurfId, out string requestDecorId)
    {
        smurfId = string.Empty;
        requestDecorId = string.Empty;
        List<DecorationData> list = null;

        string currentTheme = CollectionLocationDatabase.Instance.GetThemeByLocationId(locationId);

        // This can move the chosen NPC onto the current location and save before any decoration is
        // found; smurfId stays null when every location has reached its request limit.
        ForceSmurfRequestSelection(m_saveService.playerData.CurrentCollectionLocationId, out smurfId);

        if (string.IsNullOrEmpty(smurfId))
        {
            Debug.LogError("No smurf is selected in force request... stopping request");
            return false;
        }

        // Passing true keeps decorations that are already placed or already requested, so only the
        // requestable, mystery and availability filters and the price split apply.
        if (!TryToMakeDecorationRequestList(smurfId, locationId, out list, true))
            return false;

        if (!TryGetDecorationRequestFromDecorationList(m_saveService.playerData.CurrentCollectionLocationId, currentTheme, list, out requestDecorId))
            return false;

        //success
        Sony.Analytics.SmurfRequest_Event(SmurfRequestStateEnum.REQUESTED, smurfId, requestDecorId);

        // AddSmurfDecorRequest ignores an NPC that already has a request, but selection already
        // skips those NPCs.
        AddSmurfDecorRequest(smurfId, requestDecorId, locationId);

        // This stamp starts the cooldown that GetCooldownTime measures from.
        m_saveService.playerData.smurfLastRequestTime = System.DateTimeOffset.UtcNow;
        m_saveService.Save();

        return true;
    }

    public bool TryRunSmurfDecorationRequest(out string locationId, out string smurfId, out string requestDecorId)
    {
        locationId = string.Empty;
        smurfId = string.Empty;
        List<DecorationData> list = null;
        requestDecorId = string.Empty;
        string currentTheme = string.Empty;

        // Players whose highestLevelCompletedIndex is 18 or below never get a request, and nothing
        // is saved.
        if (m_saveService.playerData.highestLevelCompletedIndex <= 18)
            return false;

        // The delay depends on the current berry balance, so a change in balance can move the end
        // of the cooldown. For example, a 30-minute delay blocks every call until lastRequestTime
        // plus 30 minutes.
        if (GetCooldownTime(m_saveService.playerData.smurfLastRequestTime) > System.DateTimeOffset.UtcNow)
            return false;

        // A failed chance roll still stamps the time, so the next roll waits a full cooldown
        // instead of retrying on every call.
        if (!IsValidToRequest())
        {
            m_saveService.playerData.smurfLastRequestTime = System.DateTimeOffset.UtcNow;
            m_saveService.Save();
            return false;
        }

        // The selected location can differ from the current one; the locationId it returns is the
        // one used for the list, the theme and the stored request.
        if (!TrySmurfRequestSelection(m_saveService.playerData.CurrentCollectionLocationId, out smurfId, out locationId, !m_saveService.playerData.smurfRequestFTUEShown))
            return false;

        if (string.IsNullOrEmpty(smurfId))
            return false;

        // Passing false also drops decorations already placed anywhere and decorations any NPC has
        // already requested.
        if (!TryToMakeDecorationRequestList(smurfId, locationId, out list, false))
            return false;

        // The theme is taken from the chosen location, not from the player's current location.
        currentTheme = CollectionLocationDatabase.Instance.GetThemeByLocationId(locationId);
        if (!TryGetDecorationRequestFromDecorationList(locationId, currentTheme, list, out requestDecorId))
            return false;

        //success
        
        Sony.Analytics.SmurfRequest_Event(SmurfRequestStateEnum.REQUESTED, smurfId, requestDecorId);

        AddSmurfDecorRequest(smurfId, requestDecorId, locationId);

        m_saveService.playerData.smurfLastRequestTime = System.DateTimeOffset.UtcNow;
        m_saveService.Save();

        return true;
    }

    /// <summary>
    /// Groups eligible NPCs (not in INVENTORY, FREE type, no existing request) by location. It
    /// tries the current location first, then the other locations in random order. A location
    /// qualifies when its request count is below SMURF_DECOR_REQUEST_ALLOWED_PER_LOCATION and it
    /// holds fewer than 32 eligible NPCs. For example, with an allowance of 2 and two requests
    /// already on the current location, only other locations are tried, or false is returned when
    /// onlyOnCurrentLocation is set.
    /// </summary>
    private bool TrySmurfRequestSelection(string currentLocationId, out string smurfId, out string locationId, bool onlyOnCurrentLocation = false)
    {
        smurfId = null;
        locationId = null;

        // Both dictionaries get the same keys, and each count equals the length of its list.
        Dictionary<string, List<string>> unplacedSmurfsOnLocation = new Dictionary<string, List<string>>();
        Dictionary<string, int> smurfsPerLocationAmount = new Dictionary<string, int>();

        //categoryze all npcs are not placed by each location
        foreach (NpcPlacematData npc in m_saveService.playerData.placematPositions.npcs)
        {
            //skip npcs on inventory
            if (npc.location == "INVENTORY")
                continue;

            //skip npcs not smurfs
            if (m_smurfDatabase.GetNpcType(npc.npcId) != NpcType.FREE)
                continue;

            //skip smurfs existing request
            if (HasSmurfDecorRequest(npc.npcId))
                continue;

            if (!unplacedSmurfsOnLocation.ContainsKey(npc.location))
            {
                unplacedSmurfsOnLocation.Add(npc.location, new List<string>());
                smurfsPerLocationAmount.Add(npc.location, 0);
            }

            unplacedSmurfsOnLocation[npc.location].Add(npc.npcId);
            smurfsPerLocationAmount[npc.location]++;
        }

        int requestAmountPerLocation = GameConstants.GetInt("SMURF_DECOR_REQUEST_ALLOWED_PER_LOCATION");
        // Counts every stored request for the location, fulfilled ones included.
        int requestsOnLocation = SmurfRequestCountOnLocation(currentLocationId);  // Assumption: only was requested items are placed as requested items

        //search availability at current location
        if (unplacedSmurfsOnLocation.ContainsKey(currentLocationId) && requestsOnLocation < requestAmountPerLocation && smurfsPerLocationAmount[currentLocationId] < 32)
        {
            List<string> smurfs = unplacedSmurfsOnLocation[currentLocationId];
            // The int overload of Random.Range excludes its upper bound, so the index is valid,
            // and each list holds at least one NPC because it is created only when one is added.
            smurfId = smurfs[UnityEngine.Random.Range(0, smurfs.Count)];

            locationId = currentLocationId;

            return true;
        }
        else if (!onlyOnCurrentLocation)
        {
            // The current location is dropped so the random search does not test it again.
            if (unplacedSmurfsOnLocation.ContainsKey(currentLocationId))
                unplacedSmurfsOnLocation.Remove(currentLocationId);

            List<string> locations = new List<string>(unplacedSmurfsOnLocation.Keys);

            // Each location that fails is removed, so the loop makes at most one attempt per
            // location.
            while (locations.Count > 0)
            {
                string selectedLocation = locations[UnityEngine.Random.Range(0, locations.Count)];

                requestsOnLocation = SmurfRequestCountOnLocation(selectedLocation);
                if (requestsOnLocation < requestAmountPerLocation && smurfsPerLocationAmount[selectedLocation] < 32)
                {
                    List<string> smurfs = unplacedSmurfsOnLocation[selectedLocation];
                    smurfId = smurfs[UnityEngine.Random.Range(0, smurfs.Count)];

                    locationId = selectedLocation;

                    return true;
                }
                else
                {
                    locations.Remove(selectedLocation);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Forced variant: it skips only the "PapaSmurf" id, keeps NPCs in INVENTORY (grouped under
    /// that key as a location) and has no 32 cap. An NPC chosen from another location is moved to
    /// the current location and saved.
    /// </summary>
    private void ForceSmurfRequestSelection(string currentLocationId, out string smurfId)
    {
        smurfId = null;

        Dictionary<string, List<string>> freeYetSmurfsOnLocation = new Dictionary<string, List<string>>();

        //categoryze all npcs are not placed by each location
        foreach (NpcPlacematData npc in m_saveService.playerData.placematPositions.npcs)
        {
            if (npc.npcId == "PapaSmurf")
                continue;

            //skip npcs not smurfs
            if (m_smurfDatabase.GetNpcType(npc.npcId) != NpcType.FREE)
                continue;

            //skip smurfs existing request
            if (HasSmurfDecorRequest(npc.npcId))
                continue;

            if (!freeYetSmurfsOnLocation.ContainsKey(npc.location))
                freeYetSmurfsOnLocation.Add(npc.location, new List<string>());

            freeYetSmurfsOnLocation[npc.location].Add(npc.npcId);
        }

        int requestAmountPerLocation = GameConstants.GetInt("SMURF_DECOR_REQUEST_ALLOWED_PER_LOCATION");
        int requestsOnLocation = SmurfRequestCountOnLocation(currentLocationId);  // Assumption: only was requested items are placed as requested items

        //search availability at current location
        if (freeYetSmurfsOnLocation.ContainsKey(currentLocationId) && requestsOnLocation < requestAmountPerLocation)
        {
            List<string> smurfs = freeYetSmurfsOnLocation[currentLocationId];
            // An NPC found at the current location stays where it is, and nothing is saved here.
            smurfId = smurfs[UnityEngine.Random.Range(0, smurfs.Count)];

            return;
        }
        else
        {
            if (freeYetSmurfsOnLocation.ContainsKey(currentLocationId))
                freeYetSmurfsOnLocation.Remove(currentLocationId);

            List<string> locations = new List<string>(freeYetSmurfsOnLocation.Keys);

            while (locations.Count > 0)
            {
                string selectedLocation = locations[UnityEngine.Random.Range(0, locations.Count)];

                requestsOnLocation = SmurfRequestCountOnLocation(selectedLocation);
                if (requestsOnLocation < requestAmountPerLocation)
                {
                    List<string> smurfs = freeYetSmurfsOnLocation[selectedLocation];
                    string selectedSmurfId = smurfs[UnityEngine.Random.Range(0, smurfs.Count)];
                    smurfId = selectedSmurfId;

                    // Takes the first placemat entry with that id, changes its location and
                    // tilePosition, writes it back to the same index, then saves.
                    int index = System.Array.FindIndex(m_saveService.playerData.placematPositions.npcs, x => x.npcId == selectedSmurfId);
                    NpcPlacematData selectedNpc = m_saveService.playerData.placematPositions.npcs[index];
                    selectedNpc.location = m_saveService.playerData.CurrentCollectionLocationId;
                    selectedNpc.tilePosition = new int2(25, 13); // (25, 13) position guarantees placing npc smurf at the last row and the middle column
                    m_saveService.playerData.placematPositions.npcs[index] = selectedNpc;

                    m_saveService.Save();
                    return;
                }
                else
                {
                    locations.Remove(selectedLocation);
                }
            }
        }
    }

    /// <summary>
    /// Starts from the buyable decorations for highestLevelCompletedIndex + 2 and removes
    /// unrequestable, mystery and unavailable items, plus placed or already-requested ones unless
    /// includesDuplicates is set. It then splits the rest by berry-price border and picks one side
    /// by chance, switching to the other side if the chosen one is empty. Returns false only when
    /// both sides are empty.
    /// </summary>
    private bool TryToMakeDecorationRequestList(string smurfId, string locationId, out List<DecorationData> decorationDataList, bool includesDuplicates)
    {
        decorationDataList = null;
        List<DecorationData> list = new List<DecorationData>();

        // Make HashSet including currently placed decorations
        HashSet<string> existingDecorations = new HashSet<string>();
        // Placemat entries whose type is DECORATION count as placed decorations.
        foreach (NpcPlacematData placedNpc in m_saveService.playerData.placematPositions.npcs)
        {
            if (m_smurfDatabase.GetNpcType(placedNpc.npcId) == NpcType.DECORATION)
                existingDecorations.Add(placedNpc.npcId);
        }

        // 데코 목록 만들기
        string smurfNpcId = string.Empty;
        list.AddRange(m_smurfDatabase.GetBuyableDecorationData(SmurfsSaveService.Instance.playerData.highestLevelCompletedIndex + 2));

        // Each RemoveAt is followed by i-- because the next item shifts into slot i. Removing at i
        // = 3 moves item 4 to index 3, and i-- followed by the loop's i++ checks index 3 again
        // instead of skipping it.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].isRequestable == false)
            {
                list.RemoveAt(i);
                i--;
            }
            else if (list[i].isMysteryItem)
            {
                list.RemoveAt(i);
                i--;
            }
            else if (list[i].isAvailable == false)
            {
                list.RemoveAt(i);
                i--;
            }
            else if (includesDuplicates == false)
            {
                //remove existing placed decorations
                if (existingDecorations.Contains(list[i].id))
                {
                    list.RemoveAt(i);
                    i--;
                }
                // 이미 요청한 데코 제거하기
                else if (TryGetSmurfNpcIdByDecorRequest(list[i].id, out smurfNpcId))
                {
                    // A decoration that any NPC has already requested is excluded, whether or not
                    // that request is fulfilled.
                    list.RemoveAt(i);
                    i--;
                }
            }
        }

        // True with probability equal to the chance constant, which chooses the affordable side. A
        // value of 0.7 picks the side at or below the border about 70% of the time.
        bool decorationSmurfberryPriceBorder = UnityEngine.Random.value <= GameConstants.GetFloat("SMURF_DECOR_REQUEST_SMURFBERRY_PRICE_CHANCE_VALUE");
        int playerBerryBalance = m_saveService.playerData.GetSmurfBerries();
        List<DecorationData> belowBerryBorderPriceDecor = new List<DecorationData>();
        List<DecorationData> aboveBerryBorderPriceDecor = new List<DecorationData>();

        List<DecorationData> disassembledDecorData = null;

        SplitDecorationRequestSelection(list, playerBerryBalance, belowBerryBorderPriceDecor, aboveBerryBorderPriceDecor);

        disassembledDecorData = decorationSmurfberryPriceBorder ? belowBerryBorderPriceDecor : aboveBerryBorderPriceDecor;

        if(disassembledDecorData.Count == 0)
        {
            // The side is flipped only when the chosen side is empty, so a non-empty list always
            // yields a result.
            decorationSmurfberryPriceBorder = !decorationSmurfberryPriceBorder;
            disassembledDecorData = decorationSmurfberryPriceBorder ? belowBerryBorderPriceDecor : aboveBerryBorderPriceDecor;
        }

        if (disassembledDecorData.Count > 0)
        {
            // On success the output is one of the two split lists and is never empty.
            decorationDataList = disassembledDecorData;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks at random among decorations whose npcUnlockLocation matches the location, else among
    /// those matching the theme or having no theme, else among the whole list. Returns false only
    /// for an empty list.
    /// </summary>
    private bool TryGetDecorationRequestFromDecorationList(string currentLocationId, string themeId, List<DecorationData> decorationDataList, out string decorationRequestId)
    {
        decorationRequestId = null;
        if (decorationDataList.Count > 0)
        {
            List<DecorationData> locationFilter = decorationDataList.FindAll(x => x.npcUnlockLocation == currentLocationId);
            if (locationFilter.Count > 0)
            {
                decorationRequestId = locationFilter[UnityEngine.Random.Range(0, locationFilter.Count)].id;
                return true;
            }
            else
            {
                //theme, basic narrowing  or empty 
                List<DecorationData> themeFilter = decorationDataList.FindAll(x => x.npcThemeType == themeId || string.IsNullOrEmpty(x.npcThemeType));
                if (themeFilter.Count > 0)
                {
                    decorationRequestId = themeFilter[UnityEngine.Random.Range(0, themeFilter.Count)].id;
                    return true;
                }
                else
                {
                    decorationRequestId = decorationDataList[UnityEngine.Random.Range(0, decorationDataList.Count)].id;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The border is the berry balance times the multiplier rounded up; for example 40 berries with
    /// a multiplier of 1.2 gives 48, and prices of 48 or less count as affordable.
    /// </summary>
    private void SplitDecorationRequestSelection(List<DecorationData> decorationDataList, int smurfberryAmount, List<DecorationData> lessThanEqualToSmurfberryBorder, List<DecorationData> greaterThanSmurfberryBorder)
    {
        // Ceiling rounds any fraction up, so 41 berries with a multiplier of 1.2 gives 49.2, and
        // the border becomes 50.
        var smurfberryPriceBorder = (int)decimal.Ceiling(smurfberryAmount * (decimal)GameConstants.GetFloat("SMURF_DECOR_REQUEST_SMURFBERRY_PRICE_BORDER_MULTIPLIER"));
        foreach (var decorationData in decorationDataList)
        {
            if (decorationData.price <= smurfberryPriceBorder)
                lessThanEqualToSmurfberryBorder.Add(decorationData);
            else
                greaterThanSmurfberryBorder.Add(decorationData);
        }
    }

    /// <summary>
    /// Requires smurfRequestFTUEShown. Range 1 is checked before range 2, so a balance inside both
    /// uses the range-1 chance; a balance in neither uses the range-0 chance.
    /// </summary>
    private bool IsValidToRequest()
    {
        if (!m_saveService.playerData.smurfRequestFTUEShown)
            return false;

        IntRange range;
        int berryValue = m_saveService.playerData.GetSmurfBerries();

        if (GameConstants.TryGetIntRange("SMURF_DECOR_REQUEST_SMURFBERRY_RANGE_1", out range) && range.Contains(berryValue))
        {
            // Random.value is inclusive at both ends, so a chance of 1 always passes.
            return UnityEngine.Random.value <= GameConstants.GetFloat("SMURF_DECOR_REQUEST_CHANCE_RANGE_1");
        }
        else if (GameConstants.TryGetIntRange("SMURF_DECOR_REQUEST_SMURFBERRY_RANGE_2", out range) && range.Contains(berryValue))
        {
            return UnityEngine.Random.value <= GameConstants.GetFloat("SMURF_DECOR_REQUEST_CHANCE_RANGE_2");
        }

        return UnityEngine.Random.value <= GameConstants.GetFloat("SMURF_DECOR_REQUEST_CHANCE_RANGE_0");
    }

    /// <summary>
    /// Uses the same range order as IsValidToRequest, and the delay constants are read as minutes.
    /// With DELAY_1 set to 30 and a balance in range 1, the result is lastRequestTime plus 30
    /// minutes.
    /// </summary>
    public System.DateTimeOffset GetCooldownTime(System.DateTimeOffset lastRequestTime)
    {
        System.TimeSpan cooldownTime = System.TimeSpan.MinValue;
        int berryValue = m_saveService.playerData.GetSmurfBerries();
        IntRange range;

        if (GameConstants.TryGetIntRange("SMURF_DECOR_REQUEST_SMURFBERRY_RANGE_1", out range) && range.Contains(berryValue))
        {
            cooldownTime = new System.TimeSpan(0, GameConstants.GetInt("SMURF_DECOR_REQUEST_DELAY_1"), 0);
        }
        else if (GameConstants.TryGetIntRange("SMURF_DECOR_REQUEST_SMURFBERRY_RANGE_2", out range) && range.Contains(berryValue))
        {
            cooldownTime = new System.TimeSpan(0, GameConstants.GetInt("SMURF_DECOR_REQUEST_DELAY_2"), 0);
        }
        else
        {
            cooldownTime = new System.TimeSpan(0, GameConstants.GetInt("SMURF_DECOR_REQUEST_DELAY_0"), 0);
        }

        return lastRequestTime + cooldownTime;
    }

    /// <summary>
    /// Does nothing when the NPC has no request. Removal makes the NPC selectable again and lowers
    /// its location's request count.
    /// </summary>
    public void RemoveSmurfDecorRequest(string smurfId)
    {
        if (!HasSmurfDecorRequest(smurfId))
            return;

        m_saveService.playerData.smurfDecorRequests.Remove(smurfId);
        m_saveService.Save();
    }

    public bool TryGetSmurfDecorRequest(string smurfId, out string requestDecorNpcId)
    {
        requestDecorNpcId = null;

        if (HasSmurfDecorRequest(smurfId))
        {
            requestDecorNpcId = m_saveService.playerData.smurfDecorRequests[smurfId].requestedDecorId;
            return true;
        }

        return false;
    }

    /// <summary>
    /// An NPC that already has a request keeps it unchanged; a new request starts unfulfilled.
    /// </summary>
    public void AddSmurfDecorRequest(string smurfId, string requestDecorNpcId, string locationId)
    {
        if (m_saveService.playerData.smurfDecorRequests.ContainsKey(smurfId))
            return;

        m_saveService.playerData.smurfDecorRequests.Add(smurfId, new QuameVio.Lannodex.SmurfDecorRequest() { requestedDecorId = requestDecorNpcId, requestorLocationId = locationId, isFulfilled = false });
        m_saveService.Save();
    }

    /// <summary>
    /// The analytics event and the isFulfilled flag happen only on the first call for a request;
    /// later calls change nothing.
    /// </summary>
    public void FulfillSmurfDecorRequest(string smurfId, string uniqueDecorNpcId)
    {
        if (!m_saveService.playerData.smurfDecorRequests.ContainsKey(smurfId))
            return;

        if (!m_saveService.playerData.smurfDecorRequests[smurfId].isFulfilled) // Send only at first run
        {
            Sony.Analytics.SmurfRequest_Event(SmurfRequestStateEnum.COMPLETED, smurfId, m_saveService.playerData.smurfDecorRequests[smurfId].requestedDecorId);
            m_saveService.playerData.smurfDecorRequests[smurfId].isFulfilled = true;
            m_saveService.Save();
        }
    }

    public bool HasSmurfDecorRequest(string smurfId)
    {
        return m_saveService.playerData.smurfDecorRequests.ContainsKey(smurfId);
    }

    public bool HasFulfilledSmurfDecorRequest(string smurfId)
    {
        if (!m_saveService.playerData.smurfDecorRequests.ContainsKey(smurfId))
            return false;

        return m_saveService.playerData.smurfDecorRequests[smurfId].isFulfilled;
    }

    /// <summary>
    /// Fulfilled and unfulfilled requests count alike toward the per-location limit used by both
    /// selection methods.
    /// </summary>
    public int SmurfRequestCountOnLocation(string locationId)
    {
        int count = 0;
        foreach (var decorRequest in m_saveService.playerData.smurfDecorRequests)
        {
            if(decorRequest.Value.requestorLocationId == locationId)
                 count++;
        }

        return count;
    }

    /// <summary>
    /// Returns the first match in dictionary enumeration; the list builder uses it to drop
    /// decorations that are already requested.
    /// </summary>
    public bool TryGetSmurfNpcIdByDecorRequest(string requestDecorId, out string smurfId)
    {
        smurfId = string.Empty;
        foreach (var decorRequest in m_saveService.playerData.smurfDecorRequests)
        {
            if (decorRequest.Value.requestedDecorId == requestDecorId)
            {
                smurfId = decorRequest.Key;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when any NPC holds an unfulfilled request for this decoration.
    /// </summary>
    public bool IsDecorRequestNotFulfilled(string requestDecorId)
    {
        foreach (var decorRequest in m_saveService.playerData.smurfDecorRequests)
        {
            if (decorRequest.Value.requestedDecorId == requestDecorId && !decorRequest.Value.isFulfilled)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns whichever entry the dictionary enumerates first, and that order is not specified for
    /// Dictionary. With no requests it returns false and both outputs stay empty.
    /// </summary>
    public bool TryGetSmurfFirstRequest(out string smurfId, out string requestDecorId)
    {
        smurfId = string.Empty;
        requestDecorId = string.Empty;
        foreach (var decorRequest in m_saveService.playerData.smurfDecorRequests)
        {
            smurfId = decorRequest.Key;
            requestDecorId = decorRequest.Value.requestedDecorId;
            return true;
        }

        return false;
    }
}
