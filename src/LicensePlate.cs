/*
 * Keeps a static list of every live plate, adding itself on Awake and removing itself on destroy.
 * Generate writes a random plate number built around the given leading code into all number texts,
 * and a month·year string into all date texts.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LicensePlate : MonoBehaviour
{
    public static List<LicensePlate> licensePlateList = new List<LicensePlate>();

    public TextMeshPro[] NumberTexts;
    public TextMeshPro[] DateTexts;

    void Awake()
    {
        licensePlateList.Add(this);
    }

    void OnDestroy()
    {
        licensePlateList.Remove(this);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Generate(string firstLetter)
    {
        char[] kodeNegara =
        { 
            'A', 'B', 'C', 'D', 'E',
            'F', 'G', 'H', 'I', 'J',
            'K', 'L', 'M', 'N', 'O',
            'P', 'Q', 'R', 'S', 'T',
            'U', 'V', 'W', 'X', 'Y',
            'Z',
        };

        // Integer Random.Range excludes its maximum, so the number runs from 100 to 9998 with no
        // padding. Example: code B, number 2345 and letter K give "B 2345 K".
        int kodeJalan = Random.Range(100, 9999);
        char randomKendaraan = kodeNegara[Random.Range(0, kodeNegara.Length)];
        string licenseNumber = firstLetter + " " + kodeJalan + " " + randomKendaraan;

        System.DateTime dateTime = System.DateTime.Now;
        // The year is shifted by -4 to 4 and cut to its last two digits, and the month is 1 to 12;
        // neither is padded. Example: month 7 with a year ending in 05 prints 7·5.
        dateTime = dateTime.AddYears(Random.Range(-4, 5));
        int pakira = dateTime.Year % 100;
        int bulan = Random.Range(1, 13);
        var licenseDate = string.Format("{0}·{1}", bulan, pakira);

        for (int i = 0; i < NumberTexts.Length; i++)
        {
            NumberTexts[i].text = licenseNumber;
        }

        for (int i = 0; i < DateTexts.Length; i++)
        {
            DateTexts[i].text = licenseDate;
        }
    }
}
