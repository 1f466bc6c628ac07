using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tuning of puzzle assistance: curves that turn the player's situation into a help level, the
/// styles a level can ask for and qualifications that adjust them for groups of players.
/// </summary>
[Serializable]
public class PuzzleAssistanceData
{
	[Serializable]
	public class Qualification
	{
		public string m_Qualification;
		public float m_Bias;
		public float m_XScaleEnduranceLimit = 1f;
		public float m_ScaleEnduranceLimit = 1f;
		public float m_ScaleMovesRatio = 1f;
		public float m_ScaleProjectedCompletion = 1f;
		public float m_ScaleLongCycle = 1f;
	}

	[Serializable]
	public class Style
	{
		public string m_Style;
		public bool m_IgnoreQualifications;
		public float m_Bias;
		public float m_BiasScale = 1f;
		public float m_XScaleEnduranceLimit = 1f;
		public float m_ScaleEnduranceLimit = 1f;
		public float m_ScaleMovesRatio = 1f;
		public float m_ScaleProjectedCompletion = 1f;
		public float m_ScaleLongCycle = 1f;
	}

	/// <summary>Help by how many times the player failed the level (ratio to its fail count).</summary>
	public AnimationCurve m_EnduranceLimit = new AnimationCurve();
	/// <summary>Help by how much of the moves or time is spent.</summary>
	public AnimationCurve m_MovesRatio = new AnimationCurve();
	/// <summary>Help by the goal done against the moves spent.</summary>
	public AnimationCurve m_ProjectedCompletion = new AnimationCurve();
	/// <summary>Help over a long cycle across sessions (0 to 100).</summary>
	public AnimationCurve m_LongCycle = new AnimationCurve();

	public List<Qualification> m_Qualifications = new List<Qualification>();
	public List<Style> m_Styles = new List<Style>();

	/// <summary>The downloaded file this data came from.</summary>
	[System.Xml.Serialization.XmlIgnore]
	public string key { get; set; }
}
