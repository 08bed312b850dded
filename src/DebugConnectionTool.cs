/*
 * Declares a class that currently has no fields or methods.
 */
using System.Net.Sockets;
using UnityEngine;

public class DebugConnectionTool
{

}
