/*
 * Runs a networked fire patch that damages any Health inside its trigger and credits the owner set
 * through SetOwner. The server alone decides the lifetime and counts down the synced setAliveTime.
 * Every client ramps sound and light up while that value is positive, then disables the trigger
 * and fades them once it reaches zero.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Fire : NetworkBehaviour
{
    public Light fireLight;
    private float minAliveTime = 1;
    private float maxAliveTime = 5;

    private float stayAliveChance = 0.2f;
    private float damagePerSecond = 20;

    NetworkInstanceId owner;
    

    [SyncVar]
    private float setAliveTime = 8;

    private AudioSource audio;

    // Use this for initialization
    void Start()
    {
        audio = GetComponent<AudioSource>();

        if (!isServer)
            return;
        // Only 20% of fires linger, for setAliveTime plus 10 seconds (18 by default); the rest
        // vanish after half a second.
        if (Random.value <= stayAliveChance)
        {
            Destroy(gameObject, setAliveTime + 10.0f);
        }
        else
        {
            Destroy(gameObject, 0.5f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (setAliveTime <= 0)
        {
            GetComponent<SphereCollider>().enabled = false;
            if (audio.volume > 0)
            {
                audio.volume -= Time.deltaTime;
            }
            if (fireLight.intensity > 0)
            {
                fireLight.intensity -= Time.deltaTime * 8;
            }            
        }
        else
        {
            if (audio.volume < 1)
            {
                audio.volume += Time.deltaTime;
            }
            if (fireLight.intensity < 8)
            {
                fireLight.intensity += Time.deltaTime * 8;
            }
        }
        if (!isServer)
            return;
        setAliveTime -= Time.deltaTime;
    }

    void OnTriggerStay(Collider c)
    {
        Health health = c.GetComponent<Health>();
        if (health != null)
        {
            // Damage is scaled by the frame time, so it builds at about 20 per second while a
            // collider stays inside.
            health.TakeDamage(damagePerSecond*Time.deltaTime, owner);
        }
    }

	public void SetOwner(NetworkInstanceId id)
	{
        owner = id;
	}
}
