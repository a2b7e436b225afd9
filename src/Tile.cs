using UnityEngine;

/// <summary>
/// Carries no logic; the code shown addresses tiles through LevelManager coordinates.
/// </summary>
public class Tile : MonoBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
