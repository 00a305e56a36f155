/*
 * Polls its particle system, children included, every delaytime seconds and deactivates the
 * GameObject once nothing is still alive; deactivation stops the coroutine, and OnEnable starts a
 * new one when the object is reactivated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 
 
[RequireComponent(typeof(ParticleSystem))]
public class AutoDestory : MonoBehaviour
{
	public float delaytime = 0.5f;

    void OnEnable ()
    {
        StartCoroutine("CheckIfAlive");
    }
 
    IEnumerator CheckIfAlive ()
    {
        while(true) {
            yield return new WaitForSeconds(delaytime);
            if(!GetComponent<ParticleSystem>().IsAlive(true)) {
                gameObject.SetActive(false);
            }
        }
    }
}
