/*
 * Holds the character definitions as a loadable resource singleton and maps character types to
 * identifiers, nametags and save-data keys. Get tries an asset-bundle path first and falls back to
 * a local resource path. Load indexes the definitions by type, and all lookups read that
 * dictionary. GetCharacter and IsAvailable return only entries whose Validate passes, while
 * ForceGetCharacter and the string helpers skip validation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterRes : SimpleRes<CharacterRes>, CDNImportable, SimpleRes<CharacterRes>.LoadSave
{
    /// <summary>
    /// One character's definition: type, identifier, unlock rule, default head, resource names and
    /// customer animation data.
    /// </summary>
    [Serializable]
    public class Character
    {
        public CharacterType m_Type;

        public string m_UniqueIdentifier;

        public bool m_UnlockByLevel;

        public int m_UnlockLevel;

        public ChefGuestHeads.GuestHead m_DefaultHead;

        public string m_BodyResource;

        public string m_HatResourceForPhoto;

        public string m_HatResourceForDefaultHead;

        public RuntimeAnimatorController m_CustomerAnimationController;

        public List<Body.Attachment> m_CustomerAttachments;

        public string m_CharacterPopupPrefab;

        public string m_StringPath;

        /// <summary>
        /// Null before the first Validate; only a true result short-circuits, so a false result is
        /// checked again later, as when a bundle has since been fetched.
        /// </summary>
        private bool? m_Available { get; set; }

        public bool Validate()
        {
            if (this.m_Available.HasValue && this.m_Available.Value)
            {
                return this.m_Available.Value;
            }
            this.m_Available = true;
            // The default head must be named; the body may be missing only for the Chef; the
            // string file and both hats may be empty.
            this.m_Available &= this.IsAssetAvailable(this.m_DefaultHead.m_ResourceName, false);
            this.m_Available &= this.IsAssetAvailable(this.m_BodyResource, false) || this.m_Type == CharacterType.Chef;
            this.m_Available &= this.IsAssetAvailable(this.m_StringPath, true);
            this.m_Available &= this.IsAssetAvailable(this.m_HatResourceForPhoto, true);
            this.m_Available &= this.IsAssetAvailable(this.m_HatResourceForDefaultHead, true);
            // The string file is loaded only when every asset passed and a path is set; a failed
            // load turns the result false.
            if (this.m_Available.Value && !string.IsNullOrEmpty(this.m_StringPath))
            {
                this.m_Available &= DynamicStringSystem.instance.BuildStringsFromFile(this.m_StringPath);
            }
            return this.m_Available.Value;
        }

        private bool IsAssetAvailable(string asset, bool emptyallowed)
        {
            if (string.IsNullOrEmpty(asset))
            {
                return emptyallowed;
            }
            return asset[0] != '@' || ZAssetBundleSystem.IsFetched(asset.Substring(1));
        }
    }

    /// <summary>
    /// Types in the same order as m_Characters, filled by Load.
    /// </summary>
    private List<CharacterType> m_CharacterTypes;

    public List<CharacterRes.Character> m_Characters;

    protected Dictionary<CharacterType, CharacterRes.Character> m_CharacterDictionary;

    public List<CharacterType> CharacterTypes
    {
        get
        {
            return this.m_CharacterTypes;
        }
    }

    /// <summary>
    /// Uses the unvalidated entry, so an unavailable character still returns its identifier;
    /// unknown types fall back to the enum name.
    /// </summary>
    public static string GetCharacterStringFromType(CharacterType type)
    {
        if (CharacterRes.Get.ForceGetCharacter(type) != null)
        {
            return CharacterRes.Get.ForceGetCharacter(type).m_UniqueIdentifier;
        }
        return type.ToString();
    }

    /// <summary>
    /// For each type in list order it matches either the identifier or the enum name, and the first
    /// hit wins; no match gives None.
    /// </summary>
    public static CharacterType GetCharacterTypeFromString(string type)
    {
        foreach (CharacterType characterType in CharacterRes.Get.CharacterTypes)
        {
            if (CharacterRes.Get.ForceGetCharacter(characterType) != null && type == CharacterRes.Get.ForceGetCharacter(characterType).m_UniqueIdentifier)
            {
                return characterType;
            }
            if (type == characterType.ToString())
            {
                return characterType;
            }
        }
        return CharacterType.None;
    }

    /// <summary>
    /// Fixed keys for SousChef and Chef; any other type gives "#" + identifier + "_nametag", so
    /// identifier "pirate" gives "#pirate_nametag".
    /// </summary>
    public static string GetNametagStringFromType(CharacterType type)
    {
        CharacterType characterType = type;
        switch (characterType)
        {
            case CharacterType.None:
                return string.Empty;
            case CharacterType.SousChef:
                return "#assistant_nametag";
            case CharacterType.Chef:
                return "#baker_nametag";
            default:
                return "#" + CharacterRes.GetCharacterStringFromType(type) + "_nametag";
        }
    }

    /// <summary>
    /// Owner and SousChef have fixed keys; any other type uses "FacebookID" followed by its
    /// identifier.
    /// </summary>
    public static string GetFacebookIDSaveDataKeyForType(CharacterType type)
    {
        CharacterType characterType = type;
        switch (characterType)
        {
            case CharacterType.Owner:
                return "OwnerFacebookID";
            case CharacterType.SousChef:
                return "SousChefFacebookID";
            default:
                return "FacebookID" + CharacterRes.GetCharacterStringFromType(type);
        }
    }

    public static string GetUnlockedSaveDataKeyForType(CharacterType type)
    {
        return "HasUnlocked" + CharacterRes.GetCharacterStringFromType(type);
    }

    /// <summary>
    /// Returns the first type whose saved Facebook ID equals fbid; types with nothing saved read as
    /// "None".
    /// </summary>
    public static CharacterType CheckForFacebookFriendDuplication(string fbid)
    {
        CharacterType result = CharacterType.None;
        foreach (CharacterType type in CharacterRes.Get.CharacterTypes)
        {
            if (LocalSaveData.getString(CharacterRes.GetFacebookIDSaveDataKeyForType(type), "None") == fbid)
            {
                result = type;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// The message template is filled with the localized nametag of the character that would be
    /// replaced.
    /// </summary>
    public static void ShowOverwriteFacebookSettingDialog(CharacterType characterToBeOverwritten, DisplayYesNoSystemDialog.YesNoDialogCallback callback)
    {
        ZEventSystem.Raise<DisplayYesNoSystemDialog>(new DisplayYesNoSystemDialog(Localization.Get("#confirm"), string.Format(Localization.Get("#overwrite_friend_message"), Localization.Get(CharacterRes.GetNametagStringFromType(characterToBeOverwritten))), string.Empty, string.Empty, callback, true));
    }

    public static string GetCharacterDefaultHead(CharacterType type)
    {
        CharacterRes.Character character = CharacterRes.Get.ForceGetCharacter(type);
        if (character == null)
        {
            return string.Empty;
        }
        return character.m_DefaultHead.m_Name;
    }

    /// <summary>
    /// Hides the base Get: it loads from "@" + the configured characters bundle name ("characters"
    /// by default) + "/CharacterRes", then from the local path if that still gave no instance.
    /// </summary>
    public new static CharacterRes Get
    {
        get
        {
            if (SimpleRes<CharacterRes>.instance == null)
            {
                SimpleRes<CharacterRes>.LoadInstance("@" + GameConfig.getValue<string>("CharactersAssetBundle", "characters") + "/CharacterRes");
            }
            if (SimpleRes<CharacterRes>.instance == null)
            {
                SimpleRes<CharacterRes>.LoadInstance("CharacterStuff/CharacterRes");
            }
            return SimpleRes<CharacterRes>.instance;
        }
    }

    /// <summary>
    /// Makes this object the singleton, replacing any instance loaded before.
    /// </summary>
    public void Import()
    {
        SimpleRes<CharacterRes>.SetInstance(this);
    }

    /// <summary>
    /// Rebuilds both collections from m_Characters; two entries with the same m_Type make
    /// Dictionary.Add throw.
    /// </summary>
    public void Load()
    {
        this.m_CharacterDictionary = new Dictionary<CharacterType, CharacterRes.Character>();
        this.m_CharacterTypes = new List<CharacterType>();
        foreach (CharacterRes.Character character in this.m_Characters)
        {
            this.m_CharacterDictionary.Add(character.m_Type, character);
            this.m_CharacterTypes.Add(character.m_Type);
        }
    }

    public void Save()
    {
    }

    /// <summary>
    /// Null for a type that is unknown or fails validation.
    /// </summary>
    public CharacterRes.Character GetCharacter(CharacterType type)
    {
        if (this.m_CharacterDictionary.ContainsKey(type))
        {
            CharacterRes.Character character = this.m_CharacterDictionary[type];
            if (!character.Validate())
            {
                return null;
            }
            return character;
        }
        else
        {
            return null;
        }
    }

    public bool IsAvailable(CharacterType type)
    {
        if (this.m_CharacterDictionary.ContainsKey(type))
        {
            CharacterRes.Character character = this.m_CharacterDictionary[type];
            return character.Validate();
        }
        return false;
    }

    /// <summary>
    /// Skips Validate, so it can return a character whose assets are not fetched.
    /// </summary>
    private CharacterRes.Character ForceGetCharacter(CharacterType type)
    {
        if (this.m_CharacterDictionary.ContainsKey(type))
        {
            return this.m_CharacterDictionary[type];
        }
        return null;
    }
}
