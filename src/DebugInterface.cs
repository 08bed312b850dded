/*
 * Holds three message id constants and the delegate shapes used for debug commands. SendCommand,
 * HandleCommand and Alive all have empty bodies, so calling them does nothing.
 */
using UnityEngine;

public class DebugInterface
{
	public const int kMsgCommand = 1;
	public const int kMsgGetSceneInfo = 2;
	public const int kMsgSceneInfo = 3;

	public delegate void VCommand();
	public delegate void VCommand<ATy>(ATy arg);

	//================================================================================

	public static void SendCommand<ATy>(BufferedTCP.Connection conn, VCommand<ATy> func, ATy args)
	{
	}

	public static void HandleCommand(byte[] bytes)
	{
	}

	//================================================================================

	public static void Alive()
	{
	}
}
