using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scroll list that reuses its rows: new data is laid on the rows already made, a row is cloned
/// from the template only when more are needed, and rows left over are hidden.
/// </summary>
public class RecyclingListController : MonoBehaviour
{
    /// <summary>
    /// The inactive row cloned for new rows.
    /// </summary>
    public RecyclingButton buttonTemplate;
    /// <summary>
    /// Parent of the rows, e.g. the scroll view's content.
    /// </summary>
    public Transform content;

    public event Action<RecyclingButton> OnButtonClicked;
    /// <summary>
    /// Fires each time a row receives a model, so the caller can dress the row.
    /// </summary>
    public event Action<RecyclingButton> OnDataSet;

    private readonly List<RecyclingButton> _buttons = new List<RecyclingButton>();

    public void SetLabelData(List<RecyclingModel> models)
    {
        for (int i = 0; i < models.Count; i++)
        {
            if (i == _buttons.Count)
            {
                RecyclingButton created = Instantiate(buttonTemplate, content != null ? content : transform);
                _buttons.Add(created);
            }
            RecyclingButton button = _buttons[i];
            button.gameObject.SetActive(true);
            button.SetModel(this, models[i]);
            if (OnDataSet != null)
            {
                OnDataSet(button);
            }
        }
        for (int i = models.Count; i < _buttons.Count; i++)
        {
            _buttons[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Empties the list; the rows are kept hidden for reuse.
    /// </summary>
    public void Reset()
    {
        foreach (RecyclingButton button in _buttons)
        {
            button.gameObject.SetActive(false);
        }
    }

    public void ButtonClicked(RecyclingButton button)
    {
        if (OnButtonClicked != null)
        {
            OnButtonClicked(button);
        }
    }
}
