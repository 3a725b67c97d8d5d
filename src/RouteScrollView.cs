/*
 * Builds a scrolling list with one row per route stop. SetData destroys the rows it made on its
 * previous call and creates new rows from the prefab under Content. It shades alternate rows and
 * sizes Content to fit every row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Menu;

public class RouteScrollView : MonoBehaviour
{
    [Header("Prefab")]
    [SerializeField]
    private GameObject RouteListComponentPrefab;
    
    [Header("Components")]
    [SerializeField]
    private RectTransform Viewport;
    
    [SerializeField]
    private RectTransform Content;

    private List<GameObject> listComponents = new List<GameObject>();

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetData(List<MapMenu.StopStation> stations) {
        for (int i = 0; i < listComponents.Count; i++) {
            Destroy(listComponents[i]);
        }
        listComponents.Clear();

        for (int i=0;i < stations.Count; i++) {
            GameObject cInstance = Instantiate(RouteListComponentPrefab) as GameObject;
            listComponents.Add(cInstance);
            var component = cInstance.GetComponent<MapRouteListComponent>();
            var rect = cInstance.GetComponent<RectTransform>();

            component.SetData(stations[i]);
            // Odd rows use alpha 0 and even rows alpha 0x3a (about 0.23) of the same grey. The
            // first row, index 0, is therefore the shaded one.
            if (i % 2 != 0)
            {
                component.SetColor(new Color(0xb8/255.0f, 0xb8 / 255.0f, 0xb8 / 255.0f, 0));
            }
            else {
                component.SetColor(new Color(0xb8 / 255.0f, 0xb8 / 255.0f, 0xb8 / 255.0f, 0x3a/255.0f));
            }

            rect.parent = Content;
            // Scale is reset to 1 after reparenting, so rows are not scaled by the canvas.
            rect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            
        }

        // Content height is the prefab row height times the row count, for example 40 * 12 = 480.
        // Its width follows the viewport.
        Content.sizeDelta = new Vector2(Viewport.sizeDelta.x , RouteListComponentPrefab.GetComponent<RectTransform>().sizeDelta.y * stations.Count);

    }
}
