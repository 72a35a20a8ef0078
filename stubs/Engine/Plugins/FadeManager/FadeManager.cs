// Stands in for the FadeManager add-on: loads a scene after a fade of the given length (nothing is drawn).
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FadeManager : MonoBehaviour
{
    static FadeManager instance;

    public static FadeManager Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("FadeManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<FadeManager>();
            }
            return instance;
        }
    }

    public void LoadScene(string scene, float interval) { StartCoroutine(Fade(scene, interval)); }

    IEnumerator Fade(string scene, float interval)
    {
        yield return new WaitForSeconds(interval);
        SceneManager.LoadScene(scene);
    }
}
