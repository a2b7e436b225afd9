using UnityEngine;

/// <summary>
/// Textfloat up: when spawned, this will float up. The element is also destroyed after a set lifetime in seconds.
/// </summary>
public class TextFloatUp : MonoBehaviour
{
    public float lifetime = 5;
    public float upTilesPerSecond = 0.5f;
    private float elapsed;

    private RectTransform rt;

    // Start is called before the first frame update
    void Start()
    {
        rt = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        // Rises upTilesPerSecond each second and destroys itself after lifetime seconds.
        elapsed += Time.deltaTime;
        if (elapsed > lifetime)
        {
            Destroy(gameObject);
            return;
        }

        rt.Translate(0, upTilesPerSecond * Time.deltaTime, 0);
    }
}
