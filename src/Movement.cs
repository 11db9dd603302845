/*
 * Controls one networked player. The server picks its color and each frame sets the synced frozen
 * flag from the GameController's round state; only the local player's instance reads mouse and
 * keys in FixedUpdate to turn and push its rigidbody and steer the main camera, while other
 * players' instances show a floating name tag. The local nickname goes to the server, which sets
 * the synced name and tells the GameController.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Movement : NetworkBehaviour {

	public float speed = 4.0f;
	[SyncVar] public string playerName = "Anonymous";
	public GameObject nameTagPrefab;
	public Animator animator;
	public AudioClip[] footsteps;
	public Renderer playerRenderer;

	private GameObject nameTag;
	
	Vector3 rotation = Vector3.zero;

	[SyncVar] private bool frozen = true;

	private float curSpeed;
	private Rigidbody myBody;

	private Camera mainCamera;
	private Transform cameraTarget;

	[SyncVar] private bool respawning = false;

	[SyncVar] private int playerColor;

	private Color[] possibleColors = new Color[] {
		new Color(1,0,0),
		new Color(0,1,0),
		new Color(0,0,1),
		new Color(1,0.5f,0),
		new Color(1,0,0.5f),
		new Color(0.5f,1,0),
		new Color(0,1,0.5f),
		new Color(0.5f,0,1),
		new Color(0,0.5f,1),
	};

	// Use this for initialization
	void Start () {
		myBody = GetComponent<Rigidbody> ();
		if (isServer) {
			// Only the server rolls the index; playerColor is a SyncVar, so clients receive the
			// server's choice.
			playerColor = Random.Range (0, possibleColors.Length);
		}

		playerRenderer.materials [0].color = possibleColors [playerColor];

		if (!isLocalPlayer) {
			nameTag = Instantiate (nameTagPrefab);
		} 
		else {
			curSpeed = speed;
			mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
			cameraTarget = transform;

			if (PlayerPrefs.GetString ("nickname") != null && PlayerPrefs.GetString ("nickname") != string.Empty) {
				CmdSetNickname (PlayerPrefs.GetString ("nickname"));
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		animator.SetFloat ("speed", myBody.velocity.magnitude);

		if (isLocalPlayer) {
			CameraFollow();
		}

		// Name tags exist only for remote players; a missing one is recreated, and each frame it
		// is kept unrotated and one unit toward -z from the player.
		if (!isLocalPlayer) {
			if (nameTag == null) {
				nameTag = Instantiate (nameTagPrefab);
			}
			else {
				nameTag.transform.GetChild(0).GetComponent<TextMesh>().text = playerName;
				nameTag.transform.GetChild(1).GetComponent<TextMesh>().text = playerName;
				nameTag.transform.eulerAngles = Vector3.zero;
				nameTag.transform.position = this.transform.position + Vector3.back;
			}
		}

		// Only the server writes frozen, so movement stays locked before the round starts and
		// after it ends.
		if (!isServer)
			return;
		
		GameController gc = GameObject.FindGameObjectWithTag ("GameController").GetComponent<GameController>();
		if (gc.GetRoundStarted () && !gc.GetRoundEnded ()) {
			frozen = false;
		}
		else {
			frozen = true;
		}
	}
	
	void FixedUpdate() {
		if (!isLocalPlayer || frozen || respawning)
			return;
		
		//face correct direction
		Vector3 mousePos = mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, mainCamera.transform.position.y - transform.position.y));
		transform.LookAt (new Vector3(mousePos.x, 0, mousePos.z), Vector3.up);
		transform.eulerAngles = new Vector3 (0, transform.rotation.eulerAngles.y - 16, 0);
		myBody.rotation = Quaternion.Euler(transform.eulerAngles);
		
		//move
		Vector3 movement = new Vector3 (Input.GetAxis ("Horizontal"),0, Input.GetAxis ("Vertical")) * speed;
		myBody.AddForce (movement, ForceMode.VelocityChange);
		
		//clamp
		Vector3 clampedVelocity = Vector3.zero;
		clampedVelocity.x = Mathf.Clamp(myBody.velocity.x, -speed, speed);
		clampedVelocity.z = Mathf.Clamp (myBody.velocity.z, -speed, speed); 
		myBody.velocity = clampedVelocity;
	}

	void OnDestroy() {
		Destroy (nameTag);
	}
	
	[Command]
	private void CmdSetNickname(string nickname) {
		playerName = nickname;
		GameObject.FindGameObjectWithTag ("GameController").GetComponent<GameController> ().RpcChangeNickname (netId, nickname);
	}

	public bool GetFrozen() {
		return frozen;
	}

	/// <summary>
	/// Ending a respawn points the local camera back at this player.
	/// </summary>
	public void SetRespawning(bool r) {
		respawning = r;
		if (!respawning) {
			cameraTarget = transform;
		}
	}

	public bool GetRespawning() {
		return respawning;
	}

	[ClientRpc]
	public void RpcChangeCameraTarget(NetworkInstanceId id) {
		// Runs on every client, but only the owner's copy retargets its camera.
		if (!isLocalPlayer)
			return;
		this.cameraTarget = ClientScene.FindLocalObject (id).transform;
	}

	public void ShowNametag(bool active) {
		if (nameTag != null) {
			nameTag.SetActive(active);
		}
	}

	public void PlayFootStep() {
		AudioSource.PlayClipAtPoint (footsteps [Random.Range (0, footsteps.Length)], transform.position);
	}

	private void CameraFollow() {
		float cameraSpeed = 5.0f;
		float cameraSpeedSnap = 75.0f;
		if (cameraTarget != null) {
			Vector2 cam = new Vector2 (mainCamera.transform.position.x, mainCamera.transform.position.z);
			Vector2 tar = new Vector2 (cameraTarget.position.x, cameraTarget.position.z);
			Vector2 pos;
			// Beyond 5 units the camera moves at a fixed 75 units per second; closer, it covers 5
			// × deltaTime of the gap per frame, 10% at 0.02 s. Its height is left unchanged.
			if (Vector2.Distance (cam, tar) > 5.0f) {
				pos = Vector2.MoveTowards (cam, tar, cameraSpeedSnap * Time.deltaTime);
			} else {
				pos = Vector2.Lerp (cam, tar, cameraSpeed * Time.deltaTime);
			} 
			mainCamera.transform.position = new Vector3 (pos.x, mainCamera.transform.position.y, pos.y);
		}
	}
}
