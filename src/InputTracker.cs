/*
 * Turns touch, mouse and keyboard input into start, move, stop and gesture events raised through
 * ZEventSystem. Awake stores the singleton and its shared registries, and Start picks touch or
 * mouse-and-keyboard coroutines by platform. Each pressed finger or mouse button gets a
 * TouchTracker that registers itself, keeps time-stamped samples in a ring buffer, raises a move
 * event carrying the average position of all touches plus spread and twist on each large-enough
 * move, and checks for swipes. On release it raises a tap or swipe and a stop event, then
 * unregisters. Awake must run before any tracker is built, since trackers reach everything through
 * Get.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class InputTracker : MonoBehaviour {
    /// <summary>
    /// Set in Awake; every TouchTracker reads the settings, DPI and registries through this.
    /// </summary>
    public static InputTracker Get { get; private set; }

    /// <summary>
    /// Sample capacity of each tracker's ring buffer, read when the tracker is created.
    /// </summary>
    public int m_Capacity = 100;
    /// <summary>
    /// In inches; SetMovementThreshold turns it into the squared pixel distance m_fMinMove2.
    /// </summary>
    public float m_MovementThreshold = 0.05f;
    /// <summary>
    /// When set, a new touch is tracked only if no other touch is being tracked.
    /// </summary>
    public bool m_IgnoreMultitouch;
    public bool m_OneGesturePerTouch;
    /// <summary>
    /// Directional swipe thresholds in inches, checked per axis against the distance from
    /// m_vSwipeStart.
    /// </summary>
    public float m_SwipeHorizontal = 0.05f;
    public float m_SwipeVertical = 0.05f;
    /// <summary>
    /// Distance in inches from the first sample before the single generic Swipe event fires.
    /// </summary>
    public float m_SwipeThresholdInches = 0.1f;
    public bool m_Debug;

    /// <summary>
    /// Squared pixels, so ITUpdate can compare with SqrMagnitude without a square root.
    /// </summary>
    private float m_fMinMove2;
    public bool IsTracking { get { return tracking.Count > 0; } }
    public Rect ScreenRect { get; private set; }
    public float DPI { get; private set; }
    public Vector2 ScreenDim { get; private set; }
    public Vector2 ScreenDimInv { get; private set; }

    public Dictionary<int, TouchTracker> tracking { get; private set; }
    /// <summary>
    /// Insertion order, so First is the oldest touch still down.
    /// </summary>
    public LinkedList<TouchTracker> trackingOrder { get; private set; }
    public TouchTracker lastLifted { get; private set; }
    /// <summary>
    /// The single-touch queries below all read from this touch.
    /// </summary>
    public TouchTracker oldest { get { return touchCount <= 0 ? null : trackingOrder.First.Value; } }
    private int touchCount { get { return tracking.Count; } }

    /// <summary>
    /// Scales pixels by the inverse screen size, e.g. (540, 960) on a 1080x1920 screen gives (0.5,
    /// 0.5); the dimensions are recomputed first when either inverse component is positive
    /// infinity.
    /// </summary>
    public Vector2 ScreenToRatio(Vector2 vScreen) {
        if (ScreenDimInv.x == float.PositiveInfinity || ScreenDimInv.y == float.PositiveInfinity)
            SetScreenDim();
        return Vector2.Scale(vScreen, ScreenDimInv);
    }
    /// <summary>
    /// DPI falls back to 100 when Screen.dpi reports nothing.
    /// </summary>
    public Vector2 ScreenToInches(Vector2 vScreen) {
        return vScreen / DPI;
    }

    /// <summary>
    /// These helpers delegate to the oldest touch and return zero when nothing is tracked.
    /// </summary>
    public Vector2 GetVel(float fTime = 0, float fRange = 0.03f) { TouchTracker tt = oldest; return tt != null ? tt.GetVel(fTime, fRange) : Vector2.zero; }
    public float TimeToIndexRatio(float fTimeBack) { TouchTracker tt = oldest; return tt != null ? tt.TimeToIndexRatio(fTimeBack) : 0; }
    public Vector2 GetPosIndexRatio(float fIndexRatio) { TouchTracker tt = oldest; return tt != null ? tt.GetPosIndexRatio(fIndexRatio) : Vector2.zero; }
    public Vector2 GetPos(float fTimeBack = 0) { TouchTracker tt = oldest; return tt != null ? tt.GetPos(fTimeBack) : Vector2.zero; }
    /// <summary>
    /// Averages each tracked touch's position fTimeBack seconds ago; with no touches the Max keeps
    /// the divisor at 1 and the result is zero.
    /// </summary>
    public Vector2 MTAvgPos(float fTimeBack = 0) {
        var vPos = Vector2.zero;
        var nCount = 0.0f;

        foreach(var ttk in trackingOrder) {
            ++nCount;
            vPos += ttk.GetPos(fTimeBack);
        }

        return vPos / Mathf.Max(1.0f, nCount);
    }
    /// <summary>
    /// Measures how far touches spread from and rotate around their centroid since the previous
    /// call, storing each touch's new distance and angle as the baseline for the next call; returns
    /// false with fewer than two touches.
    /// </summary>
    public bool CalcST(InputMoveEvent me = null) {
        if (touchCount < 2)
            return false;

        var vCenter = Vector2.zero;
        var fCount = 0.0f;
        foreach (var ttk in trackingOrder) {
            ++fCount;
            vCenter += ttk.head.m_vPos;
        }
        vCenter /= fCount;

        var fTotalSpread = 0.0f;
        var fTotalTwist = 0.0f;
        foreach (var ttk in trackingOrder) {
            var vDelta = ttk.head.m_vPos - vCenter;
            var fSpread = vDelta.magnitude;
            // Relative change, e.g. two fingers at (0,0) and (100,0) moving to (0,0) and (200,0)
            // move the centroid from (50,0) to (100,0), so each spread goes 50 to 100 and adds 1.
            fTotalSpread += (fSpread - ttk.spread) / ttk.spread;
            ttk.spread = fSpread;

            var fTwist = Mathf.Atan2(vDelta.y, vDelta.x);
            fTotalTwist += fTwist - ttk.twist;
            ttk.twist = fTwist;
        }

        if (me != null) {
            me.spreadPct = fTotalSpread / fCount;
            // The summed angle change is wrapped into -π..π before being averaged over the
            // touches.
            me.twistRad = AIUtils.Wrap(fTotalTwist, -Mathf.PI, Mathf.PI) / fCount;
        }

        return true;
    }

    /////////////////////////////////////////////////////////////////
    // Public interface
    /////////////////////////////////////////////////////////////////

    public class PosTime {
        public PosTime(float fTime, Vector2 vPos) { m_fTime = fTime; m_vPos = vPos; }
        public float m_fTime;
        public Vector2 m_vPos;
    }

    /// <summary>
    /// Follows one finger or mouse button from press to release and answers position and velocity
    /// queries over its recent history.
    /// </summary>
    public class TouchTracker {
        /// <summary>
        /// Backdates the first sample by the touch's deltaTime.
        /// </summary>
        public TouchTracker(Touch t) : base() { InitTouchTracker(t.fingerId, new PosTime(Time.realtimeSinceStartup - t.deltaTime, t.position)); }
        public TouchTracker(int nId, PosTime pt) { InitTouchTracker(nId, pt); }

        public int touchID { get; private set; }
        public PosTime tail { get { return m_Data.GetTail(); } }
        public PosTime head { get { return m_Data.GetHead(); } }
        /// <summary>
        /// GetHead(i) counts back from the newest sample; tail is the first sample recorded.
        /// </summary>
        private CircularArray<PosTime> m_Data;
        /// <summary>
        /// Origin of directional swipe measurement; each axis is moved up when that axis fires.
        /// </summary>
        private Vector2 m_vSwipeStart;
        private float m_fLiftedTime;
        private bool m_bSwipeDone;
        /// <summary>
        /// CheckSwipe compares against this so the same direction is not raised twice in a row.
        /// </summary>
        private InputGestureEvent.eGesture m_LastDirOnThisTouch;

        private bool isOldest { get { return Equals(InputTracker.Get.trackingOrder.First.Value); } }

        /// <summary>
        /// Last angle and distance from the centroid, kept by CalcST to compute per-call changes.
        /// </summary>
        public float twist { get; set; }
        public float spread { get; set; }

        /// <summary>
        /// Moves within the threshold are dropped; otherwise the sample is stored first so the
        /// average position and spread include it, then the move event is raised and gestures are
        /// checked.
        /// </summary>
        public void ITUpdate(PosTime pt) {
            if((pt.m_vPos - head.m_vPos).SqrMagnitude() > InputTracker.Get.m_fMinMove2) {
                m_Data.Add(pt);
                var me = new InputMoveEvent(new PosTime(pt.m_fTime, InputTracker.Get.MTAvgPos()));

                InputTracker.Get.CalcST(me);
                ZEventSystem.Raise(me);

                ProcessGestures(pt);
            }
        }

        /// <summary>
        /// A lift within 0.3 s of a single sample is a tap; otherwise a tail-to-head Swipe is
        /// raised unless one already fired.
        /// </summary>
        public void ITStop(float fTime) {
            m_fLiftedTime = fTime;

            if (m_Data.Size == 1 && fTime - head.m_fTime < 0.3f) {
                var v = head.m_vPos;
                ZEventSystem.Raise(new InputGestureEvent(InputGestureEvent.eGesture.Tap, v, v));
            }
            else if (!m_bSwipeDone)
                ZEventSystem.Raise(new InputGestureEvent(InputGestureEvent.eGesture.Swipe, tail.m_vPos, head.m_vPos));

            ZEventSystem.Raise(new InputStopEvent());
            InputTracker.Get.tracking.Remove(touchID);
            InputTracker.Get.trackingOrder.Remove(this);
            InputTracker.Get.lastLifted = this;

            // Resets spread and twist baselines of the remaining touches so the next move does not
            // report a jump caused by the lifted finger.
            InputTracker.Get.CalcST();
        }

        /// <summary>
        /// Later-starting touches sort first; equal times still give -1, never 0.
        /// </summary>
        public static int Compare(TouchTracker a, TouchTracker b) { return a.tail.m_fTime < b.tail.m_fTime ? 1 : -1; }

        /////////////////////////////////////////////////////////////////
        // Protected details
        /////////////////////////////////////////////////////////////////

        private void InitTouchTracker(int nId, PosTime pt) {
            // A duplicate id leaves the earlier tracker registered, but this one still raises its
            // events below.
            touchID = nId;
            m_vSwipeStart = pt.m_vPos;
            m_bSwipeDone = false;
            m_LastDirOnThisTouch = InputGestureEvent.eGesture.none;

            m_Data = new CircularArray<PosTime>(InputTracker.Get.m_Capacity);
            m_Data.Add(pt);

            if (!InputTracker.Get.tracking.ContainsKey(touchID)) {
                InputTracker.Get.tracking.Add(touchID, this);
                InputTracker.Get.trackingOrder.AddLast(this);
            }

            ZEventSystem.Raise(new InputStartEvent());

            // Spawn InputMoveEvent to anyone listening to InputGestureEvents since we just ignore the first movement
            InputTracker.Get.CalcST();
            var me = new InputMoveEvent(new PosTime(pt.m_fTime, InputTracker.Get.MTAvgPos()));
            ZEventSystem.Raise(me);

            ProcessGestures(pt);
        }

        private void CheckSwipe(InputGestureEvent.eGesture d, Vector2 vStart, Vector2 vEnd) {
            if (d != m_LastDirOnThisTouch) {
                ZEventSystem.Raise(new InputGestureEvent(d, vStart, vEnd));
                m_LastDirOnThisTouch = d;
            }
        }

        /// <summary>
        /// Raises the generic Swipe once per touch and directional swipes each time the offset from
        /// m_vSwipeStart crosses a threshold.
        /// </summary>
        private void ProcessGestures(PosTime pt) {
            var itk = InputTracker.Get;

            if (m_bSwipeDone && itk.m_OneGesturePerTouch)
                return;

            if(!m_bSwipeDone) {
                var fDeltaInches = itk.ScreenToInches(pt.m_vPos - tail.m_vPos).magnitude;
                if (fDeltaInches > itk.m_SwipeThresholdInches) {
                    m_bSwipeDone = true;
                    ZEventSystem.Raise(new InputGestureEvent(InputGestureEvent.eGesture.Swipe, tail.m_vPos, pt.m_vPos));
                }
            }

            var vCurrent = itk.ScreenToInches(pt.m_vPos - m_vSwipeStart);
            // Only the dominant axis is checked on each sample.
            var bVertical = Mathf.Abs(vCurrent.y) > Mathf.Abs(vCurrent.x);

            // A value differs from its clamp only outside ±threshold, e.g. 0.08 inch up against
            // 0.05 gives SwipeU, since screen y grows upward.
            if (bVertical && vCurrent.y != Mathf.Clamp(vCurrent.y, -itk.m_SwipeVertical, itk.m_SwipeVertical)) {
                CheckSwipe((vCurrent.y >= 0 ? InputGestureEvent.eGesture.SwipeU : InputGestureEvent.eGesture.SwipeD), m_vSwipeStart, pt.m_vPos);
                // Only this axis restarts, so the next vertical swipe is measured from here.
                m_vSwipeStart.y = pt.m_vPos.y;
                m_bSwipeDone = true;
            }

            if (!bVertical && vCurrent.x != Mathf.Clamp(vCurrent.x, -itk.m_SwipeHorizontal, itk.m_SwipeHorizontal)) {
                CheckSwipe((vCurrent.x >= 0 ? InputGestureEvent.eGesture.SwipeR : InputGestureEvent.eGesture.SwipeL), m_vSwipeStart, pt.m_vPos);
                m_vSwipeStart.x = pt.m_vPos.x;
                m_bSwipeDone = true;
            }
        }

        /// <summary>
        /// Seconds since the later of the first sample and the lift.
        /// </summary>
        public float LastDownTime { get { return Time.realtimeSinceStartup - Mathf.Max(tail.m_fTime, m_fLiftedTime); } }

        /// <summary>
        /// The integer part picks a sample counted back from the newest and the fraction moves
        /// toward the next older one, e.g. 1.25 is a quarter of the way from sample 1 to sample 2;
        /// Lerp clamps, so ratios past the end give the oldest sample.
        /// </summary>
        public Vector2 GetPosIndexRatio(float fIndexRatio) {
            if (fIndexRatio == 0 || m_Data.Size == 1)
                return head.m_vPos;

            var iA = Mathf.Min((int)fIndexRatio, m_Data.Size - 2);
            var fLerp = fIndexRatio - iA;
            var ptA = m_Data.GetHead(iA);
            var ptB = m_Data.GetHead(iA + 1);

            return Vector2.Lerp(ptA.m_vPos, ptB.m_vPos, fLerp);
        }

        public Vector2 GetSwipe() {
            if (m_Data.Size < 2)
                return Vector2.zero;
            // Head minus tail, in inches.
            return (head.m_vPos - tail.m_vPos) / InputTracker.Get.DPI;
        }

        /// <summary>
        /// Interpolates between the two samples around the target time, e.g. samples at 1.0, 0.9,
        /// 0.8 with fTimeBack 0.15 target 0.85, BinSearch returns 1, and InverseLerp gives 0.5
        /// between 0.9 and 0.8.
        /// </summary>
        public Vector2 GetPos(float fTimeBack) {
            if (fTimeBack == 0 || m_Data.Size == 1)
                return head.m_vPos;

            var fBackTime = head.m_fTime - fTimeBack;
            var iA = BinSearch(fBackTime);
            var ptA = m_Data.GetHead(iA);
            var ptB = m_Data.GetHead(iA + 1);
            var fLerp = Mathf.InverseLerp(ptA.m_fTime, ptB.m_fTime, fBackTime);

            return Vector2.Lerp(
                ptA.m_vPos,
                ptB.m_vPos,
                fLerp
                );
        }

        /// <summary>
        /// Same search as GetPos, returned as a fractional index usable by GetPosIndexRatio.
        /// </summary>
        public float TimeToIndexRatio(float fTimeBack) {
            if (fTimeBack == 0 || m_Data.Size == 1)
                return 0f;

            var fBackTime = head.m_fTime - fTimeBack;
            var iA = BinSearch(fBackTime);
            var ptA = m_Data.GetHead(iA);
            var ptB = m_Data.GetHead(iA + 1);
            var fLerp = Mathf.InverseLerp(ptA.m_fTime, ptB.m_fTime, fBackTime);

            return iA + fLerp;
        }

        /// <summary>
        /// Relies on times falling as the index grows from head; returns the index just newer than
        /// fTime, from 0 to Size - 2, so callers can read index + 1; Size 1 is handled by the
        /// callers.
        /// </summary>
        private int BinSearch(float fTime) {
            var uHigh = m_Data.Size - 1;
            var uLow = 0;

            while (uHigh - uLow > 1) {
                var uMid = (uHigh + uLow) >> 1;
                var fTimeMid = m_Data.GetHead(uMid).m_fTime;

                if (fTimeMid > fTime)
                    uLow = uMid;
                else
                    uHigh = uMid;
            }

            return uLow;
        }

        public float GetLastTime() {
            return head.m_fTime;
        }

        /// <summary>
        /// Pixels per second across the window fTime to fTime + fRange seconds back, both clamped
        /// to LastDownTime; a window under a millisecond, as right after a press, gives zero.
        /// </summary>
        public Vector2 GetVel(float fTime = 0, float fRange = 0.03f) {
            var fMaxTime = LastDownTime;

            var fTimeA = Mathf.Clamp(fTime, 0, fMaxTime);
            var fTimeB = Mathf.Clamp(fTimeA + fRange, 0, fMaxTime);
            var fDeltaTime = fTimeB - fTimeA;

            if (Mathf.Abs(fDeltaTime) < 0.001f)
                return Vector2.zero;

            return (GetPos(fTimeA) - GetPos(fTimeB)) / fDeltaTime;
        }
    }

    private class KeyCommandPair {
        public KeyCommandPair(KeyCode k, InputGestureEvent.eGesture c) {
            m_KeyCode = k;
            m_Command = c;
        }

        public KeyCode m_KeyCode;
        public InputGestureEvent.eGesture m_Command;
    }
    /// <summary>
    /// Key bindings for crKeyboard; gestures are raised with zero positions.
    /// </summary>
    private static List<KeyCommandPair> m_KeyCodeList = new List<KeyCommandPair>(new KeyCommandPair[] {
        new KeyCommandPair(KeyCode.Space, InputGestureEvent.eGesture.Tap ),
        new KeyCommandPair(KeyCode.UpArrow, InputGestureEvent.eGesture.SwipeU ),
        new KeyCommandPair(KeyCode.DownArrow, InputGestureEvent.eGesture.SwipeD ),
        new KeyCommandPair(KeyCode.LeftArrow, InputGestureEvent.eGesture.SwipeL ),
        new KeyCommandPair(KeyCode.RightArrow, InputGestureEvent.eGesture.SwipeR ),
    });

    /////////////////////////////////////////////////////////////////
    // Unity-specific methods
    /////////////////////////////////////////////////////////////////

    private void OnEnable() {
        // Screen size and DPI are recomputed whenever the aspect changes.
        ZEventSystem.AddListener<ScreenAspectChangeEvent>(OnScreenAspectChangeEvent);
    }
    private void OnDisable() {
        ZEventSystem.RemoveListener<ScreenAspectChangeEvent>(OnScreenAspectChangeEvent);
    }

    void Awake() {
        Get = this;
        tracking = new Dictionary<int, TouchTracker>();
        trackingOrder = new LinkedList<TouchTracker>();

        SetScreenDim();
    }

    private void SetScreenDim() {
        ScreenDim = new Vector2(Screen.width, Screen.height);
        ScreenDimInv = AIUtils.Inverse(ScreenDim);
        // Threshold depends on DPI, so it is recomputed after DPI is set.
        DPI = Screen.dpi > 0 ? Screen.dpi : 100;
        ResetMovementThreshold();
        ScreenRect = new Rect(0, 0, Screen.width, Screen.height);
    }

    private void OnScreenAspectChangeEvent(ScreenAspectChangeEvent e) {
        SetScreenDim();
    }

    /// <summary>
    /// Mobile players read touches; every other platform reads mouse and keyboard.
    /// </summary>
    void Start() {
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            StartCoroutine(crTouchIO());
        else {
            StartCoroutine(crKeyboard());
            StartCoroutine(crMouse());
        }
    }

    public void ResetMovementThreshold() {
        SetMovementThreshold(m_MovementThreshold);
    }
    public void SetMovementThreshold(float fThreshold) {
        // Inches to squared pixels, e.g. 0.05 at 100 DPI is 5 pixels, stored as 25.
        m_fMinMove2 = (DPI * fThreshold).Square();
    }

    // Listen to the touches
    private IEnumerator crTouchIO() {
        while (true) {
            yield return null;

            for (var i = 0; i < Input.touchCount; ++i) {
                var t = Input.GetTouch(i);

                switch (t.phase) {
                    case TouchPhase.Began:
                        // Untracked fingers are ignored until they end, as the lookups below find
                        // nothing for them.
                        if (!m_IgnoreMultitouch || touchCount == 0)
                            new TouchTracker(t);
                        break;

                    case TouchPhase.Canceled:
                    case TouchPhase.Ended: {
                            TouchTracker tRemove;
                            if (tracking.TryGetValue(t.fingerId, out tRemove))
                                if (tRemove != null) //Rarely this happens.
                                    tRemove.ITStop(Time.realtimeSinceStartup - t.deltaTime);
                            break;
                        }

                    // Covers Moved and Stationary; a stationary touch repeats its position, which
                    // ITUpdate drops.
                    default:
                        TouchTracker tUpdate;
                        if (tracking.TryGetValue(t.fingerId, out tUpdate))
                            if (tUpdate != null) //Rarely this happens.
                                tUpdate.ITUpdate(new PosTime(Time.realtimeSinceStartup - t.deltaTime, t.position));
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Treats the left mouse button as touch id 0 and turns scroll wheel input into a move event
    /// with no position and spreadPct set to the raw axis.
    /// </summary>
    private IEnumerator crMouse() {
        TouchTracker ttLeft = null;

        while (true) {
            var fScrollWheel = Input.GetAxisRaw("Mouse ScrollWheel");

            if (fScrollWheel != 0.0f) {
                var me = new InputMoveEvent(null);
                me.spreadPct = fScrollWheel;
                ZEventSystem.Raise(me);
            }

            if (Input.GetMouseButton(0)) {
                var pt = new PosTime(Time.realtimeSinceStartup, Input.mousePosition);
                // The first held frame creates the tracker; later frames update it.
                if (ttLeft == null)
                    ttLeft = new TouchTracker(0, pt);
                else
                    ttLeft.ITUpdate(pt);
            }
            else if (ttLeft != null) {
                ttLeft.ITStop(Time.realtimeSinceStartup);
                ttLeft = null;
            }
            yield return null;
        }
    }

    private IEnumerator crKeyboard() {
        while (true) {
            foreach (var kc in m_KeyCodeList)
                if (Input.GetKeyDown(kc.m_KeyCode))
                    ZEventSystem.Raise(new InputGestureEvent(
                        kc.m_Command,
                        Vector2.zero,
                        Vector2.zero
                        ));
            yield return null;
        }
    }
}
