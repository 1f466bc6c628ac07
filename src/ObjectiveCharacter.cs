/*
 * Drives the sous-chef character shown beside the puzzle. It makes sure a friend actor is built
 * and sets Animator flags for cooking and kitchen visibility. When a sous-chef collectible is
 * enabled, it attaches a customer-order bubble to the character's body. Puzzle presentation events
 * start the round-over hop and the hammer powerup animations, while string-named animator events
 * move the character with iTween or show the bubble again. The static get points at the enabled
 * instance, and the inPowerup flag links a powerup's start to its cancel or smash handling.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(FriendBuilder))]
public class ObjectiveCharacter : MonoBehaviour
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is null while no instance is enabled.
    /// </summary>
    public static ObjectiveCharacter get;
    public GameObject m_UICustomerOrder;
    public bool m_DoCookingAnimation = true;

    GameObject m_ActiveOrderBubble;
    /// <summary>
    /// Finds the first child Animator on first use and caches it for every later access.
    /// </summary>
    Animator m_ObjectiveAnimator { get {
            if (m_Animator == null) {
                m_Animator = GetComponentInChildren<Animator>();
            }
            return m_Animator;
        } }
    Animator m_Animator;
    ZEventBank m_EventBank;
    bool inPowerup;

    /// <summary>
    /// Builds only when no Actor exists under this object, so the calls from Start and
    /// crObjectiveOrder never build a second friend.
    /// </summary>
    void AssureFriendIsBuilt() {
        if (GetComponentInChildren<Actor>() == null) {
            var friendBuilder = GetComponent<FriendBuilder>();
            friendBuilder.BuildFriend();
        }
    }

    void Start() {
        AssureFriendIsBuilt();

        // Do cooking animation by default 
        m_ObjectiveAnimator.SetBool("ShouldCook", m_DoCookingAnimation);

        // Restaurant might not exist if we're just running this scene standalone, so be cool
        if (Restaurant.get != null) {
            // The kitchen is hidden only on CustomerOrder levels.
            bool showKitchen = Game.Get.GetActiveCollectibleType() != PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder;
            m_ObjectiveAnimator.SetBool("KitchenVisible", showKitchen);

            // Move character forward a bit, so we have room for hop animation
            if (!showKitchen) {
                gameObject.transform.position += new Vector3(5, 0, 0);
            }
        }
    }

    void OnEnable() {
        get = this;

        m_EventBank = new ZEventBank(
            ZEventBank.Listener<CollectibleUpdateEvent>(OnCollectibleUpdateEvent),
            ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent),
            ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent)
        );
    }

    void OnDisable() {
        get = null;
        if (m_EventBank != null) {
            m_EventBank.RemoveAll();
        }
    }

    void OnCollectibleUpdateEvent(CollectibleUpdateEvent e) {
        // Only sous-chef collectibles are handled, and only their enabled action starts an order.
        if (!e.collectible.isSousChef) {
            return;
        }

        var action = e.action;
        if (action == CollectibleUpdateEvent.eAction.enabled) {
            StartCoroutine(crObjectiveOrder(e.collectible));
        }
    }


    IEnumerator crObjectiveOrder(Collectible collectible) {
        var subs = collectible.nextSubs;

        AssureFriendIsBuilt();

        // Put dialog in his front pocket
        var body = gameObject.GetComponentInChildren<Body>();
        if (body != null) {
            // Attach returns the new bubble object; without a Body or a returned object, no bubble
            // is made and m_ActiveOrderBubble keeps its previous value.
            var co = body.Attach(m_UICustomerOrder, Body.Attachment.joints.neck_joint);
            if (co != null) {
                var customerOrder = co.GetComponent<UICustomerOrder>();
                customerOrder.Setup(collectible, subs, true, GetComponentInChildren<Actor>());
                m_ActiveOrderBubble = co;

                // Make it leaned - use torso instead of hip
                body.PopProp();

                // After PopProp the bubble is moved to the torso joint, and its rotation is reset
                // to line up with that joint.
                body.Attach(co.transform, Body.Attachment.joints.torso_joint, true);
                co.transform.localRotation = Quaternion.identity;

                // Follow gameObject's torso with animation stuff
                var followScript = co.AddComponent<UIOrderTorsoFollow>();
                followScript.Setup(body.GetAnchor(Body.Attachment.joints.neck_joint));
            }
        }
        // All the work happens in the first step; yield break only ends the iterator.
        yield break;
    }

    /// <summary>
    /// Does nothing until an order bubble has been created.
    /// </summary>
    public void ShowOrderBubble(bool bShow) {
        if (m_ActiveOrderBubble != null) {
            m_ActiveOrderBubble.SetActive(bShow);
        }
    }

    void OnDestroy() {
        ZDestroy.Destroy(m_ActiveOrderBubble);
    }

    private void OnPuzzlePresentationEvent(PuzzlePresentationEvent e) {
        switch (e.type) {
            case PuzzlePresentationEvent.types.RoundOverRemainingMoves:
                RoundOverHop();
                break;
            case PuzzlePresentationEvent.types.PowerupHammerStart:
                PreparePowerup();
                break;
            case PuzzlePresentationEvent.types.PowerupAbort:
                CancelPowerup();
                break;
            case PuzzlePresentationEvent.types.PowerupHammerSmash:
                PowerupPieceSelected();
                break;
        }
    }

    void RoundOverHop() {
        // Sets RoundOver and fires Hop, adds a PostGameCelebrationHelper only if none exists, and
        // aims it at the restaurant's celebration anchor; Restaurant.get must be non-null here.
        m_ObjectiveAnimator.SetBool(Chef.eParams.RoundOver.ToString(), true);

        // Trigger a hop
        m_ObjectiveAnimator.SetTrigger(Chef.eParams.Hop.ToString());
        var celebrationHelper = m_ObjectiveAnimator.gameObject.GetComponent<PostGameCelebrationHelper>();

        if (celebrationHelper == null) {
            celebrationHelper = m_ObjectiveAnimator.gameObject.AddComponent<PostGameCelebrationHelper>();
        }
        celebrationHelper.m_Target = Restaurant.get.m_RoundOverCelebrationAnchor;
        ShowOrderBubble(false);
    }

    void OnAnimatorEvent(AnimatorEvent e) {
        // Animator events for other objects are ignored.
        if (e.gameObject != m_ObjectiveAnimator.gameObject) {
            return;
        }

        switch (e.animatorEvent) {
            case "souschef_hop_forward":
                HopForward();
                break;
            case "souschef_hop_back":
                HopBack();
                break;
            case "souschef_reset_position":
                // Resets the animator's local transform, undoing hop and powerup moves, and clears
                // InPowerup.
                m_ObjectiveAnimator.transform.ResetLocal();
                m_ObjectiveAnimator.SetBool("InPowerup", false);
                break;
            case "souschef_show_order_bubble":
                ShowOrderBubble(true);
                break;
            case "trigger_objective_character_root_hop":
                m_ObjectiveAnimator.SetTrigger("RootHop");
                break;
        }
    }

    /// <summary>
    /// Projects the piece to viewport x and y but keeps the character's own viewport depth, so the
    /// character moves across the screen onto the piece without changing its distance from the
    /// camera.
    /// </summary>
    public void SetPieceTarget(Vector3 pieceWorldPos) {
        // Adjust to put the target on the right xy-plane
        var camXY = Camera.main.WorldToViewportPoint(pieceWorldPos);
        var souslocalZ = Camera.main.WorldToViewportPoint(m_ObjectiveAnimator.transform.position);
        var adjustedPos = Camera.main.ViewportToWorldPoint(new Vector3(camXY.x, camXY.y, souslocalZ.z));

        var args = iTween.Hash("position", adjustedPos, "easeType", "easeInOutQuad", "time", hammerMoveTime);
        iTween.MoveTo(m_ObjectiveAnimator.gameObject, args);
        StartCoroutine(crFinishPowerupPres());
    }

    IEnumerator crFinishPowerupPres() {
        // With 1.5 s move and 0.5 s hit time, OnTarget fires 1.0 s after the tween starts, 0.5 s
        // before it ends.
        yield return new WaitForSeconds(hammerMoveTime - hammerHitTime);
        m_ObjectiveAnimator.SetTrigger("OnTarget");
    }

    void PreparePowerup() {
        inPowerup = true;
        ShowOrderBubble(false);
        m_ObjectiveAnimator.SetBool("InPowerup", true);
        m_ObjectiveAnimator.SetTrigger("Powerups");
    }

    void CancelPowerup() {
        // The cancel animation and bubble only play if a powerup was started; the flag is cleared
        // either way, so a second abort does nothing.
        if (inPowerup) {
            m_ObjectiveAnimator.SetTrigger("Cancel");
            m_ObjectiveAnimator.SetBool("InPowerup", false);
            ShowOrderBubble(true);
        }

        inPowerup = false;
    }

    void PowerupPieceSelected() {
        // The smash trigger fires only during a powerup, and the flag is cleared so a later abort
        // won't play Cancel.
        if (inPowerup) {
            m_ObjectiveAnimator.SetTrigger("PieceSelected");
        }

        inPowerup = false;
    }

    void HopForward() {
        var targetPos = Restaurant.get.roundOverSousAnchor.position;
        // Moves in world space to the round-over anchor in 0.3 s; HopBack returns to the local
        // origin in 0.6 s.
        var args = iTween.Hash("position", targetPos, "time", 0.3f, "easeType", "linear");
        iTween.MoveTo(m_ObjectiveAnimator.gameObject, args);
    }

    void HopBack() {
        var args = iTween.Hash("position", Vector3.zero, "islocal", true, "time", 0.6f, "easeType", "linear");
        iTween.MoveTo(m_ObjectiveAnimator.gameObject, args);
    }

    public void DoCheer() {
        m_ObjectiveAnimator.SetTrigger("ReactionCheer");
    }

    private float hammerMoveTime = 1.5f;
    private float hammerHitTime = 0.5f;

}
