/*
 * Reports each collision to the AudioManager as a crash sound. On entering a trigger that carries
 * DeadZone, it spawns an explosion tinted with its sprite colour, plays the explosion sound and
 * destroys itself.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
    AudioManager am;

    public GameObject explosion;

    private void Start()
    {
        am = FindObjectOfType<AudioManager>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<DeadZone>() != null)
        {
            Die();
        }
    }

    private void OnCollisionEnter2D(Collision2D coll)
    {
        am.PlayCrash();
    }

    private void Die()
    {
        GameObject go = Instantiate(explosion, transform.position, Quaternion.identity);

        FindObjectOfType<AudioManager>().PlayExplosion();

        go.GetComponent<ParticleSystem>().startColor =  GetComponent<SpriteRenderer>().color;

        Destroy(gameObject);
    }
}
