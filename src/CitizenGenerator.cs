/*
 * Spawns the town's citizens for the current day time and rebuilds them whenever TimeManagerV2
 * reports a change. Each run destroys the previous batch and finds the first culture not yet
 * marked in the game slot's culturesDefeated. It then fills a weighted pool from that culture's
 * level list plus every lower level, using day lists in the morning and night lists otherwise.
 * Finally it draws the level's citizen count from the pool without repeating a prefab, placing
 * each instance on a start point under this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class CitizenGenerator : MonoBehaviour {
    [System.Serializable]
    public class WeightedCitizen {
        public GameObject citizen;
        public float weigth;
    }

    public List<WeightedCitizen> possibleCitizensLvl1;
    public List<WeightedCitizen> possibleNightCitizensLvl1;

    public List<WeightedCitizen> possibleCitizensLvl2;
    public List<WeightedCitizen> possibleNightCitizensLvl2;

    public List<WeightedCitizen> possibleCitizensLvl3;
    public List<WeightedCitizen> possibleNightCitizensLvl3;

    public List<WeightedCitizen> possibleCitizensLvl4;
    public List<WeightedCitizen> possibleNightCitizensLvl4;

    /// <summary>
    /// Maximum spawns per run for each culture level.
    /// </summary>
    int numberOfCitizensToSapwnInTownLvl1 = 5;
    int numberOfCitizensToSapwnInTownLvl2 = 8;
    int numberOfCitizensToSapwnInTownLvl3 = 12;
    int numberOfCitizensToSapwnInTownLvl4 = 15;

    GameObject pointsContainer;
    /// <summary>
    /// Rebuilt on every run from the direct children of the StartCitizenPoints and
    /// WalkableCitizenPoints objects.
    /// </summary>
    List<GameObject> startCitizenPoints;
    List<GameObject> safeWalkablePoints;

    WeightedList<GameObject> weightedCitizens;
    int numberOfCitizensToSapwnInTown;
    List<GameObject> spawnedCitizens;

    public void InitializeAndGenerateCitizens(DayTime currentTime) {
        // Clearing first makes a day-time change replace the citizens instead of adding to them.
        ResetGenerator();
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        ItemMaster.Culture culture = ItemMaster.Culture.Golem;

        // Moves to the next enum value while the bit at the current culture's value is set in
        // culturesDefeated. It stops at the first culture whose bit is clear, and the value never
        // passes 5.
        while ((gameSlot.culturesDefeated & (1 << (int)culture)) != 0 && ((int)culture + 1) <= 5) {
            culture = (ItemMaster.Culture)((int)culture + 1);
        }

        // GameObject.Find resolves a hierarchy path. pointsContainer is reused for both lookups,
        // and only direct children are collected.
        pointsContainer = GameObject.Find("Environment/VillageOutdoors/StartCitizenPoints");
        startCitizenPoints = new List<GameObject>();

        foreach (Transform t in pointsContainer.transform) {
            startCitizenPoints.Add(t.gameObject);
        }

        pointsContainer = GameObject.Find("Environment/VillageOutdoors/WalkableCitizenPoints");
        safeWalkablePoints = new List<GameObject>();

        foreach (Transform t in pointsContainer.transform) {
            safeWalkablePoints.Add(t.gameObject);
        }

        weightedCitizens = new WeightedList<GameObject>();
        // Each level pools its own list and every lower one with their listed weights, so a Desert
        // town in the morning draws from day lists 3, 2 and 1. Unknown pools exactly like Tech.
        switch (culture) {
            case ItemMaster.Culture.Golem: {
                    numberOfCitizensToSapwnInTown = numberOfCitizensToSapwnInTownLvl1;
                    // Any time other than DayTime.Morning uses the night lists.
                    if (currentTime == DayTime.Morning) {
                        foreach (WeightedCitizen item in possibleCitizensLvl1) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                    }
                    else {
                        foreach (WeightedCitizen item in possibleNightCitizensLvl1) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                    }
                    break;
                }
            case ItemMaster.Culture.Forest: {
                    numberOfCitizensToSapwnInTown = numberOfCitizensToSapwnInTownLvl2;
                    if (currentTime == DayTime.Morning) {
                        foreach (WeightedCitizen item in possibleCitizensLvl2) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleCitizensLvl1) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                    }
                    else {
                        foreach (WeightedCitizen item in possibleNightCitizensLvl2) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleNightCitizensLvl1) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                    }
                    break;
                }
            case ItemMaster.Culture.Desert: {
                    numberOfCitizensToSapwnInTown = numberOfCitizensToSapwnInTownLvl3;
                    if (currentTime == DayTime.Morning) {
                        foreach (WeightedCitizen item in possibleCitizensLvl3) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleCitizensLvl2) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleCitizensLvl1) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                    }
                    else {
                        foreach (WeightedCitizen item in possibleNightCitizensLvl3) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleNightCitizensLvl2) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleNightCitizensLvl1) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                    }
                    break;
                }
            case ItemMaster.Culture.Tech: {
                    numberOfCitizensToSapwnInTown = numberOfCitizensToSapwnInTownLvl4;
                    if (currentTime == DayTime.Morning) {
                        foreach (WeightedCitizen item in possibleCitizensLvl4) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleCitizensLvl3) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleCitizensLvl2) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleCitizensLvl1) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                    }
                    else {
                        foreach (WeightedCitizen item in possibleNightCitizensLvl4) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleNightCitizensLvl3) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleNightCitizensLvl2) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleNightCitizensLvl1) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }

                    }
                    break;
                }
            case ItemMaster.Culture.Unknown: {
                    numberOfCitizensToSapwnInTown = numberOfCitizensToSapwnInTownLvl4;
                    if (currentTime == DayTime.Morning) {
                        foreach (WeightedCitizen item in possibleCitizensLvl4) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleCitizensLvl3) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleCitizensLvl2) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleCitizensLvl1) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                    }
                    else {
                        foreach (WeightedCitizen item in possibleNightCitizensLvl4) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleNightCitizensLvl3) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleNightCitizensLvl2) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                        foreach (WeightedCitizen item in possibleNightCitizensLvl1) {
                            weightedCitizens.AddItem(item.citizen, item.weigth);
                        }
                    }
                    break;
                }
        }

        spawnedCitizens = new List<GameObject>();

        int indexStartPoint = 0;
        GameObject chosenCitizen = null;
        List<GameObject> citizenPrefabs = new List<GameObject>();

        for (int i = 0; i < numberOfCitizensToSapwnInTown; ++i) {
            // The filter rejects prefabs already in citizenPrefabs, keeping this run's spawns
            // distinct.
            chosenCitizen = weightedCitizens.GetRandom(x => !citizenPrefabs.Contains(x.item));
            // A null result spawns nothing and leaves the start index unchanged, so the loop can
            // finish with fewer citizens than the count.
            if (chosenCitizen) {
                citizenPrefabs.Add(chosenCitizen);
                GameObject go = GameObject.Instantiate(chosenCitizen);
                spawnedCitizens.Add(go);
                // Instances sit under this object's transform. ResetGenerator reaches them through
                // spawnedCitizens, not through the hierarchy.
                go.transform.parent = this.gameObject.transform;

                // Start points are used in order. Once they run out, the index jumps to a random
                // one in 0..Count-2 and counts up from there: with 3 points and 5 citizens, the
                // first three use 0, 1, 2, and a draw of 1 then gives points 1 and 2.
                if (indexStartPoint >= startCitizenPoints.Count) {
                    indexStartPoint = (int)Mathf.RoundToInt((float)Random.Range(0, startCitizenPoints.Count - 1));
                }

                go.transform.position = startCitizenPoints[(int)indexStartPoint].transform.position;
                indexStartPoint++;
            }
        }
    }

    public void ResetGenerator() {
        // Before the first run the list is null, and nothing is destroyed.
        if (spawnedCitizens != null) {
            foreach (GameObject go in spawnedCitizens) {
                Destroy(go);
            }
        }

        spawnedCitizens = null;
        weightedCitizens = null;
    }

    // Start is called before the first frame update
    void Start() {
        // The subscription makes later day-time changes regenerate, and the direct call covers the
        // time already in effect.
        TimeManagerV2.Instance.OnDayTimeChange += InitializeAndGenerateCitizens;
        InitializeAndGenerateCitizens(TimeManagerV2.Instance.CurrrentDayTime);
    }

    public void OnDestroy() {
        // Unsubscribing stops the time manager's event from calling into a destroyed generator.
        TimeManagerV2.Instance.OnDayTimeChange -= InitializeAndGenerateCitizens;
        ResetGenerator();
    }
}
