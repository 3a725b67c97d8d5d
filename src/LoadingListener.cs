/*
 * Shows loading overlays in response to two events. A full-screen loading event sets the game
 * state, toggles the full-screen panel and restarts a progress bar coroutine that advances in
 * random steps. Reaching 100 hides the panel, sets the game state from its Back value and fires a
 * finished event. A ShowLoading event turns on one of four overlays (text, plain, ad or
 * transparent) and turns the others off, while a hide event turns all four off. Listeners are
 * added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using BusSimulator;
using BusSimulator.Modules;

public class LoadingListener : MonoBehaviour {

   
    public float ProgressBarSpeedMin;
    public float ProgressBarSpeedMax;
    public float ProgressBarWaitTime;
    public GameObject FullScreenLoading;
    public Text FullScreenMessage;
    public Image FullScreenBar;

    public GameObject PlainLoading;
    public GameObject PlainTransparentLoading;
    public GameObject TextLoading;
    public GameObject StreamerLoading;
    public GameObject AdLoading;
    public Button AdLoadingCloseBtn;

	void Awake(){
		EventManager.AddListener<UIEvent.ShowLoading>(ShowLoading);
		EventManager.AddListener<UIEvent.FullScreenLoading>(ShowFullScreenLoading);
	}

	void SetShowFullScreenBoolean(bool show){
		// The null check lets this run when no GameController instance exists.
		if (GameController.Instance != null) {
			GameController.Instance.showFullScreenLoading = show;
		}
	}

	void ShowFullScreenLoading(UIEvent.FullScreenLoading e){

        if(e.Show){
			GameController.Instance.GameState = GameState.ON_LOADING;
			FullScreenLoading.SetActive(true);
			this.SetShowFullScreenBoolean(true);
		}else{
			if(!e.Show){
				StopAllCoroutines();
				this.SetShowFullScreenBoolean(false);
				FullScreenLoading.SetActive(false);
			}
		}

        FullScreenMessage.text = e.Message;

        // This clears any earlier bar chain, so only one sequence of steps advances the bar.
        StopAllCoroutines();
        StartCoroutine(SetProgressBar(e.ProgressMin, e.ProgressMax));
    }

    /// <summary>
    /// value is a percentage, and the bar's x scale is value/100; for example, 40 gives 0.4. Each
    /// step waits in real time, unaffected by timeScale, and then starts the next step with value
    /// increased by a random amount between the speed bounds. The chain continues while value &lt;=
    /// max, so it stops on the first value above max.
    /// </summary>
    IEnumerator SetProgressBar(float value, float max){
        yield return new WaitForSecondsRealtime(ProgressBarWaitTime);
        FullScreenBar.transform.localScale = new Vector3(value/100f, FullScreenBar.transform.localScale.y, FullScreenBar.transform.localScale.z);
        if(value <= max){
            StartCoroutine(SetProgressBar(value + Random.Range(ProgressBarSpeedMin, ProgressBarSpeedMax), max));
        }
		// This check runs after the next step has been scheduled, so StopAllCoroutines here also
		// cancels that step.
		if(value >= 100){
			StopAllCoroutines();
			GameController.Instance.GameState = GameController.Instance.GameState.Back();
			this.SetShowFullScreenBoolean(false);
			FullScreenLoading.SetActive(false);
			EventManager.TriggerEvent(new UIEvent.FullScreenLoadingFinished());
		}

    }

	void ShowLoading(UIEvent.ShowLoading e){
		if(e.show){
			if(e.mode == LoadingMode.Text)
			{
				TextLoading.SetActive(true);
				PlainLoading.SetActive(false);
				AdLoading.SetActive(false);
                PlainTransparentLoading.SetActive(false);

				// A null or empty message keeps whatever text the overlay already shows.
				if(e.message != null && e.message != string.Empty){
					Text txtMessage = TextLoading.GetComponentInChildren<Text>();
					if(txtMessage != null){
						txtMessage.text = e.message;
					}
				}
			}
			else if(e.mode == LoadingMode.Plain)
			{
				TextLoading.SetActive(false);
				PlainLoading.SetActive(true);
				AdLoading.SetActive(false);
                PlainTransparentLoading.SetActive(false);
			}
			else if(e.mode == LoadingMode.Ad)
			{
				TextLoading.SetActive(false);
				PlainLoading.SetActive(false);
				AdLoading.SetActive(true);
                PlainTransparentLoading.SetActive(false);

				if(e.CloseAction != null){
					// A listener is added each time the ad overlay is shown, and listeners are
					// cleared only when a hide event arrives.
					AdLoadingCloseBtn.onClick.AddListener(()=>{
						e.CloseAction();
					});
				}
			}
            else if(e.mode == LoadingMode.PlainTransparent)
            {
                TextLoading.SetActive(false);
                PlainLoading.SetActive(false);
                AdLoading.SetActive(false);
                PlainTransparentLoading.SetActive(true);
            }
		}else{
			PlainLoading.SetActive(false);
			TextLoading.SetActive(false);
			AdLoading.SetActive(false);
            PlainTransparentLoading.SetActive(false);

			AdLoadingCloseBtn.onClick.RemoveAllListeners();
		}
	}

	void OnDestroy(){
		EventManager.RemoveListener<UIEvent.ShowLoading>(ShowLoading);
		EventManager.RemoveListener<UIEvent.FullScreenLoading>(ShowFullScreenLoading);
	}
}
