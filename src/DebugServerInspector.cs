/*
 * A component whose Start and Update methods run no code.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DebugServerInspector : MonoBehaviour
{
	private void Start()
	{
	}

	void Update()
	{
	}
}
