using UnityEngine;
using Jaltalia.Model;

/// <summary>
/// Every method here is empty.
/// </summary>
public class DebugTab : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void DebugMenu()
    {
    }


    void OnDestroy()
    {
    }
}
