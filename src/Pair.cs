/*
 * Generic pair structs plus extensions that copy one member of each pair in a sequence into an
 * array.
 */
using UnityEngine;
using System.Collections;
using System.Linq;


public struct Pair<T>
{
	public T first;
	public T second;

	public Pair(T first, T second)
	{
		this.first = first;
		this.second = second;
	}

	/// <summary>
	/// Any key above zero reaches second; zero and negative keys reach first.
	/// </summary>
	public T this[int key]
	{
		get
		{
			return key > 0 ? second : first;
		}
		set
		{
			if(key > 0)
				second = value;
			else
				first = value;
		}
	}

	public override string ToString()
	{
		return string.Format("Pair({0}, {1})", first, second);
	}

	/// <summary>
	/// Combines the member hashes with the 17/23 multiply-add scheme, treating null members as 0.
	/// </summary>
	public override int GetHashCode()
	{
		int hash = 17;
		hash = hash * 23 + (first == null ? 0 : first.GetHashCode());
		hash = hash * 23 + (second == null ? 0 : second.GetHashCode());
		return hash;
	}
}

public struct Pair<T1, T2>
{
	public T1 first;
	public T2 second;
}

public static class PairHelper
{

	/// <summary>
	/// container is enumerated twice, once by Count to size the array and once to fill it in order.
	/// </summary>
	public static T1[] ToArray1<T1, T2>(this System.Collections.Generic.IEnumerable<Pair<T1, T2>> container)
	{
		int count = 0;
		T1[] lookupArray = new T1[container.Count()];
		
		foreach(Pair<T1, T2> crossRef in container)
		{
			lookupArray[count] = crossRef.first;
			count++;
		}
		return lookupArray;
	}

	public static T2[] ToArray2<T1, T2>(this System.Collections.Generic.IEnumerable<Pair<T1, T2>> container)
	{
		int count = 0;
		T2[] lookupArray = new T2[container.Count()];
		
		foreach(Pair<T1, T2> crossRef in container)
		{
			lookupArray[count] = crossRef.second;
			count++;
		}
		return lookupArray;
	}

	/// <summary>
	/// Fills from the end backwards, so pairs whose seconds are a, b, c yield c, b, a.
	/// </summary>
	public static T2[] ToArrayReverse2<T1, T2>(this System.Collections.Generic.IEnumerable<Pair<T1, T2>> container)
	{
		int count = container.Count();
		T2[] lookupArray = new T2[count];
		
		foreach(Pair<T1, T2> crossRef in container)
		{
			lookupArray[--count] = crossRef.second;
		}
		return lookupArray;
	}
}
