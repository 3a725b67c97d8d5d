/*
 * Runs one leaderboard tab. Awake collects the fixed rows under ContentParent once, and SetItems
 * later fills them with rank, name and formatted value or hides them. The SortDropdown chooses the
 * active tab: each tab compares the chosen index with its own SortIndex and activates or
 * deactivates itself. Enabling a tab tells the LeaderboardMenu which period it shows and starts a
 * load.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LeaderboardItemContent
{
    /// <summary>
    /// Root object of one row; SetItems shows or hides it depending on whether an item exists for
    /// that row index.
    /// </summary>
    public GameObject Parent;
    public Text Name;
    public Text Value;
    public LeaderboardItemContent(GameObject parent, Text name, Text value)
    {
        Parent = parent;
        Name = name;
        Value = value;
    }
}

public class LeaderboardTabMenu : MonoBehaviour
{
    public LeaderboardMenu Menu;
    public GameObject ContentParent;
    public LeaderboardMenu.ActiveLeaderboard ThisLeaderboard;
    public int SortIndex;

    public Dropdown SortDropdown;

    private void Awake()
    {
        // Applying index 0 here leaves only the tab whose SortIndex is 0 active at start, and
        // every other tab turns itself off.
        ChangeSort(0);

        SortDropdown.onValueChanged.AddListener(ChangeSort);

        for (int i = 0; i < ContentParent.transform.childCount; i++)
        {
            System.Collections.Generic.List<Text> childTexts = new System.Collections.Generic.List<Text>();
            for (int j = 0; j < ContentParent.transform.GetChild(i).childCount; j++)
            {
                // Takes the first Text on each row child or below it; children without one are
                // logged and skipped, so they do not shift the indices.
                Text childtext = ContentParent.transform.GetChild(i).GetChild(j).GetComponentInChildren<Text>();
                if (childtext != null)
                {
                    childTexts.Add(childtext);
                }
                else
                {
                    Debug.Log(ContentParent.transform.GetChild(i).GetChild(j).gameObject.name + " gk ada teks");
                }
                
            }

            // The first Text found becomes the name and the second the value, so each row needs at
            // least two children with a Text, or the list indexing throws.
            contents.Add(new LeaderboardItemContent(ContentParent.transform.GetChild(i).gameObject,
                childTexts[0], childTexts[1]));
        }
    }

    private void OnEnable()
    {
        // The selection is set before the load because LeaderboardMenu uses it to pick both the
        // statistic and this tab as the target.
        Menu.SelectedLeaderboard = ThisLeaderboard;
        Menu.LoadLeaderboard();
    }

    #region Tab Switch0
    private void ChangeSort(int value)
    {
        if (SortIndex == value)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    #endregion

    private System.Collections.Generic.List<LeaderboardItemContent> contents = new System.Collections.Generic.List<LeaderboardItemContent>();

    /// <summary>
    /// Row i shows item i. For example, with 10 rows and 3 items, rows 0 to 2 are filled and shown
    /// and rows 3 to 9 are hidden. A null array hides every row and logs an error once per row.
    /// </summary>
    public void SetItems(LeaderboardItemData[] items)
    {
        for (int i = 0; i < contents.Count; i++)
        {
            if (items == null)
            {
                Debug.LogError("ahnull");
            }
            if (items != null && items.Length > i)
            {
                contents[i].Name.text = items[i].Position.ToString() + ". " + items[i].Name;
                // With the format "#,##0" a value of 1234567 shows as "Rp. 1,234,567"; the group
                // separator comes from the current culture.
                contents[i].Value.text = "Rp. " + items[i].Value.ToString("#,##0");

                contents[i].Parent.SetActive(true);
            }
            else
            {
                contents[i].Parent.SetActive(false);
            }
        }
    }
}
