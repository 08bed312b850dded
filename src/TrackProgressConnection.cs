using UnityEngine;

[AddComponentMenu("TrackProgressConnection")]
public class TrackProgressConnection : MonoBehaviour, ITrackProgressConnection
{
    void Awake()
    {
        
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnable() {

    }
    
    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnDisable() {
    }

    private void OnDestroy() {
    }
}
