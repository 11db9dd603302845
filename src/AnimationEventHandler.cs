/*
 * Plays a random footstep clip through the attached AudioSource when PlayFootStep is called, then
 * ignores further calls until Update has counted the 0.2-second cooldown back down to zero.
 */
using UnityEngine;

public class AnimationEventHandler : MonoBehaviour {

	public AudioClip[] footsteps;

	private float curFootStepDelay;
	private float footStepDelay= 0.2f;

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	    if(curFootStepDelay>0)
        {
            curFootStepDelay -= Time.deltaTime;
        }
	}

    public void PlayFootStep()
    {
        if(curFootStepDelay>0)
        {
            return;
        }
        GetComponent<AudioSource>().PlayOneShot(footsteps[Random.Range(0, footsteps.Length)]);
        curFootStepDelay = footStepDelay;
    }


}
