/*
 * Plays a one-shot flash on a sprite. Each fixed step fades it and grows it by a shrinking
 * increment, and the object is destroyed once alpha reaches zero.
 */
using UnityEngine;

namespace Jaltalia
{

public class LightEffect : MonoBehaviour
{
    private float alpha;
    private float scale;
    private float scale_delta;
    private SpriteRenderer spriteRenderer;

    // Start is called before the first frame update
    void Start()
    {
        alpha = 1f;
        scale = 0.5f;
        scale_delta = 0.09f;
        gameObject.transform.localScale = new Vector3(scale, scale, 1);
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void FixedUpdate()
    {
        // Starting from alpha 1 and losing 0.06 per step, the sprite shows for 16 steps and is
        // destroyed on the 17th. By then it reaches about scale 1.34, which is 0.5 plus 0.09 +
        // 0.085 + … + 0.015.
        alpha -= 0.06f;
        scale += scale_delta;
        scale_delta -= 0.005f;
        if (scale_delta < 0)
        {
            scale_delta = 0;
        }

        if (alpha > 0)
        {
            spriteRenderer.color = new Color(1, 1, 1, alpha);
            gameObject.transform.localScale = new Vector3(scale, scale, 1);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
}
