/*
 * Drives an in-game HUD panel that shows passenger count, cash, speed and fuel, alongside a
 * minimap, with buttons that slide the panel away and back. Initialize records the panel's
 * starting position and wires the hide and show buttons to the virtual Hide and Show, which do
 * nothing in the base class; UpperRight supplies tweened versions. DisplayInfo rewrites a text
 * only when its value differs from the last one shown, except speed, which is rewritten on every
 * call. isHidden, set by Hide and Show, decides whether SetActive also toggles the show button.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Globalization;

namespace BusSimulator.UI{
	public class MinimapPlacement 
	{
		public GameObject panelInfoObject;
		public GameObject minimapObject;
		public Text passengerText;
		public Text cashText;
		public Text speedText;
		public Text fuelText;

		public Button hideButton;
		public Button showButton;

		protected Vector3 panelInfoStartPos;
		protected bool isHidden;

		/// <summary>
		/// The cached values start at zero, so a first DisplayInfo call with zero passengers, cash
		/// or fuel leaves that text as it was in the scene.
		/// </summary>
		private int oldPassenger = 0;
		private float oldCash = 0;
		private float oldFuel = 0;

		public virtual  void  Initialize()
        {
			this.panelInfoStartPos = panelInfoObject.transform.position;
			hideButton.onClick.AddListener(Hide);
			showButton.onClick.AddListener(Show);
		}

		public void SetActive(bool on){
			if(panelInfoObject != null){
				panelInfoObject.SetActive(on);
			}

			// The show button is only toggled while the panel is hidden, so it stays off when the
			// panel is on screen.
			if(showButton != null && isHidden){
				showButton.gameObject.SetActive(on);
			}

			if(minimapObject != null) {
				minimapObject.SetActive(on);
			}
		}

		public void DisplayInfo(int passenger, float cash, float speed, float fuel){
			if(oldPassenger != passenger){
				passengerText.text = passenger.ToString();
				oldPassenger = passenger;
			}

			if(oldCash != cash){
				// The Indonesian culture with N0 groups thousands with dots and drops decimals,
				// padded to width 5; for example 1500000 becomes "1.500.000".
				cashText.text = String.Format(new CultureInfo("id-ID"), "{0,5:N0}", cash);
				oldCash = cash;
			}

			// Speed is rounded to a whole number before display; for example 42.6 shows as "43".
			speedText.text = Mathf.Round(speed).ToString();

			if(oldFuel != fuel){
				fuelText.text = fuel.ToString();
				oldFuel = fuel;
			}
		}

		public void SetCash(float cash){
			cashText.text = String.Format(new CultureInfo("id-ID"), "{0,5:N0}", cash);
		}

		public virtual void Hide(){}
		public virtual void Show(){}
	}

	[System.Serializable]
	public class UpperRight : MinimapPlacement 
	{
		Tween tweening;
        public override void Hide()
        {
			if(tweening != null){
				// Stopping any running tween first keeps a half-finished Show from fighting this
				// move over the panel's position.
				tweening.Kill();
			}

			// The target mirrors the start y around zero; a start y of 900 moves the panel to y
			// -900 over 0.65 seconds.
			tweening = panelInfoObject.transform.DOMove(new Vector3(this.panelInfoStartPos.x, this.panelInfoStartPos.y * -1, this.panelInfoStartPos.z), 0.65f).SetEase(Ease.InQuart);
			showButton.gameObject.SetActive(true);
			isHidden = true;
        }
        public override void Show()
        {
			if(tweening != null){
				tweening.Kill();
			}

			tweening = panelInfoObject.transform.DOMove(this.panelInfoStartPos, 1f).SetEase(Ease.OutQuart);
			showButton.gameObject.SetActive(false);
			isHidden = false;
		}
	}
}
