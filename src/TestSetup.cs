using UnityEngine;

/// <summary>
/// Test and demo switches (Resources "TestSetup"); all off when the resource is absent.
/// </summary>
public class TestSetup : ScriptableObject
{
	public bool m_AssistanceEnabled = true;
	public bool m_DemoMode;
	public bool m_Simulate;
	public bool m_UnlimitedMoves;
	public string m_PostGameAnimPrefab;
	public string m_TitleScreenAnimPrefab;

	static TestSetup ms_Instance;

	public static TestSetup get
	{
		get
		{
			if (ms_Instance == null)
			{
				ms_Instance = Resources.Load("TestSetup") as TestSetup;
				if (ms_Instance == null)
					ms_Instance = CreateInstance<TestSetup>();
			}
			return ms_Instance;
		}
	}
}
