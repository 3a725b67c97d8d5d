/*
 * Fills one row of career statistics. CareerStatistics carries a destination, a passenger count
 * and an income. SetData passes these values as parameters to the MultilanguageText on each of its
 * three Text fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class CareerInfoListComponent : MonoBehaviour
{
    [SerializeField]
    private Text destination;
    [SerializeField]
    private Text passengers;
    [SerializeField]
    private Text income;

    public void SetData(CareerStatistics cs)
    {
        destination.GetComponent<MultilanguageText>().SetLanguageParam(new string[] { cs.destinationStation, cs.destinationCity });
        // Numbers use Indonesian culture with no decimals, so 1234567 becomes "1.234.567".
        passengers.GetComponent<MultilanguageText>().SetLanguageParam(new string[] { cs.totalPassenger.ToString("n0", new CultureInfo("id-ID")) });
        income.GetComponent<MultilanguageText>().SetLanguageParam(new string[] { cs.totalIncome.ToString("n0", new CultureInfo("id-ID"))});
    }
}

public class CareerStatistics
{
    public string destinationStation;
    public string destinationCity;
    public int totalPassenger;
    public int totalIncome;

    public CareerStatistics(string destinationStation, string destinationCity,int totalPassenger,int totalIncome)
    {
        this.destinationStation = destinationStation;
        this.destinationCity = destinationCity;
        this.totalPassenger = totalPassenger;
        this.totalIncome = totalIncome;
    }
}
