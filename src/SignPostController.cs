/*
 * Fills a sign board with labels and arrows when the player spawns on a portal. The spawn handler
 * picks the portal's rule set from signPortalData and copies the event's labels into private
 * fields. It keeps one rule per sign type that has text to show, sorts those rules by Priority and
 * passes them to FillSignPost. FillSignPost activates the smallest board in signBoards with enough
 * slots and hides the others. It then writes text, icon layout and arrow rotation into that
 * board's slots in order. The label fields must be set before FillSignPost runs, because both the
 * slot text and the toll labels are read from them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class SignPostController : MonoBehaviour
{

    /// <summary>
    /// Unity stores serialized enum fields by number, so saved rule data refers to these values:
    /// the explicit ones from -2 to 1, and the implicit ones after them (CUSTOM_LABEL 2, PREV_TOLL
    /// 3, NEXT_TOLL 4).
    /// </summary>
    public enum SignType { 
        CURRENT_TRACK = -2, 
        PREV_CITY = -1, 
        NEXT_CITY = 0,
        CURRENT_STATION = 1,
        CUSTOM_LABEL,
        PREV_TOLL,
        NEXT_TOLL
    };
    /// <summary>
    /// Each direction sets the arrow's local z rotation in FillSignPost: LEFT 180, FORWARD 270,
    /// RIGHT 0.
    /// </summary>
    public enum SignDirection { LEFT, FORWARD, RIGHT };

    /// <summary>
    /// One rule in a portal's rule set. A lower Priority puts the rule in an earlier slot, and
    /// CustomLabel is read only for CUSTOM_LABEL rules.
    /// </summary>
    [System.Serializable]
    public class SignSlotModel { 
        public int Priority;
        public SignType Type;
        public SignDirection Direction;
        public string CustomLabel;
    }
    /// <summary>
    /// Rule set chosen when the spawn portal id, or the entry gate id, equals portalFrom.
    /// </summary>
    [System.Serializable]
    public class SignPortalModel { 
        public string portalFrom;
        public List<SignSlotModel> signRules = new List<SignSlotModel>();
    }
    
    /// <summary>
    /// Searched by GetCurrentPortalModel; if two entries share a portalFrom value, the first one
    /// wins.
    /// </summary>
    public List<SignPortalModel> signPortalData = new List<SignPortalModel>();
    /// <summary>
    /// Candidate boards. GetSuitableHolder sorts this list in place by descending slot count every
    /// time it runs, so indexes into it change.
    /// </summary>
    public List<SignPostSlotsHolder> signBoards = new List<SignPostSlotsHolder>();

    /// <summary>
    /// Labels copied from the last spawn event. FillSignPost and the toll label builders read them,
    /// so they must be set before those run.
    /// </summary>
    private string CurrentCity;
    private string CurrentTrack;
    private string NextCity;
    private string PrevCity;
    private string NextToll;
    private string PrevToll;
    private string CurrentStation;

    SignPortalModel currentPortalModel;

    void Awake()
    {
        // Subscribed here and removed in OnDestroy, so a destroyed sign stops receiving spawn
        // events.
        EventManager.AddListener<GameplayEvent.PlayerSpawnedOnPortal>(OnPlayerSpawnedOnPortal);
    }

    void OnDestroy()
    {
        EventManager.RemoveListener<GameplayEvent.PlayerSpawnedOnPortal>(OnPlayerSpawnedOnPortal);
    }

    void OnPlayerSpawnedOnPortal(GameplayEvent.PlayerSpawnedOnPortal eve)
    {
        var gateReference = GameController.Instance.sceneController.CurrentSceneData.GetEntryGate();
        if (signPortalData.Count <= 0)
        {
            Debug.LogError(gameObject.name + " has no sign portal data", gameObject);
        }

        // For the fixed id "S-01", the rule set is looked up by the scene's entry gate id instead
        // of the event's portal id.
        if (eve.Properties.PortalId != "S-01")
        {
            currentPortalModel = GetCurrentPortalModel(eve.Properties.PortalId);

        }
        else 
        {
            currentPortalModel = GetCurrentPortalModel(gateReference.id);
        }

        // With no matching rule set, the whole GameObject is deactivated and nothing is filled.
        if (currentPortalModel == null)
        {
            Debug.Log("Portal model for " + gameObject.name + " wasn't found", gameObject);
            gameObject.SetActive(false);
            return;
        }

        if (currentPortalModel.signRules == null)
        {
            Debug.LogError("Sign rules for " + gameObject.name + " is null", gameObject);
        }
        if (currentPortalModel.signRules.Count <= 0)
        {
            Debug.LogError("Sign rules for " + gameObject.name + " is empty", gameObject);
        }

        string trackLabel = eve.Properties.CurrentTrackLabel;
        string stationLabel = eve.Properties.CurrentStationLabel;
        string cityLabel = eve.Properties.CurrentCityLabel;
        string nextCityLabel = eve.Properties.NextCityLabel;
        string prevCityLabel = eve.Properties.PrevCityLabel;

        string nextTollLabel = eve.Properties.NextTollLabel;
        string prevTollLabel = eve.Properties.PrevTollLabel;

        CurrentCity = cityLabel;
        CurrentTrack = trackLabel;
        NextCity = nextCityLabel;
        PrevCity = prevCityLabel;

        NextToll = nextTollLabel;
        PrevToll = prevTollLabel;

        CurrentStation = stationLabel;

        SignSlotModel trackSlotModel = null;
        SignSlotModel prevCitySlotModel = null;
        SignSlotModel nextCitySlotModel = null;
        SignSlotModel nextTollSlotModel = null;
        SignSlotModel prevTollSlotModel = null;
        SignSlotModel currentLocationModel = null;
        SignSlotModel customLabelModel = null;
        // Keeps one rule per sign type; if a type occurs twice, the later rule overwrites the
        // earlier one.
        for (int i = 0; i < currentPortalModel.signRules.Count; i++)
        {
            var slot = currentPortalModel.signRules[i];
            switch (slot.Type)
            {
                case SignType.PREV_CITY:
                    prevCitySlotModel = slot;
                    break;
                case SignType.NEXT_CITY:
                    nextCitySlotModel = slot;
                    break;
                case SignType.CURRENT_STATION:
                    currentLocationModel = slot;
                    break;
                case SignType.CUSTOM_LABEL:
                    customLabelModel = slot;
                    break;
                case SignType.NEXT_TOLL:
                    nextTollSlotModel = slot;
                    break;
                case SignType.PREV_TOLL:
                    prevTollSlotModel = slot;
                    break;
                case SignType.CURRENT_TRACK:
                    trackSlotModel = slot;
                    break;

            }
        }
        // A rule is shown only if it exists and its label is not empty; a custom label needs only
        // its rule. Example: rules NEXT_CITY (Priority 2), CURRENT_STATION (Priority 1) and
        // PREV_TOLL (Priority 3), with an empty PrevToll, give two slots: station, then next city.
        List<SignSlotModel> slotsToFill = new List<SignSlotModel>();

        if (CurrentStation != string.Empty && currentLocationModel != null) { 
            slotsToFill.Add(currentLocationModel);
        }
        if (NextCity != string.Empty && nextCitySlotModel != null)
        {
            slotsToFill.Add(nextCitySlotModel);
        }
        if (PrevCity != string.Empty && prevCitySlotModel != null)
        {
            slotsToFill.Add(prevCitySlotModel);
        }
        if (PrevToll != string.Empty && prevTollSlotModel != null)
        {
            slotsToFill.Add(prevTollSlotModel);
        }
        if (NextToll != string.Empty && nextTollSlotModel != null)
        {
            slotsToFill.Add(nextTollSlotModel);
        }
        if (customLabelModel != null) { 
            slotsToFill.Add(customLabelModel);
        }
        if (CurrentTrack != string.Empty && trackSlotModel != null)
        {
            slotsToFill.Add(trackSlotModel);
        }

        // The order of the Add calls above doesn't matter; this sort by ascending Priority decides
        // the slot order.
        slotsToFill.Sort(new SlotComparer());

        FillSignPost(slotsToFill.ToArray());
    }

    /// <summary>
    /// Slot i shows model i, and the number of models picks the board. Slots past the end of the
    /// model list are left as they were. Models past the board's slot count are not shown, which
    /// happens when no board is large enough.
    /// </summary>
    public void FillSignPost(params SignSlotModel[] model)
    {
        SignPostSlotsHolder suitableHolder = GetSuitableHolder(model.Length);
        if (suitableHolder == null) { 
            return;
        }
        for (int i = 0; i < suitableHolder.Slots.Count; i++)
        {
            if (i >= model.Length)
            {
                return;
            }

            TextMeshProUGUI slotLabel = suitableHolder.Slots[i].Label;
            Image slotIcon = suitableHolder.Slots[i].IconSlot;
            Transform slotArrow = suitableHolder.Slots[i].Arrow.transform;

            // Toll signs show the toll icon and use the with-icon label layout. Every other type
            // hides the icon and uses the without-icon layout. In both cases scale, positions and
            // size are copied from the holder's templates.
            if (model[i].Type != SignType.NEXT_TOLL && model[i].Type != SignType.PREV_TOLL)
            {
                if (slotIcon == null) {
                    Debug.LogError("error", suitableHolder.gameObject);
                }
                slotIcon.gameObject.SetActive(false);
                slotLabel.rectTransform.localScale = suitableHolder.LabelWithoutIconTemplate.localScale;
                slotLabel.rectTransform.anchoredPosition = suitableHolder.LabelWithoutIconTemplate.anchoredPosition;
                slotLabel.rectTransform.localPosition = suitableHolder.LabelWithoutIconTemplate.localPosition;
                slotLabel.rectTransform.sizeDelta = suitableHolder.LabelWithoutIconTemplate.sizeDelta;
            }
            else {
                slotIcon.gameObject.SetActive(true);
                // Resources.Load finds the sprite by this path under a Resources folder, without a
                // file extension.
                slotIcon.sprite = Resources.Load<Sprite>("SignPost/icon-tol");
                slotIcon.rectTransform.localScale = suitableHolder.IconSlotTemplate.localScale;
                slotIcon.rectTransform.anchoredPosition = suitableHolder.IconSlotTemplate.anchoredPosition;
                slotIcon.rectTransform.localPosition = suitableHolder.IconSlotTemplate.localPosition;
                slotIcon.rectTransform.sizeDelta = suitableHolder.IconSlotTemplate.sizeDelta;

                slotLabel.rectTransform.localScale = suitableHolder.LabelWithIconTemplate.localScale;
                slotLabel.rectTransform.anchoredPosition = suitableHolder.LabelWithIconTemplate.anchoredPosition;
                slotLabel.rectTransform.localPosition = suitableHolder.LabelWithIconTemplate.localPosition;
                slotLabel.rectTransform.sizeDelta = suitableHolder.LabelWithIconTemplate.sizeDelta;
            }
            
            if (model[i] == null) { 
                Debug.LogError("Sign " + gameObject.name + " has faulty model on index-"+i, gameObject);
            }
            switch (model[i].Type)
            {
                case SignType.CURRENT_TRACK:
                    slotLabel.text = CurrentTrack;
                    break;
                case SignType.NEXT_CITY:
                    slotLabel.text = NextCity;
                    break;
                case SignType.PREV_CITY:
                    slotLabel.text = PrevCity;
                    break;
                // The station slot shows the fixed word "Terminal", not CurrentStation;
                // CurrentStation only decides whether the slot appears.
                case SignType.CURRENT_STATION:
                    slotLabel.text = "Terminal";
                    break;
                case SignType.CUSTOM_LABEL: 
                    slotLabel.text = model[i].CustomLabel;
                    break;
                // Toll text is built from the city labels; PrevToll and NextToll only decide
                // whether a toll slot appears.
                case SignType.PREV_TOLL:
                    slotLabel.text = GetPrevTollLabel();
                    break;
                case SignType.NEXT_TOLL:
                    slotLabel.text = GetNextTollLabel();
                    break;
            }


            // Only z is replaced below; x and y keep the arrow's current rotation.
            Vector3 currentArrowEulerRotation = new Vector3(
                slotArrow.localRotation.eulerAngles.x,
                slotArrow.localRotation.eulerAngles.y,
                slotArrow.localRotation.eulerAngles.z);

            switch (model[i].Direction)
            {
                case SignDirection.FORWARD:
                    slotArrow.localRotation = Quaternion.Euler(new Vector3(
                        currentArrowEulerRotation.x,
                        currentArrowEulerRotation.y,
                        270));
                    break;
                case SignDirection.LEFT:
                    slotArrow.localRotation = Quaternion.Euler(new Vector3(
                        currentArrowEulerRotation.x,
                        currentArrowEulerRotation.y,
                        180));
                    break;
                case SignDirection.RIGHT:
                    slotArrow.localRotation = Quaternion.Euler(new Vector3(
                        currentArrowEulerRotation.x,
                        currentArrowEulerRotation.y,
                        0));
                    break;
            }
        }
    }

    /// <summary>
    /// Sorts boards by descending slot count, then walks them so each fitting board replaces the
    /// previous one as active; the last fitting board is the smallest that fits. Example: slot
    /// counts 4, 2 and 3 with 3 required give the order 4, 3, 2, and the 3-slot board ends active
    /// with the others hidden. If none fits, every board is hidden and then the largest,
    /// signBoards[0], is shown.
    /// </summary>
    private SignPostSlotsHolder GetSuitableHolder(int requiredSlotNum) {
        signBoards.Sort(new SignPostsSlotHolderComparer());
        signBoards.Reverse();
        SignPostSlotsHolder currentComparedHolder;
        SignPostSlotsHolder lastSuitableHolder = null;
        for (int i = 0; i < signBoards.Count; i++)
        {
            currentComparedHolder = signBoards[i];
            if (currentComparedHolder.Slots.Count >= requiredSlotNum)
            {
                if (lastSuitableHolder != null)
                {
                    lastSuitableHolder.gameObject.SetActive(false);
                }
                lastSuitableHolder = currentComparedHolder;
                lastSuitableHolder.gameObject.SetActive(true);
            }
            else {
                currentComparedHolder.gameObject.SetActive(false);
            }
        }
        if (lastSuitableHolder == null) { 
            lastSuitableHolder = signBoards[0];
            lastSuitableHolder.gameObject.SetActive(true);
        }
        return lastSuitableHolder;
    }
    /// <summary>
    /// Linear search that returns the first rule set whose portalFrom equals the id, or null.
    /// </summary>
    private SignPortalModel GetCurrentPortalModel(string portalFrom) {
        for (int i = 0; i < signPortalData.Count; i++)
        {
            if (signPortalData[i].portalFrom == portalFrom)
            {
                return signPortalData[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Builds "previous-current", using NextCity when CurrentCity is null or empty. Example:
    /// PrevCity "A", an empty CurrentCity and NextCity "C" give "A-C".
    /// </summary>
    private string GetPrevTollLabel()
    {
        string prevTollLabel = PrevCity;
        string currentPosLabel = CurrentCity;
        if (currentPosLabel == null || currentPosLabel == string.Empty)
        {
            currentPosLabel = NextCity;
        }
        string tollBoardLabel = prevTollLabel + "-" + currentPosLabel;
        return tollBoardLabel;
    }
    /// <summary>
    /// Builds "current-next", using PrevCity when CurrentCity is null or empty. Example: PrevCity
    /// "A", CurrentCity "B" and NextCity "C" give "B-C".
    /// </summary>
    private string GetNextTollLabel()
    {
        string currPosLabel = CurrentCity;
        string nextTollLabel = NextCity;

        if (currPosLabel == null || currPosLabel == string.Empty)
        {
            currPosLabel = PrevCity;
        }

        string tollBoardLabel = currPosLabel + "-" + nextTollLabel;
        return tollBoardLabel;
    }
}
