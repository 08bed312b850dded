using UnityEngine;

public static class TransformUtility
{
	public static void FindChildComponent<T>(this Transform transform, string childName, out T reference) where T : Component
	{
		Transform transform2 = transform.Find(childName);
		if (transform2 != null)
		{
			reference = transform2.GetComponent<T>();
		}
		else
		{
			reference = null;
		}
	}

	public static T FindChildComponent<T>(this Transform transform, string childName) where T : Component
	{
		Transform transform2 = transform.Find(childName);
		if (transform2 != null)
		{
			return transform2.GetComponent<T>();
		}
		return null;
	}

	public static string ToSceneString(this Transform transform, bool includeParentPath = true)
	{
		Transform transform2 = transform.parent;
		string text = transform.gameObject.name + "." + transform.gameObject.scene.name;
		if (!includeParentPath || transform2 == null)
		{
			return text;
		}
		string text2 = transform2.gameObject.name + ".";
		for (transform2 = transform2.parent; transform2 != null; transform2 = transform2.parent)
		{
			text2 = transform2.gameObject.name + "." + text2;
		}
		return text2 + text;
	}
}
