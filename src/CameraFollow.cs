/*
 * Moves the camera over its target in the x/z plane while keeping its own height. Beyond 5 units
 * it closes in at up to 50 units per second; nearer, it eases in by a share of the remaining gap
 * each frame.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {

	public Transform target;
	private float normalSpeed = 5.0f;
	private float maxSpeed= 50.0f;



	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if(target!=null)
        {
            Vector2 mypos = new Vector2(transform.position.x, transform.position.z);
            Vector2 targetPos = new Vector2(target.position.x, target.position.z);
            Vector2 finalPos = new Vector2();
                      
            
            if (Vector2.Distance(mypos, targetPos) > 5)
            {
                finalPos = Vector2.MoveTowards(mypos, targetPos, maxSpeed * Time.deltaTime);
            }
            else
            {
                // At 60 fps that share is 5/60, about 8%, so the approach slows as the gap
                // shrinks.
                finalPos = Vector2.Lerp(mypos, targetPos, normalSpeed * Time.deltaTime);                
            }
            transform.position = new Vector3(finalPos.x, transform.position.y, finalPos.y);

        }
	}
}
