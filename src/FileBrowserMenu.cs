/*
 * A MenuController whose Hide, Show, Start and Update all do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Menu;
using TMPro;

public class FileBrowserMenu : MenuController {

    public override void Hide() {
    }

    public override void Show() {
    }

	void Start () {
	}
	
	void Update () {
	}
}
