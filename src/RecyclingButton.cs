using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A reusable row of a RecyclingListController. It shows its model's label and reports taps to
/// its list.
/// </summary>
public class RecyclingButton : MonoBehaviour
{
    public Text label;

    public RecyclingModel Model { get; private set; }

    private RecyclingListController _list;

    void Awake()
    {
        Button button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(() => _list.ButtonClicked(this));
        }
    }

    public void SetModel(RecyclingListController list, RecyclingModel model)
    {
        _list = list;
        Model = model;
        if (label != null)
        {
            label.text = model.Label;
        }
    }
}
