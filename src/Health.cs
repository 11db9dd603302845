/*
 * Keeps server-side health with optional respawn. TakeDamage subtracts only on the server, and
 * curHealth is a SyncVar whose hook, OnTakeDamage, updates the local HP text and switches mid-HP
 * and death object sets. On a death with canRespawn, the object is hidden, movement is marked
 * respawning, the camera follows the damage owner and GameController records the score. Update
 * then counts down: at 0.5 s left it moves the object to a random Respawn point and restores
 * health, and at 0 it becomes visible and re-arms.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Health : NetworkBehaviour {
	public float health = 100;
	private float respawnTime = 5;
	private bool positionSet = true;

	public GameObject deathFX;

	public GameObject[] setActiveOnDeath;
	public GameObject[] setActiveOnMidHP;
	public GameObject[] setInctiveOnDeath;

	public bool enableRigidbodyOnDeath;

	public bool canRespawn;

	[SyncVar(hook="OnTakeDamage")]
	public float curHealth;
	private float curRespawnTime;
	private bool respawning;
	private bool hasMidHPState;

	private Text uiHealth;

	void Start() {
		curHealth = health;
		// The mid-HP state exists only when the first entry is non-null.
		if(setActiveOnMidHP != null && setActiveOnMidHP.Length > 0 && setActiveOnMidHP[0] != null) {
			hasMidHPState = true;
		}

		if(isLocalPlayer) {
			uiHealth = GameObject.Find("PlayerStatus").transform.GetChild(2).GetComponent<Text>();
		}
	}

	void Update() {
		if(!isServer) {
			return;
		}

		if(curRespawnTime > 0) {
			curRespawnTime -= Time.deltaTime;
			// positionSet makes the move happen once per respawn, about 4.5 s after death with the
			// 5 s timer. Restoring curHealth here triggers the hook with full health.
			if(curRespawnTime <= 0.5f && positionSet == false) {
				GameObject[] spawns = GameObject.FindGameObjectsWithTag("Respawn");
				RpcMovePosition(spawns[Random.Range(0, spawns.Length)].transform.position);
				positionSet = true;
				curHealth = health;
			}
			// The timer is now at or below 0, so this block stops running until the next death.
			if (curRespawnTime <= 0) {
				respawning = false;
				RpcSetVisible(true);
				GetComponent<Movement>().SetRespawning(false);
				GetComponent<Movement>().RpcChangeCameraTarget(GetComponent<NetworkIdentity>().netId);
				GetComponent<Shooting>().CmdPickUpPistol(GetComponent<Shooting>().currentWeapon.gameObject);
			}
		}

	}

	public void TakeDamage(float amt, NetworkInstanceId owner) {
		if(!isServer) {
			return;
		}


		// Health has no lower bound and can go negative. It is still reduced when canRespawn is
		// false.
		curHealth -= amt;
		if(canRespawn) {
			// The respawning flag stops further hits during the countdown from counting the death
			// again.
			if(curHealth <= 0 && respawning == false) {
				respawning = true;
				curRespawnTime = respawnTime;
				positionSet = false;
				RpcSetVisible(false);
				GetComponent<Movement>().SetRespawning(true);
				GetComponent<Movement>().RpcChangeCameraTarget(owner);

				// Self-inflicted deaths add no score but still count as a death.
				if(owner != GetComponent<NetworkIdentity>().netId) {
					GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().RpcIncrementScore(owner);
				}

				GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().RpcIncrementDeaths(GetComponent<NetworkIdentity>().netId);
			}
		}
	}

	void OnTakeDamage(float newHealth) {
		if(isLocalPlayer) {
			// The displayed value is clamped, so -12 shows as "HP: 0 / 100".
			uiHealth.text = "HP: " + Mathf.Ceil(Mathf.Clamp(newHealth, 0, health)) + " / " + health;
		}

		// With a maximum of 100, a value of 40 enters the mid-HP state and 0 takes the death
		// branch.
		if(newHealth <= health * 0.5f && newHealth > 0 && hasMidHPState == true) {
			for(int i = 0; i < setInctiveOnDeath.Length; i++) {
				setInctiveOnDeath[i].SetActive(false);
			}
			for(int i = 0; i < setActiveOnMidHP.Length; i++) {
				setActiveOnMidHP[i].SetActive(true);
			}
		}
		else if(newHealth <= 0) {

			if(hasMidHPState) {
				for(int i = 0; i < setActiveOnMidHP.Length; i++) {
					setActiveOnMidHP[i].SetActive(false);
				}
			}
			else {
				for(int i = 0; i < setInctiveOnDeath.Length; i++) {
					setInctiveOnDeath[i].SetActive(false);
				}
			}
			

			for(int i = 0; i < setActiveOnDeath.Length; i++) {
				setActiveOnDeath[i].SetActive(true);
			}
			if(GetComponent<Collider>() != null) {
				GetComponent<Collider>().enabled = false;
			}

			// The death effect is removed after 10 seconds.
			if(deathFX == null) return;
			GameObject FX = Instantiate(deathFX, transform.position, Quaternion.identity);
			Destroy(FX, 10);
		}

	}

	[ClientRpc]
	void RpcStartRespawn() {
		for(int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(false);
		}
	}

	[ClientRpc]
	void RpcMovePosition(Vector3 position) {
		transform.position = position;
	}

	[ClientRpc]
	void RpcSetVisible(bool vis) {
		GetComponent<Collider>().enabled = vis;
		for(int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(vis);
		}
		GetComponent<Movement>().ShowNametag(vis);
	}
}
