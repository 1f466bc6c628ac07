using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Holds one app request decoded from JSON, plus the raw text so it can be written back unchanged.
/// </summary>
public class AppRequest
{
	public zFriendFlixUser.GiftTypes m_GiftType;
	public bool m_IsRequest;
	public string m_Msg = string.Empty;
	/// <summary>
	/// Stays -1 when no gift key is found under "data".
	/// </summary>
	public int m_Quantity = -1;
	public DateTime m_Created;
	public string m_RawData = string.Empty;

	public zUser m_From;

	private bool m_Accepted;

	public AppRequest()
	{
	}

	/// <summary>
	/// Repeat calls do nothing once onAcceptGift has set m_Accepted, so the gift is granted and
	/// tracked once.
	/// </summary>
	public void acceptGift()
	{
		if(m_Accepted == false)
		{
			zFriendFlixUser.acceptGift(m_GiftType, m_Quantity, false, null);

			onAcceptGift(true);

			Analytics.TrackMessageClick(
				"request",
				m_GiftType.ToString(),
				"requested",
				null,
				m_Quantity.ToString(),
				null,
				null);
		}
	}

	public System.Collections.IEnumerator tryAcceptGiftAsync(zFriendFlixUser.CAsyncOperationResult oResult)
	{
		yield break;
	}

	/// <summary>
	/// Only the first call with true marks the request accepted, runs type handling and raises the
	/// event.
	/// </summary>
	void onAcceptGift(bool bAccepted)
	{
		if (bAccepted && m_Accepted == false)
		{
			m_Accepted = true;

			switch (m_GiftType)
			{
			case zFriendFlixUser.GiftTypes.unlocklevelset:
				zFriendFlixUser.acceptUnlockLevelSetGift(this);
				break;

			default:
				break;
			}

			// Raised after the type-specific handling, so listeners see its effects.
			ZEventSystem.Raise(new GiftAcceptedEvent(this));
		}
	}

	public string toJSON()
	{
		return m_RawData;
	}

	public void fromJSON(string sJSON)
	{
		// Stored before decoding, so toJSON returns the input even if decoding yields null.
		m_RawData = sJSON;

		// The request needs to be decoded from the m_RawData info.
		Hashtable dataDictionary = (Hashtable)ZMiniJSON.Decode(sJSON, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble);

		if (dataDictionary != null)
		{
			// The message of the request, if any.
			m_Msg = (string) dataDictionary["message"];

			// The creation date of the request.
			DateTime.TryParseExact((string) dataDictionary["date"], FBUtil.GetDateFormat(), System.Globalization.CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal, out m_Created);

			// The sender of the request, if any.
			{
				string fbId = (string) dataDictionary["from"];
				string firstName = string.Empty;
				string fullName = string.Empty;

				zFriendFlixFriendDataManager.FriendInfo friend = zFriendFlixFriendDataManager.instance.findFriendFromFacebookID(fbId);
				if (friend != null)
				{
					firstName = friend.FirstName;
					fullName = friend.FullName;
				}
				else if (dataDictionary.ContainsKey("name"))
				{
					// We don't have a FirstName, but might have a name.
					fullName = dataDictionary["name"] as string;

					// Create a surrogate FirstName that the UI can use.
					if (fullName != null)
					{
						// A null separator splits on whitespace, e.g. "Ann  Lee" gives ["Ann",
						// "Lee"] and first name "Ann".
						string[] nameComponents = fullName.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries); // Whitespace characters.
						firstName = (nameComponents != null && nameComponents.Length >= 1) ? nameComponents[0] : string.Empty;
					}
				}

				// Without a first name, m_From is left as it was.
				if (!string.IsNullOrEmpty(firstName))
				{
					m_From = new zUser(zFriendFlixUser.getUniqueFacebookUserName(fbId), null);
					m_From.setString(zUser.data.FacebookId, fbId, UserDataStore.LocalAndServer);
					m_From.setString(zUser.data.FirstName, firstName, UserDataStore.LocalAndServer);
					m_From.setString(zUser.data.FullName, fullName, UserDataStore.LocalAndServer);

					// Since they sent via app they must have it installed.  (Otherwise they couldn't send it.)
					m_From.setBool(zUser.data.HasAppInstalled, true, UserDataStore.LocalAndServer);
				}
			}

			// Other parts of data might be in here along with the message.
			if (dataDictionary.ContainsKey("data"))
			{
				Hashtable fromData = (Hashtable) dataDictionary["data"];

				// Find a gift flag amongst the zFriendFlixUser.GiftTypes.
				bool foundGift = false;

				// Iterate over the possible gift types.
				foreach (zFriendFlixUser.GiftTypes giftType in System.Enum.GetValues(typeof(zFriendFlixUser.GiftTypes)))
				{
					// If a JSON field exists corresponding to that gift type
					if (fromData.ContainsKey(zFriendFlixUser.getKeyForGiftType(giftType)))
					{
						// Then this request is for that kind of gift.
						m_GiftType = giftType;
						foundGift = true;

						// If several gift keys are present, the first in Enum.GetValues order
						// (ascending value) wins.
						break;
					}
				}

				// If we found gift data in the request data
				if (foundGift)
				{
					// then extract that quantity from the request
					m_Quantity = zUser.getInt(fromData[zFriendFlixUser.getKeyForGiftType(m_GiftType)]);
				}

				// Get an IsRequest value, if present.
				if (fromData.ContainsKey("isrequest"))
				{
					m_IsRequest = (bool) fromData["isrequest"];
				}
			}
		}
	}
}
