/*
 * Holds a fixed port number and static host-call helpers. Both CallOnHost overloads do nothing,
 * and IsConnected always returns false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DebugServer : MonoBehaviour
{
	public const int kPort = 37322;

	//================================================================================

	public static void CallOnHost<ATy>(DebugInterface.VCommand<ATy> func, ATy args)
	{
	}

	public static void CallOnHost(DebugInterface.VCommand func)
	{
	}

	public static bool IsConnected()
	{
		return false;
	}
}
