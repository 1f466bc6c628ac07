/*
 * Builds a coin-purchase product's working cost and quantity in Set. Set copies the serialized
 * values and then adds offsets from the "Coin" game-config entry matching the product ID. Cost
 * then applies the current percent discount. Set must run before Quantity, OriginalCost or Cost
 * are read, since it is the only place their fields are assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CoinPurchaseProduct
{
	[Serializable]
	public class IncludedGift
	{
		public zFriendFlixUser.GiftTypes m_GiftType;

		public int m_Quantity;

		public bool m_InBox;
	}

	[SerializeField]
	private string m_ID;

	[SerializeField]
	private int m_Cost;

	[SerializeField]
	private int m_Quantity;

	private CObfuscatedInt m_oObfuscatedCost;

	private CObfuscatedInt m_oObfuscatedQuantity;

	private CObfuscatedInt m_oObfuscatedDiscountPercent = new CObfuscatedInt(0);

	private CObfuscatedInt m_CostBase;

	private CObfuscatedInt m_QuantityBase;

	public List<IncludedGift> m_IncludedGifts;

	private bool m_initialized;

	public string ID
	{
		get
		{
			return m_ID;
		}
	}

	public int Quantity
	{
		get
		{
			return m_oObfuscatedQuantity;
		}
	}

	public int DiscountPercentOff
	{
		get
		{
			return m_oObfuscatedDiscountPercent;
		}
		set
		{
			// Values outside 0–100 are ignored and the previous discount stays.
			if (value >= 0 && value <= 100)
			{
				m_oObfuscatedDiscountPercent = value;
			}
		}
	}

	public bool IsDiscounted
	{
		get
		{
			return m_oObfuscatedDiscountPercent > 0;
		}
	}

	public int OriginalCost
	{
		get
		{
			return m_oObfuscatedCost;
		}
	}

	public int Cost
	{
		get
		{
			if (IsDiscounted)
			{
				// Integer division truncates the discount: cost 150 at 15% gives 22, so Cost
				// returns 128.
				int num = (int)m_oObfuscatedCost * DiscountPercentOff / 100;
				return m_oObfuscatedCost - num;
			}
			return m_oObfuscatedCost;
		}
	}

	public void Set()
	{
		// Base values are captured once, so each later Set call restarts from the serialized
		// figures rather than adding the config offsets again.
		if (!m_initialized)
		{
			m_CostBase = new CObfuscatedInt(m_Cost);
			m_QuantityBase = new CObfuscatedInt(m_Quantity);
			m_initialized = true;
		}
		m_oObfuscatedQuantity = new CObfuscatedInt(m_QuantityBase);
		m_oObfuscatedCost = new CObfuscatedInt(m_CostBase);
		string value;
		if (GameConfig.TryGetValue("Coin", m_ID, out value))
		{
			// The value is read as "costOffset,quantityOffset". Fields that fail to parse, and any
			// fields after the second, are skipped.
			string[] array = value.Split(',');
			int result = 0;
			int result2 = 0;
			for (int i = 0; i < array.Length; i++)
			{
				switch (i)
				{
				case 0:
					if (int.TryParse(array[i], out result))
					{
						m_oObfuscatedCost += result;
					}
					break;
				case 1:
					if (int.TryParse(array[i], out result2))
					{
						m_oObfuscatedQuantity += result2;
					}
					break;
				}
			}
		}
	}
}
