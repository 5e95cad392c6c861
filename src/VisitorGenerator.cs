/*
 * Spawns shop visitors on a timed loop: regular customers, thieves, new quest givers and quest
 * givers returning for quests due today. ResetWeightLists builds weighted pools per shop level and
 * per culture index from the inspector lists. Init sets the spawn point, and EnableSpawn then
 * reads save data, shop stats and constants to set caps, the thief chance and a sorted schedule of
 * quest-visitor times before starting SpawnCoroutine. Each tick tries one kind of visitor in
 * priority order. SpawnVisitor and RemoveVisitor keep generatedVisitors, generatedGameObjects and
 * the counters in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AgentWeightList : WeightedList<Agent> { }

[Serializable]
public class QuestGenerationWeightList : WeightedList<VisitorGenerator.QuestVisitorGenerationParams> { }

public class VisitorGenerator : MonoBehaviour
{
    [Serializable]
    public class VisitorGenerationParams
    {
        public Agent agent;
        /// <summary>
        /// An agent is added only to the pool of this level. The merge pass in ResetWeightLists
        /// carries pools upward.
        /// </summary>
        public int minShopLvl;
        public float weight = 1;
    }

    [Serializable]
    public class QuestVisitorGenerationParams
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public ItemMaster.Culture culture;
        public QuestVisitorMind.QuestVisitorType questVisitorType;
        public float weight = 1;
        public bool isMale = true;
    }

	public AgentSystem agentSystem;
	public Agent questVisitorPrefab;
	
	Transform _shopSpawnPoint;
	
	int _concurrentVisitors;
	int _visitorsInShop;
	int _thiefsInShop;

	bool _canSpawn;

	/// <summary>
	/// Parallel with _questVisitorsQuests: the entry at index i belongs to the quest at index i,
	/// and both are appended and removed together.
	/// </summary>
	List<QuestVisitorGenerationParams> _returnedQuestVisitorsToSpawn;
	List<ActiveQuest> _questVisitorsQuests;

	int _maxNumberOfVisitors;
	int _maxNumberOfThiefs;
	float _thiefsProb;

	int _maxQuests;
	
	/// <summary>
	/// Quest-visitor spawn times, in seconds since the spawn loop started, sorted ascending. The
	/// head entry is removed once a quest visitor spawns.
	/// </summary>
	List<float> _questProbArray;

	float _time;
	
	int _shopLevel;
	/// <summary>
	/// Index of the highest set bit in culturesDefeated. It keeps its previous value (0 initially)
	/// if no bit in 0..5 is set.
	/// </summary>
	int _maxDungeonVisited;

	[HideInInspector]
	public List<GameObject> generatedGameObjects = new List<GameObject>();

	public List<Agent> generatedVisitors = new List<Agent>();
	
	public static event Action<Agent> OnVisitorLeft;
	
	public List<VisitorGenerationParams> visitorGeneration = new List<VisitorGenerationParams>();
	public List<QuestVisitorGenerationParams> questVisitors = new List<QuestVisitorGenerationParams>();
	List<QuestGenerationWeightList> _questVisitorsPerDungeon = new List<QuestGenerationWeightList>();
	List<AgentWeightList> _visitorsPerShop = new List<AgentWeightList>();
	List<AgentWeightList> _thiefsPerShop = new List<AgentWeightList>();

    [Header("Platform Visitors")]
    public List<VisitorGenerationParams> ps4SpecialVisitors = new List<VisitorGenerationParams>();
    public List<VisitorGenerationParams> xboxSpecialVisitors = new List<VisitorGenerationParams>();
    public List<VisitorGenerationParams> nintendoSpecialVisitors = new List<VisitorGenerationParams>();

    [ContextMenu("SpawnALot")]
	void SpawnALot()
	{
		for (int i = 0; i < 10; i++)
		{
			// The filter rejects any agent whose prefab name equals the name of a live visitor
			// with "(Clone)" removed, so each prefab appears at most once. Ten tries can therefore
			// spawn fewer than ten.
			Agent visitor = _visitorsPerShop[_shopLevel].GetRandom(x => generatedVisitors.Find(y => x.item.name.Equals(y.name.Replace("(Clone)", string.Empty))) == null);
			if (visitor != null)
			{
				SpawnVisitor(visitor.gameObject, true);
				HeroStatistics.Instance.RegisterCustomerEnter();
			}
		}
	}

	public int VisitorsInShop 
	{
		get 
		{
			return _visitorsInShop;
		}
	}

	void Start()
	{
		_returnedQuestVisitorsToSpawn = new List<QuestVisitorGenerationParams>();
		_questVisitorsQuests = new List<ActiveQuest>();
		ResetWeightLists();
	}

	public void OnShopUpdgrade()
	{
		ResetWeightLists();
	}

	[ContextMenu("Reset Weight Lists")]
	void ResetWeightLists()
	{
		_questVisitorsPerDungeon.Clear();
		// Six culture pools, indices 0 to 5. Each quest visitor's culture value is used directly
		// as an index, so it must fall in that range.
		for (int index = 0; index <= 5; index++)
			_questVisitorsPerDungeon.Add(new QuestGenerationWeightList());

		for (int index = 0; index < questVisitors.Count; index++)
		{
			QuestVisitorGenerationParams visitor = questVisitors[index];
			int culture = (int)visitor.culture;
			_questVisitorsPerDungeon[culture].AddItem(visitor, visitor.weight);
		}

		_visitorsPerShop.Clear();
		_thiefsPerShop.Clear();
		GameSlot save = GameManager.Instance.currentGameSlot;
		int shopLevel = save.townboardSaveInfo.GetShopLevel();
		for (int index = 0; index < visitorGeneration.Count; index++)
		{
			VisitorGenerationParams visitor = visitorGeneration[index];

			List<AgentWeightList> list = _visitorsPerShop;
			// Whether the agent has a Thief component decides which pool it goes into.
			if (visitor.agent.GetComponent<Thief>())
				list = _thiefsPerShop;

			// Both lists are grown to shopLevel + 1 entries. Agents whose minShopLvl is above the
			// current level are dropped, which is why OnShopUpdgrade rebuilds the lists.
			while (list.Count <= shopLevel)
				list.Add(new AgentWeightList());

			if (visitor.minShopLvl < list.Count)
				list[visitor.minShopLvl].AddItem(visitor.agent, visitor.weight);
		}

		// Merging runs in ascending order, so level n is merged with level n-1 after n-1 was
		// already merged with n-2.
		for (int index = 1; index < _visitorsPerShop.Count; index++)
			_visitorsPerShop[index].MergeWith(_visitorsPerShop[index - 1]);

		for (int index = 1; index < _thiefsPerShop.Count; index++)
			_thiefsPerShop[index].MergeWith(_thiefsPerShop[index - 1]);

		for (int index = 1; index < _questVisitorsPerDungeon.Count; index++)
			_questVisitorsPerDungeon[index].MergeWith(_questVisitorsPerDungeon[index - 1]);
	}

	public void Init(Transform spawnPoint)
	{
		_canSpawn = false;
		_shopSpawnPoint = spawnPoint;
	}

	[ContextMenu("EnableSpawn")]
	public void EnableSpawn()
	{
		// A repeated call while spawning is ignored. Init sets _canSpawn back to false.
		if (_canSpawn)
			return;

		agentSystem = FindObjectOfType<AgentSystem>();
		_canSpawn = true;

		_returnedQuestVisitorsToSpawn.Clear();
		_questVisitorsQuests.Clear();
		for (int i = 0; i < HeroMerchant.Instance.activeQuests.Count; i++)
		{
			ActiveQuest activeQuest = HeroMerchant.Instance.activeQuests[i];
			// Only quests whose completeDay equals today's total day count queue a returning
			// giver. The giver is matched by animator controller name.
			if (activeQuest.completeDay == MoonlighterCalendar.TotalDays)
			{
				string giverName = activeQuest.giverVisitorPrefabName;
				var giver = questVisitors.Find(x => x.runtimeAnimatorController.name == giverName);
				if (giver != null)
				{
					_returnedQuestVisitorsToSpawn.Add(giver);
					_questVisitorsQuests.Add(activeQuest);
				}
				else
					Debug.LogError("Visitor not found " + activeQuest.giverVisitorPrefabName);
			}
			else
				Debug.Log("This is not the day " + activeQuest.giverVisitorPrefabName);
		}

		_shopLevel = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetShopLevel();

		int culturesDefeated = GameManager.Instance.currentGameSlot.culturesDefeated;
		// Scans bits 5 down to 0 and takes the first set bit. For example, culturesDefeated =
		// 0b000101 gives 2.
		for (int index = 5; index >= 0; index--)
			if ((culturesDefeated & (1 << index)) != 0)
			{
				_maxDungeonVisited = index;
				break;
			}

		// The stat indexer throws if "overcapacity" was never registered.
		_maxNumberOfVisitors = (int)ShopManager.Instance.shopStats["overcapacity"];
		_maxNumberOfThiefs = Constants.GetIntArray("maxNumberOfThiefsPerShop")[_shopLevel];
		// The chance is the base value plus repelThieves times the base, clamped to 0 and the
		// per-level maximum. For example, base 0.2 and repelThieves -0.5 give 0.1.
		_thiefsProb = Mathf.Clamp(Constants.GetFloatArray("thiefProbPerShop")[_shopLevel] + ShopManager.Instance.shopStats["repelThieves"] * Constants.GetFloatArray("thiefProbPerShop")[_shopLevel], 0f, Constants.GetFloatArray("maxThiefProbPerShop")[_shopLevel]);

		_maxQuests = Constants.GetInt("maxActiveQuests");
		// Converts minutes per day to seconds.
		float dayTime = Constants.GetFloatArray("timePerShopLvl")[_shopLevel] * 60f;
		// Deaths as a fraction of the per-level maximum, clamped between minQuestProbability and
		// maxQuestProbability.
		float t = Mathf.Clamp((float)HeroStatistics.Instance.totalWillDeaths / Constants.GetIntArray("maxNumberOfDeathsPerShopLvl")[_shopLevel], Constants.GetFloat("minQuestProbability"), Constants.GetFloat("maxQuestProbability"));
		float minQuestTime = Constants.GetFloat("minQuestTime");
		float maxQuestTime = Constants.GetFloat("maxQuestTime");

		_questProbArray = new List<float>();
		var maxProbPerDay = Constants.GetIntArray("maxQuestProposalsPerShopLvl")[_shopLevel];

		for (int index = 0; index < maxProbPerDay; index++)
		{
			float v = UnityEngine.Random.value;
			// Each proposal slot has chance t to get a random time within the day. For example,
			// dayTime 300 with a range of 0.2 to 0.5 gives 60 to 150 s. Otherwise the slot gets a
			// time just past the day length.
			_questProbArray.Add(v <= t ? (UnityEngine.Random.Range(minQuestTime, maxQuestTime) * dayTime) : dayTime + 0.1f);
		}

		// With no active quests, one extra scheduled proposal is added regardless of t.
		if (maxProbPerDay > 0 && HeroMerchant.Instance.activeQuests.Count == 0)
			_questProbArray.Add(UnityEngine.Random.Range(minQuestTime, maxQuestTime) * dayTime);

		// The comparer truncates the difference to int, so times less than one second apart
		// compare as equal. For example, 10.3 and 10.8 give 0.
		_questProbArray.Sort((a, b) => (int)(a - b));

		StartCoroutine(SpawnCoroutine());
	}

	public void DecrementRichProbability(float v)
	{
		List<Agent> visitors = _visitorsPerShop[_shopLevel].Items();
		List<float> weights = _visitorsPerShop[_shopLevel].Weights();

		// Each rich visitor's weight is lowered by richProbDecrement but not below this floor.
		// With weight 1, decrement 0.3 and floor 0.5, the weight becomes 0.7 and then 0.5.
		float minRichChance = Constants.GetFloatArray("minRichProbPerShop")[_shopLevel] + ShopManager.Instance.shopStats["luxury"];
		float richProbDecrement = Constants.GetFloat("richProbDecrement");
		for (int index = 0; index < visitors.Count; index++)
		{
			if (visitors[index].GetComponent<VisitorMind>().visitOnlyCoolShowcase)
			{
				_visitorsPerShop[_shopLevel].SetItem(visitors[index], Mathf.Max(weights[index] - richProbDecrement, minRichChance));
			}
		}
	}

	public void IncrementThiefProbability(float v)
	{
		// Adds v with only an upper cap, so a negative v can push the chance below 0.
		_thiefsProb = Mathf.Min(_thiefsProb + v, Constants.GetFloatArray("maxThiefProbPerShop")[_shopLevel]);
	}
	
	[ContextMenu("DisableSpawn")]
	public void DisableSpawn()
	{
		// The loop exits at its next check, after the current cooldown wait ends.
		_canSpawn = false;
	}
	
	IEnumerator SpawnCoroutine()
	{
		// one frame wait to let the shop attribute its new generator correctly
		yield return null;
		_time = 0;
		float minCooldown = Constants.GetFloat("minCooldownBetweenVisitors");
		float maxCooldown = Constants.GetFloat("maxCooldownBetweenVisitors");
		float start = Time.time;
		// An empty visitorGeneration stops the loop before its first tick.
		_canSpawn &= (visitorGeneration.Count > 0);
		while (_canSpawn)
		{
			// Priority order is returned quest giver, new quest giver, thief, then regular
			// visitor. A later check runs only if no earlier one raised _visitorsInShop, so at
			// most one visitor spawns per tick.
			int visitors = _visitorsInShop;
			CheckReturnedQuestVisitor();
			if (visitors == _visitorsInShop)
				CheckQuestVisitorSpawn();
			if (visitors == _visitorsInShop)
				CheckThiefSpawn();
			if (visitors == _visitorsInShop)
				CheckVisitorSpawn();
			yield return new WaitForSeconds(UnityEngine.Random.Range(minCooldown, maxCooldown));
			// Keeps _time equal to Time.time minus start, measured after each wait.
			float delta = Time.time - start - _time;
			_time += delta;
		}
	}
	
	void CheckThiefSpawn()
	{
		float v = UnityEngine.Random.value;
		// A thief spawns only if the thief cap is not reached and the random roll falls under the
		// current chance.
		if (_thiefsInShop < _maxNumberOfThiefs && v < _thiefsProb)
		{
			SpawnThief();
		}
	}
	
	void SpawnThief()
	{
		Agent thief = _thiefsPerShop[_shopLevel].GetRandom(x => generatedVisitors.Find(y => x.item.name.Equals(y.name.Replace("(Clone)", string.Empty))) == null);
		if (thief != null)
		{
			SpawnVisitor(thief.gameObject);
			HeroStatistics.Instance.RegisterThief();
			// Decremented in RemoveVisitor when the removed agent is a Thief.
			_thiefsInShop++;
		}
	}

	void CheckVisitorSpawn()
	{
		// The cap counts every spawned visitor, including thieves and quest givers.
		if (_visitorsInShop < _maxNumberOfVisitors)
		{
			SpawnVisitor();
		}
	}
	
	void SpawnVisitor()
	{
		Agent visitor = null;

		if (visitor == null)
            visitor = _visitorsPerShop[_shopLevel].GetRandom(x => generatedVisitors.Find(y => y.GetComponent<Animator>().runtimeAnimatorController.name == x.item.GetComponent<Animator>().runtimeAnimatorController.name) == null);

		if (visitor != null)
		{
			SpawnVisitor(visitor.gameObject, true);
			HeroStatistics.Instance.RegisterCustomerEnter();
		}
	}
	
	void CheckQuestVisitorSpawn()
	{
		// The schedule head is the earliest time. If the pool filter yields nothing, the head
		// stays and is retried on the next tick.
		if (HeroMerchant.Instance.activeQuests.Count < _maxQuests && _questProbArray.Count > 0 && _time >= _questProbArray[0])
		{
			var questVisitor = _questVisitorsPerDungeon[_maxDungeonVisited].GetRandom(x => generatedVisitors.Find(y => x.item.runtimeAnimatorController.name.Equals(y.name.Replace("(Clone)", string.Empty))) == null);
			if (questVisitor != null)
			{
				// Quest givers share one prefab, and their look comes from the assigned
				// controller. They are not scaled by shop stats.
				Agent newAgent = SpawnVisitor(questVisitorPrefab.gameObject);
				newAgent.GetComponent<Animator>().runtimeAnimatorController = questVisitor.runtimeAnimatorController;
				newAgent.GetComponent<QuestVisitor>().isMale = questVisitor.isMale;
				newAgent.GetComponent<QuestVisitorMind>().visitorType = questVisitor.questVisitorType;
				_questProbArray.RemoveAt(0);
			}
		}
	}
	
	void CheckReturnedQuestVisitor()
	{
		// Returned givers spawn one per tick, in the order queued.
		if (_returnedQuestVisitorsToSpawn.Count > 0)
		{
			Agent newAgent = SpawnVisitor(questVisitorPrefab.gameObject);
			newAgent.GetComponent<Animator>().runtimeAnimatorController = _returnedQuestVisitorsToSpawn[0].runtimeAnimatorController;
			newAgent.GetComponent<QuestVisitor>().isMale = _returnedQuestVisitorsToSpawn[0].isMale;
			newAgent.GetComponent<QuestVisitorMind>().visitorType = _returnedQuestVisitorsToSpawn[0].questVisitorType;
			newAgent.SendAgentMessage(new HasReturnedForQuestMessage(_questVisitorsQuests[0]));
			_returnedQuestVisitorsToSpawn.RemoveAt(0);
			_questVisitorsQuests.RemoveAt(0);
		}
	}

	public Agent SpawnVisitor(GameObject prefab, bool affectedByStats = false)
	{
		// Init must have run first so the spawn point is set.
		GameObject visitor = Instantiate(prefab, _shopSpawnPoint.transform.position, Quaternion.identity);
		visitor.transform.parent = transform;
		
		Agent agent = visitor.GetComponent<Agent>();
		generatedVisitors.Add(agent);
		generatedGameObjects.Add(visitor);
		agent.SetAgentSystem(agentSystem);
		(agent as IVisitor).SetVisitorGenerator(this);
		
		if (affectedByStats)
		{
			// Speed and patience are scaled before Init runs.
			agent.GetComponent<PolyNavAgent>().maxSpeed *= ShopManager.Instance.shopStats["fasterWalkers"];
			VisitorMind visitorMind = agent.GetComponent<VisitorMind>();
			if (visitorMind)
			{
				visitorMind.maxWaitingTime *= ShopManager.Instance.shopStats["patientCustomers"];
			}
		}

		agent.Init();

		_visitorsInShop++;

		return agent;		
	}
	
	public void RemoveVisitor(Agent visitor)
	{		
		// Remove returns false for an agent that is not tracked, so removing it a second time
		// leaves the counts unchanged.
		if (generatedVisitors.Remove(visitor))
		{
			generatedGameObjects.Remove(visitor.gameObject);
			if (visitor is Thief)
				_thiefsInShop--;
			_visitorsInShop--;
			if (OnVisitorLeft != null)
				OnVisitorLeft(visitor);
		}
	}
}
