/*
 * Attributes for serialized fields that carry settings for property drawers to read, such as an
 * expected type, an atlas path, a folder or a category. Each constructor only stores its arguments
 * on public fields.
 */
using UnityEngine;
using System;

/// <summary>
/// Carries no data; putting it on a field is the whole signal.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
	public ReadOnlyAttribute()
	{
	}
}

public class ResourceAttribute : PropertyAttribute
{
	public Type m_oType;

	public ResourceAttribute( Type oType )
	{
		m_oType = oType;
	}
}

public class ManagedAssetAttribute : PropertyAttribute
{
	public Type m_oType;

	public ManagedAssetAttribute( Type oType )
	{
		m_oType = oType;
	}
}

public class UISpriteAttribute : PropertyAttribute
{
	public readonly static string ms_sGlobalAtlasPath = "Assets/ZFriendFlix/UI/Atlas/GlobalAtlas.prefab";

	public string	m_sAtlas;
	public bool		m_bPreview;

	public UISpriteAttribute( string sAtlas = null, bool bPreview = true )
	{
		// Passing no atlas, or null, selects the global atlas prefab path.
		m_sAtlas	= sAtlas ?? ms_sGlobalAtlasPath;
		m_bPreview	= bPreview;
	}
}

public class MaterialPropertyAttribute : PropertyAttribute
{
	public enum ShaderPropertyType
	{
		Color,
		Vector,
		Float,
		Range,
		TexEnv
	}

	public ShaderPropertyType	m_ePropertyType;
	public string	m_sMaterialAttributeOrFunctionName;
	public bool		m_bIsFunction;

	public MaterialPropertyAttribute(ShaderPropertyType ePropertyType, string sMaterialAttributeOrFunctionName, bool bIsFunction)
	{
		m_ePropertyType = ePropertyType;
		m_sMaterialAttributeOrFunctionName = sMaterialAttributeOrFunctionName;
		m_bIsFunction = bIsFunction;
	}
}

public class AssetFolderSelector : PropertyAttribute
{
	public string m_sBaseResourceFolder;
	public AssetFolderSelector(string sBaseResourceFolder)
	{
		m_sBaseResourceFolder = sBaseResourceFolder;
	}
}

public class SoundSelectorAttribute : PropertyAttribute
{
	public string	m_sCategoryName;

	public SoundSelectorAttribute( string sCategoryName )
	{
		m_sCategoryName = sCategoryName;
	}
}
