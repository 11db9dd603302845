using UnityEngine;

public class Muzzleflash : MonoBehaviour {

	public Light l;
	public ParticleSystem ps;
	float lightFadeSpeed = 16.0f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (l.intensity > 0) {
			// The flash fades from 8 to 0 in about 0.5 s at 16 per second. Intensity can go
			// slightly below 0, which ends the fade.
			l.intensity -= lightFadeSpeed * Time.deltaTime;
		}
	}

	public void Trigger() {
		ps.Play ();
		l.intensity = 8;
	}
}
