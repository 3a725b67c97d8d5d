/*
 * Draws a scrolling, rotating minimap. Init loads a named model from MinimapData, parses its JSON
 * atlas of world corners and signs, and places sign icons on the map image. Once Init succeeds,
 * Update moves the map under a centered character marker each frame, keeps the signs turned and
 * tracks other players added through AddOtherPlayer. Every world point is mapped the same way: its
 * offset from the atlas bottom-left corner is divided by the plane size and scaled to the map
 * image's pixel size. Signs and player icons share _SignsContainer, so SetOpacity and
 * ResetCurrentMap act on both.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Linq;

[Serializable]
public class SignModel{
    public Sprite SpriteImage;
    public string Tag;
}


public class MinimapUI : MonoBehaviour
{
    #region private members
    private Transform _Character;

    [Header("Object references")]
    [SerializeField] private Image _MapImage;
    [SerializeField] private RectTransform _MapImageContainer;
    [SerializeField] private RectTransform _MinimapContainer;
    [SerializeField] private RectTransform _SignsContainer;
    [SerializeField] private RectTransform _MinimapRotationContainer;
    [FormerlySerializedAs("_TestMarker")]
    [SerializeField] private RectTransform _CharacterMarker;
    [SerializeField] private Image _PanelImage;
    [SerializeField] private Image _ButtonShowImage;

    private Image _MarkerImage;

    private MinimapModel _MinimapModel;
    private MapCapturer.MinimapAtlas _AtlasData;
    #endregion


    [Header("Manual setup")]
    public string mapID;
    public bool DoLoadMap;
    public MinimapData ManualMinimap;
    public Transform ManualSetChar;

    private bool isMapUpdating = false;

    private Vector3 minimapStartPos;
    private Transform minimapParent;
    private bool isHidden = false;

    /// <summary>
    /// RectTransforms of the sign icons built by Init, kept so ResetCurrentMap can destroy them
    /// before a new map loads.
    /// </summary>
    private List<RectTransform> instantiatedSignsList = new List<RectTransform>();

    [Header("Other entities")]
    public Sprite otherPlayerSprite;
    public List<Entity> additionalEntities = new List<Entity>();
    
    /// <summary>
    /// Mirrors the transforms in additionalEntities so AddOtherPlayer can reject a player already
    /// shown without scanning the list; both collections are added to and removed from together.
    /// </summary>
    public HashSet<Transform> additionalEntitiesHash = new HashSet<Transform>();

    /// <summary>
    /// Pairs a tracked world transform with its icon on the minimap.
    /// </summary>
    [Serializable]
    public class Entity{
        public Transform transform;
        public RectTransform rectTransform;
        public Sprite sprite;
    }


    /// <summary>
    /// Caches the parent that EnableSelf switches on and off, so Start has to run before EnableSelf
    /// is called.
    /// </summary>
    private void Start(){
        minimapParent = gameObject.transform.parent;
        minimapStartPos = minimapParent.position;

    }

    // Update is called once per frame
    void Update()
    {
        // The map only moves once Init has found a model; before that, or after a failed lookup,
        // nothing on the minimap is updated.
        if (isMapUpdating && _MinimapModel != null){
            UpdateMapPosition();
            UpdateSigns();
            UpdateEntities();
        }

        // DoLoadMap works as an inspector switch: clearing it before Init makes the manual load
        // run once rather than every frame.
        if (DoLoadMap){
            DoLoadMap = false;
            Init(ManualMinimap, mapID, ManualSetChar);
        }
    }

    public void Init(MinimapData minimapData, string minimapId, Transform characterTransform){
        // Stops per-frame updates while the old map is torn down and the new one built; it is set
        // back to true only when a model is found.
        isMapUpdating = false;
        if (minimapData != null){
            // Old signs and every other-player icon are destroyed here, even if the lookup below
            // fails, so players have to be added again after each Init.
            ResetCurrentMap();
            // get model from the minimapdata script with provided identifier.
            MinimapModel minimapModel = minimapData.getMinimap(minimapId);
            _Character = characterTransform;
            if (minimapModel != null){
                _MinimapModel = minimapModel;
                _Character = characterTransform;

                _MapImage.sprite = minimapModel.MapImage;

                // CornerData is a text asset holding the atlas JSON; its corners are the reference
                // for every position computed below.
                _AtlasData = JsonUtility.FromJson<MapCapturer.MinimapAtlas>(minimapModel.CornerData.text);

                // initiates every signs.
                if (_AtlasData.Signs != null){
                    List<MapCapturer.SignInstanceModel> list = _AtlasData.Signs;
                    for (int i = 0; i < list.Count; i++){
                        MapCapturer.SignInstanceModel item = list[i];

                        var signGO = new GameObject();
                        signGO.transform.parent = _SignsContainer;
                        signGO.transform.localScale = new Vector3(1, 1, 1);
                        signGO.name = item.Tag;

                        
                        // Every sign gets an Image, which SetOpacity relies on when it walks the
                        // container's children.
                        var signSpriteRenderer = signGO.AddComponent<Image>();
                        SignModel signModel = minimapData.getSignModel(item.Tag);
                        // An unknown tag is logged and the icon stays in place without a sprite.
                        if(signModel == null) {
                            Debug.LogError("Tidak ada signmodel dengan tag:" + item.Tag);
                        }else{
                            signSpriteRenderer.sprite = signModel.SpriteImage;
                        }

                        var signRect = signGO.GetComponent<RectTransform>();
                        signRect.sizeDelta = new Vector2 (30, 30);
                        // Anchoring at the bottom-left corner makes anchoredPosition a pixel
                        // offset from the map's bottom-left, matching the 0 to 1 fractions below.
                        signRect.anchorMax = new Vector2 (0f, 0f);
                        signRect.anchorMin = new Vector2(0f,0f);
                        signRect.localPosition = Vector3.zero;
                        
                        float mapWidth = _MapImage.rectTransform.sizeDelta.x;
                        float mapHeight = _MapImage.rectTransform.sizeDelta.y;

                        float bottomWidth = item.Position.x - _AtlasData.Corner.BottomLeft.x;
                        float bottomHeight = item.Position.y - _AtlasData.Corner.BottomLeft.y;

                        float fullPlaneWidth = _AtlasData.Corner.BottomRight.x - _AtlasData.Corner.BottomLeft.x;
                        float fullPlaneHeight = _AtlasData.Corner.TopRight.y - _AtlasData.Corner.BottomRight.y;

                        // Example: BottomLeft (0, 0), BottomRight.x 100, TopRight.y 50, a sign at
                        // (25, 10) and a 500 by 250 map give fractions 0.25 and 0.2, so the sign
                        // sits at (125, 50). A plane of zero size gives infinite or NaN positions,
                        // not an exception.
                        float widthValue = bottomWidth / fullPlaneWidth;
                        float heightValue = bottomHeight / fullPlaneHeight;

                        float finalWidth = widthValue * mapWidth;
                        float finalHeight = heightValue * mapHeight;

                        signRect.anchoredPosition = new Vector2(finalWidth, finalHeight);

                        instantiatedSignsList.Add(signRect);
                    }
                }

                // Set only after the model, atlas and signs are ready, since Update reads all of
                // them.
                isMapUpdating = true;
            }
        }else{
            Debug.LogError("MinimapData is null!");
        }
    }

    private void ResetCurrentMap(){
        for(int i=0; i< instantiatedSignsList.Count; i++){
            Destroy(instantiatedSignsList[i].gameObject);
        }
        instantiatedSignsList.Clear();
        for(int i=0; i < additionalEntities.Count; i++){
            Destroy(additionalEntities[i].rectTransform.gameObject);
        }
        additionalEntities.Clear();
        additionalEntitiesHash.Clear();

    }

    private void UpdateMapPosition(){

        if (_Character != null && _AtlasData != null && isMapUpdating){
            Vector3 charPosition = _Character.position;

            // cache map width and height
            float mapWidth = _MapImage.rectTransform.sizeDelta.x;
            float mapHeight = _MapImage.rectTransform.sizeDelta.y;

            // bottom width and height are basically sum of bottom-left + collision-space + everything
            float bottomWidth = charPosition.x - _AtlasData.Corner.BottomLeft.x;
            // World z is measured against the corner's y, so the atlas treats the ground plane's
            // depth as its vertical axis.
            float bottomHeight = charPosition.z - _AtlasData.Corner.BottomLeft.y;

            // Plane = whole scene's width and height
            float fullPlaneWidth = _AtlasData.Corner.BottomRight.x - _AtlasData.Corner.BottomLeft.x;
            float fullPlaneHeight = _AtlasData.Corner.TopRight.y - _AtlasData.Corner.BottomRight.y;

            // get value between 0-1 to describe where we are.
            float widthValue = bottomWidth / fullPlaneWidth;
            float heightValue = bottomHeight / fullPlaneHeight;

            // value in px for the position of minimap marker.
            float finalWidth = widthValue * mapWidth;
            float finalHeight = heightValue * mapHeight;
            _CharacterMarker.anchoredPosition = new Vector2(finalWidth, finalHeight);

            // rotate marker only
            Vector3 _rotation = _Character.rotation.eulerAngles;
            // Unity's yaw turns clockwise seen from above while a UI z rotation turns
            // counterclockwise, so negating the yaw makes the marker turn the same way the
            // character does on screen.
            _CharacterMarker.localRotation = Quaternion.Euler(0, 0, -_rotation.y);
            _MinimapRotationContainer.localRotation = Quaternion.Euler(0, 0, _rotation.y);

            // change position of map
            _MapImageContainer.anchoredPosition = new Vector2 (-finalWidth + _MinimapContainer.sizeDelta.x/2, -finalHeight+_MinimapContainer.sizeDelta.y/2);
        }
    }

    private void UpdateSigns(){
        if (_Character == null){
            return;
        }
        for(int i =0; i < instantiatedSignsList.Count ; i++){
            RectTransform signRect = instantiatedSignsList[i];

            // Rotate signs to always match character's rotation
            Vector3 _rotation = _Character.rotation.eulerAngles;
            signRect.localRotation = Quaternion.Euler(0, 0, -_rotation.y);

            // Always rotate the signs towards camera
            Vector3 _lookat = signRect.position;
            // Aims each sign at a point straight along negative world z from itself, giving it a
            // fixed world orientation whatever rotation its parents have.
            signRect.LookAt(new Vector3(_lookat.x, _lookat.y, -1000f));
        }        
    }

    /// <param name="value">Opacity value from 0 - 1</param>
    public void SetOpacity(float value){
        // Only alpha changes; each image keeps its colour, including the random tint of
        // other-player icons.
        Color c = _PanelImage.color;
        c.a = value;
        _PanelImage.color = c;

        Image characterMarkerImage = _CharacterMarker.gameObject.GetComponent<Image>();
        c = characterMarkerImage.color;
        c.a = value;
        characterMarkerImage.color = c;

        c = _ButtonShowImage.color;
        c.a = value;
        _ButtonShowImage.color = c;

        // Every child here, other-player icons included, is created with an Image, which this loop
        // depends on.
        foreach(Transform children in _SignsContainer){
            Image signImage = children.gameObject.GetComponent<Image>();
            
            c = signImage.color;
            c.a = value;
            signImage.color = c;
        }
    }

    public void EnableSelf(bool on){
        // The show button follows the toggle only while the minimap is marked hidden; otherwise it
        // is left as it is.
        minimapParent.gameObject.SetActive(on);
        if(isHidden){
            _ButtonShowImage.gameObject.SetActive(on);
        }
    }

    public void AddOtherPlayer(Transform targetTransform){
        // Repeat calls for the same transform are ignored, so each player gets one icon.
        if(additionalEntitiesHash.Contains(targetTransform)){
            return;
        }

        var entityGO = new GameObject();
        entityGO.transform.parent = _SignsContainer;
        entityGO.transform.localScale = new Vector3(1, 1, 1);
        var entitySpriteRenderer = entityGO.AddComponent<Image>();
        entitySpriteRenderer.sprite = otherPlayerSprite;
        // The tint is random on each call, so colours are not tied to a particular player.
        entitySpriteRenderer.color = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));

        var entityOutline = entityGO.AddComponent<Outline>();

        var entityShadow = entityGO.AddComponent<Shadow>();
        entityShadow.effectDistance = new Vector2(2, -2f);

        var entityRect = entityGO.GetComponent<RectTransform>();
        entityRect.sizeDelta = new Vector2 (30, 30);
        entityRect.anchorMax = new Vector2 (0f, 0f);
        entityRect.anchorMin = new Vector2(0f,0f);
        // Other players end up drawn at the character marker's size.
        entityRect.sizeDelta = _CharacterMarker.sizeDelta;
        // The icon stays at the container origin until UpdateEntities positions it on the next
        // updated frame.
        entityRect.localPosition = Vector3.zero;

        Entity entity = new Entity();
        entity.transform = targetTransform;
        entity.rectTransform = entityRect;
        additionalEntities.Add(entity);
        additionalEntitiesHash.Add(targetTransform);

    }

    private void UpdateEntities(){
        // Runs backwards so removing a dead entry does not skip the one after it.
        for(int index = additionalEntities.Count-1; index >= 0; index--){
            Entity target = additionalEntities[index];

            // The transform is read before the test so its key can still be removed from the hash
            // set; Unity's == null is true for destroyed objects, which is how a despawned player
            // is detected.
            Transform targetTransform = target.transform;
            if(target.transform == null){
                // kill the UI
                Destroy(target.rectTransform.gameObject);
                additionalEntities.Remove(target);
                additionalEntitiesHash.Remove(targetTransform);
            }else{
                // The icon mirrors whether the tracked object is active in the hierarchy, but its
                // position keeps updating while hidden.
                if (!target.transform.gameObject.activeInHierarchy){
                    target.rectTransform.gameObject.SetActive(false);
                }else{
                    target.rectTransform.gameObject.SetActive(true);
                }

                float mapWidth = _MapImage.rectTransform.sizeDelta.x;
                float mapHeight = _MapImage.rectTransform.sizeDelta.y;

                // Same mapping as the character marker: x against the corner's x, world z against
                // its y.
                float bottomWidth = targetTransform.position.x - _AtlasData.Corner.BottomLeft.x;
                float bottomHeight = targetTransform.position.z - _AtlasData.Corner.BottomLeft.y;

                float fullPlaneWidth = _AtlasData.Corner.BottomRight.x - _AtlasData.Corner.BottomLeft.x;
                float fullPlaneHeight = _AtlasData.Corner.TopRight.y - _AtlasData.Corner.BottomRight.y;

                float widthValue = bottomWidth / fullPlaneWidth;
                float heightValue = bottomHeight / fullPlaneHeight;

                float finalWidth = widthValue * mapWidth;
                float finalHeight = heightValue * mapHeight;
                target.rectTransform.anchoredPosition = new Vector2(finalWidth, finalHeight);

                // rotate player icon only to be used
                Vector3 _rotation = target.transform.rotation.eulerAngles;
                // Only the icon turns with this player's yaw; the map itself follows only the main
                // character.
                target.rectTransform.localRotation = Quaternion.Euler(0, 0, -_rotation.y);
            }
        }
        
        
    }
}
