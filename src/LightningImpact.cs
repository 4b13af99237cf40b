/*
 * On Awake the impact mark gets a random spin about its local y axis. It then grows from zero to
 * full scale in about 0.1 s, stays for 60 s, fades its sprite's alpha to zero over about 10 s and
 * destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class LightningImpact : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    
    private void Awake()
    {
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        var angles = transform.localEulerAngles;
        angles.y = Random.Range(0f, 360f);
        transform.localEulerAngles = angles;
    }

    void Start()
    {
        StartCoroutine(animateFade());
    }

    private IEnumerator animateFade()
    {
        var t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime * 10);
            transform.localScale = Vector3.one * t;
            yield return null;
        }
        
        yield return new WaitForSeconds(60);
        // The color is read once, so only its alpha changes during the fade.
        var color2 = spriteRenderer.color;
        t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime / 10);
            color2.a = 1 - t;
            spriteRenderer.color = color2;
            yield return null;
        }
        
        Destroy(gameObject);
    }
}
