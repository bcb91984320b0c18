using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A list of strings that can be held by a var (StringListVar).
/// </summary>
[Serializable]
public class StringList : IEnumerable<string>
{
	public List<string> m_elements = new List<string>();

	public int Count => m_elements.Count;

	public string this[int index]
	{
		get => m_elements[index];
		set => m_elements[index] = value;
	}

	public void Add(string item) => m_elements.Add(item);

	public string GetRandomElement() => m_elements[UnityEngine.Random.Range(0, m_elements.Count)];

	public IEnumerator<string> GetEnumerator() => m_elements.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
