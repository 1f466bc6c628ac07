/// <summary>
/// Event object holding one bool, copied from the constructor argument into a public field.
/// </summary>
public class EnterCutsceneStartTitleMusicEvent : ZGameEvent
{
    public bool m_PlayMusic;

    public EnterCutsceneStartTitleMusicEvent(bool playMusic)
    {
        m_PlayMusic = playMusic;
    }
}
