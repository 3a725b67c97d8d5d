/*
 * Tracks the passengers of one bus trip along the shortest route between the source and
 * destination cities. Awake builds that route and one container per stop, then restores saved
 * riders, spawner counts, per-city drop results and visited terminals. Boarding, pickup and drop
 * events come through EventManager. Pickup and drop areas fade the screen out, move the bus onto
 * the trigger, fade back in and then run the handlers chained on FadeInComplete. A drop totals the
 * fares of riders bound for the current scene and shows an income popup; paying, optionally after
 * a rewarded ad that sets the bonus, adds cash and records "riders|fare" for the city.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using BusSimulator.CustomEVP;
using BusSimulator.Modules;
using BusSimulator.Vehicle;
using BusSimulator.UI;

using CodeStage.AntiCheat.ObscuredTypes;

using EVP;

using UnityEngine;

public class PassengerController : MonoBehaviour
{
	public GameObject targetBus;

	public GameObject frontBusDoor;
	public GameObject frontBusStairs;

	public GameObject rearBusDoor;
	public GameObject rearBusStairs;

	/// <summary>
	/// Riders currently carried. Saved or added riders start inactive under their destination's
	/// container.
	/// </summary>
	public List<PassengerAI> passengerOnBus = new List<PassengerAI>();

	/// <summary>
	/// Riders marked at a drop area. ReceivePayment takes them out of passengerOnBus only after a
	/// payment result of zero or more.
	/// </summary>
	public List<PassengerAI> passengerToRemove = new List<PassengerAI>();
	/// <summary>
	/// Consumed by DropPassengerOnQueueCoroutine, one rider per pass.
	/// </summary>
	public Queue<PassengerAI> dropOffQueue = new Queue<PassengerAI>();

	public List<string> routes = new List<string>();

	/// <summary>
	/// Keyed by every route city except the last one. IsDestinationArea only checks whether a key
	/// is present.
	/// </summary>
	public Dictionary<string, GameObject> containers = new Dictionary<string, GameObject>();

	public Dictionary<string, List<PassengerSpawnerInfo>> passengerSpawnerState = new Dictionary<string, List<PassengerSpawnerInfo>>();
	public List<string> visitedCityTerminals = new List<string>();

	/// <summary>
	/// Each value has the form "riders|fare". ReceivePayment writes it and GatherStatisticsInfo
	/// splits it.
	/// </summary>
	public Dictionary<string, string> passengerDroppedInfo = new Dictionary<string, string>();

	private GameController _gc;
	private MachineController _machine;
	private VehicleController _vehicleCon;

	public RoadTripInfo tripInfo;

	/// <summary>
	/// Handlers that run once the fade-in ends. PressDoorKey and DropOffSequence each unsubscribe
	/// themselves, so they run once per subscription.
	/// </summary>
	private Action FadeInComplete;

	public float minDistBus = 6.0f;

	private bool careerCompleted;

	/// <summary>
	/// Sum over all route segments, worked out once in SetPassengerPerRoute.
	/// </summary>
	private int _passengerPerRoute;

	/// <summary>
	/// Snapshot of trip counts that end at the current scene. It is kept so a retried payment sends
	/// the same records.
	/// </summary>
	private Dictionary<TripDetail, int> tripRecords;
	private int totalFare = 0;
	private int totalPassengerToDrop = 0;

	private bool bonusTaken;

	/// <summary>
	/// Percentage used for the random spread in SetPassengerPerRoute.
	/// </summary>
	private int passengerToleranceRate = 20;
	/// <summary>
	/// Used in DropPassengerOnQueueCoroutine to cap how many riders are dequeued at one stop.
	/// </summary>
	private int maximumPassengerDroppedAnim = 10;

	public int PassengerPerRoute {
		get { return _passengerPerRoute; }
	}

	/// <summary>
	/// Order matters here. Routes must exist before CreatePassengerContainer, and containers must
	/// exist before LoadSavedPassengers parents riders under them.
	/// </summary>
	void Awake()
	{
		_gc = GameController.Instance;

		this.routes = _gc.database.worldMap.shortest_path(
			_gc.sceneController.SourceCity.Name,
			_gc.sceneController.DestinationCity.Name);

		tripInfo = new RoadTripInfo(this.routes.ToArray());

		CreatePassengerContainer();
		AddListeners();

		SetPassengerPerRoute();
		LoadSavedPassengers();
		LoadPassengerSpawnersState();
		LoadDroppedPassengers();
		LoadVisitedCityTerminals();
	}

	private void LoadSavedPassengers()
	{
		// Each saved state names a prefab under Resources/Passenger. The rider's destination must
		// be a key of containers, or the indexer throws.
		List<JsonDatabase.PassengerState> states = _gc.gameMode.LastPassengerData.passengerStates;

		for (int i = 0; i < states.Count; i++)
		{
			GameObject passengerObj = Instantiate(Resources.Load("Passenger/" + states[i].passengerName)) as GameObject;
			PassengerAI passengerScript = passengerObj.GetComponent<PassengerAI>();
			passengerScript.SourceCity = states[i].sourceCity;
			passengerScript.DestinationCity = states[i].destinationCity;
			passengerScript.passController = this;

			passengerObj.name = states[i].passengerName;
			passengerObj.SetActive(false);

			passengerObj.transform.SetParent(this.containers[passengerScript.DestinationCity].transform);
			this.passengerOnBus.Add(passengerScript);

			this.tripInfo.RecordPassengerData(passengerScript);
		}
	}

	private void LoadPassengerSpawnersState()
	{
		List<JsonDatabase.PassengerSpawnerState> state = _gc.gameMode.LastPassengerData.passengerSpawnerStates;

		for (int i = 0; i < state.Count; i++)
		{
			// Dictionary.Add throws if the saved data lists the same city twice.
			passengerSpawnerState.Add(state[i].city, state[i].spawnerInfo);
		}
	}

	private void LoadDroppedPassengers()
	{
		foreach (KeyValuePair<string, string> data in _gc.gameMode.LastPassengerData.passengerDroppedPerCity)
		{
			passengerDroppedInfo.Add(data.Key, data.Value);
		}
	}

	private void LoadVisitedCityTerminals()
	{
		List<string> visitedCities = _gc.gameMode.LastPassengerData.visitedCityTerminals;

		for (int i = 0; i < visitedCities.Count; i++)
		{
			visitedCityTerminals.Add(visitedCities[i]);
		}
	}

	private void SetPassengerPerRoute()
	{
		// Works over consecutive city pairs. A route with one city gives zero.
		for(int i = 0; i < this.routes.Count - 1; i++)
		{
			int psgPerRoute = _gc.database.GetPassengerRoute(this.routes[i], this.routes[i+1]);
			// Example: 50 riders with a 20% rate calls Random.Range(-10, 10). The integer overload
			// excludes the max, so the result is 40 to 59. With 4 riders, 4*20/100 is 0, so there
			// is no spread.
			_passengerPerRoute += psgPerRoute + UnityEngine.Random.Range(-(psgPerRoute * passengerToleranceRate / 100), (psgPerRoute * passengerToleranceRate / 100));
		}
	}

	private void CreatePassengerContainer()
	{
		// The last city gets no container. A duplicate city name would throw in Add.
		for (int i = 0; i < this.routes.Count - 1; i++)
		{
			GameObject container;

			container = new GameObject(this.routes [i]);
			container.transform.SetParent(this.gameObject.transform);

			this.containers.Add(this.routes [i], container);
		}
	}

	private void AddListeners()
	{
		// These listeners are removed in OnDestroy.
		EventManager.AddListener<GameplayEvent.PassengerOnBoard>(PassengerAboard);
		EventManager.AddListener<GameplayEvent.PickupArea>(OnPickupArea);
		EventManager.AddListener<GameplayEvent.DropArea>(OnDropArea);
	}

	/// <summary>
	/// Must run before any door, movement or fade call, because _machine and _vehicleCon stay null
	/// until then.
	/// </summary>
	public void Init(GameObject targetBus)
	{
		this.targetBus = targetBus;
		var busStuff = targetBus.GetComponent<BUSSIDVehicleVisualEffects>();

		frontBusDoor = busStuff.frontDoorPoint;
		frontBusStairs = busStuff.frontStairPoint;

		rearBusDoor = busStuff.rearDoorPoint;
		rearBusStairs = busStuff.rearStairsPoint;

		this._machine = targetBus.GetComponent<MachineController>();
		this._vehicleCon = targetBus.GetComponent<VehicleController>();
	}

	/// <summary>
	/// Moves the rider from its spawner to the bus and refreshes the saved count for the current
	/// scene. When a Station spawner runs empty, the stop ends and control returns to the player.
	/// </summary>
	private void PassengerAboard(GameplayEvent.PassengerOnBoard e)
	{
		passengerOnBus.Add(e.passenger);
		e.owner.RemovePassengerFromList(e.passenger);
		UpdateSpawnerState(_gc.sceneController.CurrentScene.Name, e.owner);

		tripInfo.RecordPassengerData(e.passenger);

		if(e.passenger.passSpawner.spawnLocation == PassengerSpawner.Type.Station && e.owner.passengerList.Count <= 0) {
			this.ReturnToNormalState();
		}
	}

	/// <summary>
	/// Matches by the spawner GameObject's name and updates only the first match. If the track has
	/// no entry, nothing changes.
	/// </summary>
	private void UpdateSpawnerState(string track, PassengerSpawner spawner)
	{
		List<PassengerSpawnerInfo> infos;

		if(passengerSpawnerState.TryGetValue(track, out infos)) {
			for(int i = 0; i < infos.Count; i++) {
				if(infos[i].name == spawner.name) {
					infos[i].passengerAmount = spawner.passengerList.Count;
					break;
				}
			}
		}
	}

	public bool IsBusDoorOpen()
	{
		return _machine.doorStates == VehicleState.DOOR_OPEN;
	}

	public bool IsBusMoving()
	{
		// Below 0.5 units per second the bus counts as stopped.
		return _vehicleCon.cachedRigidbody.velocity.magnitude >= 0.5f;
	}

	private void OnDropArea(GameplayEvent.DropArea e)
	{
		// Reset so that the first drop coroutine to find the queue spent runs OnCareerCompleted
		// once for this stop.
		careerCompleted = false;

		Dictionary<TripDetail, int> info = new Dictionary<TripDetail, int>();

		foreach (KeyValuePair<TripDetail, int> log in this.tripInfo.passengerLookup) {
			if (log.Key.destinationCity == _gc.sceneController.CurrentScene.Name) {
				info.Add(log.Key, log.Value);
			}
		}
		this.tripRecords = new Dictionary<TripDetail, int>(info);
		this.CalculateFares(this.tripRecords);

		for (int i = this.passengerOnBus.Count - 1; i >= 0; i--)
		{
			if (this.passengerOnBus[i].DestinationCity == _gc.sceneController.CurrentScene.Name) {

				// Riders are only reparented and marked here. They stay in passengerOnBus until a
				// payment succeeds.
				this.passengerOnBus[i].transform.SetParent(e.triggerObject.transform.parent);
				this.passengerToRemove.Add(this.passengerOnBus[i]);
			}
		}

		// DropOffSequence runs after the fade-in, when the bus is parked on the trigger.
		this.FadeInComplete += this.DropOffSequence;
		StartCoroutine(this.StartFadeOut(e.triggerObject));
	}

	/// <summary>
	/// Entries with zero or fewer riders are skipped. Each remaining entry adds its accumulated
	/// route fare times its rider count; for example, 3 riders at 120 add 360. A fare of zero or
	/// less adds no money, but the riders still count toward the total dropped.
	/// </summary>
	private void CalculateFares(Dictionary<TripDetail, int> info)
	{
		int totalFare = 0;
		int totalPassenger = 0;

		foreach (KeyValuePair<TripDetail, int> log in info) {

			if(log.Value <= 0)
				continue;

			int sectionFare = _gc.database.GetAccumulatedFare(log.Key.routePassed, log.Key.routePassed.Length - 1);

			if (sectionFare > 0) {
				totalFare += sectionFare * log.Value;
			}
			totalPassenger += log.Value;
		}

		this.totalFare = totalFare;
		this.totalPassengerToDrop = totalPassenger;
	}

	private void OnPickupArea(GameplayEvent.PickupArea e)
	{
		// Presses the door key after the fade only when the door is closed, so the bus arrives at
		// the stop with its door opening.
		if (_machine.doorStates == VehicleState.DOOR_CLOSE) {
			FadeInComplete += this.PressDoorKey;
		}

		StartCoroutine(this.StartFadeOut(e.triggerObject));
	}

	private IEnumerator StartFadeOut(GameObject triggerObj)
	{
		// Waits until no earlier fade object exists, so two fades never overlap.
		// FadeInCompleteSequence destroys that object.
		while (CameraFade.Instance.CameraFadeObj) {
			yield return null;
		}

		CameraFade.Instance.CameraFadeAdd();
		// Fades to opaque over 3 seconds. Input is cut when the fade begins, and the bus is moved
		// when it completes.
		CameraFade.Instance.CameraFadeTo(
			1f, 3f,
			FadeOutBeginSequence,
			() => FadeOutCompleteSequence(triggerObj));
	}

	private void FadeOutBeginSequence()
	{
		// Stops player driving and holds the bus with the handbrake while the screen is dark.
		var carInput = targetBus.GetComponent<BUSSIDVehicleStandardInput>();
		carInput.enabled = false;

		_vehicleCon.throttleInput = 0.0f;
		_vehicleCon.handbrakeInput = 1.0f;

		_gc.uiController.CarInput.SetState(HUDState.INVISIBLE);
	}

	private void FadeOutCompleteSequence(GameObject triggerObj)
	{
		BUSSIDVehicleCameraController camcon = Camera.main.GetComponent<BUSSIDVehicleCameraController>();

		if (camcon != null) {
			camcon.SetCameraMode(BUSSIDVehicleCameraController.Mode.MouseOrbit);
		}

		// Deactivated so the trigger cannot fire again during this stop.
		triggerObj.SetActive(false);

		// Velocities are cleared before the teleport so the bus does not keep drifting at the new
		// pose.
		targetBus.GetComponent<Rigidbody>().velocity = Vector3.zero;
		targetBus.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

		targetBus.transform.position = triggerObj.transform.position;
		targetBus.transform.rotation = triggerObj.transform.rotation;

		_vehicleCon.steerInput = 0;
		// The handbrake hold from FadeOutBeginSequence is released once the bus is in place.
		_vehicleCon.handbrakeInput = 0;

		StartFadeIn();
	}

	private void StartFadeIn()
	{
		CameraFade.Instance.CameraFadeTo(0, 3f, null, this.FadeInCompleteSequence);
	}

	private void FadeInCompleteSequence()
	{
		if(FadeInComplete != null)
			FadeInComplete();

		// Destroying the fade object lets any waiting StartFadeOut continue.
		CameraFade.Instance.CameraFadeDestroy();
	}

	private void PressDoorKey()
	{
		// Removing a handler that is not attached does nothing. That lets DropOffSequence and
		// ReturnToNormalState call this directly.
		FadeInComplete -= this.PressDoorKey;
		_machine.doorStates.doorKeyPressed = true;
	}

	private void DropOffSequence()
	{
		Debug.LogError("DropOffSequence is called");

		FadeInComplete -= this.DropOffSequence;

		// Opens the door if it is closed, then starts two drop coroutines that run in parallel.
		if (_machine.doorStates == VehicleState.DOOR_CLOSE) {
			PressDoorKey();
		}

		for (int i = 0; i < 2; i++) {
			DropPassengerOnQueue();
		}
	}

	private void ReturnToNormalState()
	{
		// Closes the door if it is open, then restores the HUD, the follow camera and player
		// input.
		if(_machine.doorStates == VehicleState.DOOR_OPEN) {
			PressDoorKey();
		}

		_gc.uiController.CarInput.SetState(HUDState.NORMAL);

		BUSSIDVehicleCameraController camcon = Camera.main.GetComponent<BUSSIDVehicleCameraController>();

		if (camcon != null) {
			camcon.SetCameraMode(BUSSIDVehicleCameraController.Mode.SmoothFollow);
		}

		var carInput = targetBus.GetComponent<BUSSIDVehicleStandardInput>();
		carInput.enabled = true;
	}

	public void DropPassengerOnQueue()
	{
		StartCoroutine(this.DropPassengerOnQueueCoroutine());
	}

	private IEnumerator DropPassengerOnQueueCoroutine()
	{
		// Each pass waits a random 1 to 2 seconds.
		yield return new WaitForSeconds(UnityEngine.Random.Range(1f,2f));

		// Dequeues while more riders remain than totalPassengerToDrop minus
		// maximumPassengerDroppedAnim. Example: with 15 riders and a cap of 10 the threshold is 5,
		// so riders leave at queue sizes 15 down to 6. At 5 the rest are cleared and the stop is
		// finished.
		if (dropOffQueue.Count > this.totalPassengerToDrop - this.maximumPassengerDroppedAnim && dropOffQueue.Count > 0) {
			PassengerAI queuer = dropOffQueue.Dequeue();
			queuer.PrepareToLeaveBus(dropOffQueue.Count);
		} else {
			if (dropOffQueue.Count > 0) {
				dropOffQueue.Clear();
			}

			// Two coroutines can reach this point, so the flag keeps OnCareerCompleted to one
			// call.
			if (!this.careerCompleted) {
				this.OnCareerCompleted();
			}
		}
	}

	private void OnCareerCompleted()
	{
		careerCompleted = true;

		// Only cities with a container, meaning every route city but the last, show the income
		// popup.
		if (this.IsDestinationArea(_gc.sceneController.CurrentScene.Name)) {

			// The first action pays without a bonus and restores control; the second starts the
			// rewarded ad flow. The cast assumes the game mode is CareerMode.
			EventManager.TriggerEvent(new UIEvent.ShowIncomePopupUI(
				_gc.sceneController.CurrentScene.StationName, this.totalPassengerToDrop, this.totalFare,
				() => {
					this.bonusTaken = false;
					string careerToken = ((CareerMode) _gc.gameMode).LastPassengerData.careerToken;
					this.ReceivePayment(tripRecords, bonusTaken, careerToken);
					this.ReturnToNormalState();
				},
				this.WatchRewardedAd));
		}
	}

	private string GetPreviousCity(string currentCity)
	{
		for (int i = 0; i < routes.Count; i++)
		{
			if (routes[i] == currentCity) {
				return routes[i + 1];
			}
		}
		return string.Empty;
	}

	private void GatherStatisticsInfo()
	{
		List<CareerStatistics> stats = new List<CareerStatistics>();

		string station = string.Empty;
		string city = string.Empty;

		// Builds one statistic per route city except the last. A city with no recorded drop
		// reports zeros.
		for (int i = 0; i < routes.Count - 1; i++) {

			station = Database.GetCity(routes[i]).station;
			city = Database.GetCity(routes[i]).name;

			string value = string.Empty;
			int passengerReachDest = 0;
			int totalPassenger = 0;

			if (passengerDroppedInfo.TryGetValue(routes[i], out value)) {
				// Splits the "riders|fare" value that ReceivePayment stored.
				string[] arrValue = value.Split('|');
				passengerReachDest = int.Parse(arrValue[0]);

				totalPassenger = int.Parse(arrValue[1]);
			}

			stats.Add(new CareerStatistics(station, city, passengerReachDest, totalPassenger));
		}

		EventManager.TriggerEvent(new UIEvent.ShowCareerCompletePopupUI(stats));
	}

	private bool IsDestinationArea(string cityID)
	{
		if (this.containers.ContainsKey(cityID))
			return true;

		return false;
	}

	void OnDestroy()
	{
		passengerOnBus.Clear();
		passengerSpawnerState.Clear();

		// Without these calls EventManager would keep handlers pointing at a destroyed object.
		EventManager.RemoveListener<GameplayEvent.PassengerOnBoard>(PassengerAboard);
		EventManager.RemoveListener<GameplayEvent.PickupArea>(OnPickupArea);
		EventManager.RemoveListener<GameplayEvent.DropArea>(OnDropArea);
	}

	public void AddPassengers(string sourceCity, string destinationCity, int passengerNumber)
	{
		for (int i = 0; i < passengerNumber; i++)
		{
			// Always uses the psg_pljr1 prefab. The destination must be a key of containers.
			GameObject passengerObj = Instantiate(Resources.Load("Passenger/psg_pljr1")) as GameObject;
			PassengerAI passengerScript = passengerObj.GetComponent<PassengerAI>();
			passengerScript.SourceCity = sourceCity;
			passengerScript.DestinationCity = destinationCity;
			passengerScript.passController = this;

			passengerObj.name = "psg_pljr1";
			passengerObj.SetActive(false);

			passengerObj.transform.SetParent(this.containers[passengerScript.DestinationCity].transform);
			this.passengerOnBus.Add(passengerScript);

			this.tripInfo.RecordPassengerData(passengerScript);
		}
	}

	/// <summary>
	/// Destroys every rider object and sets every trip count to zero. The trip keys are kept.
	/// </summary>
	public void ClearPassengers()
	{
		for (int i = 0; i < passengerOnBus.Count; i++)
		{
			Destroy(passengerOnBus[i].gameObject);
		}

		// The keys are copied because writing values while enumerating the live key collection
		// would invalidate the enumerator.
		List<TripDetail> keys = new List<TripDetail>(tripInfo.passengerLookup.Keys);

		foreach (TripDetail td in keys) {
			this.tripInfo.passengerLookup[td] = 0;
		}

		passengerOnBus.Clear();
	}

	/// <summary>
	/// Works out the same fares as OnDropArea but skips the fade and the walk-off. Riders for this
	/// scene leave passengerOnBus at once, and passengerToRemove stays untouched.
	/// </summary>
	public void DropPassengers()
	{
		careerCompleted = false;

		Dictionary<TripDetail, int> info = new Dictionary<TripDetail, int>();

		foreach (KeyValuePair<TripDetail, int> log in this.tripInfo.passengerLookup)
		{
			if (log.Key.destinationCity == _gc.sceneController.CurrentScene.Name) {
				info.Add(log.Key, log.Value);
			}
		}
		tripRecords = new Dictionary<TripDetail, int>(info);
		this.CalculateFares(this.tripRecords);

		for (int i = this.passengerOnBus.Count - 1; i >= 0; i--)
		{
			if (this.passengerOnBus[i].DestinationCity == _gc.sceneController.CurrentScene.Name) {

				this.passengerOnBus.Remove(passengerOnBus[i]);
			}
		}

		this.OnCareerCompleted();
	}

	public void RemoveTapdaqDelegates()
	{
		// Also serves as the error callback, the Close action and the loading-cancel callback.
		TapdaqController.AdAvailable -= this.LoadAdSuccess;
		TapdaqController.AdNotAvailable -= this.LoadAdFailed;
		TapdaqController.AdDidDisplay -= this.CloseAdLoader;
		TapdaqController.OnRewarded -= this.OnVideoRewarded;
		TapdaqController.OnError -= this.RemoveTapdaqDelegates;
	}

	private void WatchRewardedAd()
	{
		// Removing each handler before adding it keeps exactly one copy attached, even when Retry
		// calls this again.
		TapdaqController.AdAvailable -= this.LoadAdSuccess;
		TapdaqController.AdAvailable += this.LoadAdSuccess;

		TapdaqController.AdNotAvailable -= this.LoadAdFailed;
		TapdaqController.AdNotAvailable += this.LoadAdFailed;

		TapdaqController.AdDidDisplay -= this.CloseAdLoader;
		TapdaqController.AdDidDisplay += this.CloseAdLoader;

		TapdaqController.OnRewarded -= this.OnVideoRewarded;
		TapdaqController.OnRewarded += this.OnVideoRewarded;

		TapdaqController.OnError -= this.RemoveTapdaqDelegates;
		TapdaqController.OnError += this.RemoveTapdaqDelegates;

		// If no rewarded video is ready, this shows a loading overlay whose cancel detaches the
		// handlers, then requests a load.
		if(TapdaqController.IsRewardedVideoReady())
			TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
		else {
			EventManager.TriggerEvent(new UIEvent.ShowLoading("Loading ad", LoadingMode.Ad, true, this.RemoveTapdaqDelegates));
			TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
		}
	}

	private void LoadAdSuccess(Tapdaq.TDAdEvent e)
	{
		TapdaqController.AdAvailable -= this.LoadAdSuccess;
		// Shows whatever type became available, which may be an interstitial after the fallback.
		TapdaqController.ShowAd(e.GetTypeOfEvent());
	}

	private void LoadAdFailed(Tapdaq.TDAdEvent e)
	{
		if (e.IsRewardedVideoEvent()) {

			if (GameController.Instance.database.adSetting.enableRvToInterFallback) {

				// AdNotAvailable stays attached while an interstitial loads, so an interstitial
				// failure reaches the else-if branch below.
				if (TapdaqController.IsInterstitialReady())
				{
					TapdaqController.AdNotAvailable -= this.LoadAdFailed;
					TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
				}
				else
				{
					TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
				}

			} else {

				// With the fallback off, a rewarded failure ends the flow and offers Retry or
				// Close.
				this.RemoveTapdaqDelegates();

				EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
				this.PopRetryDialog();
			}

		}  else if (e.IsInterstitialEvent()) {
			this.RemoveTapdaqDelegates();

			EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
			this.PopRetryDialog();
		}
	}

	private void PopRetryDialog()
	{
		EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
				mode = PopupMode.Error,
				title = "Error",
				message = "Can't load ad",
				actions = new List<PopupAction> {
					new PopupAction("Retry", this.WatchRewardedAd),
					new PopupAction("Close", this.RemoveTapdaqDelegates)
				}
			}));
	}

	private void CloseAdLoader(Tapdaq.TDAdEvent e)
	{
		// Once an ad is on screen, hides the loading overlay and gives control back.
		TapdaqController.AdDidDisplay -= this.CloseAdLoader;

		EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
		this.ReturnToNormalState();
	}

	private void OnVideoRewarded()
	{
		TapdaqController.OnRewarded -= this.OnVideoRewarded;
		this.RemoveTapdaqDelegates();

		// The bonus flag is stored so RetryReceivePayment repeats the same request.
		this.bonusTaken = true;
		string careerToken = ((CareerMode) _gc.gameMode).LastPassengerData.careerToken;
		this.ReceivePayment(tripRecords, this.bonusTaken, careerToken);
		EventManager.TriggerEvent(new UIEvent.ShowIncomePopupUI(false));
	}

	private void RetryReceivePayment()
	{
		string careerToken = ((CareerMode) _gc.gameMode).LastPassengerData.careerToken;
		this.ReceivePayment(tripRecords, bonusTaken, careerToken);
	}

	private void ReceivePayment(Dictionary<TripDetail, int> tripRecords, bool bonusTaken, string careerToken)
	{
		// FarePayment carries two callbacks: one gets the result, the other handles a failure.
		EventManager.TriggerEvent(new UIEvent.ShowLoading("Process payment", LoadingMode.Plain, true));
		EventManager.TriggerEvent(new GameplayEvent.FarePayment(tripRecords, bonusTaken, careerToken,
			(int result) => {
				EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

				// A negative result counts as a failed payment and offers a retry through
				// RetryReceivePayment.
				if(result >= 0) {
					// Only the first payment at a city is recorded, so a later one doesn't overwrite it.
					// Example: 8 riders, fare 400, no bonus gives "8|400".
					if (!this.passengerDroppedInfo.ContainsKey(_gc.sceneController.CurrentScene.Name)) {
						this.passengerDroppedInfo.Add(
							_gc.sceneController.CurrentScene.Name,
							totalPassengerToDrop + "|" + (totalFare * (bonusTaken ? Database.bonusMultiplier : 1)).ToString()
						);
					}

					BusSimulator.Core.Player player = GameController.Instance.player;
					player.cash += result;

					// Walks backwards so removing items does not shift indexes that have not been
					// visited yet.
					for(int i = this.passengerToRemove.Count - 1; i >= 0; i--) {
						this.passengerOnBus.Remove(this.passengerToRemove[i]);
						this.passengerToRemove.Remove(this.passengerToRemove[i]);
					}

					Debug.Log("TOTAL EARNED : " + result);
				} else {
					Debug.Log("FARE PAYMENT FAILED");

					EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
					EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
						mode = PopupMode.Error,
						title = "popuptitle_farepayment",
						message = "popup_payment_error",
						actions = new List<PopupAction> {
							new PopupAction("popup_tryagain", this.RetryReceivePayment)
						}
					}));
				}

				// Runs after a result of any sign, but not from the failure callback.
				if (_gc.sceneController.CurrentScene == _gc.sceneController.DestinationCity) {
					GatherStatisticsInfo();
				}
			}, 
			() => {
				Debug.Log("FARE PAYMENT FAILED");

				EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
				EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
					mode = PopupMode.Error,
					title = "popuptitle_farepayment",
					message = "popup_payment_error",
					actions = new List<PopupAction> {
						new PopupAction("popup_tryagain", this.RetryReceivePayment)
					}
				}));
			}));
	}
}
