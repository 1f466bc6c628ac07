/*
 * Scrolls the main camera up and down the map from touch input, with momentum, damping and
 * clamping. Start and stop events are queued as null markers and move events as positions. Each
 * Update drains the queue in FetchNewScreenPos, which steps a Start/Middle/End state and keeps the
 * newest screen-ratio y. UpdateCameraPosition then turns the frame's screen delta into a velocity
 * and moves the camera within m_MinBounds..m_MaxBounds. It also notifies parallax objects and the
 * ambient light, and fires the upper-limit delegate. The bounds stay 0 until UpdateYLimits sets
 * them, and RestartPosition and MoveToChefCR reset velocity and input state before placing the
 * camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CameraHandler : MonoBehaviour
{
    /// <summary>
    /// Invoked on a frame where the camera moves and is clamped at m_MaxBounds.
    /// </summary>
    public delegate void UpperLimitReachedDelegate();

    /// <summary>
    /// Added to the first section's bottom for the minimum and subtracted from the last section's
    /// top for the maximum, so at -22 the bounds reach 22 units past both ends.
    /// </summary>
    public float m_BoundsOffset = -22f;

    /// <summary>
    /// During a hold, once the stop timer is below zero, each frame multiplies velocity by 1 -
    /// 0.95, leaving 5% of it.
    /// </summary>
    public float m_FingerHoldDampingFactor = 0.95f;

    /// <summary>
    /// Seconds loaded into m_stopTimer at every start/stop marker; hold damping waits until it has
    /// run down.
    /// </summary>
    public float m_FingerHoldStopTimer = 0.3f;

    /// <summary>
    /// Added to the node or chef y when placing the camera on any level but the first.
    /// </summary>
    public float m_LevelOffset = -17f;

    /// <summary>
    /// Used instead of m_LevelOffset when the selected level index is 0.
    /// </summary>
    public float m_FirstLevelOffset = -40f;

    /// <summary>
    /// Replaces m_BoundsOffset for the maximum when the last loaded section is flagged as the final
    /// one, adding -300 so the upper bound sits 300 below that section's top.
    /// </summary>
    public float m_LastBoundsOffset = -300f;

    /// <summary>
    /// Velocity clamp, in screen ratio per second, applied while the finger is down.
    /// </summary>
    public float m_MaxCameraSpeed = 5f;

    /// <summary>
    /// World-space y limits for the camera, written only by UpdateYLimits.
    /// </summary>
    [NonSerialized]
    public float m_MaxBounds;

    [NonSerialized]
    public float m_MinBounds;

    /// <summary>
    /// Screen-ratio y consumed by the previous UpdateCameraPosition; Update seeds m_NewScreenPos
    /// from it so frames without input give a zero delta.
    /// </summary>
    private float m_PrevScreenPos;

    private float m_NewScreenPos;

    /// <summary>
    /// Per-frame input buffer; null entries are start/stop markers, non-null entries are moves.
    /// </summary>
    private Queue<InputMoveEvent> m_MoveQueue;

    /// <summary>
    /// Absolute swipe speeds at or below this count as a hold.
    /// </summary>
    public float m_SlowSwipeSpeedThreshold = 0.001f;

    /// <summary>
    /// Absolute swipe speeds above this count as a fast swipe that accumulates velocity.
    /// </summary>
    public float m_FastSwipeSpeedThreshold = 2f;

    /// <summary>
    /// Fraction of velocity removed per frame while coasting after release.
    /// </summary>
    [Range(0f, 1f)]
    public float m_velocityDampingFactor = 0.05f;

    public float m_accelerationFactor = 2f;

    /// <summary>
    /// Minimum seconds between the fast-swipe timestamps kept in m_LastSoundTime.
    /// </summary>
    public float m_SoundEffectInterval = 0.5f;

    /// <summary>
    /// Set in Awake; the debug menu callbacks write through it.
    /// </summary>
    private static CameraHandler instance;

    /// <summary>
    /// Movement for the current frame, first in screen ratio and then replaced by the world-space y
    /// actually applied; its sign tells CalcViewSections the direction.
    /// </summary>
    private float m_newDeltaPos;

    /// <summary>
    /// Counts down by dt only during Middle frames and is reset by each start/stop marker.
    /// </summary>
    private float m_stopTimer;

    private Camera m_Camera => Camera.main;

    private CameraHandler.InputMoveType m_InputType;

    private float m_Vel;

    private Queue<CameraHandler.GestureType> m_SwipeHistory;

    private CameraHandler.UpperLimitReachedDelegate m_pUpperLimitReachedDelegate;

    /// <summary>
    /// Delegate.Combine appends, so handlers add up and each one fires.
    /// </summary>
    public void AddUpperLimitReachedDelegate(CameraHandler.UpperLimitReachedDelegate pDelegate)
    {
        this.m_pUpperLimitReachedDelegate = (CameraHandler.UpperLimitReachedDelegate)Delegate.Combine(this.m_pUpperLimitReachedDelegate, pDelegate);
    }

    /// <summary>
    /// Start and stop enqueue the same null marker; FetchNewScreenPos tells them apart only by the
    /// current input state.
    /// </summary>
    private void OnInputStartEvent(InputStartEvent e)
    {
        this.m_MoveQueue.Enqueue(null);
    }

    private void OnInputStopEvent(InputStopEvent e)
    {
        this.m_MoveQueue.Enqueue(null);
    }

    /// <summary>
    /// Moves are dropped while a modal dialog or an ad is showing, so the camera does not scroll
    /// under them.
    /// </summary>
    private void OnInputMoveEvent(InputMoveEvent e)
    {
        if (!UIGlobal.instance.isModalDialogActive() && !AdSystemGame.IsPlaying())
        {
            this.m_MoveQueue.Enqueue(e);
        }
    }

    /// <summary>
    /// Recreates the queue, dropping any pending input; the listeners bundled in the event bank are
    /// removed together in OnDisable.
    /// </summary>
    private void OnEnable()
    {
        this.m_MoveQueue = new Queue<InputMoveEvent>();
        this.m_EventBank = new ZEventBank(new ZEventBank.ListenerSet[]
        {
            ZEventBank.Listener<InputStartEvent>(new ZEventSystem.EventDelegate<InputStartEvent>(this.OnInputStartEvent)),
            ZEventBank.Listener<InputStopEvent>(new ZEventSystem.EventDelegate<InputStopEvent>(this.OnInputStopEvent)),
            ZEventBank.Listener<InputMoveEvent>(new ZEventSystem.EventDelegate<InputMoveEvent>(this.OnInputMoveEvent))
        });
    }

    private void OnDisable()
    {
        this.m_EventBank.RemoveAll();
    }

    /// <summary>
    /// Also creates the queue, which OnEnable replaces; the static instance points to whichever
    /// handler woke last.
    /// </summary>
    public void Awake()
    {
        this.m_MoveQueue = new Queue<InputMoveEvent>();
        this.m_SwipeHistory = new Queue<CameraHandler.GestureType>();
        this.m_PrevScreenPos = 0f;
        CameraHandler.instance = this;
        CameraHandler.AddDebugMenuItems();
    }

    /// <summary>
    /// Each slider writes into the static instance; HoldTime sets m_stopTimer directly, which the
    /// next start/stop marker overwrites.
    /// </summary>
    private static void AddDebugMenuItems()
    {
        DebugMenu.AddFloat("Camera/SlowSwipe", 0.0001f, 0f, 0.3f, delegate (float s)
        {
            CameraHandler.instance.m_SlowSwipeSpeedThreshold = s;
        }, false, null, true);

        DebugMenu.AddFloat("Camera/FastSwipe", 0.88f, 0f, 5f, delegate (float s)
        {
            CameraHandler.instance.m_FastSwipeSpeedThreshold = s;
        }, false, null, true);

        DebugMenu.AddFloat("Camera/HoldTime", 0.2f, 0f, 0.4f, delegate (float s)
        {
            CameraHandler.instance.m_stopTimer = s;
        }, false, null, true);

        DebugMenu.AddFloat("Camera/MoveThresh", 1E-06f, 0f, 0.5f, delegate (float s)
        {
            InputTracker.Get.SetMovementThreshold(s);
        }, false, null, true);

        DebugMenu.AddFloat("Camera/MaxSpeed", 4.5f, 0f, 6f, delegate (float s)
        {
            CameraHandler.instance.m_MaxCameraSpeed = s;
        }, false, null, true);

        DebugMenu.AddFloat("Camera/AccelerationFactor", 1f, 0f, 2f, delegate (float s)
        {
            CameraHandler.instance.m_accelerationFactor = s;
        }, false, null, true);
    }

    /// <summary>
    /// Classifies by magnitude with the defaults 0.001 and 2: -3 gives FastSwipe, 0.5 gives
    /// SlowSwipe and 0.0005 gives Hold; a speed exactly at a threshold falls into the lower class.
    /// </summary>
    private CameraHandler.GestureType GetGestureType(float swipeSpeed)
    {
        swipeSpeed = Mathf.Abs(swipeSpeed);
        CameraHandler.GestureType result;
        if (swipeSpeed > this.m_SlowSwipeSpeedThreshold)
        {
            if (swipeSpeed > this.m_FastSwipeSpeedThreshold)
            {
                result = CameraHandler.GestureType.FastSwipe;
            }
            else
            {
                result = CameraHandler.GestureType.SlowSwipe;
            }
        }
        else
        {
            result = CameraHandler.GestureType.Hold;
        }
        return result;
    }

    /// <summary>
    /// Lets UpdateCameraPosition clamp and notify even with zero movement on the frame after the
    /// camera is placed; Update clears it at the end of each frame.
    /// </summary>
    private bool m_isFirstMovement = true;

    private float m_LastSoundTime;

    /// <summary>
    /// Keeps x and z and refreshes the ambient colour, but does not notify parallax objects.
    /// </summary>
    private void SetCameraPosition(float y)
    {
        Vector3 position = this.m_Camera.transform.position;
        position.y = y;
        this.m_Camera.transform.position = position;
        MapAmbientLightDriver.instance.UpdateColor();
    }

    /// <summary>
    /// Cancels input and momentum, then places the camera relative to a map node and repositions
    /// the chef. It recomputes view sections in both directions because the jump can reveal either
    /// side.
    /// </summary>
    public void RestartPosition(int nNodeIndex)
    {
        InputTracker.Get.SetMovementThreshold(1E-05f);
        this.m_MoveQueue.Clear();
        this.m_Vel = 0f;
        this.m_InputType = CameraHandler.InputMoveType.End;
        // With the default offsets, a node at y 100 on level index 0 gives 60 and on any other
        // level gives 83, before clamping.
        float levelOffset = ((Game.Get.selected.levelIndex == 0) ? this.m_FirstLevelOffset : this.m_LevelOffset);
        float y = Map.Get.GetYWorldPosRelativeToNode(nNodeIndex) + levelOffset;
        y = Mathf.Clamp(y, this.m_MinBounds, this.m_MaxBounds);
        this.SetCameraPosition(y);
        // CalcWorldPos also writes whether the chef position is valid into the map's field through
        // the out parameter.
        Map.Get.m_PlayerChef.transform.position = Map.Get.CalcWorldPos(Map.Get.m_fChefPos, Map.Get.m_vChefOffset, out Map.Get.m_ChefPositionValid);
        this.m_isFirstMovement = true;
        Map.Get.CalcViewSections(true);
        Map.Get.CalcViewSections(false);
    }

    /// <summary>
    /// Coroutine that glides the camera to the chef's y plus the level offset over time seconds; a
    /// time of 0 or less jumps at once.
    /// </summary>
    public System.Collections.IEnumerator MoveToChefCR(float time)
    {
        InputTracker.Get.SetMovementThreshold(1E-05f);
        this.m_MoveQueue.Clear();
        this.m_Vel = 0f;
        this.m_InputType = CameraHandler.InputMoveType.End;
        float oldPos = this.m_Camera.transform.position.y;
        float posLevelOffset = ((Game.Get.selected.levelIndex == 0) ? this.m_FirstLevelOffset : this.m_LevelOffset);
        float targetPos = Map.Get.m_PlayerChef.transform.position.y + posLevelOffset;
        targetPos = Mathf.Clamp(targetPos, this.m_MinBounds, this.m_MaxBounds);
        if (time <= 0f)
        {
            this.SetCameraPosition(targetPos);
        }
        else
        {
            float startingTime = Time.time;
            for (;;)
            {
                // The loop ends on the first frame where ratio exceeds 1.
                float ratio = AIUtils.Ratio(Time.time, startingTime, startingTime + time);
                if (ratio > 1f)
                {
                    break;
                }
                // 2r - r² eases out: r = 0.5 gives 0.75, so three quarters of the distance is
                // covered by half time, and r = 1 gives 1.
                ratio = -(ratio * ratio - 2f * ratio);
                float pos = (targetPos - oldPos) * ratio + oldPos;
                this.SetCameraPosition(pos);
                yield return null;
            }
        }
        // The loop stops before ratio 1 is applied, so this sets the exact target.
        this.SetCameraPosition(targetPos);
        this.m_isFirstMovement = true;
        Map.Get.CalcViewSections(true);
        Map.Get.CalcViewSections(false);
        yield break;
    }

    /// <summary>
    /// Bounds come from the map's m_SectionsLoaded list: its first section's bottom and its last
    /// section's top, converted to world space by m_Chapters; with no sections loaded the old
    /// bounds stay.
    /// </summary>
    public void UpdateYLimits(LinkedList<Map.SectionData> SectionsLoaded)
    {
        if (Map.Get.m_SectionsLoaded == null || Map.Get.m_SectionsLoaded.Count == 0)
        {
            return;
        }
        Map.SectionData firstSection = Map.Get.m_SectionsLoaded.First.Value;
        Map.SectionData lastSection = Map.Get.m_SectionsLoaded.Last.Value;
        // With the default offset, a first section whose bottom is at world y 100 gives a minimum
        // of 78.
        this.m_MinBounds = Map.Get.m_Chapters.TransformPoint(firstSection.vBottom).y + this.m_BoundsOffset;
        if (lastSection.mapWall.m_IsLastSection)
        {
            this.m_MaxBounds = Map.Get.m_Chapters.TransformPoint(lastSection.vTop).y + this.m_LastBoundsOffset;
            return;
        }
        this.m_MaxBounds = Map.Get.m_Chapters.TransformPoint(lastSection.vTop).y - this.m_BoundsOffset;
    }

    /// <summary>
    /// Runs every frame: drain input, move the camera, then refresh view sections only if it
    /// actually moved.
    /// </summary>
    private void Update()
    {
        // Floors dt at 1/60 s, so a 120 fps frame still divides by 0.0167 and a small delta is not
        // read as a fast swipe.
        float dt = Mathf.Max(0.016666668f, Time.deltaTime);
        this.m_NewScreenPos = this.m_PrevScreenPos;
        if (UIGlobal.instance.inWipe)
        {
            // During a screen wipe, input is discarded and the camera holds still, momentum
            // included.
            this.m_MoveQueue.Clear();
            return;
        }
        this.FetchNewScreenPos();
        if (this.UpdateCameraPosition(this.m_PrevScreenPos, this.m_NewScreenPos, dt))
        {
            // True when the applied world delta is positive.
            Map.Get.CalcViewSections(this.m_newDeltaPos > 0f);
        }
        this.m_isFirstMovement = false;
    }

    /// <summary>
    /// Each marker advances the state: End becomes Start and Middle becomes End, while Start stays
    /// Start, as with a stop before any move. Each marker also restarts the hold timer.
    /// </summary>
    private void FetchNewScreenPos()
    {
        while (this.m_MoveQueue.Count > 0)
        {
            InputMoveEvent inputMoveEvent = this.m_MoveQueue.Dequeue();
            if (inputMoveEvent == null)
            {
                if (this.m_InputType == CameraHandler.InputMoveType.End)
                {
                    this.m_InputType = CameraHandler.InputMoveType.Start;
                }
                else if (this.m_InputType == CameraHandler.InputMoveType.Middle)
                {
                    this.m_InputType = CameraHandler.InputMoveType.End;
                }
                this.m_stopTimer = this.m_FingerHoldStopTimer;
            }
            else
            {
                InputTracker.PosTime posTime = inputMoveEvent.posTime;
                if (posTime != null)
                {
                    // Only the last position in the queue matters for this frame.
                    this.m_NewScreenPos = InputTracker.Get.ScreenToRatio(posTime.m_vPos).y;
                    if (this.m_InputType == CameraHandler.InputMoveType.Start)
                    {
                        // The first move after a start makes prev equal new, so the first delta is
                        // zero rather than a jump from the old finger position.
                        this.m_PrevScreenPos = this.m_NewScreenPos;
                        this.m_InputType = CameraHandler.InputMoveType.Middle;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true only if the camera's world y changed.
    /// </summary>
    private bool UpdateCameraPosition(float fPrevPos, float fPos, float dt)
    {
        float vel = this.m_Vel;
        if (this.m_InputType == CameraHandler.InputMoveType.Middle)
        {
            // Prev minus new, so the velocity sign is opposite to the finger's movement in screen
            // ratio.
            float screenDelta = fPrevPos - fPos;
            float swipeSpeed = screenDelta / dt;
            CameraHandler.GestureType gestureType = this.GetGestureType(swipeSpeed);
            switch (gestureType)
            {
                case CameraHandler.GestureType.Hold:
                    // The timer only decreases in Middle frames, so holding still after a swipe
                    // keeps the momentum for about 0.3 s, then bleeds it off.
                    if (this.m_stopTimer < 0f)
                    {
                        vel *= 1f - this.m_FingerHoldDampingFactor;
                    }
                    break;
                case CameraHandler.GestureType.SlowSwipe:
                    // A slow swipe replaces the velocity rather than adding to it.
                    vel = 2f * swipeSpeed;
                    break;
                case CameraHandler.GestureType.FastSwipe:
                    if (Time.time > this.m_LastSoundTime + this.m_SoundEffectInterval)
                    {
                        this.m_LastSoundTime = Time.time;
                    }
                    // Same sign or zero accumulates: vel 1, speed 3 and factor 2 give 1 + 12 = 13,
                    // which the clamp cuts to 5. An opposite sign restarts from 2 × speed.
                    if (vel * swipeSpeed >= 0f)
                    {
                        vel += this.m_accelerationFactor * 2f * swipeSpeed;
                    }
                    else
                    {
                        vel = 2f * swipeSpeed;
                    }
                    break;
            }
            this.m_stopTimer -= dt;
            vel = Mathf.Clamp(vel, -this.m_MaxCameraSpeed, this.m_MaxCameraSpeed);
        }
        else
        {
            // After release, zero velocity returns false at once, even on a first movement.
            if (vel == 0f)
            {
                return false;
            }
            // Each frame keeps 95% by default: 1 becomes 0.95. Below 0.005 it snaps to 0, so
            // coasting ends.
            vel = ((Mathf.Abs(vel) >= 0.005f) ? (vel * (1f - this.m_velocityDampingFactor)) : 0f);
        }
        this.m_Vel = vel;
        this.m_PrevScreenPos = this.m_NewScreenPos;
        this.m_newDeltaPos = vel * dt;
        if (this.m_newDeltaPos != 0f || this.m_isFirstMovement)
        {
            float y = this.m_Camera.transform.position.y;
            // The ratio delta is scaled by the orthographic size: 0.1 at size 10 moves 1 world
            // unit.
            float newY = y + this.m_newDeltaPos * this.m_Camera.orthographicSize;
            bool reachedTop = false;
            if (newY < this.m_MinBounds)
            {
                newY = this.m_MinBounds;
            }
            else if (newY > this.m_MaxBounds)
            {
                reachedTop = true;
                newY = this.m_MaxBounds;
            }
            // Becomes the movement actually applied after clamping, so parallax and view sections
            // see 0 when the camera is pinned at a bound.
            this.m_newDeltaPos = newY - y;
            this.m_Camera.transform.Translate(0f, this.m_newDeltaPos, 0f);
            // Parallax
            foreach (MapParallaxObject mapParallaxObject in Map.Get.m_RegisteredMapParallaxObjects)
            {
                mapParallaxObject.CameraMoved(this.m_newDeltaPos);
            }
            MapAmbientLightDriver.instance.UpdateColor();
            bool moved = this.m_newDeltaPos != 0f;
            // Already resting at the maximum gives a delta of 0, so the delegate fires only on the
            // frame that moves into the top bound.
            if (this.m_pUpperLimitReachedDelegate != null && reachedTop && moved)
            {
                this.m_pUpperLimitReachedDelegate();
            }
            return moved;
        }
        return false;
    }

    private ZEventBank m_EventBank;

    /// <summary>
    /// Swipe class chosen by GetGestureType from absolute swipe speed.
    /// </summary>
    private enum GestureType
    {
        Hold,
        SlowSwipe,
        FastSwipe
    }

    /// <summary>
    /// Touch phase: Start waits for the first move, Middle is dragging, End is released and
    /// coasting.
    /// </summary>
    private enum InputMoveType
    {
        Start,
        Middle,
        End
    }
}
