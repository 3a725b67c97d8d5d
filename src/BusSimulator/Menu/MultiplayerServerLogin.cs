/*
 * Lets the player pick a Photon cloud region for multiplayer. A fixed table of twelve display
 * names and region codes fills a recycling list each time the screen is shown. A dictionary keyed
 * by each code's string form maps a clicked entry back to its region. Choosing a region or the
 * best-server button shows a loading message, asks BOMultiplayerAuth to connect, and hides the
 * screen.
 */
using ExitGames.Client.Photon;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BusSimulator.Menu
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MultiplayerServerLogin : MenuController
    {
        [SerializeField]
        private RecyclingListController recyclingList;
        [SerializeField]
        private Button bestServerButton;

        private CanvasGroup canvasGroup;

        // Link region to RegionData
        List<ServerRegion> serverRegions = new List<ServerRegion>
        {
                new ServerRegion(){ Region = "Asia", Code = CloudRegionCode.asia },
                new ServerRegion(){ Region = "Australia", Code = CloudRegionCode.au },
                new ServerRegion(){ Region = "Canada, East", Code = CloudRegionCode.cae },
                new ServerRegion(){ Region = "Europe", Code = CloudRegionCode.eu },
                new ServerRegion(){ Region = "India", Code = CloudRegionCode.@in },
                new ServerRegion(){ Region = "Japan", Code = CloudRegionCode.jp },
                new ServerRegion(){ Region = "Russia", Code = CloudRegionCode.ru },
                new ServerRegion(){ Region = "Russia, East", Code = CloudRegionCode.rue },
                new ServerRegion(){ Region = "South America", Code = CloudRegionCode.sa },
                new ServerRegion(){ Region = "South Korea", Code = CloudRegionCode.kr },
                new ServerRegion(){ Region = "USA, East", Code = CloudRegionCode.us },
                new ServerRegion(){ Region = "USA, West", Code = CloudRegionCode.usw }
        };
        /// <summary>
        /// Filled from serverRegions by Init; its keys are the region code names, which ListServers
        /// also uses as the list entry ids.
        /// </summary>
        private Dictionary<string, ServerRegion> serverRegionDictionary = new Dictionary<string, ServerRegion>();

        private class ServerRegion
        {
            public string Region;
            public CloudRegionCode Code;
        }
        public override void Init()
        {
            this.canvasGroup = GetComponent<CanvasGroup>();
            InitRegionData();
            this.bestServerButton.onClick.AddListener(bestServerButton_OnClick);
        }
        public override void Hide()
        {
            isShow = false;
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            gameObject.SetActive(false);
        }
        public override void Show()
        {
            isShow = true;
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            gameObject.SetActive(true);
            ListServers();
        }
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so this must run only once and every code in
        /// the table must be unique.
        /// </summary>
        private void InitRegionData()
        {
            for (int i = 0; i < serverRegions.Count; i++)
            {
                this.serverRegionDictionary.Add(this.serverRegions[i].Code.ToString(), this.serverRegions[i]);
            }
        }
        /// <summary>
        /// Rebuilds the list models in table order on each Show; removing the handler before adding
        /// it keeps one subscription however often the screen is shown.
        /// </summary>
        private void ListServers()
        {
            List<RecyclingModel> recyclingModels = new List<RecyclingModel>();
            for (int i = 0; i < serverRegions.Count; i++)
            {
                RecyclingModel serverListing = new RecyclingModel();
                serverListing.Label = serverRegions[i].Region;
                serverListing.Id = serverRegions[i].Code.ToString();
                recyclingModels.Add(serverListing);
            }
            recyclingList.SetLabelData(recyclingModels);
            recyclingList.OnButtonClicked -= RecyclingList_OnButtonClicked;
            recyclingList.OnButtonClicked += RecyclingList_OnButtonClicked;
        }
        /// <summary>
        /// An id missing from the dictionary is ignored; otherwise the loading overlay appears
        /// before the connection request and the screen hides.
        /// </summary>
        private void RecyclingList_OnButtonClicked(RecyclingButton button)
        {
            ServerRegion selectedRegion = null;
            if (serverRegionDictionary.TryGetValue(button.Model.Id, out selectedRegion))
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading("Connecting to server", LoadingMode.Text, true));
                BOMultiplayerAuth.Instance.ConnectPhotonServerRegion(selectedRegion.Code);
                this.Hide();
            }
        }
        /// <summary>
        /// Leaves the choice of region to Photon's best-server connection.
        /// </summary>
        private void bestServerButton_OnClick()
        {
            EventManager.TriggerEvent(new UIEvent.ShowLoading("Connecting to server", LoadingMode.Text, true));
            BOMultiplayerAuth.Instance.ConnectPhotonBestServer();
            this.Hide();
        }
    } 
}
