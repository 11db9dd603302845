/*
 * Models a weapon's stats, ammo and fire cooldown, and attaches the weapon object to its holder on
 * each client. Start parents it under "ItemSpawn_<id>" when spawnedItem is set, otherwise under
 * "Hand_<id>", also making itself that hand's Shooting.currentWeapon. CanShoot both checks and
 * consumes: each true result uses one round unless infiniteAmmo and restarts the cooldown.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Weapon : NetworkBehaviour {

    public string weaponName;
    public int magSize;
    public bool infiniteAmmo;
    public float fireRate;
    public Transform barrel;
    public GameObject bullet;
    public AudioClip shootSFX;
    public Muzzleflash muzzleFlash;

    public int bulletsPerShot = 1;
    public float damagePerBullet = 20;
    public float spread = 1;

    private float curFireRateCooldown = 0;

    /// <summary>
    /// SyncVars carry the server-set parent id and spawned flag to clients before Start reads them.
    /// </summary>
    [SyncVar]
    private NetworkInstanceId parentId;
    [SyncVar]
    private bool spawnedItem;

    // Use this for initialization
    void Start() {

        if (spawnedItem) {
            transform.parent = GameObject.Find("ItemSpawn_" + parentId.Value).transform;

        } else {
            GameObject newParent = GameObject.Find("Hand_" + parentId.Value);
            if (newParent != null) {
                transform.parent = newParent.transform;
                GetComponentInParent<Shooting>().currentWeapon = this;
            }
        }
        
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.Euler(Vector3.zero);

    }

    // Update is called once per frame
    void Update() {
        //decrement cooldown to allow shooting whenever
        if (curFireRateCooldown > 0) {
            curFireRateCooldown -= Time.deltaTime;
        }

        // Retries attaching to the hand while the weapon has no parent, such as when Start found
        // no hand.
        if (transform.parent == null) {
            GameObject handObject = GameObject.Find("Hand_" + parentId.Value);
            if (handObject != null) {
                transform.parent = handObject.transform;
                GetComponentInParent<Shooting>().currentWeapon = this;
            }
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.Euler(Vector3.zero);
        }
    }

    // use up ammo and start the cooldown if the weapon is ready to fire
    public bool CanShoot() {
        // Example: fireRate 0.5 blocks further shots for about half a second of frame time.
        if (curFireRateCooldown <= 0) {
            if (!infiniteAmmo) {
                magSize -= 1;
            }
            curFireRateCooldown = fireRate;
            return true;
        }
        return false;
    }

    public void SetParentNetId(NetworkInstanceId id) {
        parentId = id;
    }

    public void SetSpawnedItem(bool spawned) {
        spawnedItem = spawned;
    }

}
