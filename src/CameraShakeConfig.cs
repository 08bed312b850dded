using TMPro;
using UnityEngine;

// defines parameters for camera shake

[CreateAssetMenu(menuName = "Trails/Effects/Camera Shake")]
public class CameraShakeConfig : ScriptableObject
{

}
