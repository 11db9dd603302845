using UnityEngine;

public class MinimapDot : MonoBehaviour {

	Material mat;
	float triggerTime;

	// Use this for initialization
	void Start () {
		mat = GetComponent<Renderer> ().material;
	}
	
	// Update is called once per frame
	void Update () {
		// Alpha fades only after the first two of the three triggered seconds have passed.
		if (mat.color.a > 0 && triggerTime < 1.0f) {
			Color c = mat.color;
			c.a -= Time.deltaTime;
			mat.color = c;
		}

		if (triggerTime > 0) {
			triggerTime -= Time.deltaTime;
		}
	}

	public void Trigger() {
		// Sets the dot fully opaque and restarts the fade countdown.
		triggerTime = 3.0f;
		Color c = mat.color;
		c.a = 1.0f;
		mat.color = c;
	}
}
