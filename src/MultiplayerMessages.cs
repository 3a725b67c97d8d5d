/*
 * Holds shared multiplayer state and event payloads. Static flags record whether the lodger and
 * convoy payment popups were shown. Nested GameEvent types carry a Photon player's id and nickname
 * on disconnect or inactivity, and the network car that was destroyed.
 */
using BusSimulator;
using BusSimulator.Multiplayer;


public static class MultiplayerStatics{
	/// <summary>
	/// Defaults to false, the same value the convoy flag is given explicitly.
	/// </summary>
	public static bool paymentPopupLodgerShowed;
	public static bool paymentPopupConvoyShowed = false;
}

public class MultiplayerEvents
{
	#region photon

	public class PhotonPlayerDisconnected : GameEvent
	{
		public string PlayerId;
		public string Nickname;

		public PhotonPlayerDisconnected(string playerId, string nickname)
		{
			this.PlayerId = playerId;
			this.Nickname = nickname;
		}
	}

	public class PhotonPlayerInactive : GameEvent
	{
		public string PlayerId;
		public string Nickname;

		public PhotonPlayerInactive(string playerId, string nickname)
		{
			this.PlayerId = playerId;
			this.Nickname = nickname;
		}
	}
	#endregion
	public class NetworkCarDestroyed : GameEvent
	{
		public NetworkCar networkCar;
		public NetworkCarDestroyed(NetworkCar networkCar)
		{
			this.networkCar = networkCar;
		}
	}
}
