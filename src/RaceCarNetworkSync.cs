/*
 * Keeps a race car's painting, boosting and stagger flags and its paint-puck shots in step between
 * peers over Photon. Each frame, the owning client compares the car's flags with the values it
 * last sent. On any difference it sends all three flags by RPC in a custom packed type, and the
 * other clients write them onto their copy of the car. Puck shots go out as separate RPCs that
 * carry power, pose and speed, so remote clients spawn a matching puck. The custom type is
 * registered once per process in Start, before it is sent.
 */
using UnityEngine;
using ExitGames.Client.Photon;

[DisallowMultipleComponent]
[RequireComponent( typeof(PhotonView) )]
public class RaceCarNetworkSync : MonoBehaviour
{
	public RaceCar owner;
	public PhotonView photonView;

	private struct RaceCarStatePackage
	{
		// model state
		public bool isPainting;
		public bool isBoosting;
		public bool isStaggered;
	}

	/// <summary>
	/// The serializer and the deserializer both move exactly this many bytes, so it must cover
	/// every int written for the package's fields.
	/// </summary>
	private const int cSizeOfRaceCarStatePackage = 15;

	/// <summary>
	/// One buffer is shared by all cars; both directions lock it while filling or reading it.
	/// </summary>
	public static readonly byte[] memRaceCarStatePackage = new byte[ cSizeOfRaceCarStatePackage ];

	/// <summary>
	/// True only while received values are being applied, so BroadcastState returns early instead
	/// of sending them back out.
	/// </summary>
	private bool updateFromNetworkInProgress;

	/// <summary>
	/// Holds the last state this client sent; remote copies never update it, so their checks keep
	/// calling BroadcastState, which then returns at the authority check.
	/// </summary>
	private RaceCarStatePackage lastState = new RaceCarStatePackage();

	private static bool hasRegisteredNetworkSerialisationTypes = false;

	private static short SerializeRaceCarStatePackage ( StreamBuffer outStream, object customobject )
	{
		var state = (RaceCarStatePackage)customobject;

		lock( memRaceCarStatePackage )
		{
			int index = 0;
			byte[] bytes = memRaceCarStatePackage;

			// serialize model state
			Protocol.Serialize( ( state.isPainting ? 1 : 0 ), bytes, ref index );
			Protocol.Serialize( ( state.isBoosting ? 1 : 0 ), bytes, ref index );
			Protocol.Serialize( ( state.isStaggered ? 1 : 0 ), bytes, ref index );

			outStream.Write( bytes, 0, cSizeOfRaceCarStatePackage );
		}

		return cSizeOfRaceCarStatePackage;
	}

	private static object DeserializeRaceCarStatePackage ( StreamBuffer inStream, short length )
	{
		var state = new RaceCarStatePackage();

		lock( memRaceCarStatePackage )
		{
			inStream.Read( memRaceCarStatePackage, 0, cSizeOfRaceCarStatePackage );
			int index = 0;


			// deserialize bool state to int (1 for true, 0 for false)
			int isPainting;
			Protocol.Deserialize( out isPainting, memRaceCarStatePackage, ref index );

			int isBoosting;
			Protocol.Deserialize( out isBoosting, memRaceCarStatePackage, ref index );

			int isStaggered;
			Protocol.Deserialize( out isStaggered, memRaceCarStatePackage, ref index );


			// convert the int state back to a bool
			state.isPainting = ( isPainting == 0 ) ? false : true;
			state.isBoosting = ( isBoosting == 0 ) ? false : true;
			state.isStaggered = ( isStaggered == 0 ) ? false : true;
		}

		return state;
	}

	public bool hasLocalAuthority
	{
		get
		{
			return photonView.isMine;
		}
	}

	//
	// 	Unity callbacks
	//
	void Start ()
	{
		registerNetworkSerialisationTypes();
	}

	void OnEnable ()
	{
		owner.painting.onPaintPuckFired.AddListener( onPaintPuckFired );
	}

	void OnDisable ()
	{
		owner.painting.onPaintPuckFired.RemoveListener( onPaintPuckFired );
	}

	private static void registerNetworkSerialisationTypes ()
	{
		// The static flag makes registration happen once, whichever car starts first.
		if( hasRegisteredNetworkSerialisationTypes ) { return; }
		PhotonPeer.RegisterType( typeof( RaceCarStatePackage ), 67 /* letter 'C' */, SerializeRaceCarStatePackage, DeserializeRaceCarStatePackage );
		hasRegisteredNetworkSerialisationTypes = true;
	}

	void Update ()
	{
		checkForStateChange();
	}

	//
	// 	State synchronization
	//
	private void checkForStateChange ()
	{
		// Any flag that differs from the last sent state triggers a broadcast of all three flags.
		if( owner.painting.isCurrentlyPainting != lastState.isPainting ||
			owner.boosting.isCurrentlyBoosting != lastState.isBoosting ||
			owner.stagger.isCurrentlyStaggered != lastState.isStaggered )
		{
			BroadcastState();

		}

	}

	public void BroadcastState ()
	{
		// Nothing is sent until connected to a game and spawned on the network, and only the
		// view's owner sends.
		if( !PlatformService.networking.IsConnectedToGame ||
			!owner.playerController.state.networkSync.hasBeenSpawnedOnNetwork ||
			updateFromNetworkInProgress ||
			!hasLocalAuthority ) { return; }


		RaceCarStatePackage state = new RaceCarStatePackage();
		state.isPainting = owner.painting.isCurrentlyPainting;
		state.isBoosting = owner.boosting.isCurrentlyBoosting;
		state.isStaggered = owner.stagger.isCurrentlyStaggered;

		// Others excludes this client, whose car already holds these values; lastState changes
		// only after a send, so a skipped broadcast is retried on the next frame's check.
		photonView.RPC( "RpcOnRaceCarStateChangedOnNetwork", PhotonTargets.Others, state );
		lastState = state;
	}


	[PunRPC]
	private void RpcOnRaceCarStateChangedOnNetwork ( RaceCarStatePackage state )
	{
		if( !PlatformService.networking.IsConnectedToGame ) { return; }

		updateFromNetworkInProgress = true;

		owner.painting.isCurrentlyPainting = state.isPainting;
		owner.boosting.isCurrentlyBoosting = state.isBoosting;
		owner.stagger.isCurrentlyStaggered = state.isStaggered;

		updateFromNetworkInProgress = false;



	}

	//
	// 	Particle state update callbacks
	//
	private void onPaintPuckFired ( float puckPower )
	{
		if( !PlatformService.networking.IsConnectedToGame ||
			!owner.playerController.state.networkSync.hasBeenSpawnedOnNetwork ||
			!hasLocalAuthority ) { return; }


		// Position, rotation and speed travel with the power, so the remote puck starts from where
		// this car fired it.
		photonView.RPC( "RpcOnPaintPuckFiredOnNetwork", PhotonTargets.Others,
						puckPower, owner.transform.position, owner.transform.rotation, owner.rigidbodyRef.velocity.magnitude );
	}

	//
	// 	Particle state network callbacks
	//
	[PunRPC]
	private void RpcOnPaintPuckFiredOnNetwork ( float puckPower, Vector3 origin, Quaternion rotation, float ownerSpeed )
	{
		if( !PlatformService.networking.IsConnectedToGame ) { return; }

		owner.painting.fireNewPaintPuckWithSpecifics( puckPower, origin, rotation, ownerSpeed );
	}
}
