/*
 * On creation, plays a random explosion sound, schedules its own removal after 10 seconds, and
 * applies falloff damage and a physics push to colliders in range that a line-of-sight ray
 * reaches. Update then fades its light. SetOwner must be called before Start runs, since the
 * damage is credited to that owner.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Explosion : MonoBehaviour
{
    public LayerMask ignoreLayers;
    public float range = 10;
    public float damage = 150;
    private float lightFade = 8;
    public AudioClip[] explosionSFX;

    NetworkInstanceId owner;
    // Use this for initialization
    void Start()
    {
        GetComponent<AudioSource>().PlayOneShot(explosionSFX[Random.Range(0, explosionSFX.Length)]);
        Destroy(gameObject, 10);
        Collider[] collidersInRange = Physics.OverlapSphere(transform.position, range);
        foreach (Collider target in collidersInRange)
        {

			bool canHit = false;
			bool hitCheck = false;
                     
            Health health = target.GetComponent<Health>();
			if (health != null)
			{
				Debug.DrawRay (transform.position + Vector3.up, target.transform.position - (transform.position + Vector3.up), Color.green, 10);
                RaycastHit hit;
                // The ray is cast from one unit above the centre towards the target's pivot. It
                // counts as unobstructed only when the first collider hit is the target itself.
                Physics.Raycast(transform.position + Vector3.up, target.transform.position - (transform.position + Vector3.up),out hit, range);
				hitCheck = true;
				if(hit.collider == target)
				{
					canHit = true;
				}
				Debug.Log("Raycast hit " + hit.collider);
                if (canHit)
                {
                    
                    float dist = Vector3.Distance(transform.position, target.transform.position);                    
                    // Damage falls off linearly: with range 10 and damage 150, a target 4 units
                    // away gets 1 - 0.4 = 0.6, so it takes 90 damage.
                    float dmgMod = 1-(dist / range);
					Debug.Log ("Explosion " + dist + " units away causes " + dmgMod + "% (" + (damage*dmgMod) + ") damage");
                    // OverlapSphere returns colliders whose bounds touch the sphere, so a pivot at
                    // or beyond the range gives a modifier of zero or less and is skipped.
                    if (dmgMod > 0)
                    {
                        health.TakeDamage(damage * dmgMod, owner);
                    }
                }


        }
            Rigidbody rb = target.GetComponent<Rigidbody>();
            if (rb != null)
            {
                RaycastHit hit2;
                Physics.Raycast(transform.position + Vector3.up, target.transform.position - (transform.position + Vector3.up), out hit2, range);

                Debug.DrawRay(transform.position + Vector3.up, target.transform.position - (transform.position + Vector3.up), Color.yellow, 10);
                // canHit may already be true from the health check above, so a damaged target is
                // pushed even if this second ray misses.
                if (hit2.collider == target)
                {
                    canHit = true;
                    
                }
                
                Debug.Log("Raycast hit " + hit2.collider + " collider " + target);
                if (canHit)
                {
                    rb.AddExplosionForce(1000, transform.position, range);
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (GetComponent<Light>().intensity > 0)
        {
            GetComponent<Light>().intensity -= lightFade * Time.deltaTime;
        }
    }

    public void SetOwner(NetworkInstanceId id)
    {
        owner = id;
    }
}
