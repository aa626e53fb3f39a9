/*
 * Lets Unity serialize a dictionary. Before serialization the pairs are copied into two parallel
 * lists, and after deserialization the dictionary is rebuilt from those lists. While either
 * callback runs, initialized is false, and the mutators that check it do nothing without raising
 * an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class SerializableDictionary<T, K> : IDictionary<T, K>, ISerializationCallbackReceiver
{
	[SerializeField]
	private List<T> keys = new List<T>();

	[SerializeField]
	private List<K> values = new List<K>();

	/// <summary>
	/// Starts true and is false only inside the two serialization callbacks.
	/// </summary>
	private bool initialized = true;

	private Dictionary<T, K> dictionary = new Dictionary<T, K>();

	IEnumerator IEnumerable.GetEnumerator() { return ((IEnumerable)dictionary).GetEnumerator(); }

	/// <summary>
	/// Simply returns initialized, so it is true outside the callbacks.
	/// </summary>
	public bool IsLocked { 
		get { return initialized; }
	}
	
	/// <summary>
	/// The lists are rebuilt from scratch, so both follow the dictionary's enumeration order and
	/// keep the same length.
	/// </summary>
	public void OnBeforeSerialize()
	{
		initialized = false;
		keys.Clear();
		values.Clear();
		
		foreach(KeyValuePair<T, K> pair in dictionary)
		{
			keys.Add(pair.Key);
			values.Add(pair.Value);
		}
		initialized = true;
	}
	
	public void OnAfterDeserialize()
	{
		initialized = false;
		dictionary.Clear();
		
		// Keys past the end of the value list are dropped; a duplicate key keeps the later value.
		for(int i = 0; i < Mathf.Min(keys.Count, values.Count); i++)
		{
			dictionary[keys[i]] = values[i];
		}
		initialized = true;
	}

	public bool ContainsKey(T key)
	{
		return dictionary.ContainsKey(key);
	}

	public bool TryGetValue(T key, out K value)
	{
		return dictionary.TryGetValue(key, out value);
	}

	public ICollection<T> Keys
	{
		get { return dictionary.Keys; }
	}

	public ICollection<K> Values
	{
		get { return dictionary.Values; }
	}

	public void Add(T key, K value)
	{
		// This Add throws on a duplicate key, while the indexer setter replaces the value.
		if (initialized) dictionary.Add(key, value);
	}

	public bool Remove(T key)
	{
		if (initialized) return dictionary.Remove(key);
		return false;

	}

	public K this[T index]
	{
		// A missing key throws KeyNotFoundException; use TryGetValue or ContainsKey to probe.
		get { return dictionary[index]; }
		set { if (initialized) dictionary[index] = value; }
	}

	public void Add(KeyValuePair<T, K> item)
	{
		((ICollection<KeyValuePair<T, K>>)dictionary).Add(item);
	}

	public void Clear()
	{
		if (initialized) dictionary.Clear();
	}

	public bool Contains(KeyValuePair<T, K> item)
	{
		return ((ICollection<KeyValuePair<T, K>>)dictionary).Contains(item);
	}

	public void CopyTo(KeyValuePair<T, K>[] array, int arrayIndex)
	{
		((ICollection<KeyValuePair<T, K>>)dictionary).CopyTo(array, arrayIndex);
	}

	public bool Remove(KeyValuePair<T, K> item)
	{
		if (initialized) return ((ICollection<KeyValuePair<T, K>>)dictionary).Remove(item);
		return false;

	}
    
	public int Count
	{
		get { return dictionary.Count; }
	}

	public bool IsReadOnly
	{
		get { return ((ICollection<KeyValuePair<T, K>>)dictionary).IsReadOnly; }
	}

	public IEnumerator<KeyValuePair<T, K>> GetEnumerator()
	{
		return dictionary.GetEnumerator();
	}
}
