/*
 * Drives a tappable UI marker that tracks one ObjectSpawnerBehavior on screen and shows its
 * selection colors, loading spinner, borrow avatar, stack circle and swinging price tag. SetData
 * binds a spawner, subscribes to its events and seeds listOfPositions with a clamped start point,
 * and Refresh then recomputes visibility and visuals whenever the spawner, selection or purchase
 * state changes. Overlap layout runs in passes: for pass index N, GetOverlappedIcons on each icon
 * reads history entry N of every icon, pushes each overlapping pair apart once through the shared
 * listOfForces dictionaries, and appends one clamped position. Between passes listOfForces must be
 * emptied with ResetListOfForces. When RoomDesignScreen signals that adjusting is done, the last
 * appended position becomes the target that UpdatePosition or the SmoothMove coroutine moves the
 * icon to, kept clear of screen edges and the undo and toggle button corners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// Both components are required because Awake fetches them and wires the button's tap and hold
    /// callbacks.
    /// </summary>
    [RequireComponent(typeof (Animator))]
    [RequireComponent(typeof (ButtonBase))]
    public class DecorIcon : MonoBehaviour
    {
        public event Action OnOptionsShown;

        private const float BUFFER_WIDTH = 8f;

        private ButtonBase button;
        private Animator animator;

        public GameObject borrowGroup;
        public ImageLoader borrowImage;
        public Text categoryIcon;
        public Image priceTagBG;
        public Image BG;
        public Image SelectedBG;
        public Image spinner;
        public RectTransform BGTransform;
        public RectTransform stackableCircle;

        public bool iconHidden;

        [HideInInspector]
        public bool spawned;

        public GameObject circle;
        public GameObject priceTag;

        private bool priceTagWasVisible;
        private bool wasBorrowed;
        private bool wasVisible;
        private bool isStackable;
        private IconData mIconData;
        /// <summary>
        /// Collision radius in the same local units as listOfPositions, set in SetData from half
        /// the background width times radiusOffset.
        /// </summary>
        private float iconRadius;

        /// <summary>
        /// Local position before the first clamp in SetData; OnFinalPositionFound falls back to it
        /// when no positions were recorded.
        /// </summary>
        private Vector3 orgPos;
        public float IconRadius
        {
            get
            {
                return iconRadius;
            }
        }
        /// <summary>
        /// Position history for the overlap passes: entry 0 is the clamped start from SetData and
        /// each GetNewPositionForOverlappedSpawners call appends one entry, so pass N reads entry N
        /// from every icon and the last entry is the latest result.
        /// </summary>
        public List<Vector3> listOfPositions = new List<Vector3>();
        /// <summary>
        /// Push vectors from each overlapping neighbor in the current pass, written both by this
        /// icon and by neighbors that resolve a shared overlap first.
        /// </summary>
        private Dictionary<DecorIcon, Vector2> listOfForces = new Dictionary<DecorIcon, Vector2>();
        /// <summary>
        /// Target for the first move into the room, taken from the last history entry in
        /// OnFinalPositionFound.
        /// </summary>
        private Vector3 finalPos;
        private Vector3 finalPosDuringRuntime = Vector3.zero;
        private bool finalPosFound = false;

        /// <summary>
        /// True from OnFinalPositionFound until RaiseAtFinalPosition; while set, UpdatePosition
        /// starts SmoothMove instead of snapping.
        /// </summary>
        private bool justEnteredRoom;
        /// <summary>
        /// Screen-aspect factor from SetData that converts the UI sizes of the background and the
        /// stack circle into collision radii.
        /// </summary>
        private double radiusOffset;
        private bool hasStackCircle;
        /// <summary>
        /// Center of the stack circle, which sits directly above the icon with the two edges
        /// touching; IsOverlapped recomputes it for each pass position.
        /// </summary>
        private Vector3 stackCirclePos;
        private float stackCircleRadius;

        private Coroutine moveCoroutine;

        public bool alreadyAnimated;
        /// <summary>
        /// Set while SmoothMove runs so UpdatePosition neither follows the spawner nor starts a
        /// second move.
        /// </summary>
        private bool isMoving;
        /// <summary>
        /// Set by ResetCirclePosition and cleared by SetData; while set, UpdatePosition only
        /// follows the spawner and skips the layout snap.
        /// </summary>
        private bool isTweaking;
        private bool atFinalPosition;

        /// <summary>
        /// True when the spawner has a baseSpawner; such icons yield fully to regular icons when
        /// separated and ignore collisions with their own parent.
        /// </summary>
        private bool isExtraItem;
        private bool initialVisibility;
        public bool isActive;

        /// <summary>
        /// Passed in by OnFinalPositionFound; when false, the first move into the room jumps
        /// straight to its target.
        /// </summary>
        private bool firstViewing;

        /// <summary>
        /// Last applied selection look; Unknown after SetData so the next setUiSignState call
        /// always repaints.
        /// </summary>
        private State uiSignState;
        private ObjectSpawnerBehavior mSpawner;
        public List<Vector3> ListOfPositions
        {
            get
            {
                return listOfPositions;
            }
        }

        public ObjectSpawnerBehavior Spawner
        {
            get
            {
                return mSpawner;
            }
        }

        /// <summary>
        /// Runtime targets for extra items keyed by their parent's spawned object, so
        /// UpdatePosition can put the icon back where the last runtime pass placed it.
        /// </summary>
        private Dictionary<GameObject, Vector3> posDict = new Dictionary<GameObject, Vector3>();
        /// <summary>
        /// Neighbors overlapped in the most recent GetOverlappedIcons call, mapped to the distance
        /// between the two centers.
        /// </summary>
        private Dictionary<DecorIcon, float> overlappedIconsDict = new Dictionary<DecorIcon, float>();

        /// <summary>
        /// Invokes OnOptionsShown only when it has at least one subscriber, so an empty delegate is
        /// never called.
        /// </summary>
        private void RaiseOnLoadStart()
        {
            if (OnOptionsShown != null)
            {
                OnOptionsShown();
            }
        }

        private bool IsLoading
        {
            get
            {
                return mSpawner != null && mSpawner.IsLoading && mSpawner.HasObject;
            }
        }

        /// <summary>
        /// All five conditions must hold; CheckVisiblityInRoom only rejects extra items whose
        /// parent's room entry is present but null.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return spawned && mSpawner != null && mSpawner.IsVisible && CheckVisiblityInRoom()
                       && !iconHidden;
            }
        }

        /// <summary>
        /// Resetting priceTagWasVisible lets the next Refresh start the price tag swing again;
        /// Refresh returns at once while no spawner is bound.
        /// </summary>
        private void OnEnable()
        {
            alreadyAnimated = false;
            priceTagWasVisible = false;
            Refresh();
        }

        /// <summary>
        /// These static events are unsubscribed in OnDestroy with the same handlers, since a static
        /// event would otherwise keep calling this component after it is destroyed.
        /// </summary>
        private void Awake()
        {
            animator = GetComponent<Animator>();
            button = GetComponent<ButtonBase>();
            button.OnTapped = OnTapped;
            button.OnHeld = OnHeld;

            ChallengeManager.OnSpawnerSelected += Refresh;
            RoomDesignScreen.OnSpawnersAdjustingDone += OnFinalPositionFound;
            RoomDesignScreen.OnSpawnersFinishedAnimations += OnFinishedSpawningAnimation;
        }

        private void Start()
        {
            // Scales the icon by how the canvas aspect compares with 0.75: a 1080x1920 canvas
            // gives 0.5625 / 0.75 = 0.75, while a 1536x2048 canvas gives 1.
            float currentRatio = CanvasLayers.Rect.width / CanvasLayers.Rect.height;
            float targetRatio = 0.75f;
            float ratio = (currentRatio / targetRatio);
            transform.localScale = Vector3.one * ratio;
        }

        private void OnDestroy()
        {
            ChallengeManager.OnSpawnerSelected -= Refresh;
            RoomDesignScreen.OnSpawnersAdjustingDone -= OnFinalPositionFound;
            RoomDesignScreen.OnSpawnersFinishedAnimations -= OnFinishedSpawningAnimation;
            overlappedIconsDict.Clear();
            listOfPositions.Clear();

            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
                isMoving = false;
            }
        }

        /// <summary>
        /// Binds a spawner and rebuilds all per-spawner state. Calling it again with the same
        /// spawner only clears isTweaking, so event subscriptions are never doubled.
        /// </summary>
        public void SetData(ObjectSpawnerBehavior spawner)
        {
            isTweaking = false;
            if (spawner == mSpawner)
                return;
            // Clearing the history here means the overlap passes for this icon restart at index 0.
            overlappedIconsDict.Clear();
            finalPosFound = false;
            listOfPositions.Clear();
            posDict.Clear();

            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
                isMoving = false;
            }

            // Must run before mSpawner is replaced, because the current value is the spawner to
            // unsubscribe from.
            SetListeners(spawner, mSpawner);
            mSpawner = spawner;
            mSpawner.decorIcon = this;
            name = mSpawner.name;

            SetIconData(spawner);
            // Unknown forces the Refresh below to apply the selected or unselected look even if it
            // matches the previous spawner's state.
            uiSignState = State.Unknown;
            spawned = false;
            BG.gameObject.SetActive(true);
            ChangeSpawnerState();

            isStackable = false;

            isExtraItem = mSpawner.baseSpawner != null ;

            isStackable = IsStackable();

            // Shown now when a child counts as stackable; Refresh later hides it once the spawner
            // holds an object.
            stackableCircle.gameObject.SetActive(isStackable);

            circle.transform.localPosition = Vector2.zero;

            Refresh();

            wasVisible = false;
            wasBorrowed = false;

            // Example: on a 1080x1920 screen, 0.5625 * 1.593 - 0.05122 is about 0.8449, so a
            // background 100 wide gives an iconRadius of about 42.2.
            double div = (double)Screen.width / (double)Screen.height;
            const float offsetDiv = 1.59300005f;
            float offsetBottomAdj = 0.05122f;
            radiusOffset = (div * offsetDiv) - offsetBottomAdj;

            iconRadius = (BGTransform.rect.width / 2) * (float)radiusOffset;

            // Depends on iconRadius and radiusOffset, so it has to follow them.
            GetStackCirclePos();

            // The clamped start becomes history entry 0, which the first overlap pass reads.
            orgPos = transform.localPosition;
            transform.localPosition = ClampSpawners(orgPos);
            listOfPositions.Add(transform.localPosition);

            isActive = gameObject.activeInHierarchy;
        }

        public Dictionary<DecorIcon, float> OverlappedIconsDict
        {
            get
            {
                return overlappedIconsDict;
            }
        }

        /// <summary>
        /// Must be called on every icon between overlap passes: listOfForces is filled with
        /// Dictionary.Add, which throws if the same neighbor is added a second time.
        /// </summary>
        public void ResetListOfForces(bool duringRuntime)
        {
            listOfForces.Clear();
        }
        private bool checkDuringRuntime;

        /// <summary>
        /// Collects overlapping neighbors at history entry index, then always calls
        /// GetNewPositionForOverlappedSpawners, so each call appends exactly one position whether
        /// or not anything overlapped. Returns true when at least one neighbor overlapped.
        /// </summary>
        public bool GetOverlappedIcons(List<DecorIcon> icons, int index = 0, bool duringRunTime = false)
        {
            checkDuringRuntime = duringRunTime;
            overlappedIconsDict.Clear();

            // The initial layout counts any active icon; runtime mode also requires a regular
            // icon's circle to be shown, so icons with a hidden circle are left out of runtime
            // separation.
            if (!duringRunTime)
            {
                if ((isExtraItem && circle.activeInHierarchy) || (gameObject.activeInHierarchy))
                {
                    foreach (DecorIcon other in icons)
                    {
                        if (other != this)
                        {
                            if ((other.isExtraItem && other.circle.activeInHierarchy) || (other.gameObject.activeInHierarchy))
                            {
                                bool overlapped = IsOverlapped(other, index);
                                if (overlapped)
                                {
                                    // icons must hold each icon once, because Add throws on a
                                    // repeated key.
                                    overlappedIconsDict.Add(other, DistanceToOtherIcon(other, index));
                                }
                            }

                        }
                    }

                }
            }
            else
            {
                if ((isExtraItem && circle.activeInHierarchy) || (gameObject.activeInHierarchy && circle.activeInHierarchy ))
                {
                    foreach (DecorIcon other in icons)
                    {
                        if (other != this)
                        {
                            if ((other.isExtraItem && other.circle.activeInHierarchy) || (other.gameObject.activeInHierarchy && other.circle.activeInHierarchy ))
                            {
                                bool overlapped = IsOverlapped(other, index);
                                if (overlapped)
                                    overlappedIconsDict.Add(other, DistanceToOtherIcon(other, index));
                            }

                        }
                    }

                }
            }
            GetNewPositionForOverlappedSpawners(index);

            if (overlappedIconsDict.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Turns overlaps into push vectors and appends this icon's next position. Each pair is
        /// resolved by whichever icon runs first, which writes a force into both icons'
        /// listOfForces; the second icon then finds itself listed and skips the pair.
        /// </summary>
        public void GetNewPositionForOverlappedSpawners(int index)
        {
            //Separate All Overlapped Spawners
            foreach (KeyValuePair<DecorIcon, float> item in overlappedIconsDict)
            {
                DecorIcon other = item.Key;
                float distance = item.Value;

                //If other has this on the list, just add it to this
                //else it is going to separate twice leading to a big gap between spawners
                if (other.listOfForces.ContainsKey(this))
                    continue;

                // Example: radii 42 and 42 with centers 70 apart give an overlappedDistance of 14;
                // two regular icons each move 7, and if only this icon is an extra item it moves 0
                // while the other moves 14.
                float sumOfRadii = IconRadius + other.IconRadius;
                float overlappedDistance = sumOfRadii - distance;

                float thisExtraItemDistance = 0.0f;
                float otherExtraItemDistance = 0.0f;

                // A depth this small means the hit came from the stack circle, so the depth is
                // measured again from stackCirclePos, as IsOverlapped set it for this index, to
                // the other icon; without a stack circle the pair is skipped. The push direction
                // still runs between icon centers.
                if (overlappedDistance <= 0.01f)
                {
                    //If Overlap is due to stack circle, skip the stack circle.
                    if (hasStackCircle)
                    {
                        sumOfRadii = stackCircleRadius + other.IconRadius;
                        overlappedDistance = sumOfRadii - Vector3.Distance(stackCirclePos, other.listOfPositions[index]);
                    }
                    else
                    {
                        continue;
                    }

                }

                thisExtraItemDistance = overlappedDistance * 0.5f;

                if (isExtraItem && !other.isExtraItem)
                {
                    thisExtraItemDistance = 0f;
                }
                else if (!isExtraItem && other.isExtraItem)
                {
                    thisExtraItemDistance = overlappedDistance;
                }
                otherExtraItemDistance = overlappedDistance - thisExtraItemDistance;


                // Unit vector from the other icon toward this one, so each icon moves away from
                // the other; when both centers coincide, normalizing yields zero and neither icon
                // moves for that pair.
                Vector2 thisDirection = new Vector2(listOfPositions[index].x - other.listOfPositions[index].x,
                                                    listOfPositions[index].y - other.listOfPositions[index].y).normalized;
                Vector2 otherDirection = (Vector2.zero - thisDirection).normalized;

                // With normalized directions these squares are 1, so each scale equals that icon's
                // share of the overlap; the 0.00001 floor only keeps the division defined when the
                // direction is zero.
                float thisDistSq = (thisDirection.x * thisDirection.x) + (thisDirection.y * thisDirection.y);
                float otherDistSq = (otherDirection.x * otherDirection.x) + (otherDirection.y * otherDirection.y);

                if (thisDistSq == 0)
                    thisDistSq = 0.00001f;
                if (otherDistSq == 0)
                    otherDistSq = 0.00001f;

                float thisScale = Mathf.Sqrt((thisExtraItemDistance * thisExtraItemDistance) / thisDistSq);
                float otherScale = Mathf.Sqrt((otherExtraItemDistance * otherExtraItemDistance) / otherDistSq);

                float offsetThisX = listOfPositions[index].x + (thisScale * thisDirection.x);
                float offsetThisY = listOfPositions[index].y + (thisScale * thisDirection.y);
                Vector2 force = new Vector2(thisScale * thisDirection.x, thisScale * thisDirection.y);

                listOfForces.Add(other, force);

                Vector2 newThisPos = new Vector2(offsetThisX, offsetThisY);

                float offsetOtherX = other.listOfPositions[index].x + (otherScale * otherDirection.x);
                float offsetOtherY = other.listOfPositions[index].y + (otherScale * otherDirection.y);

                Vector2 newForce = new Vector2(otherScale * otherDirection.x, otherScale * otherDirection.y);

                Vector2 newOtherPos = new Vector2(offsetOtherX, offsetOtherY);

                // Storing the other icon's push under this icon is what makes the other icon skip
                // this pair when it runs its own pass.
                other.listOfForces.Add(this, newForce);
            }

            // Pushes from every neighbor are summed, so an icon squeezed from opposite sides can
            // end up with little net movement; for example (7,0) plus (-3,4) gives (4,4), which is
            // added to entry index and then clamped.
            Vector2 totalForce = Vector2.zero;
            if (listOfForces.Count > 0)
            {
                //Calculate Total force
                foreach (KeyValuePair<DecorIcon, Vector2> item in listOfForces)
                {
                    totalForce += item.Value;

                    Vector3 final = new Vector3(listOfPositions[index].x + item.Value.x,
                                                listOfPositions[index].y + item.Value.y,
                                                listOfPositions[index].z);
                }

                Vector3 finalPos = new Vector3(listOfPositions[index].x + totalForce.x,
                                               listOfPositions[index].y + totalForce.y,
                                               listOfPositions[index].z);


                listOfPositions.Add(ClampSpawners(finalPos));
            }

            else
            {
                // With no pushes the entry is copied forward, still clamped, so the history length
                // stays in step with the number of passes.
                listOfPositions.Add(ClampSpawners(listOfPositions[index]));
            }
        }
        private Boundaries overlappedBoundaries;
        /// <summary>
        /// Classifies which no-go area the icon circle at pos reaches. Screen edges are tested in
        /// the order left, right, top, bottom and only the first hit is kept; the comparisons
        /// truncate to int, so a fractional overshoot can be ignored. The undo and toggle areas
        /// then override the edge result.
        /// </summary>
        public Boundaries GetOverlappedBoundaries(Vector3 pos)
        {
            overlappedBoundaries = Boundaries.None;

            if ((int)(pos.x - IconRadius) < (int)RoomDesignScreen.leftCap.x)
                overlappedBoundaries = Boundaries.Left;
            else if ((int)(pos.x + IconRadius) > (int)RoomDesignScreen.rightCap.x)
                overlappedBoundaries = Boundaries.Right;
            else if ((int)(pos.y + IconRadius) > (int)RoomDesignScreen.topCap.y)
                overlappedBoundaries = Boundaries.Top;
            else if ((int)(pos.y - IconRadius) < (int)RoomDesignScreen.bottomCap.y)
                overlappedBoundaries = Boundaries.Bottom;

            // check if in challenge panel during dev
            if (ChallengeManager.Instance.enableSpawnerTweakerTool)
            {
                // With the tweaker tool on, only screen edges count, and the method returns before
                // reading the open screen.
                return overlappedBoundaries;
            }

            // check if in selection panel during game
            bool undoIsVisible = (Engine.screen.OpenScreen as RoomDesignScreen).undoPanel.showUndo;
            // check if undo panel or toggle button is available


            if (undoIsVisible)
            {
                // The undo area is the top-left block whose bottom is leftCap.y and right side is
                // undoTopCap.x. UndoRedoBot means the center is at or below the midpoint between
                // leftCap.y and topCap.y, for example 800 when they are 700 and 900; otherwise
                // UndoRedoSide means the center is at or right of the horizontal midpoint.
                float undoBtnBotBoundary = RoomDesignScreen.leftCap.y +
                                           ((RoomDesignScreen.topCap.y - RoomDesignScreen.leftCap.y) / 2);
                float undoBtnSideBoundary = RoomDesignScreen.leftCap.x +
                                            ((RoomDesignScreen.undoTopCap.x - RoomDesignScreen.leftCap.x) / 2);
                if ((pos.y + IconRadius > RoomDesignScreen.leftCap.y &&
                     pos.x - IconRadius < RoomDesignScreen.undoTopCap.x))
                {
                    overlappedBoundaries = Boundaries.UndoRedo;
                    if (pos.y <= undoBtnBotBoundary)
                    {
                        overlappedBoundaries = Boundaries.UndoRedoBot;
                    }
                    else if (pos.x >= undoBtnSideBoundary)
                    {
                        overlappedBoundaries = Boundaries.UndoRedoSide;
                    }
                }
            }
            // The toggle area is tested whether or not the undo panel shows and replaces any
            // earlier result: it is the top-right block above rightCap.y and right of topCap.x,
            // split at the vertical and horizontal midpoints into Bot and Side the same way as the
            // undo area.
            float toggleBtnBotBoundary = RoomDesignScreen.rightCap.y +
                                         ((RoomDesignScreen.topCap.y - RoomDesignScreen.rightCap.y) / 2);
            float toggleBtnSideBoundary = RoomDesignScreen.rightCap.x -
                                          ((RoomDesignScreen.rightCap.x - RoomDesignScreen.topCap.x) / 2);
            if ((pos.y + IconRadius > RoomDesignScreen.rightCap.y && pos.x + IconRadius > RoomDesignScreen.topCap.x))
            {
                overlappedBoundaries = Boundaries.ToggleButton;
                if (pos.y <= toggleBtnBotBoundary)
                {
                    overlappedBoundaries = Boundaries.ToggleButtonBot;
                }
                else if (pos.x <= toggleBtnSideBoundary)
                {
                    overlappedBoundaries = Boundaries.ToggleButtonSide;
                }
            }

            return overlappedBoundaries;
        }

        /// <summary>
        /// Returns the offset that puts the circle's edge exactly on the boundary it crosses.
        /// Example: leftCap.x -500, radius 40, pos.x -480 puts the left edge at -520, so the push
        /// is +20 and the edge lands on -500.
        /// </summary>
        private Vector2 ForceAwayFromEdge(Vector3 pos)
        {
            Boundaries boundaries = GetOverlappedBoundaries(pos);

            switch (boundaries)
            {
                // Left and Right also handle the corners, adding a vertical push when the circle
                // is past the bottom or top cap as well.
                case Boundaries.Left:
                    if ((int)(pos.y - IconRadius) < (int)RoomDesignScreen.bottomCap.y)
                    {
                        return new Vector2(-(pos.x - IconRadius - RoomDesignScreen.leftCap.x), -(pos.y - IconRadius - RoomDesignScreen.bottomCap.y));
                    }
                    else if ((int)(pos.y + IconRadius) > (int)RoomDesignScreen.topCap.y)
                    {
                        return new Vector2(-(pos.x - IconRadius - RoomDesignScreen.leftCap.x), -(pos.y + IconRadius - RoomDesignScreen.topCap.y));
                    }
                    return new Vector2(-(pos.x - IconRadius - RoomDesignScreen.leftCap.x), 0f);

                case Boundaries.Right:
                    if ((int)(pos.y - IconRadius) < (int)RoomDesignScreen.bottomCap.y)
                    {
                        return new Vector2(-(pos.x + IconRadius - RoomDesignScreen.rightCap.x), -(pos.y - IconRadius - RoomDesignScreen.bottomCap.y));
                    }
                    else if ((int)(pos.y + IconRadius) > (int)RoomDesignScreen.topCap.y)
                    {
                        return new Vector2(-(pos.x + IconRadius - RoomDesignScreen.rightCap.x), -(pos.y + IconRadius - RoomDesignScreen.topCap.y));
                    }
                    return new Vector2(-(pos.x + IconRadius - RoomDesignScreen.rightCap.x), 0.0f);

                // Top and Bottom need only a vertical push, because an icon also past a side edge
                // was already classified as Left or Right.
                case Boundaries.Top:
                    return new Vector2(0f, -(pos.y + IconRadius - RoomDesignScreen.topCap.y));

                case Boundaries.Bottom:
                    return new Vector2(0f, -(pos.y - IconRadius - RoomDesignScreen.bottomCap.y));

                // Pushes right until the left edge meets undoTopCap.x, and also down when the
                // circle is above topCap.
                case Boundaries.UndoRedoSide:
                    if ((int)(pos.y + IconRadius) > (int)RoomDesignScreen.topCap.y)
                    {
                        return new Vector2(-(pos.x - IconRadius - RoomDesignScreen.undoTopCap.x), -(pos.y + IconRadius - RoomDesignScreen.topCap.y));
                    }
                    return new Vector2(-(pos.x - IconRadius - RoomDesignScreen.undoTopCap.x), 0f);
                // Pushes down until the top edge meets leftCap.y, and also right when the circle
                // is past the left edge.
                case Boundaries.UndoRedo:
                case Boundaries.UndoRedoBot:
                    if ((int)(pos.x - IconRadius) < (int)RoomDesignScreen.leftCap.x)
                    {
                        return new Vector2(-(pos.x - IconRadius - RoomDesignScreen.leftCap.x), -(pos.y + IconRadius - RoomDesignScreen.leftCap.y));
                    }
                    else
                    {
                        return new Vector2(0f, -(pos.y + IconRadius - RoomDesignScreen.leftCap.y));
                    }
                // Mirrors the undo case: down until the top edge meets rightCap.y, and also left
                // when past the right edge.
                case Boundaries.ToggleButtonBot:
                case Boundaries.ToggleButton:
                    if ((int)(pos.x + IconRadius) > (int)RoomDesignScreen.rightCap.x)
                    {
                        return new Vector2(-(pos.x + IconRadius - RoomDesignScreen.rightCap.x), -(pos.y + IconRadius - RoomDesignScreen.rightCap.y));
                    }
                    else
                    {
                        return new Vector2(0f, -(pos.y + IconRadius - RoomDesignScreen.rightCap.y));
                    }
                // Pushes left until the right edge meets topCap.x, and also down when above
                // topCap.
                case Boundaries.ToggleButtonSide:
                    if ((int)(pos.y + IconRadius) > (int)RoomDesignScreen.topCap.y)
                    {
                        return new Vector2(-(pos.x + IconRadius - RoomDesignScreen.topCap.x), -(pos.y + IconRadius - RoomDesignScreen.topCap.y));
                    }
                    else
                    {
                        return new Vector2(-(pos.x + IconRadius - RoomDesignScreen.topCap.x), 0f);
                    }
                case Boundaries.None:
                default:
                    return Vector2.zero;
            }
        }

        /// <summary>
        /// Applies a single correction from ForceAwayFromEdge; the shifted position is not tested
        /// again.
        /// </summary>
        private Vector3 ClampSpawners(Vector3 pos)
        {
            Vector3 finalPos = Vector3.zero;
            Vector2 forFromEdge = ForceAwayFromEdge(pos);

            finalPos = new Vector3(pos.x + forFromEdge.x,
                                    pos.y + forFromEdge.y,
                                    pos.z);
            return finalPos;
        }

        private bool IsOverlapped(DecorIcon icon, int index)
        {
            //Ignore collission against the parent
            if (isExtraItem && mSpawner.baseSpawner.decorIcon == icon)
                return false;
            // The reverse check covers this icon being the parent of icon.
            if (icon.isExtraItem && icon.mSpawner.baseSpawner.decorIcon == this)
                return false;

            //Ignore collission against non-visible icons
            if (isExtraItem && !mSpawner.baseSpawner.HasSpawnedObject)
                return false;
            if (icon.isExtraItem && !icon.mSpawner.baseSpawner.HasSpawnedObject)
                return false;

            bool isOverlapped = Util.IsCircleOverlapped(listOfPositions[index], IconRadius, icon.listOfPositions[index], icon.IconRadius);
            if (isOverlapped)
                return true;

            // While the spawner is empty and stackable, the stack circle above the icon also
            // counts; stackCirclePos is refreshed for this index and later read by
            // GetNewPositionForOverlappedSpawners.
            if (hasStackCircle)
            {
                float stackCircleYPos = listOfPositions[index].y + IconRadius + stackCircleRadius;
                stackCirclePos = new Vector3(listOfPositions[index].x, stackCircleYPos, listOfPositions[index].z);
                isOverlapped = Util.IsCircleOverlapped( stackCirclePos, stackCircleRadius,icon.listOfPositions[index], icon.IconRadius);
                if (isOverlapped)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Center-to-center distance at history entry index; both icons need at least index + 1
        /// entries.
        /// </summary>
        private float DistanceToOtherIcon(DecorIcon icon, int index = 0)
        {
            return Vector3.Distance(listOfPositions[index], icon.listOfPositions[index]);
        }

        /// <summary>
        /// Unsubscribes from the spawner's events and drops it; later Refresh calls then return
        /// immediately.
        /// </summary>
        public void RemoveSpawner()
        {
            SetListeners(null, mSpawner);
            mSpawner = null;
        }

        /// <summary>
        /// Runs on spawner moves and from Refresh. Unless a move is in progress it first places the
        /// icon over the spawner's projected screen point, and once the final position is known it
        /// overrides that with the layout target.
        /// </summary>
        private void UpdatePosition()
        {
            if (!isMoving)
                transform.position = GetIconPosition();

            // tempPos keeps the tracked anchor so the price tag can be offset by the displacement
            // between that anchor and the icon's final spot.
            Vector3 tempPos = transform.localPosition;
            if (!finalPosFound)
            {
                return;
            }
            if (!isTweaking)
            {
                if (!justEnteredRoom)
                {
                    if (!isMoving)
                    {
                        if (isExtraItem)
                        {
                            // Extra items reuse the spot recorded in posDict for the parent's
                            // spawned object, then clamp again; extra items with a hidden circle
                            // keep the tracked position.
                            if (circle.activeInHierarchy )
                            {
                                if (mSpawner.baseSpawner.SpawnedObject != null
                                    && posDict.ContainsKey(mSpawner.baseSpawner.SpawnedObject))
                                    transform.localPosition = posDict[mSpawner.baseSpawner.SpawnedObject];

                                transform.localPosition = ClampSpawners(transform.localPosition);
                            }
                        }
                        else
                        {
                            // Regular icons snap to the last history entry.
                            if (!isMoving)
                                transform.localPosition = listOfPositions[listOfPositions.Count - 1];
                        }
                        atFinalPosition = true;
                    }

                    if (priceTag.activeInHierarchy)
                        priceTag.transform.localPosition = tempPos - transform.localPosition;
                    else
                        priceTag.transform.localPosition = Vector3.zero;
                }

                else
                {
                    int animationTime = PlayerPrefs.GetInt("SpawnerAnimation", 1);
                    animationTime = 1;
                    if (animationTime == 0)
                    {
                        transform.localPosition = finalPos;
                        RaiseAtFinalPosition();
                    }
                    else
                    {
                        // Only one move runs at a time: a previous coroutine is stopped first, and
                        // StartCoroutine is skipped on an inactive object because Unity will not
                        // start coroutines there.
                        if (!isMoving)
                        {
                            if (moveCoroutine != null)
                                StopCoroutine(moveCoroutine);

                            if (gameObject.activeInHierarchy)
                                moveCoroutine = StartCoroutine(SmoothMove());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only acts once the icon has reached its spot; it centers the circle and enters tweaking
        /// mode, in which UpdatePosition stops snapping to the layout target until SetData runs
        /// again.
        /// </summary>
        public void ResetCirclePosition()
        {
            if (atFinalPosition)
            {
                circle.transform.localPosition = Vector3.zero;
                isTweaking = true;
            }
        }

        /// <summary>
        /// Marks the icon as animated after 0.2 seconds of scaled time.
        /// </summary>
        private IEnumerator Delay()
        {
            yield return new WaitForSeconds(0.2f);
            alreadyAnimated = true;
        }
        /// <summary>
        /// The initial move targets finalPos and the runtime move targets finalPosDuringRuntime;
        /// both need a position history and a found final position.
        /// </summary>
        private IEnumerator SmoothMove(bool duringRuntime = false)
        {
            if (listOfPositions.Count <= 0)
            {
                yield break;
            }
            if (!finalPosFound)
            {
                 yield break;
            }

            isMoving = true;
            Vector3 endPos = finalPos;

            if (duringRuntime)
                endPos = finalPosDuringRuntime;

            float timer = 0f;
            float dist = Vector3.Distance(transform.localPosition, endPos);


            // Jumps straight to the target when the current spot touches a no-go area, when an
            // initial move is not the first viewing, or when an initial move is longer than 40.
            if (GetOverlappedBoundaries(transform.localPosition) != Boundaries.None ||
                ((!firstViewing) && (!duringRuntime)) ||
                dist > 40f && !duringRuntime)
            {
                transform.localPosition = endPos;
            }
            else //Smooth Move everytime an Icon is added, i.e Homepage-> Room, Client Spawn
            {
                // An initial move restarts from history entry 0, the clamped start point.
                if (!duringRuntime)
                {
                    transform.localPosition = listOfPositions[0];
                }

                // MoveTowards advances a fixed step per frame: initial moves use 0.3, runtime
                // moves over 40 use 0.8, between 20 and 40 use 0.5, and exactly 20 or 40 stays at
                // 0.3. Example: a 30-unit runtime move takes 60 frames.
                float speed = 0.3f;
                if (duringRuntime && dist > 40f)
                    speed = 0.8f;
                else if (duringRuntime && dist > 20f && dist < 40f)
                {
                    speed = 0.5f;
                }

                Vector3 orgPos = transform.localPosition;
                // The loop ends at the target or after 5 seconds of accumulated deltaTime; the
                // line after it snaps to the target either way.
                while (transform.localPosition != endPos)
                {
                    transform.localPosition = Vector3.MoveTowards(transform.localPosition, endPos, speed);
                    timer += Time.deltaTime;

                    if (timer >= 5.0f)
                    {
                        break;
                    }
                    yield return null;
                }
            }

            transform.localPosition = endPos;

            // Only the initial move clears justEnteredRoom through RaiseAtFinalPosition; a runtime
            // move just releases isMoving.
            if (!duringRuntime)
                RaiseAtFinalPosition();
            else
                isMoving = false;
        }

        private void RaiseAtFinalPosition()
        {
            justEnteredRoom = false;
            isMoving = false;
            atFinalPosition = true;
        }

        /// <summary>
        /// Tests whether the icon's local position lies in the usable band: the canvas height minus
        /// a 90-unit top strip and the selection panel, starting just above the panel. Example:
        /// with both heights 2048 and the 503 fallback, the band starts at -521 and is 1455 tall.
        /// </summary>
        public bool CheckIconVisibility()
        {
            float screenWidth = CanvasLayers.Rect.width;
            float screenHeight = CanvasLayers.Rect.height;
            float currentRatio = CanvasLayers.Instance.canvasTransform.rect.height;
            currentRatio -= 90f; // Top

            RoomDesignScreen screen = Engine.screen.OpenScreen as RoomDesignScreen;
            float selectionHeight = screen != null ? screen.mSelectionPanel.rect.height : 503f;

            currentRatio -= selectionHeight;
            var orgRect = new Rect(new Vector2(-screenWidth / 2, -screenHeight / 2 + selectionHeight), new Vector2(screenWidth, currentRatio));

            if (orgRect.Contains(transform.localPosition))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Projects the spawned object plus its attachment point to screen space, or, with nothing
        /// spawned, the spawner plus attachment point lowered by half the spawner height.
        /// </summary>
        private Vector3 GetIconPosition()
        {
            Vector3 spawnerSize = mSpawner.Spawnersize;
            Vector3 attachmentPoint = mSpawner.btnAttachmentPoint;

            // Get our object's screen position

            Vector3 point = Engine.game.GetBlindCamera().WorldToScreenPoint(mSpawner.SpawnedObject == null ?
                mSpawner.transform.position + attachmentPoint - new Vector3(0, spawnerSize.y / 2, 0) :
                mSpawner.SpawnedObject.transform.position + attachmentPoint);
            // Raises the point by imageCrop scaled by the canvas's vertical scale; the result is a
            // screen-space point written straight into transform.position by UpdatePosition.
            point.y += CanvasLayers.imageCrop * CanvasLayers.Instance.canvasTransform.localScale.y;
            return point;
        }

        public void Refresh()
        {
            if (mSpawner == null)
                return;

            overlappedIconsDict.Clear();

            var challengeData = ChallengeManager.Instance;
            var currentSpawner = challengeData.CurrentSpawner;
            var roomData = challengeData.RoomData;
            var borrow = roomData.GetBorrowData(mSpawner);
            bool hasBorrow = borrow != null;
            // The circle shows for visible spawners that are empty, loading or borrowed; a visible
            // spawner holding a placed, unborrowed object hides its circle and, if the room has a
            // preview for it, shows the price tag instead.
            bool active = IsVisible && (!mSpawner.HasObject || mSpawner.IsLoading || hasBorrow);
            bool hasPreview = !active && mSpawner.HasObject && mSpawner.IsVisible && IsPreview();

            bool isLoading = IsLoading;

            circle.SetActive(active);

            if (mSpawner == currentSpawner)
            {
                setUiSignState(State.Selected);
            }
            else
            {
                setUiSignState(State.Unselected);
            }

            isActive = gameObject.activeInHierarchy;
            UpdatePosition();

            // && binds before ||, so the bounce plays when the circle newly appears or whenever
            // the borrow flag flips.
            if (active && !wasVisible || wasBorrowed != hasBorrow)
            {
                PlayBounceAnimation();
            }
            priceTag.SetActive(hasPreview);
            if (hasPreview && !priceTagWasVisible)
            {
                // RunCoroutineSingleton keyed by this object's instance id keeps at most one swing
                // per icon; the tag uses green for required spawners and purple otherwise.
                MovementEffects.Timing.RunCoroutineSingleton(_MakePriceTagSwing(mSpawner.IsRequired ? GameConstants.Colors.IconGreen : GameConstants.Colors.IconPurple), gameObject.GetInstanceID(), true);
            }

            priceTagWasVisible = hasPreview;
            wasVisible = active;
            wasBorrowed = hasBorrow;

            // The stack circle shows only while the spawner is empty, and its position is
            // refreshed for the overlap checks.
            hasStackCircle = isStackable && !mSpawner.HasObject;
            stackableCircle.gameObject.SetActive(hasStackCircle);
            if (hasStackCircle)
                GetStackCirclePos();

            spinner.gameObject.SetActive(isLoading);
            categoryIcon.gameObject.SetActive(!isLoading && !hasBorrow);
            SafeSet.SafeSetActive(borrowGroup, hasBorrow && !isLoading);
            string imageUrl = hasBorrow ? UserManager.GetUser(borrow.userId).GetSocialImageUrl() : null;
            borrowImage.SetData(imageUrl, DownloadType.ServerRender);

            // A borrowed, loaded icon uses a fixed size of 60; otherwise the icon data size
            // applies.
            float size = hasBorrow && !isLoading ? 60 : mIconData.iconSize;
            BGTransform.sizeDelta = Vector2.one * size;
        }

        /// <summary>
        /// Places the stack circle directly above the icon with edges touching. Example: iconRadius
        /// 42.2 and a stack sizeDelta.y of 40 at offset 0.8449 give a radius of about 16.9 and a
        /// center about 59.1 above the icon.
        /// </summary>
        private void GetStackCirclePos()
        {
            stackCircleRadius = (stackableCircle.sizeDelta.y / 2) * (float)radiusOffset;
            float yPos = transform.localPosition.y + IconRadius + stackCircleRadius;
            stackCirclePos = new Vector3(transform.localPosition.x, yPos, transform.localPosition.z);
        }

        /// <summary>
        /// Swings the price tag through five 0.32-second phases toward -90, 45, -15, 5 and 0
        /// degrees, fading the tag to white and back during the first two, then pauses and repeats
        /// while the tag stays active.
        /// </summary>
        private IEnumerator<float> _MakePriceTagSwing(Color tagColor)
        {
            while (priceTag.activeInHierarchy) // Not in do while so that it can be submitted as update and not timed delayed
            {
                // Rotate swing
                Quaternion targetRotation = Quaternion.Euler(0f, 0f, -90f);

                float startTime = Timing.LocalTime;
                while (Timing.LocalTime <= startTime + 0.32f)
                {
                    // Each frame covers 13 percent of the remaining angle, so a phase approaches
                    // its target but may not reach it within 0.32 seconds.
                    priceTag.transform.localRotation = Quaternion.Slerp(priceTag.transform.localRotation, targetRotation, 0.13f);
                    priceTagBG.color = Color.Lerp(tagColor, Color.white, (Timing.LocalTime - startTime) / 0.32f);
                    yield return 0f;
                }

                // Rotate back
                targetRotation = Quaternion.Euler(0f, 0f, 45f);
                startTime = Timing.LocalTime;
                while (Timing.LocalTime <= startTime + 0.32f)
                {
                    priceTag.transform.localRotation = Quaternion.Slerp(priceTag.transform.localRotation, targetRotation, 0.13f);
                    priceTagBG.color = Color.Lerp(Color.white, tagColor, (Timing.LocalTime - startTime) / 0.32f);
                    yield return 0f;
                }

                // Rotate back more
                targetRotation = Quaternion.Euler(0f, 0f, -15f);
                startTime = Timing.LocalTime;
                while (Timing.LocalTime <= startTime + 0.32f)
                {
                    priceTag.transform.localRotation = Quaternion.Slerp(priceTag.transform.localRotation, targetRotation, 0.13f);
                    yield return 0f;
                }

                // Rotate back more
                targetRotation = Quaternion.Euler(0f, 0f, 5f);
                startTime = Timing.LocalTime;
                while (Timing.LocalTime <= startTime + 0.32f)
                {
                    priceTag.transform.localRotation = Quaternion.Slerp(priceTag.transform.localRotation, targetRotation, 0.13f);
                    yield return 0f;
                }

                // Rotate back more
                targetRotation = Quaternion.identity;
                startTime = Timing.LocalTime;
                while (Timing.LocalTime <= startTime + 0.32f)
                {
                    priceTag.transform.localRotation = Quaternion.Slerp(priceTag.transform.localRotation, targetRotation, 0.13f);
                    yield return 0f;
                }
                // The 8-second pause uses MEC timing; the outer loop ends once the price tag is
                // inactive when it is next checked.
                yield return Timing.WaitForSeconds(8f);
            }
        }

        /// <summary>
        /// Skips the repaint when the state is unchanged, which is why SetData resets it to
        /// Unknown.
        /// </summary>
        private void setUiSignState(State state)
        {
            if (uiSignState == state)
                return;

            if (state == State.Unselected)
            {
                this.categoryIcon.text = mSpawner.Icon.icon;
                this.categoryIcon.color = Color.white;
                this.spinner.color = Color.white;
                this.priceTagBG.color = mSpawner.IsRequired ? GameConstants.Colors.IconGreen : GameConstants.Colors.IconPurple;
                this.SelectedBG.gameObject.SetActive(false);
            }
            else if (state == State.Selected)
            {
                // The selected glyph is the code point one above the first character of the
                // unselected icon text; an empty icon string would throw here.
                this.categoryIcon.text = ((char)(mSpawner.Icon.icon[0] + 1)).ToString();
                this.categoryIcon.color = mSpawner.IsRequired ? GameConstants.Colors.IconGreen : GameConstants.Colors.IconPurple;
                this.spinner.color = mSpawner.IsRequired ? GameConstants.Colors.IconGreen : GameConstants.Colors.IconPurple;
                this.priceTagBG.color = Color.white;
                this.SelectedBG.gameObject.SetActive(true);
            }

            uiSignState = state;
        }

        /// <summary>
        /// Holding longer than 0.7 seconds opens the spawner options.
        /// </summary>
        public void OnHeld(float heldTime)
        {
            if (heldTime > 0.7f)
                ShowOptions();
        }

        public void OnTapped()
        {
            // The trigger is set only once the animator is initialized; selecting the spawner and
            // showing the background happen regardless.
            if (animator.isInitialized)
                animator.SetTrigger("Tapped");

            ChallengeManager.Instance.SelectSpawner(mSpawner, true, true, false);
            BG.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides the background and clears the current selection.
        /// </summary>
        public void OnMaxHeldReached()
        {
            DisableBG();
            ChallengeManager.Instance.SelectSpawner(null, true, true, false);
        }

        public void DisableBG()
        {
            BG.gameObject.SetActive(false);
        }


        /// <summary>
        /// Clearing atFinalPosition makes ResetCirclePosition ignore calls until UpdatePosition
        /// snaps the icon again.
        /// </summary>
        public void SpawnIcon()
        {
            atFinalPosition = false;
            Refresh();
        }

        /// <summary>
        /// Cause the icon to play its animation
        /// </summary>
        public void PlayBounceAnimation()
        {
            animator.SetTrigger("Tapped");
        }

        /// <summary>
        /// Removes all four handlers from the old spawner before adding them to the new one, so an
        /// icon never listens to two spawners at once.
        /// </summary>
        private void SetListeners(ObjectSpawnerBehavior newSpawner, ObjectSpawnerBehavior oldSpawner)
        {
            if (oldSpawner != null)
            {
                oldSpawner.OnSpawnerMoved -= UpdatePosition;
                oldSpawner.OnObjectChanged -= Refresh;
                oldSpawner.OnFurnitureSpawned -= CheckOverlaps;
                oldSpawner.OnFurniturePurchased -= CheckOverlaps;

            }
            if (newSpawner != null)
            {
                newSpawner.OnObjectChanged += Refresh;
                newSpawner.OnFurnitureSpawned += CheckOverlaps;
                newSpawner.OnFurniturePurchased += CheckOverlaps;

                newSpawner.OnSpawnerMoved += UpdatePosition;
            }
        }

        /// <summary>
        /// Applies the background size and the label's vertical offset from the spawner's icon
        /// data.
        /// </summary>
        private void SetIconData(ObjectSpawnerBehavior spawner)
        {
            mIconData = spawner.Icon;
            BGTransform.sizeDelta = Vector2.one * mIconData.iconSize;
            var labelTransform = categoryIcon.transform;
            var labelPos = labelTransform.localPosition;
            labelPos.y = mIconData.iconOffset;
            labelTransform.localPosition = labelPos;
        }

        /// <summary>
        /// Regular icons always pass. An extra item passes when the room data or its item table is
        /// missing or lacks an entry for the parent; a present but null entry hides it.
        /// </summary>
        private bool CheckVisiblityInRoom()
        {
            RoomData roomData = ChallengeManager.Instance.RoomData;
            if (roomData != null && roomData.Items != null && mSpawner != null && mSpawner.baseSpawner != null)
            {
                FurnitureData furnitureData;
                if (roomData.Items.TryGetValue(mSpawner.baseSpawner, out furnitureData))
                {
                    return furnitureData != null;
                }
            }

            return true;
        }

        private bool IsPreview()
        {
            if (ChallengeManager.Instance == null || ChallengeManager.Instance.RoomData == null) return false;

            return ChallengeManager.Instance.RoomData.GetPreview(mSpawner) != null;
        }

        /// <summary>
        /// Handles RoomDesignScreen's adjusting-done signal: the initial layout records finalPos
        /// and arms the entry move, while a runtime pass records finalPosDuringRuntime and starts a
        /// runtime move at once.
        /// </summary>
        private void OnFinalPositionFound(bool firstViewing, bool duringRuntime)
        {
            if (!duringRuntime)
            {
                if (listOfPositions.Count > 0)
                {
                    finalPos = listOfPositions[listOfPositions.Count - 1];
                }
                else
                {
                    finalPos = orgPos;

                }

                finalPosFound = true;
                justEnteredRoom = true;
                this.firstViewing = firstViewing;
            }
            else
            {
                // Relies on SetData having added at least one history entry.
                finalPosDuringRuntime = listOfPositions[listOfPositions.Count - 1];

                //Handle Heroes, keep them at the same Pos
                if (duringRuntime && isExtraItem && circle.activeInHierarchy && mSpawner.baseSpawner.SpawnedObject != null)
                {
                    if (!posDict.ContainsKey(mSpawner.baseSpawner.SpawnedObject))
                    {
                        posDict.Add(mSpawner.baseSpawner.SpawnedObject, finalPosDuringRuntime);
                    }
                    else
                    {
                        posDict[mSpawner.baseSpawner.SpawnedObject] = finalPosDuringRuntime;
                    }
                }

                // A new runtime pass replaces any move still in progress.
                if (moveCoroutine != null)
                    StopCoroutine(moveCoroutine);

                if (gameObject.activeInHierarchy)
                    moveCoroutine = StartCoroutine(SmoothMove(true));
            }

        }

        private void OnFinishedSpawningAnimation()
        {
        }
        /// <summary>
        /// Runs on furniture spawn and purchase; the 0.2-second delay comes before the room-wide
        /// overlap recheck.
        /// </summary>
        private void CheckOverlaps()
        {
            StartCoroutine(DelayCheckoverlap());
        }

        private IEnumerator DelayCheckoverlap()
        {
            yield return new WaitForSeconds(0.2f);
            RoomDesignScreen rds = Engine.screen.OpenScreen as RoomDesignScreen;
            // The Unity object test covers both a non-room screen and a destroyed one.
            if (rds)
            {
                rds.CheckIconOverlappingDuringRuntime();
            }
        }

        /// <summary>
        /// Opens the spawner tweaker tool for this icon; it does nothing on the Stage backend, when
        /// the tool is disabled, or when the tool already shows this icon.
        /// </summary>
        private void ShowOptions()
        {
            GameConstants.Backend backenUsed = WebServiceManager.Backend;
            if (backenUsed == GameConstants.Backend.Stage)
            {
                return;
            }

            if (!ChallengeManager.Instance.enableSpawnerTweakerTool)
            {
                return;
            }
            RoomDesignScreen rds = Engine.screen.OpenScreen as RoomDesignScreen;
            if (rds.spawnerTool == null)
            {
                rds.CreateSpawnerTool();
            }

            // Icons are matched by GameObject name, which SetData copies from the spawner name.
            if (rds.spawnerTool.currentIcon != null && name == rds.spawnerTool.currentIcon.name)
            {
                return;
            }

            rds.spawnerTool.ShowOptions(this, transform.localPosition);
        }

        /// <summary>
        /// Picks the background color from the required and disabled flags: green for required,
        /// purple otherwise, each with a lower-alpha variant when disabled.
        /// </summary>
        public void ChangeSpawnerState()
        {
            if (Spawner.IsRequired == true)
            {
                if (Spawner.IsDisabled == true)
                {
                    BG.color = GameConstants.Colors.IconGreenLessAlpha;
                }
                else
                {
                    BG.color = GameConstants.Colors.IconGreen;
                }
            }
            else
            {
                if (Spawner.IsDisabled == true)
                {
                    BG.color = GameConstants.Colors.IconPurpleLessAlpha;
                }
                else
                {
                    BG.color = GameConstants.Colors.IconPurple;
                }
            }
        }
        /// <summary>
        /// Looks for the first child whose baseSpawner is this spawner; it counts as stackable when
        /// that child is enabled, or when the tweaker tool is on.
        /// </summary>
        public bool IsStackable()
        {
            bool somethingisnotBaseAndIsEnabled = false;
            foreach (ObjectSpawnerBehavior child in mSpawner.children)
            {
                if (child.baseSpawner == mSpawner)
                {
                    if (child.IsDisabled == false)
                    {
                        somethingisnotBaseAndIsEnabled = true;
                    }
                    else if (ChallengeManager.Instance.enableSpawnerTweakerTool == true)
                    {
                        somethingisnotBaseAndIsEnabled = true;
                    }
                    // Only the first matching child decides the result.
                    break;
                }
            }

            return somethingisnotBaseAndIsEnabled;
        }

        /// <summary>
        /// Unknown is used only until the first setUiSignState call after SetData.
        /// </summary>
        public enum State
        {
            Unknown,
            Unselected,
            Selected
        }
    }
}
