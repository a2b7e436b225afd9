/*
 * Slides each background layer horizontally against the player's offset from centerX, and each
 * layer moves by a fraction of the previous layer's distance.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParallaxManager : MonoBehaviour {

    public List<GameObject> parallaxBackgrounds;
    public float centerX = 31;
    public float startMultiplier = 1f;
    public float levelMultiplier = 0.5f;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        float thisMultiplier = startMultiplier;
        float pos = PlayerController.Instance.Location.x - centerX;
        for (int i = 0; i < parallaxBackgrounds.Count; i++)
        {
            Vector3 newPos = parallaxBackgrounds[i].transform.position;
            newPos.x = -pos * thisMultiplier;
            parallaxBackgrounds[i].transform.position = newPos;
            // With the defaults and the player at x 41, the layers sit at x -10, -5, -2.5 and so
            // on.
            thisMultiplier *= levelMultiplier;
        }
	}
}
