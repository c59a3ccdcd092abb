using UnityEngine;

public class DebugManager : MonoBehaviour
{
    public bool forceMobile = false;
    private static DebugManager instance;

    // Start is called before the first frame update
    void Start()
    {
        // The instance is set only in Start, so getInstance returns null before this object has
        // started.
        instance = this;    
    }

    public static DebugManager getInstance(){
        return instance;
    }
}
