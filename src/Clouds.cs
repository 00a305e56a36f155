using UnityEngine;

/// <summary>
/// Scrolls the material's texture horizontally at speed units per second to animate clouds.
/// </summary>
public class Clouds : MonoBehaviour {

    public float speed;
    Vector2 offset;
    Material material;

    // Use this for initialization
    void Start () {
        // Accessing material creates a per-renderer instance, so other objects are unaffected.
        material = GetComponent<MeshRenderer>().material;
    }

    // Update is called once per frame
    void Update () {
        offset = material.mainTextureOffset;
        offset.x -= speed * Time.deltaTime;

        material.mainTextureOffset = offset;
    }

}
