/*
 * A clickable city marker on the route map. Clicking it sets the map's source city while the route
 * menu is on tab 0 or its destination on tab 1, refusing the city already chosen for the other
 * end, then draws the route and advances to the next tab. Name and Location fetch their components
 * lazily so they work before Awake, and SwitchState toggles between highlighted and grey colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class CityOnMap : MonoBehaviour {
    public MapMenu mapMenu;

    public UnityEngine.UI.Image image;
    public GameObject title;
    public float cityDiameter;

    private Vector2 _location;
    private Text _text;
    private Outline _outline;
    private Button _button;
    private RectTransform _rectTransform;

    public string station { get; set; }

    public System.Action OnClickedCityMap;

    /// <summary>
    /// The GameObject name serves as the city ID, so renaming the object changes it.
    /// </summary>
    public string ID {
        get { return this.gameObject.name; }
        set { this.gameObject.name = value; }
    }

    public string Name {
        get {
            if (_text == null) _text = title.GetComponent<Text>();
            return _text.text;
        }

        set {
            if (_text == null) _text = title.GetComponent<Text>();
            _text.text = value;
        }
    }

    /// <summary>
    /// The setter moves the RectTransform's world position, while Awake seeds _location from the
    /// local position without moving anything.
    /// </summary>
    public Vector2 Location {
        get { return _location; }
        set {
            _location = value;

            if (_rectTransform == null) _rectTransform = this.gameObject.GetComponent<RectTransform>();
            _rectTransform.position = _location;
        }
    }

    void Awake() {
        _text = title.GetComponent<Text>();
        _outline = title.GetComponent<Outline>();
        _button = this.gameObject.GetComponent<Button>();
        _rectTransform = this.gameObject.GetComponent<RectTransform>();

        _button.onClick.AddListener(() => {
            bool validTab = false;
            // On any other tab, or when this city is already the other end, validTab stays false
            // and nothing is drawn.
            if (mapMenu.routeMenu.CurrentTab == 0) {
                if (this != mapMenu.DestinationCity) {
                    mapMenu.SourceCity = this;
                    validTab = true;
                }
            }
            else if (mapMenu.routeMenu.CurrentTab == 1) {
                if (this != mapMenu.SourceCity) {
                    mapMenu.DestinationCity = this;
                    validTab = true;
                }
            }

            if(validTab) {
                mapMenu.DrawRoute();
                mapMenu.routeMenu.NextTabButtonOnClick();
            }
        });

        this.Name = this.gameObject.name;
        _location = new Vector2(_rectTransform.localPosition.x, _rectTransform.localPosition.y);
    }

    public void SwitchState(bool on) {
        if(on) {
            image.color = new Color(1f/255,1f,1f);
            _text.color = new Color(0f,1f,1f);
            _outline.effectColor = new Color(0f, 0f, 0f, 128f/255);
        }
        else {
            image.color = new Color(114f/255, 114f/255, 114f/255);
            _text.color = new Color(120f/255, 120f/255, 120f/255);
            _outline.effectColor = new Color(169f/255, 169f/255, 169f/255, 1f);
        }
    }

    /// <summary>
    /// Subtracts half the rect width and adds half cityDiameter: x 100, width 60, diameter 20 gives
    /// 100 - 30 + 10 = 80.
    /// </summary>
    public Vector3 GetCityLocation() {
        float x = (_rectTransform.localPosition.x - _rectTransform.sizeDelta.x/2) + (cityDiameter/2);
        return new Vector3(x, _rectTransform.localPosition.y, 0f);
    }
}
