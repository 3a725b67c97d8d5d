/*
 * Chooses the region codes for all live license plates from the bus's position on its route. On
 * Awake, a dictionary mapping city ids to plate codes is built from the game database.
 * SetupLicensePlates picks between two weightings: inside a known city it favours that city, with
 * some plates from the previous and next cities, and between cities it favours the nearer one.
 * Each plate draws one random number, and the band it falls in picks the code passed to
 * LicensePlate.Generate.
 */
using System.Collections.Generic;
using BusSimulator.Core;
using UnityEngine;

public class LicensePlateSetter : MonoBehaviour
{
    /// <summary>
    /// Inspector toggle: when set, the next Update logs every city id and code once, then clears
    /// the toggle.
    /// </summary>
    public bool checkLicenseDictionary;
    Dictionary<string, string> LicenseDictionary = new Dictionary<string, string>();

    /// <summary>
    /// The weights are relative: each draw spans their sum, so they need not add up to one.
    /// </summary>
    [Header("City configuration")]
    [Range(0, 1)] public float prevCityPercentage = .15f;
    [Range(0, 1)] public float currentCityPercentage = .65f;
    [Range(0, 1)] public float nextCityPercentage = .15f;

    [Header("Between city configuration")]
    [Range(0, 1)] public float nearestCityPercentage = .65f;
    [Range(0, 1)] public float otherCityPercentage = .3f;

    [Header("Random city")]
    [Range(0, 1)] public float randomCityPercentage = .05f;

    void Awake()
    {
        SetupLicenseDictionary();
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (checkLicenseDictionary)
        {
            checkLicenseDictionary = false;
            foreach (KeyValuePair<string, string> kvp in LicenseDictionary)
            {
                Debug.Log(kvp.Key + "===" + kvp.Value);
            }
        }
    }

    /// <summary>
    /// Needs the game database to be loaded by Awake. A repeated city id makes Add throw.
    /// </summary>
    private void SetupLicenseDictionary()
    {
        City[] cities = GameController.Instance.database.cities;
        for (int i = 0; i < cities.Length; i++)
        {
            LicenseDictionary.Add(cities[i].id, cities[i].licensePlateCode);
        }
    }

    public void SetupLicensePlates(string prevCityId, string currentCityId, string nextCityId, int distanceToPrevCity, int distanceToNextCity)
    {
        var licensePlateList = LicensePlate.licensePlateList;

        float chanceForPrevCity = 0f;
        float chanceForCurrentCity = 0;
        float chanceForNextCity = 0;
        float chanceForOtherCity = 0;
        float chanceForNearestCity = 0;
        float chanceForRandomCity = 0;

        string prevLicense;
        // A missing previous city falls back to the current city's code. If the current key is
        // also absent, it is logged first and then the indexer throws KeyNotFoundException.
        if(prevCityId == null || prevCityId == string.Empty)
        {
            if (!LicenseDictionary.ContainsKey(currentCityId))
            {
                Debug.LogError("KAGAK PUNYA KEY:" + currentCityId);
            }

            prevLicense = LicenseDictionary[currentCityId];
        }
        else
        {
            prevLicense = LicenseDictionary[prevCityId];
        }

        string nextLicense;
        // A missing next city likewise falls back to the current city's code.
        if (nextCityId == null || nextCityId == string.Empty)
        {
            nextLicense = LicenseDictionary[currentCityId];
        }
        else
        {
            if (!LicenseDictionary.ContainsKey(nextCityId))
            {
                Debug.LogError("KAGAK PUNYA KEY:" + nextCityId);
            }

            nextLicense = LicenseDictionary[nextCityId];
        }

        string currentLicense = string.Empty;


        // Being a key in the dictionary is what marks the bus as inside a city. Otherwise it is on
        // the road between the previous and next cities, and then both ids must be given, since
        // the fallbacks above index the current id.
        if (LicenseDictionary.ContainsKey(currentCityId))
        {
            //now at route
            currentLicense = LicenseDictionary[currentCityId];

            // The thresholds are cumulative. With the defaults they are 0.15, 0.80, 0.95 and 1.00,
            // so a draw of 0.5 gives the current city and 0.97 gives a random city.
            chanceForPrevCity = prevCityPercentage;
            chanceForCurrentCity = chanceForPrevCity + currentCityPercentage;
            chanceForNextCity = chanceForCurrentCity + nextCityPercentage;
            chanceForRandomCity = chanceForNextCity + randomCityPercentage;

            float maxRandomValue = prevCityPercentage + currentCityPercentage + nextCityPercentage + randomCityPercentage;

            for (int i = 0; i < licensePlateList.Count; i++)
            {
                LicensePlate p = licensePlateList[i];
                // The float overload of Random.Range includes both ends, and the draw spans zero
                // to the sum of the weights, the same span the bands cover.
                float randomValue = Random.Range(0, maxRandomValue);

                if (randomValue >= 0 && randomValue <= chanceForPrevCity)
                {
                    if (prevLicense != null)
                    {
                        p.Generate(prevLicense);
                    }
                    else
                    {
                        p.Generate(currentLicense);
                    }
                }
                else if (randomValue > chanceForPrevCity && randomValue <= chanceForCurrentCity)
                {
                    p.Generate(currentLicense);
                }
                else if (randomValue > chanceForCurrentCity && randomValue <= chanceForNextCity)
                {
                    if (nextLicense != null)
                    {
                        p.Generate(nextLicense);
                    }
                    else
                    {
                        p.Generate(currentLicense);
                    }
                }
                else if (randomValue > chanceForNextCity && randomValue <= chanceForRandomCity)
                {
                    // Any city in the database can be chosen here, including the ones favoured
                    // above.
                    p.Generate(GameController.Instance.database.cities[Random.Range(0, GameController.Instance.database.cities.Length)].licensePlateCode);
                }
            }
        }
        else
        {
            //now at between city and city

            chanceForNearestCity = nearestCityPercentage;
            // With the defaults the bands end at 0.65 and 0.95, and the draw reaches 1.0.
            chanceForOtherCity = chanceForNearestCity + otherCityPercentage;
            chanceForRandomCity = chanceForOtherCity + randomCityPercentage;

            float maxRandomValue = nearestCityPercentage + otherCityPercentage + randomCityPercentage;

            string nearestCity = string.Empty;
            string otherCity = string.Empty;

            // Equal distances count the next city as the nearest.
            if (distanceToPrevCity < distanceToNextCity)
            {
                nearestCity = prevLicense;
                otherCity = nextLicense;
            }
            else
            {
                nearestCity = nextLicense;
                otherCity = prevLicense;
            }

            for (int i = 0; i < licensePlateList.Count; i++)
            {
                LicensePlate p = licensePlateList[i];
                float randomValue = Random.Range(0, maxRandomValue);

                if (randomValue >= 0 && randomValue <= chanceForNearestCity)
                {
                    p.Generate(nearestCity);
                }
                else if (randomValue > chanceForNearestCity && randomValue <= chanceForOtherCity)
                {
                    p.Generate(otherCity);
                }
                else if (randomValue > chanceForOtherCity && randomValue <= chanceForRandomCity)
                {
                    p.Generate(GameController.Instance.database.cities[Random.Range(0, GameController.Instance.database.cities.Length)].licensePlateCode);
                }
            }
        }

        Debug.Log("prevCityId:" + prevCityId + " , nextCityId:" + nextCityId);
        Debug.Log("prevCityLicense:" + prevLicense + " , nextCityLicense:" + nextLicense);
        Debug.Log("distance nextCity:" + distanceToNextCity + ", prevCity:" + distanceToPrevCity);
    }
}
