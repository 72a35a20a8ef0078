/*
 * Marks a persistent object as coming from a review button; Awake keeps it across scene loads and
 * exposes it through the static Instance.
 */
using UnityEngine;

public class ReviewButtonData : MonoBehaviour
{
    public bool is_review_button;

    static GameObject mInstance;
    public static GameObject Instance
    {
        get
        {
            return mInstance;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        mInstance = gameObject;
    }

    void OnDestroy()
    {
        // GameObjectクリア
        mInstance = null;
    }
}
