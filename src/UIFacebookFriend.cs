/*
 * Shows a friend user's first name and icon. Setup stores the user, sets the name label and builds
 * the prefab helper's content. It then sets up the first UIFacebookIcon among the children,
 * inactive ones included, and calls SetupInternal for subclasses last. Clear asks the prefab
 * helper to clear what it built.
 */
using UnityEngine;

/// <summary>
/// Makes sure the UIPrefabHelper that Setup and Clear fetch is present.
/// </summary>
[RequireComponent(typeof(UIPrefabHelper))]
public class UIFacebookFriend : MonoBehaviour {
    public UIFacebookIcon icon { get; private set; }
    public UILabel nameLabel;

    private UISprite facebookIcon;

    protected zUser m_User = null;
    public zUser friend { get {return m_User;} }

    protected virtual void SetupInternal() { }

    public void Setup(zUser friendUser, string sForceiconType = "", Texture2D loadedTexture = null, bool bMirror = false, float fRotation = 0f)
    {
        m_User = friendUser;

        if (nameLabel != null) {
            nameLabel.text = friendUser.getString(zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer);
        }

        UIPrefabHelper oPrefabHelper = gameObject.GetComponent<UIPrefabHelper>();
        // Build runs before the icon search, so any children it adds are included in the search.
        oPrefabHelper.Build(true);

        UIFacebookIcon[] aoIcon = gameObject.GetComponentsInChildren<UIFacebookIcon>(true);
        if (aoIcon != null && aoIcon.Length > 0)
        {
            icon = aoIcon[0];
            if (icon != null)
            {
                // A preloaded texture takes priority and is mirrored and rotated as given.
                // Otherwise the icon is set up from the user.
                if (loadedTexture != null)
                {
                    icon.Setup(loadedTexture, bMirror, fRotation, sForceiconType);
                }
                else
                {
                    icon.Setup(friendUser, sForceiconType);
                }
            }
        }

        // Runs last, so subclasses see the user, label and icon already set.
        SetupInternal();
    }

    public void SetIconShowCKHead()
    {
        if (icon != null)
        {
            icon.SetShowCKHead();
        }
    }

	public void Clear()
	{
		UIPrefabHelper oPrefabHelper = gameObject.GetComponent<UIPrefabHelper>();
        oPrefabHelper.Clear();
	}
}
