/*
 * Extension methods on Transform: two forms of fetching a component from a named child, and a
 * dotted string naming an object, its ancestors and its scene.
 */
using UnityEngine;

public static class TransformUtility
{
	/// <summary>
	/// Both overloads yield null when Find finds no child or the child has no T.
	/// </summary>
	public static void FindChildComponent<T>(this Transform transform, string childName, out T reference) where T : Component
	{
		Transform child = transform.Find(childName);
		if (child != null)
		{
			reference = child.GetComponent<T>();
		}
		else
		{
			reference = null;
		}
	}

	public static T FindChildComponent<T>(this Transform transform, string childName) where T : Component
	{
		Transform child = transform.Find(childName);
		if (child != null)
		{
			return child.GetComponent<T>();
		}
		return null;
	}

	/// <summary>
	/// For example, Wheel under Car under Root in scene Level1 gives "Root.Car.Wheel.Level1", and
	/// without the parent path it gives "Wheel.Level1".
	/// </summary>
	public static string ToSceneString(this Transform transform, bool includeParentPath = true)
	{
		Transform ancestor = transform.parent;
		string nameInScene = transform.gameObject.name + "." + transform.gameObject.scene.name;
		if (!includeParentPath || ancestor == null)
		{
			return nameInScene;
		}
		string parentPath = ancestor.gameObject.name + ".";
		for (ancestor = ancestor.parent; ancestor != null; ancestor = ancestor.parent)
		{
			parentPath = ancestor.gameObject.name + "." + parentPath;
		}
		return parentPath + nameInScene;
	}
}
