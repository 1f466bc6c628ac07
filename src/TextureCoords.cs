using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Maps a photo onto a face mesh by rewriting the mesh's UVs: the face's own UVs (0..1 over the
/// face) are mirrored, rotated by orientation, scaled and centred on a point of the photo, with
/// the photo's aspect kept so the face isn't stretched.
/// </summary>
public class TextureCoords
{
	private Mesh		m_Mesh;
	private Transform	m_Transform;
	private Vector2[]	m_BaseUVs;			// the mesh's UVs as built
	private int			m_nWidth = 1;
	private int			m_nHeight = 1;
	private Vector2		m_Offset = Vector2.zero;	// where this part sits on the face it matches, in face UVs

	public Texture2D	texture2D { get; set; }
	public Vector2		center = new Vector2(0.5f, 0.5f);	// point of the photo (0..1) under the face's centre
	public float		scale = 1.0f;						// share of the photo's shorter side the face covers
	public float		orientation = 0.0f;					// radians
	public bool			mirror = false;

	public Mesh mesh { get { return m_Mesh; } }

	public TextureCoords(Mesh pMesh, Transform t)
	{
		m_Mesh = pMesh;
		m_Transform = t;
		m_BaseUVs = pMesh.uv != null ? (Vector2[])pMesh.uv.Clone() : new Vector2[0];
	}

	public void SetTextureSize(int nWidth, int nHeight)
	{
		m_nWidth = Mathf.Max(1, nWidth);
		m_nHeight = Mathf.Max(1, nHeight);
	}

	/// <summary>
	/// Writes the mapped UVs into the mesh.
	/// </summary>
	public void Map()
	{
		float fCos = Mathf.Cos(orientation);
		float fSin = Mathf.Sin(orientation);
		// The shorter side of the photo spans the face.
		float fAspectX = m_nWidth > m_nHeight ? (float)m_nHeight / m_nWidth : 1.0f;
		float fAspectY = m_nHeight > m_nWidth ? (float)m_nWidth / m_nHeight : 1.0f;

		Vector2[] uvs = new Vector2[m_BaseUVs.Length];
		for (int i = 0; i < m_BaseUVs.Length; i++)
		{
			Vector2 p = m_BaseUVs[i] + m_Offset - new Vector2(0.5f, 0.5f);
			if (mirror)
			{
				p.x = -p.x;
			}
			Vector2 r = new Vector2(p.x * fCos - p.y * fSin, p.x * fSin + p.y * fCos);
			uvs[i] = new Vector2(center.x + r.x * scale * fAspectX, center.y + r.y * scale * fAspectY);
		}
		m_Mesh.uv = uvs;
	}

	/// <summary>
	/// Gives the mesh its own UVs back.
	/// </summary>
	public void Reset()
	{
		m_Mesh.uv = (Vector2[])m_BaseUVs.Clone();
	}

	/// <summary>
	/// Takes the photo and its mapping from another face.
	/// </summary>
	public void Copy(TextureCoords other)
	{
		texture2D = other.texture2D;
		center = other.center;
		scale = other.scale;
		orientation = other.orientation;
		mirror = other.mirror;
		m_nWidth = other.m_nWidth;
		m_nHeight = other.m_nHeight;
	}

	/// <summary>
	/// Lines this part (e.g. a mouth piece) up with the face it belongs to: the part's place on
	/// the face is turned into a UV shift, then the mapping is applied.
	/// </summary>
	public void Match(TextureCoords face)
	{
		Vector3 vLocal = face.m_Transform.InverseTransformPoint(m_Transform.position);
		Vector2 uvPerUnit = face.CalcUVPerUnit();
		m_Offset = new Vector2(vLocal.x * uvPerUnit.x, vLocal.y * uvPerUnit.y);
		Map();
	}

	/// <summary>
	/// UV change per mesh unit across the face, from the mesh's extent in both spaces.
	/// </summary>
	Vector2 CalcUVPerUnit()
	{
		Vector3[] verts = m_Mesh.vertices;
		int n = Mathf.Min(verts.Length, m_BaseUVs.Length);
		if (n == 0)
		{
			return Vector2.zero;
		}

		float fMinX = verts[0].x, fMaxX = verts[0].x, fMinY = verts[0].y, fMaxY = verts[0].y;
		float fMinU = m_BaseUVs[0].x, fMaxU = m_BaseUVs[0].x, fMinV = m_BaseUVs[0].y, fMaxV = m_BaseUVs[0].y;
		for (int i = 1; i < n; i++)
		{
			fMinX = Mathf.Min(fMinX, verts[i].x);
			fMaxX = Mathf.Max(fMaxX, verts[i].x);
			fMinY = Mathf.Min(fMinY, verts[i].y);
			fMaxY = Mathf.Max(fMaxY, verts[i].y);
			fMinU = Mathf.Min(fMinU, m_BaseUVs[i].x);
			fMaxU = Mathf.Max(fMaxU, m_BaseUVs[i].x);
			fMinV = Mathf.Min(fMinV, m_BaseUVs[i].y);
			fMaxV = Mathf.Max(fMaxV, m_BaseUVs[i].y);
		}
		return new Vector2(fMaxX > fMinX ? (fMaxU - fMinU) / (fMaxX - fMinX) : 0.0f,
		                   fMaxY > fMinY ? (fMaxV - fMinV) / (fMaxY - fMinY) : 0.0f);
	}

	/// <summary>
	/// Reads a mapping saved by the photo booth: "x", "y" (the centre), "scale", "rotation"
	/// (radians) and "mirror". Missing entries keep their values.
	/// </summary>
	public void fromDictionary(Dictionary<string, object> dict)
	{
		center.x = ReadFloat(dict, "x", center.x);
		center.y = ReadFloat(dict, "y", center.y);
		scale = ReadFloat(dict, "scale", scale);
		orientation = ReadFloat(dict, "rotation", orientation);
		object o;
		if (dict.TryGetValue("mirror", out o) && o != null)
		{
			mirror = Convert.ToBoolean(o, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	static float ReadFloat(Dictionary<string, object> dict, string sKey, float fDefault)
	{
		object o;
		if (dict.TryGetValue(sKey, out o) && o != null)
		{
			return Convert.ToSingle(o, System.Globalization.CultureInfo.InvariantCulture);
		}
		return fDefault;
	}
}
