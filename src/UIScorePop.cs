/*
 * Shows a pooled floating score as a row of digit quads. Set blends two configured levels from the
 * score, drives the position and scale tweens from that blend, then SetupQuads gives each quad a
 * digit mesh and a hue-shifted material, kerns the row and centres it. Digit meshes and hue
 * materials sit in static caches shared by every instance; the first Awake builds them and they
 * are destroyed when the live-instance count returns to zero. The nested Pool places each fetched
 * instance under the puzzle at a requested position.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIScorePop : ZPooledGameObject {
	
	[Serializable]
	public class level {
		public float m_JumpUp;
		public float m_Scale;
		public float hue;

		/// <summary>
		/// Blends jump height and scale linearly: an fInterp of 0 gives l0's values and 1 gives
		/// l1's.
		/// </summary>
		public level ( level l0, level l1, float fInterp )
		{
			m_JumpUp = Mathf.Lerp ( l0.m_JumpUp, l1.m_JumpUp, fInterp );
			m_Scale = Mathf.Lerp ( l0.m_Scale, l1.m_Scale, fInterp );
		}
	};

	/// <summary>
	/// Keyed by the exact hue value, so each distinct level hue gets one material copy shared by
	/// all instances.
	/// </summary>
	[System.NonSerialized]
	private static Dictionary<float,Material> materialsByHue = new Dictionary<float, Material>();
	[System.NonSerialized]
	private static Dictionary<int,Mesh> meshesByValue = new Dictionary<int, Mesh>();
	[System.NonSerialized]
	private static int numInstances = 0;

	public List<float> numberPercentages;
	public float m_NumberSpace = 16;
	public MeshRenderer comma;
	public MeshRenderer[] quads;
	public float m_maxHue = -150;
	private MeshFilter[] filters;
	public float m_Scale = 1.0f;
	public TweenPosition m_TweenPos = null;
	public TweenScale m_TweenScale = null;

	public int m_ScoreStep;
	public List<level> m_Levels;
	public AnimationCurve m_Curve;

	public float m_MinSizePercentage = 0.75f;

	/// <summary>
	/// Holds the inspector-set local position of every quad, captured in Awake so kerning always
	/// starts from the unshifted layout.
	/// </summary>
	private List<Vector3> preKernPositinos = new List<Vector3>();

	private level m_Blend = null;

	void Awake(){
		for(int i = 0; i < quads.Length; i++){
			preKernPositinos.Add(quads[i].transform.localPosition);
		}
		// Meshes are built once for all instances. Each digit mesh copies the first quad's mesh
		// and points its UVs at one cell of a grid four cells wide; for example, digit 5 uses
		// column 1, row 1. Key -1 holds the comma at column 3, row 3.
		if (meshesByValue.Count == 0) { 
			Mesh quad = quads[0].GetComponent<MeshFilter>().sharedMesh;
			for(int i = 0; i <= 9; i++){
				Mesh mesh= (Mesh)Instantiate(quad);
				mesh.name = string.Format("UIScorePop \"{0}\"", i);
				Vector2[] uvs = new Vector2[4]{
					new Vector2(i%4,2-i/4),
					new Vector2(i%4+1,2-i/4+1),
					new Vector2(i%4+1,2-i/4),
					new Vector2(i%4,2-i/4+1)
				};
				mesh.uv = uvs;
				mesh.UploadMeshData(true);
				meshesByValue.Add(i,mesh);
			}
			Mesh commaMesh= (Mesh)Instantiate(quad);
			commaMesh.name = "UIScorePop \",\"";
			Vector2[] commaUVs = new Vector2[4]{
				new Vector2(3,3),
				new Vector2(4,4),
				new Vector2(4,3),
				new Vector2(3,4)
			};
			commaMesh.uv = commaUVs;
			commaMesh.UploadMeshData(true);
			meshesByValue.Add(-1,commaMesh);
		}
		filters = new MeshFilter[quads.Length];
		
		for(int i = 0; i < quads.Length; i++){
			filters[i] = quads[i].GetComponent<MeshFilter>();
		}
		comma.GetComponent<MeshFilter>().mesh = meshesByValue[-1];
		numInstances++;
	}

	/// <summary>
	/// Only the last live instance releases the shared caches, because the other instances still
	/// render with them.
	/// </summary>
	void OnDestroy()
	{
		--numInstances;
		if ( numInstances == 0 ) {
			foreach( Material mat in materialsByHue.Values )
				Destroy ( mat );
			materialsByHue.Clear();
			foreach( Mesh mesh in meshesByValue.Values )
				Destroy ( mesh );
			meshesByValue.Clear();
		}
	}

	void Set ( int nScore ) {
		transform.localScale = Vector3.one*m_Scale;
		ResetTweens();

		// Example: with a step of 100, a score of 250 gives level 2 and an fInterp of 0.5 between
		// levels 2 and 3. Past the last level, both indices clamp to it and fInterp is 0.
		int nLevel = (nScore / m_ScoreStep);
		int nMaxLevel = m_Levels.Count - 1;
		int nLevel0 = Mathf.Clamp(nLevel, 0, nMaxLevel);
		int nLevel1  =  Mathf.Clamp(nLevel  +  1, 0, nMaxLevel);
		level l0 = m_Levels[nLevel0];
		level l1 = m_Levels[nLevel1];

		float fInterp = nLevel0 >= nLevel1 ? 0.0f : (float)(nScore % m_ScoreStep) / (float)m_ScoreStep;
		m_Blend = new level(l0, l1, fInterp );

		m_TweenPos.to.y = m_Blend.m_JumpUp;
		m_TweenScale.to = Vector3.one * m_Blend.m_Scale;
		m_TweenScale.from = m_TweenScale.to * m_MinSizePercentage;

		// Hue spreads linearly from 0 at the first level to m_maxHue at the last; for example,
		// level 2 of 5 gives 2/4 of -150, which is -75.
		float hue = (((float)nLevel0)/(float)nMaxLevel)*m_maxHue;

		int leadingDigit = SetupQuads(nScore,hue); 
	}

	Material SetColor(float hue){
		Material mat = null;
		if(materialsByHue.ContainsKey(hue)){
			mat = materialsByHue[hue];
			comma.material = mat;
		} else {
			mat = (Material)Instantiate(comma.material);	
			comma.material = mat;
			mat.SetFloat("_HueShift",hue);
			materialsByHue[hue] = mat;
		}
		return mat;
	}

	int SetupQuads(int nScore,float hue){
		float width = Mathf.Abs(quads[0].transform.localPosition.x - quads[1].transform.localPosition.x);
		Material mat = SetColor(hue);

		int numQuads = 0;
		int curNum = nScore;
		float kerningAdjustment = 0;
		// Digits are peeled off least significant first, so quads[0] shows the units. A score of
		// zero or less activates no quad, and digits beyond quads.Length are dropped.
		while(curNum > 0 && numQuads < quads.Length){
			int val = curNum%10;
			curNum /=10;

			MeshRenderer quad = quads[numQuads];
			MeshFilter filter = filters[numQuads];
			quad.gameObject.SetActive(true);
			quad.material = mat;
			filter.mesh = meshesByValue[val];
			kerningAdjustment = KerningAdjustments(width,numQuads,kerningAdjustment,val);

			numQuads++;
		}

		float offSet = 0;
		// Centres the digits: with 3 quads it shifts by the middle quad's x; with 4 it shifts by
		// the mean of quads 1 and 2. With no quads, no offset is applied.
		if(numQuads%2 == 1){
			offSet = quads[numQuads/2].transform.localPosition.x;
		} else if(numQuads > 0){
			offSet = quads[numQuads/2].transform.localPosition.x + quads[numQuads/2-1].transform.localPosition.x;
			offSet /= 2;
		}

		for(int i = 0; i < numQuads;i++){
			quads[i].transform.localPosition -= new Vector3(offSet,0,0);
		}

		for(int i = numQuads; i < quads.Length;i++){
			quads[i].gameObject.SetActive(false);
		}
		return numQuads;
	}

	/// <summary>
	/// Places quad number count at its original position shifted by the running offset, then grows
	/// the offset by the width less this digit's share out of 256. For example, a width of 10, a
	/// percentage of 100 and a space of 16 add 10 × (1 − 116/256) ≈ 5.47.
	/// </summary>
	float KerningAdjustments(float width,int count,float kerningAdjustment, int number){
		Vector3 vec = preKernPositinos[count];
		vec.x += kerningAdjustment;
		quads[count].transform.localPosition = vec;
		kerningAdjustment += width * (1.0f - (numberPercentages[number] + m_NumberSpace)/256.0f);
		return kerningAdjustment;
	}

	void ResetTweens()
	{
		m_TweenPos.ResetToBeginning();
		m_TweenPos.PlayForward();
		m_TweenScale.ResetToBeginning();
		m_TweenScale.PlayForward();
	}

	public override void activate() {
		m_TweenPos.enabled = true;
		m_TweenScale.enabled = true;
		base.activate();
	}

	public override void deactivate() {
		m_TweenPos.enabled = false;
		m_TweenScale.enabled = false;
		base.deactivate();
	}

	public class Pool : ZPool
	{
		private Vector3 m_Spacing = Vector3.one;
		public Pool ( UIScorePop prefab, Transform tParent, Vector3 vSpacing )
			: base ( prefab.gameObject, tParent, 0, false )
		{
			m_Spacing = vSpacing;
		}
		
		/// <summary>
		/// Keeps the instance's local position across base.build, and scales it by the spacing
		/// times the prefab's scale, component by component.
		/// </summary>
		protected override void build(ZPooledGameObject zp) {
			Vector3 pos = zp.transform.localPosition;
			base.build(zp);
			zp.transform.localScale = Vector3.Scale(m_Spacing,m_prefab.transform.localScale);
			zp.transform.localPosition = pos;
		}
		
		public void Set ( Vector3 vPosition, int nScore ) {
			UIScorePop p = (UIScorePop)Get ();
			p.transform.SetParent(Puzzle.get.transform);
			// The prefab's local position acts as an offset from the requested position, while z
			// stays at the instance's current world z.
			Vector3 vScorePos = vPosition + m_prefab.transform.localPosition;
			vScorePos.z = p.transform.position.z;
			p.transform.position = vScorePos;
			p.Set ( nScore );
		}
	}
}
