using System;
using System.Collections.Generic;

namespace CYTERIA
{
	/// <summary>
	/// A dictionary of dictionaries: the inner dictionary of a first key is made on first use.
	/// </summary>
	public class L2Dictionary<TKey1, TKey2, TValue> : Dictionary<TKey1, Dictionary<TKey2, TValue>>
	{
		public new Dictionary<TKey2, TValue> this[TKey1 key]
		{
			get {
				Dictionary<TKey2, TValue> inner;
				if (!TryGetValue(key, out inner))
					base[key] = inner = new Dictionary<TKey2, TValue>();
				return inner;
			}
		}
	}

	/// <summary>
	/// A cell's default height in dip and the display type it registers under.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class CustomCellAttribute : Attribute
	{
		public int Height { get; set; }
		public string DisplayType { get; set; }
	}
}
