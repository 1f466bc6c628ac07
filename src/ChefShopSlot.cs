/*
 * Stores a chef shop outfit string on a scene object.
 */
using WelmeRa;
using System.Xml.Serialization;
using UnityEngine;

public class ChefShopSlot : MonoBehaviour
{
	public string m_ChefShopOutfit;
}
