/*
 * Modal popup menu. Setup pauses the game, fills the title and message, builds one button per
 * PopupAction from a template, and sets up an optional close button and an optional toggle. Every
 * button click and every close goes through ButtonClicked, which finishes the menu and, unless the
 * action asks to stay, sets the menu state to OnGoing and moves GameState back. Sprites for button
 * images are looked up by name in a dictionary that is built from spriteBank on the first Setup.
 * Show links the menu holder's back navigator to the same close action when a close button is
 * shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Menu;
using BusSimulator.Modules;

public class Popup : MenuController
{
    public Text TitleText;
    public Text MessageText;

    public Button ButtonTemplate;

    public Sprite[] spriteBank;
    public Dictionary<string, Sprite> spriteByName;

    public Transform ButtonsParent;

    public Button CloseButton;

    [Header("Toggle")]
    public Toggle ExtraToggle;
    public Text ExtraToggleText;

    UnityEngine.Events.UnityAction currentCloseAction;

    bool isShowingCloseButton = false;

    void InitSpriteBank() {
        spriteByName = new Dictionary<string, Sprite>();
        foreach (Sprite sprite in spriteBank) {
            // Dictionary.Add throws on a repeated name, so every sprite in spriteBank needs a
            // distinct name.
            spriteByName.Add(sprite.name, sprite);
        }
    }

    public void Setup(PopupParam param)
    {
        if (spriteByName == null)
        {
            InitSpriteBank();
        }

        // The game is paused before any content is built. ButtonClicked undoes this unless an
        // action asks to stay in the current state.
        GameController.Instance.menuState = Menus.MenuState.Paused;
        GameController.Instance.GameState = GameState.ON_PAUSED;
        
        TitleText.text = param.title;
        MessageText.text = param.message;

        GameController.Instance.ClearChildren(ButtonsParent.gameObject, false);

        SetButtons(param.actions);

        isShowingCloseButton = param.showCloseButton;

        if (param.showCloseButton)
        {
            if (param.closeAction != null)
            {
                // Closing first restores the game state through ButtonClicked(false), then runs
                // the caller's closeAction, and then finishes the menu.
                currentCloseAction = () =>
                {
                    ButtonClicked(false);
                    param.closeAction();
                    Finish();
                };
            }
            else
            {
                currentCloseAction = () => {
                    ButtonClicked(false);
                    Finish();
                };
            }

            // Removing old listeners first stops a close action from an earlier popup firing
            // alongside the new one.
            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(currentCloseAction);
        }

        CloseButton.gameObject.SetActive(param.showCloseButton);

        if (param.showToggle)
        {
            ExtraToggle.gameObject.SetActive(true);
            ExtraToggleText.text = param.toggleText;
            // Listeners are removed before isOn is reset, so resetting the toggle cannot call an
            // earlier popup's action or the new one.
            ExtraToggle.onValueChanged.RemoveAllListeners();
            ExtraToggle.isOn = false;
            ExtraToggle.onValueChanged.AddListener(param.toggleAction);
        }
        else
        {
            ExtraToggle.gameObject.SetActive(false);
            ExtraToggleText.text = string.Empty;
            ExtraToggle.onValueChanged.RemoveAllListeners();
        }

    }

    void SetButtons(List<PopupAction> Actions)
    {
        //Clear ButtonParent
        for (int i = 0; i < ButtonsParent.transform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount stays the same while
            // this loop runs.
            Destroy(ButtonsParent.GetChild(i).gameObject);
        }

        //Set each action
        for (int i = 0; i < Actions.Count; i++)
        {
            var action = Actions[i];
            SetButton(action);
        }
    }

    void SetButton(PopupAction popupAction)
    {
        // The clone starts with the template's active state, which is why it is activated
        // explicitly below.
        var button = Instantiate(ButtonTemplate);
        button.transform.SetParent(ButtonsParent);
        var bImage = button.GetComponent<Image>();
        bImage.color = popupAction.color;

        var bText = button.GetComponentInChildren<Text>();
        bText.text = popupAction.Message;

        if (popupAction.bigButton)
        {
            // A big button is 50 units tall and gets a little extra line spacing for two-line
            // labels.
            button.GetComponent<LayoutElement>().preferredHeight = 50;
            bText.lineSpacing = 1.10f;
        }

        if (popupAction.image != null)
        {
            GameObject imageObj = new GameObject();
            var r = imageObj.AddComponent<RectTransform>();
            var i = imageObj.AddComponent<Image>();

            imageObj.transform.SetParent(button.transform);
            r.anchoredPosition = popupAction.image.position;
            r.sizeDelta = popupAction.image.size;
            // The indexer throws if spriteName is not in spriteBank.
            i.sprite = spriteByName[popupAction.image.spriteName];
        }

        button.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        button.gameObject.SetActive(true);
        // The template stays hidden so only the clones appear in the layout.
        ButtonTemplate.gameObject.SetActive(false);

        UnityEngine.Events.UnityAction createdAction;

        if (popupAction.Action != null)
        {
            createdAction = () =>
            {
                // The popup is finished and the state restored before the action runs, so the
                // action can open another popup.
                ButtonClicked(popupAction.IsStayOnCurrentGameState);
                popupAction.Action();
            };
        }
        else
        {
            createdAction = () =>
            {
                ButtonClicked(popupAction.IsStayOnCurrentGameState);
            };
        }

        button.onClick.AddListener(createdAction);
    }

    void ButtonClicked(bool isStayOnCurrentState) {
        Finish();

        if (isStayOnCurrentState == false)
        {
            GameController.Instance.menuState = Menus.MenuState.OnGoing;
            GameController.Instance.GameState = GameController.Instance.GameState.Back();
        }
    }

    public override void Show()
    {
        gameObject.SetActive(true);

        if (isShowingCloseButton && Holder != null)
        {
            // The back navigator runs the same closure as the close button, so the back key
            // restores state the same way.
            Holder.SetupNavigator(MenusHolder.NavigatorType.Back, () => {
                currentCloseAction();
            });
        }
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }

}
