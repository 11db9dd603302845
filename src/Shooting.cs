using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Shooting : NetworkBehaviour {

    public GameObject bullet;
    private Transform barrelPos;
    public Transform hand;
    public GameObject pistol;
    public Weapon currentWeapon;
    public Animator animator;
    public GameObject minimapMarker;

    private MinimapDot minimapDot;
    private bool releasedTrigger = true;

    private Text uiAmmo;
    private HUDManager hudManager;

    // Use this for initialization
    void Start() {
        // The hand is renamed with the owner's netId so that Weapon.Start and Weapon.Update can
        // find it by "Hand_" + parentId on every client.
        hand.name = "Hand_" + GetComponent<NetworkIdentity>().netId;
        // Every player starts holding the default pistol. It is passed no old weapon because
        // nothing is held yet.
        CmdPickUpPistol(null);

        GameObject nearbyMarker = Instantiate(minimapMarker);
        minimapDot = nearbyMarker.GetComponent<MinimapDot>();

        // let local player know about ammo amount and weapon image
        if (isLocalPlayer) {
            uiAmmo = GameObject.Find("PlayerStatus").transform.GetChild(3).GetComponent<Text>();
            hudManager = GameObject.Find("Canvas").GetComponent<HUDManager>();
            // Lower AudioSource priority values are less likely to be culled, so the local
            // player's own shots keep playing when many sources are active.
            GetComponent<AudioSource>().priority = 16;
        }

    }

    // Update is called once per frame
    void Update() {
        // re-add pistol if player accidentally threw it/didn't pick up a weapon 
        if (hand.childCount == 0) {
            // This runs every frame while the hand is empty, so pickup commands can repeat until
            // the spawned pistol gets parented here.
            CmdPickUpPistol(null);
        }

        // animations
        animator.SetBool("pistol", true);
        animator.SetBool("launcher", false);
        animator.SetBool("flamer", false);

        if (currentWeapon.weaponName == "RPG") {
            animator.SetBool("launcher", true);
        } else if (currentWeapon.weaponName == "Flamer") {
            animator.SetBool("flamer", true);
        }

        // can only shoot if local player
        if (!isLocalPlayer || GetComponent<Movement>().GetFrozen() || GetComponent<Movement>().GetRespawning()) {
            return;
        }

        // update ammo counter for local player
        if (currentWeapon.weaponName == "Pistol") {
            uiAmmo.text = "Ammo: ∞";
        } else {
            uiAmmo.text = "Ammo: " + currentWeapon.magSize;
        }

        // shooting 
        if (Input.GetButton("Fire1") && !hudManager.escMenu.activeSelf) {

            // destroy weapon when out of ammo
            if (currentWeapon.magSize <= 0) {
                // The swap happens on the server. Locally, currentWeapon stays the emptied weapon
                // until the new weapon's Start reassigns it.
                CmdPickUpPistol(currentWeapon.gameObject);
            }

            // shoot according to whether the weapon is an automatic one 
            if (currentWeapon.CanShoot()) {
                // if its pistol, only shoot once when single pressing space (if it's a machine gun, will be spamming shoot)
                if (currentWeapon.weaponName != "Pistol" || releasedTrigger) {
                    CmdPlaySFX();

                    // check if wall in front; create bullet that destroys itself instantly if so 
                    RaycastHit hit;
                    // The ray is cast from the barrel back toward the body, up to 3 units. If the
                    // first thing hit is not a player, a wall sits between the body and the
                    // barrel.
                    Physics.Raycast(currentWeapon.barrel.position, transform.position - currentWeapon.barrel.position, out hit, 3f);
                    bool destroyInstantly = false;
                    if (hit.collider.tag != "Player") {
                        destroyInstantly = true;
                    }


                    // Ammo and cooldown are spent once per shot in CanShoot, but each pellet is a
                    // separate command with its own server-side spread.
                    for (int i = 0; i < currentWeapon.bulletsPerShot; i++) {
                        CmdFireBullet(GetComponent<NetworkIdentity>().netId, currentWeapon.barrel.position,
                                    transform.rotation, destroyInstantly, currentWeapon.damagePerBullet);
                    }
                }
            }
            // This is set on every held frame, so a pistol fires only once per press. Other
            // weapons ignore the flag.
            releasedTrigger = false;
        }

        // release trigger (so that if it's a pistol, will not spam shoot)
        if (Input.GetButtonUp("Fire1")) {
            releasedTrigger = true;
        }
    }

    public GameObject GetCurWpn() {
        return currentWeapon.gameObject;
    }

    public void SetCurWpn(Weapon wpn) {
        currentWeapon = wpn;
    }

    // receive call from player firing and tell all players' computers to spawn the bullet 
    [Command]
    void CmdFireBullet(NetworkInstanceId id, Vector3 pos, Quaternion rot, bool destroyInstantly, float damage) {

        // randomize bullet direction depending on weapon
        float spread = Random.Range(-currentWeapon.spread, currentWeapon.spread);

        // damage comes from the weapon the server has this player holding
        RpcFireBullet(spread, destroyInstantly, currentWeapon.damagePerBullet);
    }

    [Command]
    void CmdPlaySFX() {

        RpcPlaySFX();
    }

    [ClientRpc]
    void RpcFireBullet(float spread, bool destroyInstantly, float damage) {

        // Every client instantiates its own local bullet from its view of the barrel. The bullet
        // is not network-spawned.
        GameObject bulletShot = Instantiate(currentWeapon.bullet, currentWeapon.barrel.position,
                                            transform.rotation);

        // calculate spread 
        bulletShot.GetComponent<Bullet>().SetDirection(Quaternion.Euler(0, spread, 0) * currentWeapon.barrel.forward);
        bulletShot.GetComponent<Bullet>().SetOwner(GetComponent<NetworkIdentity>().netId);
        bulletShot.GetComponent<Bullet>().SetDamage(damage);

        // check if instant destroy (if there's a wall in front)
        if (destroyInstantly) {
            bulletShot.GetComponent<Bullet>().DestroyInstantly();
        }

        // if server is server, server will handle collisions
        if (isServer) {
            // Only the server's copy is flagged, so other clients' copies do not act as server
            // bullets.
            bulletShot.GetComponent<Bullet>().isServerBullet = true;
        }
        
    }

    [ClientRpc]
    void RpcPlaySFX() {
        // If the shooter is not the local player, show the shot on the minimap
        if (!isLocalPlayer && currentWeapon.weaponName != "Grenade") {
            // Grenade throws are left off the minimap, and so is the local player's own shot.
            minimapDot.Trigger();
            minimapDot.transform.position = this.transform.position;
        }

        // trigger gun particles
        if (currentWeapon.muzzleFlash != null) {
            currentWeapon.muzzleFlash.Trigger();
        }

        // make sure no errors if the weapon doesn't have shoot sfx
        if (currentWeapon.shootSFX == null) {
            return;
        }

        AudioSource source = GetComponent<AudioSource>();
        // Pitch is set on the shared source before PlayOneShot so repeated shots sound slightly
        // different.
        source.pitch = Random.Range(0.85f, 1.15f);

        source.PlayOneShot(currentWeapon.shootSFX);
    }

    [Command]
    public void CmdPickUpWeapon(GameObject weapon, GameObject oldWeapon) {

        // destroy a weapon if holding one
        if (oldWeapon != null) {
            Debug.Log("Destroyed " + oldWeapon);
            Destroy(oldWeapon);
        }

        // destroy all other weapons if has any (so that player only has one weapon at a time)
        if (hand.childCount > 0) {
            // Destroy is deferred to the end of the frame, so childCount stays constant while this
            // loop walks every index.
            for (int i = 0; i < hand.childCount; i++) {
                Destroy(hand.GetChild(i).gameObject);
            }
        }

        // instantiate and parent new weapon 
        GameObject wpn = Instantiate(weapon);
        wpn.SetActive(true);
        
        wpn.transform.parent = hand;
        wpn.transform.localPosition = Vector3.zero;
        currentWeapon = wpn.GetComponent<Weapon>();
        // Both SyncVars are set before NetworkServer.Spawn, so they arrive with the spawn and
        // clients can reparent in Start.
        wpn.GetComponent<Weapon>().SetParentNetId(GetComponent<NetworkIdentity>().netId);
        wpn.GetComponent<Weapon>().SetSpawnedItem(false);

        // change barrel pos
        barrelPos = currentWeapon.barrel;

        // spawn weapon on all other computers
        NetworkServer.Spawn(wpn);
    }

    // distinguish between default pistol and other weapons first because default pistol shouldn't have an id
    [Command]
    public void CmdPickUpPistol(GameObject oldWeapon) {

        // destroy a weapon if holding one
        if (oldWeapon != null) {
            Debug.Log("Destroyed " + oldWeapon);
            Destroy(oldWeapon);
        }

        // destroy all other weapons
        if (hand.childCount > 0) {
            for (int i = 0; i < hand.childCount; i++) {
                Destroy(hand.GetChild(i).gameObject);
            }
        }

        // create new weapon
        GameObject wpn = Instantiate(pistol);
        wpn.SetActive(true);

        wpn.transform.parent = hand;
        wpn.transform.localPosition = Vector3.zero;
        currentWeapon = wpn.GetComponent<Weapon>();
        wpn.GetComponent<Weapon>().SetParentNetId(GetComponent<NetworkIdentity>().netId);
        wpn.GetComponent<Weapon>().SetSpawnedItem(false);

        // change barrel pos
        barrelPos = currentWeapon.barrel;

        // spawn
        NetworkServer.Spawn(wpn);
    }


}
