/*
 * Picks a message for a quantity from a list of ranges and formats the quantity into it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class QuantityRangeStrings {
	[Serializable]
	public class QuantityRangeString {
		public int m_MinQuantity;
		public bool m_HasMax;
		public int m_MaxQuantity;
		public string m_Message;

	}

	public List<QuantityRangeString> m_Strings;

	public string GetString(int quantity) {
		// The first entry whose range holds the quantity wins, so order matters. For example, with
		// 1–5 listed before 1+, a quantity of 3 takes the first.
		foreach(QuantityRangeString qrs in m_Strings) {
			if(quantity >= qrs.m_MinQuantity) {
				if(!qrs.m_HasMax || quantity <= qrs.m_MaxQuantity) {
					return string.Format(qrs.m_Message, quantity);
				}
			}
		}
		// A quantity that no range holds gives an empty string.
		return string.Empty;
	}
}
