/*
 * Plays one randomly chosen clip from sfx once when the object starts.
 */
using UnityEngine;

public class PlayRandomSFX : MonoBehaviour {

	public AudioClip[] sfx;

	// Use this for initialization
	void Start () {
		GetComponent<AudioSource> ().PlayOneShot (sfx [Random.Range (0, sfx.Length)]);
	}
}
