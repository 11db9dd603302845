/*
 * While empty, the server spawns a random weapon into a rotating slot every 5 seconds and
 * network-spawns it. The hasItem SyncVar drives the visibility of the first child on every peer. A
 * player entering the trigger receives the item through its Shooting component, and a command
 * destroys the networked item.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemSpawner : NetworkBehaviour {

	public Transform itemSlot;
	public GameObject[] spawnableItems;

	private float spawnTimer = 5;
	private float itemRotateSpeed = 50;

	private float curSpawnTimer;

	[SyncVar]
	private bool hasItem;

	void Start() {
		curSpawnTimer = spawnTimer;

		// The slot's name includes the spawner's netId.
		itemSlot.name = "ItemSpawn_" + GetComponent<NetworkIdentity>().netId;
	}

	void Update() {
		itemSlot.transform.Rotate(itemRotateSpeed * Time.deltaTime, 0, 0);

		if(hasItem) {
			transform.GetChild(0).gameObject.SetActive(true);
		}
		else {
			transform.GetChild(0).gameObject.SetActive(false);
		}

		if(isServer) {

			// The timer runs only while the spawner is empty. It is reset when an item spawns, so
			// a full 5 seconds pass after each pickup.
			if(!hasItem) {
				curSpawnTimer -= Time.deltaTime;
			}

			if(curSpawnTimer <= 0) {
				curSpawnTimer = spawnTimer;
				hasItem = true;
				GameObject spawnItem = Instantiate(spawnableItems[Random.Range(0, spawnableItems.Length)]);
				spawnItem.transform.parent = itemSlot;
				spawnItem.transform.localPosition = Vector3.zero;
				spawnItem.GetComponent<Weapon>().SetParentNetId(GetComponent<NetworkIdentity>().netId);
				spawnItem.GetComponent<Weapon>().SetSpawnedItem(true);
				NetworkServer.Spawn(spawnItem);
			}

		}
	}

	void OnTriggerEnter(Collider c) {


		if(hasItem && c.tag == "Player") {

			//Give Item
			c.GetComponent<Shooting>().CmdPickUpWeapon(itemSlot.GetChild(0).gameObject, c.GetComponent<Shooting>().GetCurWpn());
			// hasItem is cleared locally at once, so another trigger on this peer cannot hand the
			// item out again before the server's value syncs back.
			hasItem = false;
			CmdPickUpItem();
		}
	}

	[Command]
	void CmdPickUpItem() {
		NetworkServer.Destroy(itemSlot.GetChild(0).gameObject);
		hasItem = false;
	}

}
