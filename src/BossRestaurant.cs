using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Event carrying a boss action; finish is the only action defined.
/// </summary>
public class BossEvent : ZGameEvent {
    public enum eActions {
        finish,
    };
    public BossEvent(eActions a) {
        action = a;
    }
    public eActions action { get; private set; }
}

public class BossRestaurant : MonoBehaviour {
    public Transform m_RivalThrowAnchor;

    private Actor m_Chef;
    private Actor m_Rival;
    private BossManager m_bossManager;

    void Awake() {
    }

    void Start() {
    }

    /// <summary>
    /// Stores the manager that owns this restaurant; BossManager calls this from Start.
    /// </summary>
    public void Setup(BossManager bossManager) {
        m_bossManager = bossManager;
    }
}
