using UnityEngine;

/// <summary>
/// Appearance animation of a map master notice image: it grows from nothing to full size once
/// shown. The growth runs in Update, so it starts when the loader activates the image.
/// </summary>
public class MapMasterAnimation : MonoBehaviour
{
    private const float DURATION = 0.3f;

    private float elapsed;
    private bool playing;

    public void Animate()
    {
        elapsed = 0f;
        playing = true;
        transform.localScale = Vector3.zero;
    }

    void Update()
    {
        if (!playing) return;
        elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(elapsed / DURATION);
        transform.localScale = new Vector3(t, t, 1f);
        playing = t < 1f;
    }
}
