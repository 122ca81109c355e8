/*
 * A string-keyed property bag that implements the generic and non-generic dictionary interfaces by
 * forwarding to one inner Dictionary. Every read path ends in Get, which yields null for a missing
 * key instead of throwing. Every write path ends in Set, which overwrites, so Add never fails on a
 * duplicate key. Get<T> adds conversions on top: enum names are parsed from strings, int or double
 * becomes float, arrays are rebuilt with the requested element type, and nested dictionaries are
 * wrapped in a fresh Dbase.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class Dbase : IDictionary<string, object>, ICollection<KeyValuePair<string, object>>, IEnumerable<KeyValuePair<string, object>>, IEnumerable, IDictionary, ICollection
{
	/// <summary>
	/// Backing store for every interface member; the Data setter replaces it wholesale.
	/// </summary>
	private Dictionary<string, object> m_Data;

	bool IDictionary.IsFixedSize => ((IDictionary)m_Data).IsFixedSize;

	bool IDictionary.IsReadOnly => ((IDictionary)m_Data).IsReadOnly;

	ICollection IDictionary.Keys => ((IDictionary)m_Data).Keys;

	ICollection IDictionary.Values => ((IDictionary)m_Data).Values;

	/// <summary>
	/// A key that is not a string fails the cast with InvalidCastException before any lookup.
	/// </summary>
	object IDictionary.this[object key]
	{
		get
		{
			return Get((string)key);
		}
		set
		{
			Set((string)key, value);
		}
	}

	void IDictionary.Add(object key, object value)
	{
		Add((string)key, value);
	}

	void IDictionary.Clear()
	{
		Clear();
	}

	bool IDictionary.Contains(object key)
	{
		return ContainsKey((string)key);
	}

	void IDictionary.Remove(object key)
	{
		Remove((string)key);
	}

	/// <summary>
	/// Forwards to TryGet with T inferred as object, so no cast can fail and only a missing or null
	/// value returns false.
	/// </summary>
	private bool IDictionaryTryGetValue(string key, out object value)
	{
		return TryGet(key, out value);
	}

	public int Count => ((ICollection)m_Data).Count;

	bool ICollection.IsSynchronized => ((ICollection)m_Data).IsSynchronized;

	object ICollection.SyncRoot => ((ICollection)m_Data).SyncRoot;

	void ICollection.CopyTo(Array array, int index)
	{
		((ICollection)m_Data).CopyTo(array, index);
	}

	ICollection<string> IDictionary<string, object>.Keys => ((IDictionary<string, object>)m_Data).Keys;

	ICollection<object> IDictionary<string, object>.Values => ((IDictionary<string, object>)m_Data).Values;

	/// <summary>
	/// Routed through the explicit implementation, so this is the inner dictionary's live key
	/// collection, not a snapshot.
	/// </summary>
	public ICollection<string> Keys => ((IDictionary<string, object>)this).Keys;

	public ICollection<object> Values => ((IDictionary<string, object>)this).Values;

	/// <summary>
	/// Reading a missing key returns null rather than throwing KeyNotFoundException; assigning adds
	/// or replaces.
	/// </summary>
	public object this[string key]
	{
		get
		{
			return Get(key);
		}
		set
		{
			Set(key, value);
		}
	}

	/// <summary>
	/// Ends in Set, so adding an existing key replaces its value where Dictionary.Add would throw
	/// ArgumentException.
	/// </summary>
	void IDictionary<string, object>.Add(string key, object value)
	{
		Add(key, value);
	}

	bool IDictionary<string, object>.ContainsKey(string key)
	{
		return ContainsKey(key);
	}

	bool IDictionary<string, object>.Remove(string key)
	{
		return Remove(key);
	}

	bool IDictionary<string, object>.TryGetValue(string key, out object value)
	{
		return TryGet(key, out value);
	}

	int ICollection<KeyValuePair<string, object>>.Count => ((ICollection<KeyValuePair<string, object>>)m_Data).Count;

	bool ICollection<KeyValuePair<string, object>>.IsReadOnly => ((ICollection<KeyValuePair<string, object>>)m_Data).IsReadOnly;

	void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
	{
		Add(item);
	}

	void ICollection<KeyValuePair<string, object>>.Clear()
	{
		Clear();
	}

	/// <summary>
	/// Delegates to the key-only Contains, so the pair's value is ignored.
	/// </summary>
	bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
	{
		return Contains(item);
	}

	void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
	{
		((ICollection<KeyValuePair<string, object>>)m_Data).CopyTo(array, arrayIndex);
	}

	bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
	{
		return Remove(item);
	}

	IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
	{
		return ((IEnumerable<KeyValuePair<string, object>>)m_Data).GetEnumerator();
	}

	IDictionaryEnumerator IDictionary.GetEnumerator()
	{
		return ((IDictionary)m_Data).GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return ((IEnumerable)m_Data).GetEnumerator();
	}

	/// <summary>
	/// Hands out the inner dictionary itself, so changes made through the result show up in this
	/// Dbase and the reverse.
	/// </summary>
	public static implicit operator Dictionary<string, object>(Dbase db)
	{
		return db.m_Data;
	}

	/// <summary>
	/// The setter swaps the backing dictionary; entries of the previous one are no longer seen.
	/// </summary>
	public Dictionary<string, object> Data
	{
		get
		{
			return m_Data;
		}
		set
		{
			m_Data = value;
		}
	}

	public Dbase()
	{
		m_Data = new Dictionary<string, object>();
	}

	public Dbase(int capacity)
	{
		m_Data = new Dictionary<string, object>(capacity);
	}

	/// <summary>
	/// Entries are copied one by one through the virtual Set, so a subclass override sees each of
	/// them; values are shared by reference, not cloned.
	/// </summary>
	public Dbase(Dictionary<string, object> db)
		: this(db.Count)
	{
		foreach (KeyValuePair<string, object> pair in db)
		{
			Set(pair.Key, pair.Value);
		}
	}

	public Dbase(Dbase db)
		: this(db.Count)
	{
		foreach (KeyValuePair<string, object> pair in db)
		{
			Set(pair.Key, pair.Value);
		}
	}

	/// <summary>
	/// Reads alternating key and value arguments. For ("hp", 10, 5, "x", "name") the capacity is 2
	/// and hp is set to 10. The pair with key 5 is skipped because its key is not a string. The
	/// trailing unpaired "name" is never reached, since the loop stops at Length - 1.
	/// </summary>
	public Dbase(params object[] paras)
		: this(paras.Length / 2)
	{
		for (int i = 0; i < paras.Length - 1; i += 2)
		{
			if (paras[i] is string)
			{
				Set((string)paras[i], paras[i + 1]);
			}
		}
	}

	/// <summary>
	/// Missing keys and keys stored with null both come back as null; ContainsKey tells them apart.
	/// </summary>
	public object Get(string key)
	{
		object value;
		m_Data.TryGetValue(key, out value);
		return value;
	}

	/// <summary>
	/// A null or missing value yields default(T), e.g. 0 for int. The checks run in order: enum,
	/// float, array, nested dictionary. Anything else is a plain cast, which for value types is an
	/// unboxing that needs the exact stored type, so a boxed long read as int throws
	/// InvalidCastException.
	/// </summary>
	public T Get<T>(string key)
	{
		object value = Get(key);
		if (value == null)
		{
			return default(T);
		}
		if (typeof(T).IsEnum)
		{
			return ToEnum<T>(value);
		}
		if (typeof(T) == typeof(float))
		{
			return ToFloat<T>(value);
		}
		if (typeof(T).IsArray)
		{
			return ToArray<T>(value);
		}
		// Each call builds a new Dbase copied from the stored dictionary, so writes to the result
		// do not reach the stored value; T must accept a Dbase or the cast throws.
		if (value is Dictionary<string, object>)
		{
			return (T)(object)new Dbase((Dictionary<string, object>)value);
		}
		return (T)value;
	}

	/// <summary>
	/// Unlike Get&lt;T&gt;, no conversion is attempted. A value of the wrong type throws
	/// InvalidCastException instead of returning false, and a stored null reports false like a
	/// missing key.
	/// </summary>
	public bool TryGet<T>(string key, out T value)
	{
		object _value = Get(key);
		if (_value == null)
		{
			value = default(T);
			return false;
		}
		value = (T)_value;
		return true;
	}

	public void Set<T>(string key, T value)
	{
		m_Data[key] = value;
	}

	public virtual void Set(string key, object value)
	{
		m_Data[key] = value;
	}

	public void Add(KeyValuePair<string, object> item)
	{
		Add(item.Key, item.Value);
	}

	public void Add<T>(string key, T value)
	{
		Set(key, value);
	}

	public void Clear()
	{
		m_Data.Clear();
	}

	public bool Contains(KeyValuePair<string, object> item)
	{
		return ContainsKey(item.Key);
	}

	public bool ContainsKey(string key)
	{
		return m_Data.ContainsKey(key);
	}

	public bool Remove(KeyValuePair<string, object> item)
	{
		return Remove(item.Key);
	}

	public bool Remove(string key)
	{
		return m_Data.Remove(key);
	}

	/// <summary>
	/// Strings are parsed as enum member names with Enum.Parse, which throws ArgumentException for
	/// an unknown name. Other values are cast directly, which works when the boxed value matches
	/// the enum or its underlying type.
	/// </summary>
	private T ToEnum<T>(object value)
	{
		if (value is string)
		{
			return (T)Enum.Parse(typeof(T), (string)value);
		}
		else
		{
			return (T)value;
		}
	}

	/// <summary>
	/// A boxed int 3 becomes 3f and a boxed double 2.5 becomes 2.5f; any other type must already be
	/// a boxed float or the cast throws.
	/// </summary>
	private T ToFloat<T>(object value)
	{
		Type valueType = value.GetType();
		if (valueType == typeof(int))
		{
			return (T)(object)(float)((int)value);
		}
		else if (valueType == typeof(double))
		{
			return (T)(object)(float)((double)value);
		}
		else
		{
			return (T)value;
		}
	}

	/// <summary>
	/// A value already of type T is returned as is. Otherwise it must be an Array; its elements are
	/// collected into an ArrayList and copied into a new array of T's element type. An object[]
	/// holding strings, read as string[], yields a new string[]; an element that does not fit the
	/// element type makes ToArray throw.
	/// </summary>
	private T ToArray<T>(object value)
	{
		if (value is T)
		{
			return (T)value;
		}
		Array array = (Array)value;
		Type element_type = typeof(T).GetElementType();
		ArrayList list = new ArrayList();
		foreach (var ele in array)
		{
			list.Add(ele);
		}
		return (T)(object)list.ToArray(element_type);
	}


}
