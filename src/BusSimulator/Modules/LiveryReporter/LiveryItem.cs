/*
 * One row in the livery report list. It shows a livery image, nickname and id, keeps the owner's
 * Photon user id, and on its report button passes itself to the menu given through Init, which
 * must happen before the first click. The row owns the sprite it creates and destroys it when it
 * is replaced or when the row is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Core;

namespace BusSimulator.Modules.LiveryReporter
{
	public class LiveryItem : MonoBehaviour
	{
		[SerializeField] private Image liveryImage;
		[SerializeField] private Text nickNameText;
		[SerializeField] private Text playfabIdText;
		[SerializeField] private Button reportButton;

		private LiveryReporterMenu liveryReporterMenu;
		private Sprite liverySprite;

		private string nickName;
		private string playfabId;
		private string photonUserId;

		public LiveryItem() { }

		public Sprite LiverySprite => liverySprite;
		public string Nickname => nickName;
		public string PlayfabId => playfabId;
		public string PhotonUserId => photonUserId;

		public void Init(LiveryReporterMenu liveryReporterMenu)
		{
			this.liveryReporterMenu = liveryReporterMenu;
		}

		void Start()
		{
			reportButton.onClick.AddListener(ReportButton_OnClick);
		}

		public void SetLiveryImage(Texture2D texture)
		{
			if (liverySprite != null)
			{
				Destroy(liverySprite);
			}
			// The sprite covers the whole texture with its pivot at the bottom-left corner; the
			// texture itself stays with the caller.
			liverySprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
			liveryImage.sprite = liverySprite;
		}

		public void SetNickName(string text)
		{
			this.nickName = text;
			nickNameText.text = text;
		}

		public void SetPlayfabId(string text)
		{
			this.playfabId = text;
			playfabIdText.text = text;
		}

		/// <summary>
		/// Kept only for the menu, which records it once a report succeeds; the row does not
		/// display it.
		/// </summary>
		public void SetPhotonUserId(string text)
		{
			this.photonUserId = text;
		}

		private void ReportButton_OnClick()
		{
			liveryReporterMenu.ShowReasonRect(this);
		}

		private void OnDestroy()
		{
			Destroy(liverySprite);
		}

		/// <summary>
		/// Parses the server reply, hides loading, raises a successful LiveryReported event and
		/// shows the reply's msg in a notification popup whose OK does nothing more.
		/// </summary>
		private void reportOnFinish(string callback)
		{
			LiveryReporterAPI.ReportResult result = JsonUtility.FromJson<LiveryReporterAPI.ReportResult>(callback);

			EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
			EventManager.TriggerEvent(new GameplayEvent.LiveryReported(true));

			UIEvent.ShowPopup ev = new UIEvent.ShowPopup();
			ev.parameter = new PopupParam();
			ev.parameter.mode = PopupMode.Notification;
			ev.parameter.title = GameController.Instance.GetLanguage("multiplayer_popup_title_report");
			ev.parameter.message = result.msg;
			ev.parameter.actions = new List<PopupAction>
			{
				new PopupAction("popup_ok", () =>
				{
				}),
			};
			EventManager.TriggerEvent(ev);
		}

		/// <summary>
		/// Same popup flow for failure, with a localized failure message and a failed
		/// LiveryReported event.
		/// </summary>
		private void reportOnError()
		{
			EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
			EventManager.TriggerEvent(new GameplayEvent.LiveryReported(false));

			UIEvent.ShowPopup ev = new UIEvent.ShowPopup();
			ev.parameter = new PopupParam();
			ev.parameter.mode = PopupMode.Notification;
			ev.parameter.title = GameController.Instance.GetLanguage("multiplayer_popup_title_report");
			ev.parameter.message = GameController.Instance.GetLanguage("multiplayer_popup_reportfail");
			ev.parameter.actions = new List<PopupAction>
			{
				new PopupAction("popup_ok", null),
			};
			EventManager.TriggerEvent(ev);
		}
	}
}
