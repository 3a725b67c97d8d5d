/*
 * Gives this networked player a UI object made from PlayerUiPrefab and turns off its rearview
 * cameras when another client owns it. On each level load it moves the player back above the
 * origin if no ground lies below, and remakes the UI if it was destroyed.
 */
using BusSimulator.Multiplayer;
using Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Com.MyCompany.MyGame;

public class BUSSIDOLPlayer : PunBehaviour {

    public GameObject PlayerUiPrefab;
    public Transform[] rearviewCameras;

    GameObject _uiGo;

	// Use this for initialization
	void Start () {
        _uiGo = Instantiate(this.PlayerUiPrefab);
        _uiGo.GetComponent<PlayerUI>().SetTarget(this.transform);

        // Only the owning client keeps these cameras on; every remote copy switches them off.
        if (!photonView.isMine) {
            for (int i = 0; i < rearviewCameras.Length; i++) {
                rearviewCameras[i].gameObject.SetActive(false);
            }
        }
	}
	
	// Update is called once per frame
	void Update () {

	}

	void OnLevelWasLoaded(int level){
        CalledOnLevelWasLoaded(level);
	}

    void CalledOnLevelWasLoaded(int level) {
        if (this != null && this.transform != null) {
            // A 5-unit downward ray finds no collider under the player, so the player is placed 5
            // units above the world origin.
            if (!Physics.Raycast(this.transform.position, -Vector3.up, 5f)) {
                this.transform.position = new Vector3(0, 5f, 0);
            }

            // The UI object may be gone after a level load, so a new one is made and aimed at this
            // transform, as in Start.
            if (_uiGo == null) {
                _uiGo = Instantiate(this.PlayerUiPrefab);
                _uiGo.GetComponent<PlayerUI>().SetTarget(this.transform);
            }
        }
    }
}
