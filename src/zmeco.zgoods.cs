/*
 * Builds a dictionary with a fixed set of keys that describes a bought-currency grant from the
 * quantity, goods name, pack name and paid figures, together with the player's Facebook login
 * state and the numeric primary id from zdkinit.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.Services.Common;

public partial class zmeco : MonoBehaviour
{
	public class zgoods
	{
		private Dictionary<string, object> oGoodDescription;

		public zgoods(int nQuantity, string sGoodsName, string sPackName, int nPaidAmount, int nPaidBalance, int nTotalBalance)
		{
			oGoodDescription = new Dictionary<string, object>();
			oGoodDescription.Add("class", "User Bought Currency");
			oGoodDescription.Add("amount1", nQuantity);
			oGoodDescription.Add("clientId", nQuantity);
			oGoodDescription.Add("currencyX", sGoodsName);
			oGoodDescription.Add("currencyFlow", "paid_grant");
			oGoodDescription.Add("family", "User bought " + sGoodsName);
			oGoodDescription.Add("freeAmount", 1);
			oGoodDescription.Add("freeBalance", 1);
			oGoodDescription.Add("genus", "User completed level");
			oGoodDescription.Add("goodsName", sGoodsName);
			oGoodDescription.Add("goodsSubType", "null");
			oGoodDescription.Add("goodsType", "Consumable");
			oGoodDescription.Add("itemCode", sPackName);
			oGoodDescription.Add("paidAmount", nPaidAmount);
			oGoodDescription.Add("paidBalance", nPaidBalance);
			// The social network is Facebook when the Facebook SDK reports a login, and Anonymous
			// otherwise.
			Snid value = Snid.Anonymous;
			if (FB.IsLoggedIn)
			{
				value = Snid.Facebook;
			}
			oGoodDescription.Add("primarySn", value);
			string primaryZid = zdkinit.GetPrimaryZid();
			// Convert.ToInt32 throws FormatException for a non-numeric id and OverflowException
			// for a value outside the int range, and turns a null id into 0.
			int value2 = Convert.ToInt32(primaryZid);
			oGoodDescription.Add("primaryZid", value2);
			oGoodDescription.Add("totalAmount", nTotalBalance);
			oGoodDescription.Add("valueX", 0);
		}
	}
}
