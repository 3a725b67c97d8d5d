/*
 * Drives the livery report screen. LoadLiveries gathers customized liveries from other players'
 * network cars, and SetLiveryData rebuilds the rows. A row's report button calls ShowReasonRect,
 * which remembers that row, previews it and reloads the reasons with nothing selected. Sending
 * resizes the livery to 500x500, encodes it as PNG and posts it through a lazily added
 * LiveryReporterAPI, or fakes a success when the config disallows sending. Both outcomes raise the
 * LiveryReported gameplay event, which closes the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Core;
using System.Linq;

namespace BusSimulator.Modules.LiveryReporter
{
	public class LiveryReporterMenu : MonoBehaviour
	{
		[Header("Prefab")]
		[SerializeField] private GameObject LiveryItemPrefab;

		[Header("Content")]
		[SerializeField] private ScrollRect scrollView;

		[Header("UI")]
		[SerializeField] private Button closeButton;

		[Header("Reasons")]
		[SerializeField] private RectTransform reasonRect;
		[SerializeField] private Button closeReasonButton;
		[SerializeField] private Image reasonImagePreview;
		[SerializeField] private RecyclingListController reasonList;
		[SerializeField] private Button sendReportButton;

		[Header("Loading")]
		[SerializeField] private RectTransform loader;

		private LiveryReporterAPI _liveryReporterAPI;

		private List<LiveryItem> liveryItemList = new List<LiveryItem>();
		private LiveryItem currentSelectedLiveryItem;
		
		private List<RecyclingModel> reportRecyclingModels = new List<RecyclingModel>();

		/// <summary>
		/// All current reasons, keyed by id as a string. The two selection collections below are
		/// kept in step: the list holds click order for the report text, and the dictionary serves
		/// lookups by id.
		/// </summary>
		private Dictionary<string, ReportReason> reportReasonLookup = new Dictionary<string, ReportReason>();
		private Dictionary<string, ReportReason> selectedReportReasonLookup = new Dictionary<string, ReportReason>();

		private List<ReportReason> selectedReportReason = new List<ReportReason>();
		private List<LiveryData> liveryDataList = new List<LiveryData>();

		/// <summary>
		/// Inspector switch that fills the list with 100 sample reasons once, then turns itself
		/// off.
		/// </summary>
		public bool testAddReasons = false;

		public LiveryReporterMenu() { }

		private LiveryReporterAPI LiveryReporterAPI
		{
			get
			{
				// Added on first use to this same GameObject, so its coroutines run here.
				if (_liveryReporterAPI == null)
				{
					_liveryReporterAPI = gameObject.AddComponent<LiveryReporterAPI>();
				}
				return _liveryReporterAPI;
			}
		}

		// Start is called before the first frame update
		void Start()
		{
			closeButton.onClick.AddListener(CloseButton_OnClick);
			closeReasonButton.onClick.AddListener(CloseReasonButton_OnClick);
			sendReportButton.onClick.AddListener(SendReportButton_OnClick);

			EventManager.AddListener<GameplayEvent.LiveryReported>(OnLiveryReported);

			reasonList.OnButtonClicked += ReasonList_OnButtonClicked;
			reasonList.OnDataSet += ReasonList_OnDataSet;
		}

		void OnDestroy()
		{
			EventManager.RemoveListener<GameplayEvent.LiveryReported>(OnLiveryReported);
		}

		// OnEnable is called when the object becomes enabled and active
		void OnEnable()
		{
			// Every reopen starts on the livery list with the reason panel hidden.
			reasonRect.gameObject.SetActive(false);
		}

		// Update is called once per frame
		void Update()
		{
			if (testAddReasons)
			{
				testAddReasons = false;
				ReportReason[] data = new ReportReason[100];
				for (int i = 0; i < data.Length; i++)
				{
					data[i] = new ReportReason() { id = i, text = "reason-" + i };
				}
				SetReasonData(data);
			}
        }

		/// <summary>
		/// Replaces the reason list and clears any selection. Ids must be unique, because
		/// Dictionary.Add throws on a repeat. Ids 3 and 7 become keys "3" and "7", matching the
		/// model Ids given to the list.
		/// </summary>
		public void SetReasonData(ReportReason[] reportReasonArr)
		{
			reportRecyclingModels.Clear();
			reportReasonLookup.Clear();

			selectedReportReasonLookup.Clear();
			selectedReportReason.Clear();

			for (int i = 0; i < reportReasonArr.Length; i++)
			{
				var reportReason = reportReasonArr[i];
				var reportRecyclingModel = new RecyclingModel()
				{
					Id = reportReason.id.ToString(),
					Label = reportReason.text,
				};
				reportRecyclingModels.Add(reportRecyclingModel);

				reportReasonLookup.Add(reportReason.id.ToString(), reportReason);
			}

			reasonList.SetLabelData(reportRecyclingModels);
		}

		/// <summary>
		/// Destroys the rows tracked from the last call, then builds one row per entry; the image
		/// is set only when a texture is present.
		/// </summary>
		public void SetLiveryData(LiveryData[] liveryDataArr)
		{
			for (int i = 0; i < liveryItemList.Count; i++)
			{
				Destroy(liveryItemList[i].gameObject);
			}
			liveryItemList.Clear();

			for (int i = 0; i < liveryDataArr.Length; i++)
			{
				LiveryData liveryData = liveryDataArr[i];
				GameObject liveryItemInstance = Instantiate(LiveryItemPrefab, scrollView.content);
				liveryItemInstance.SetActive(true);
				LiveryItem liveryItem = liveryItemInstance.GetComponent<LiveryItem>();
				if (liveryItem != null)
				{
					liveryItem.Init(this);
					if (liveryData != null)
					{
						if (liveryData.liveryTexture != null)
						{
							liveryItem.SetLiveryImage(liveryData.liveryTexture);
						}
						liveryItem.SetNickName(liveryData.userName);
						liveryItem.SetPlayfabId(liveryData.playfabId);
						liveryItem.SetPhotonUserId(liveryData.photonUserId);
						liveryItemList.Add(liveryItem);
					}
				}
			}
		}

		public void LoadLiveries()
		{
			List<NetworkCar> networkCarList = BOGameObjectHandler.Instance.NetworkCarList;
			liveryDataList.Clear();
			int count = 0;
			for (int i = 0; i < networkCarList.Count; i++)
			{
				NetworkCar networkCar = networkCarList[i];
				// True for every car not owned by the local player; only those with a non-default
				// livery are listed.
				bool isPhotonUser = networkCar.player.np.UserId != PhotonNetwork.player.UserId;
				bool isLiveryDefault = networkCar.isLiveryDefault;

				if (isPhotonUser && !isLiveryDefault)
				{
					LiveryData liveryData = new LiveryData();
					liveryData.liveryTexture = networkCar.LiveryImage.finalTex;
					// Both the PlayFab id field and the Photon user id are filled from the same
					// Photon UserId.
					liveryData.playfabId = networkCar.player.np.UserId;
					liveryData.userName = networkCar.player.np.NickName;
					liveryData.photonUserId = networkCar.player.np.UserId;
					liveryDataList.Add(liveryData);
					count++;
				}
			}

			LiveryData[] liveryDataArr = liveryDataList.ToArray();
			SetLiveryData(liveryDataArr);
		}

		private void CloseButton_OnClick()
		{
			gameObject.SetActive(false);
		}

		private void CloseReasonButton_OnClick()
		{
			reasonRect.gameObject.SetActive(false);
		}

		/// <summary>
		/// Needs a row chosen through ShowReasonRect. ResizePro writes a new 500x500 texture into
		/// resizedTexture through out, and that texture is the one encoded as PNG.
		/// </summary>
		private void SendReportButton_OnClick()
		{
			Texture2D resizedTexture = new Texture2D(500,500);
			VacuumShaders.TextureExtensions.TextureResizePro.ResizePro(currentSelectedLiveryItem.LiverySprite.texture, 500, 500, out resizedTexture, false);

			Texture2D finalTexture = new Texture2D(500, 500);
			finalTexture.SetPixels(resizedTexture.GetPixels());

			LiveryReporterAPI.SendReportRequest request = new LiveryReporterAPI.SendReportRequest();
			request.display_name = currentSelectedLiveryItem.Nickname;
			// A nickname of Driver1 gives the file name report_Driver1.png.
			request.file_name = "report_" + currentSelectedLiveryItem.Nickname + ".png";
			request.playfab_id = currentSelectedLiveryItem.PlayfabId;
			request.file = resizedTexture.EncodeToPNG();
			request.reason = GetSelectedReasonsText();
			request.reporter = GameController.Instance.userAccountInfo.PlayFabId;

			Debug.Log(request.reason);

			// The loader is shown here and hidden by whichever callback runs.
			loader.gameObject.SetActive(true);
			if (GameController.Instance.database.gameConfig.multiplayer.isAllowSendReport)
			{
				LiveryReporterAPI.SendReport(request, reportOnFinish, reportOnError);
			}
			else
			{
				// When sending is not allowed, a success result is built locally and passed
				// through the same JSON path at once, so the rest of the flow runs as it would
				// after a real reply.
				Debug.Log("Send dummy report");
				LiveryReporterAPI.ReportResult resultReport = new LiveryReporterAPI.ReportResult();
				resultReport.msg = "Livery Reported";
				resultReport.status = "success";
				string reportJson = JsonUtility.ToJson(resultReport);
				Debug.Log("Json result:" + reportJson);
				reportOnFinish(reportJson);
			}
		}
		
		/// <summary>
		/// Raised on success and on failure alike, so the menu closes either way.
		/// </summary>
		private void OnLiveryReported(GameplayEvent.LiveryReported eve)
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Flips the selection according to the toggle's current state. Ids missing from the lookup
		/// are ignored, and a reason already selected is not added twice.
		/// </summary>
		private void ReasonList_OnButtonClicked(RecyclingButton button)
		{
			ReasonButtonItem reasonButtonItem = button.gameObject.GetComponent<ReasonButtonItem>();

			ReportReason reportReason;
			if (reportReasonLookup.TryGetValue(button.Model.Id, out reportReason))
			{
				if (reasonButtonItem.toggle.isOn == false)
				{
					if (!selectedReportReasonLookup.ContainsValue(reportReason))
					{
						selectedReportReason.Add(reportReason);
						selectedReportReasonLookup.Add(reportReason.id.ToString(), reportReason);

						reasonButtonItem.toggle.isOn = true;
					}
				}
				else
				{
					selectedReportReason.Remove(reportReason);
					selectedReportReasonLookup.Remove(reportReason.id.ToString());

					reasonButtonItem.toggle.isOn = false;
				}
			}
		}

		/// <summary>
		/// Joins the selected reason texts in click order with commas and no spaces, so choosing
		/// "Spam" then "Offensive" gives "Spam,Offensive".
		/// </summary>
		private string GetSelectedReasonsText()
		{
			string result = string.Empty;
			for (int i = 0; i < selectedReportReason.Count; i++)
			{
				result += selectedReportReason[i].text;
				if (i < selectedReportReason.Count - 1)
				{
					result += ",";
				}
			}

			return result;
		}

		/// <summary>
		/// Sets the toggle from the selection dictionary alone, overwriting whatever state the
		/// button had; ids not in the lookup come out off.
		/// </summary>
		private void ReasonList_OnDataSet(RecyclingButton button)
		{
			ReasonButtonItem reasonButtonItem = button.gameObject.GetComponent<ReasonButtonItem>();

			ReportReason reportReason;
			bool isOn = false;
			if (reportReasonLookup.TryGetValue(button.Model.Id, out reportReason))
			{
				if (selectedReportReasonLookup.ContainsKey(button.Model.Id.ToString()))
				{
					isOn = true;
				}
			}

			reasonButtonItem.toggle.isOn = isOn;
		}

		/// <summary>
		/// Every call resets the reason selection through SetReasonData.
		/// </summary>
		public void ShowReasonRect(LiveryItem liveryItem)
		{
			currentSelectedLiveryItem = liveryItem;
			reasonRect.gameObject.SetActive(true);
			reasonImagePreview.sprite = liveryItem.LiverySprite;
			SetReasonData(GameController.Instance.database.reportReasons);
		}

		/// <summary>
		/// The gameplay event raised here deactivates this menu before the popup event goes out.
		/// currentSelectedLiveryItem is still read afterwards to record the reported Photon user id
		/// and raise the UI event.
		/// </summary>
		void reportOnFinish(string callback)
		{
			Debug.Log(callback);
			LiveryReporterAPI.ReportResult result = JsonUtility.FromJson<LiveryReporterAPI.ReportResult>(callback);

			loader.gameObject.SetActive(false);
			EventManager.TriggerEvent(new GameplayEvent.LiveryReported(true));

			UIEvent.ShowPopup ev = new UIEvent.ShowPopup();
			ev.parameter = new PopupParam();
			ev.parameter.mode = PopupMode.Notification;
			ev.parameter.title = GameController.Instance.GetLanguage("multiplayer_popup_title_report");
			ev.parameter.message = result.msg;
			ev.parameter.actions = new List<PopupAction>
			{
				new PopupAction("popup_ok", null)
				{
					IsStayOnCurrentGameState = true
				},
			};
			EventManager.TriggerEvent(ev);

			BOGameObjectHandler.Instance.reportedLiveryPhotonUserIds.Add(currentSelectedLiveryItem.PhotonUserId);
			EventManager.TriggerEvent(new UIEvent.LiveryReported(currentSelectedLiveryItem.PhotonUserId));
		}

		/// <summary>
		/// Failure hides the loader, closes the menu through the failure event and shows a
		/// localized failure popup; nothing is recorded as reported.
		/// </summary>
		void reportOnError()
		{
			loader.gameObject.SetActive(false);
			EventManager.TriggerEvent(new GameplayEvent.LiveryReported(false));

			UIEvent.ShowPopup ev = new UIEvent.ShowPopup();
			ev.parameter = new PopupParam();
			ev.parameter.mode = PopupMode.Notification;
			ev.parameter.title = GameController.Instance.GetLanguage("multiplayer_popup_title_report");
			ev.parameter.message = GameController.Instance.GetLanguage("multiplayer_popup_reportfail");
			ev.parameter.actions = new List<PopupAction>
			{
				new PopupAction("popup_ok", null)
				{
					IsStayOnCurrentGameState = true,
				},
			};
			EventManager.TriggerEvent(ev);
		}

		/// <summary>
		/// Per-row input for SetLiveryData, built by LoadLiveries from a network car.
		/// </summary>
		public class LiveryData
		{
			public bool isDefaultLivery;
			public Texture2D liveryTexture;
			public string playfabId;
			public string userName;
			public string photonUserId;
		}
	}
}
