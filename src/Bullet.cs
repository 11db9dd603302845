/*
 * Drives a networked projectile that acts as a plain bullet, missile, flamer shot or grenade,
 * depending on flags set on the prefab. The shooter passes direction, owner and damage through the
 * setters before Start runs, because Start reads them to place and launch the projectile. On
 * contact, DestroyBullet picks the impact effect and ends the projectile. Grenades ignore contact,
 * and their fuse in Update spawns an explosion instead.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Bullet : NetworkBehaviour
{

    public GameObject bulletHitGeneric;
    public GameObject bulletHitBlood;

    public bool isMissile;
    public bool isFlamer;
    public bool isGrenade;
    private float grenadeTimer = 3;
	public bool isServerBullet;

    [SyncVar]
    private Vector3 direction;
    [SyncVar]
    NetworkInstanceId owner;
    [SyncVar]
    bool destroyInstantly = false;
    float damage = 1;

    public float bulletSpeed = 20;

    // Use this for initialization
    void Start()
    {
        // The owner SyncVar is resolved on this client, so the owner's object must exist locally.
        // This line overrides the spawn position with the weapon's barrel.
        transform.position = ClientScene.FindLocalObject(owner).GetComponent<Shooting>().currentWeapon.barrel.position;
        GetComponent<Rigidbody>().velocity = direction * bulletSpeed;
        // Grenades ignore the instant-destroy flag. Anything not destroyed here gets a five-second
        // lifetime, which a grenade's three-second fuse beats.
        if (destroyInstantly && !isGrenade)
        {
            DestroyBullet(-direction, 0);
        }
        else
        {
            GetComponent<Rigidbody>().velocity = direction * bulletSpeed;
            Destroy(gameObject, 5.0f);
        }
        if (isGrenade)
        {
            GetComponent<Rigidbody>().velocity += Vector3.up * 2;
            // These are int arguments, so each torque component is a whole number from 0 to 19.
            GetComponent<Rigidbody>().AddTorque(Random.Range(0, 20), Random.Range(0, 20), Random.Range(0, 20));
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (isGrenade)
        {
            grenadeTimer -= Time.deltaTime;
            if (grenadeTimer <= 0)
            {
                GameObject explosion = Instantiate(bulletHitGeneric, transform.position, Quaternion.identity);
                explosion.GetComponent<Explosion>().SetOwner(owner);
                NetworkServer.Spawn(explosion);
                Destroy(gameObject);
            }
        }
    }
    void OnCollisionEnter(Collision c)
    {
        int hitType = 0;
        if (c.gameObject.tag == "Player")
        {
            hitType = 1;
        }

        // Grenades bounce off everything, while other projectiles end on first contact. Destroy is
        // deferred to the end of the frame, so the damage call after DestroyBullet still runs.
        if (!isGrenade)
        {
            DestroyBullet(c.contacts[0].normal, hitType);
            Health health = c.gameObject.GetComponent<Health>();
            if (health != null)
            {
                health.TakeDamage(damage, owner);
            }
        }
    }

    public float GetSpeed()
    {
        return bulletSpeed;
    }

    public void SetDirection(Vector3 dir)
    {
        direction = dir;
    }
    public void SetDamage(float dmg)
    {
        // Adds a ±10% spread, so a damage of 10 becomes anything from 9 to 11.
        damage = dmg * Random.Range(0.9f, 1.1f);
    }
    public void SetOwner(NetworkInstanceId id)
    {
        owner = id;
    }

    void DestroyBullet(Vector3 normal, int hitType)
    {
        GameObject hitEffect = null;
        if (!isMissile && !isFlamer)
        {
            if (hitType == 1)
            {
                hitEffect = Instantiate(bulletHitBlood, transform.position, Quaternion.LookRotation(normal));
                // Child 1 is expected to hold a Projector decal, which gets a random size of 1 to
                // 3 and a random spin.
                hitEffect.transform.GetChild(1).GetComponent<Projector>().orthographicSize = Random.Range(1.0f, 3.0f);
                hitEffect.transform.GetChild(1).Rotate(0, 0, Random.Range(0, 360));
            }
            else
            {
                hitEffect = Instantiate(bulletHitGeneric, transform.position, Quaternion.LookRotation(normal));
            }
        }
        else if (isMissile)
        {
            // The explosion is placed one unit back along the missile's forward axis and is only
            // instantiated locally, not network-spawned.
            hitEffect = Instantiate(bulletHitGeneric, transform.position - transform.forward, Quaternion.LookRotation(normal));
            hitEffect.GetComponent<Explosion>().SetOwner(owner);
        }
        else if(isFlamer && isServerBullet)
        {
            hitEffect = Instantiate(bulletHitGeneric, transform.position, Quaternion.identity);
            hitEffect.GetComponent<Fire>().SetOwner(owner);
            NetworkServer.Spawn(hitEffect);
        }
        

        // Fire objects manage their own lifetime in Fire.Start.
        if (!isFlamer)
        {
            Destroy(hitEffect, 10.0f);
        }
        
        Destroy(gameObject);
    }

    public void DestroyInstantly()
    {
        destroyInstantly = true;
    }
}
