/*
 * Wraps a dancer prefab in a plain class: the instance is built in a ResLoader callback, and a
 * BaseMonoBehaviour on it supplies LateUpdate and destroy hooks. The Jump, Run, Dance, Scare and
 * Win calls set an animator state through CurState and move the transform with DOTween. Dance
 * keeps a player in step with its leading dancer by copying the leader's dance blend value and
 * clip time. After Start, LateUpdate lets non-local way players hop between the given ways at
 * random, and scared players sink toward the ground. End stops the hopping, Reset returns the
 * player to its first way and position, and the destroy hook removes the frame hook.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class PlayerMono
{
    private static readonly int State = Animator.StringToHash("state");
    protected GameObject gameObject;
    public Transform transform;
    protected Animator animator;
    protected Transform ef_trail_01;
    protected BaseMonoBehaviour monoBehaviour;
    public int wayCount;
    public bool wayPlayer;
    public Vector3 targetPoint;
    public bool isSelf;
    public int initWayIndex;
    public int wayIndex;
    private Tweener _tweenPath;
    public bool isDown;

    private float danceElapsed;
    private float nextJumpDelay;
    private List<int> ways;


    public PlayerState CurState
    {
        get => _curState;
        set
        {
            // The animator gets the state as an integer; jump, run and scare also get a random 0
            // to 1 float so players of the same state do not look identical.
            animator.SetInteger(State, (int) value);
            string key = null;
            if (value == PlayerState.Jump) key = "jump";
            else if (value == PlayerState.Run) key = "run";
            else if (value == PlayerState.Scare) key = "scare";
            if (key != null) animator.SetFloat(key, Utils.Random(0f, 1f));
            // The trail object is shown in every state except Run.
            ef_trail_01.gameObject.SetActive(key != "run");
            _curState = value;
        }
    }

    /// <summary>
    /// Idle until a state is set; Dance writes this field directly, so it skips the setter's trail
    /// toggle and random float.
    /// </summary>
    protected PlayerState _curState = PlayerState.Idle;

    /// <summary>
    /// Negative until the first Dance call computes it.
    /// </summary>
    public float danceFloat = -1;
    private bool isStart = false;
    // 主角、W、台数、最开始的站位

    public PlayerMono(bool isSelf, int wayCount, int wayIndex, Vector3 targetPoint, bool wayPlayer = true)
    {
        // All setup runs in the load callback, so transform, animator and the other fields stay
        // unset until it has run.
        ResLoader.Instance.Load("player/player_0" + Utils.Random(1, 3) + ".prefab", prefab =>
        {
            gameObject = (GameObject) Object.Instantiate(prefab);
            transform = gameObject.transform;
            animator = gameObject.transform.Find("player01").GetComponent<Animator>();
            this.wayCount = wayCount;
            this.wayIndex = wayIndex;
            this.wayPlayer = wayPlayer;
            initWayIndex = wayIndex;
            transform.Find("guangbiao").gameObject.SetActive(isSelf);
            ef_trail_01 = transform.Find("ef_trail_01");
            monoBehaviour = gameObject.GetComponent<BaseMonoBehaviour>();
            if (monoBehaviour == null) monoBehaviour = gameObject.AddComponent<BaseMonoBehaviour>();
            // Hooking the GameObject's destroy event lets this object drop its tweens and hooks
            // when the instance goes away.
            monoBehaviour.destroyAction += Destroy;
            // 自身加上名称
            if (isSelf) gameObject.name = "Player";
            this.isSelf = isSelf;
            this.targetPoint = targetPoint;
            transform.position = targetPoint;
            // The player starts hidden at its target point; the first Jump or Dance shows it and
            // starts the LateUpdate hook.
            gameObject.SetActive(false);
        });
    }

    public void Jump(int index, System.Action call, bool fixedPoint = true)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            monoBehaviour.lateUpdateAction += LateUpdate;
        }
        // Hopping to the way already held: while still jumping the callback runs at once, while
        // dancing the player hops in place, and in any other state nothing happens and the
        // callback is not called.
        if (wayIndex == index)
        {
            if (CurState == PlayerState.Jump)
            {
                call.Invoke();
            }
            else if (CurState == PlayerState.Dance)
            {
                Jump(transform.position, 4, 0.3f, () =>
                {
                    if (CurState == PlayerState.Jump) Dance();
                    call?.Invoke();
                }, false);
            }
        }
        else
        {
            // 和台子中心对称
            var direction = index > wayIndex ? -1 : 1;
            // The direction is -1 when the target way has a higher index and 1 otherwise; the ray
            // starts at y = -6 and looks along the player's right axis that way for platform
            // colliders on the XuanZhong layer.
            var start = transform.position;
            start.y = -6;
            var ray = new Ray(start, transform.right * direction);
            var hits = Physics.RaycastAll(ray, 1000, LayerMask.GetMask("XuanZhong"));
            if (hits != null && hits.Length > 0)
            {
                foreach (var hit in hits)
                {
                    var nameArray = hit.collider.name.Split('_');
                    // Collider names end in a 1-based number after the last underscore, so way
                    // index 2 matches a name ending in _3.
                    if (int.Parse(nameArray[nameArray.Length - 1]) != index + 1)
                    {
                        continue;
                    }

                    // The landing point lies past the hit: for example a hit at distance 4 with
                    // three ways gives (4 + 2) * -1 = -6, so the player lands 6 units along x at
                    // height 2.5. Without a fixed point the extra distance is random between 1 and
                    // 1.2 times the offset.
                    var landingOffset = wayCount == 3 ? 2 : 1.5f;
                    var dis = (hit.distance + landingOffset) * direction;
                    if (!fixedPoint)
                    {
                        dis = (hit.distance + Utils.Random(1, landingOffset * 1.2f)) * direction;
                    }
                    var position = transform.position;
                    var endpos = new Vector3(position.x + dis, 2.5f, position.z);

                    System.Action action = () =>
                    {
                        if (CurState == PlayerState.Jump) Dance();
                        call?.Invoke();
                    };
                    Jump(endpos, 4, 0.3f, action, false);
                    break;
                }
            }
            // The way index changes even when no matching platform was hit and the player stays
            // put.
            wayIndex = index;
        }
    }

    public void Jump(Vector3 end, float y, float time, System.Action call, bool isStage = false)
    {
        // 如果跑动时要跳起来，加入以下代码
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            monoBehaviour.lateUpdateAction += LateUpdate;
        }

        CurState = PlayerState.Jump;
        var start = transform.position;
        // The arc runs through a midpoint halfway between start and end, raised to height y.
        var mid = new Vector3((start.x + end.x) / 2, y, (start.z + end.z) / 2);
        // Any running path tween is killed first, so a new jump replaces the old one instead of
        // fighting it.
        if (_tweenPath != null)
        {
            _tweenPath.Kill();
            _tweenPath = null;
        }

        _tweenPath = transform.DOPath(new[] {start, mid, end}, time, PathType.CatmullRom, PathMode.Full3D)
            .SetEase(Ease.InQuart);
        _tweenPath.onComplete = () => { call?.Invoke(); };
    }

    public void Run(System.Action action)
    {
        CurState = PlayerState.Run;
        // Way players take 3.6 seconds to reach their target point and others 1 second, after a
        // 0.2 second delay.
        transform.DOMove(targetPoint, wayPlayer ? 3.6f : 1f).SetDelay(0.2f).onComplete = () =>
        {
            // The state falls back to Idle only if nothing changed it during the run; the callback
            // runs either way.
            if (CurState == PlayerState.Run) CurState = PlayerState.Idle;
            action?.Invoke();
        };
    }

    public void Idle()
    {
        CurState = PlayerState.Idle;
    }

    public PlayerMono LeadingDancer { get; set; }

    public List<PlayerMono> LeadingDancers { get; set; }

    public void Dance()
    {
        // A negative way index means the player has no way and does not dance.
        if (wayIndex < 0) return;
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            monoBehaviour.lateUpdateAction += LateUpdate;
        }


        // Computed once from the way, for example way 1 of 4 gives 0.25, so each way keeps its own
        // dance blend.
        if (danceFloat < 0)
            danceFloat = (float) wayIndex / wayCount;
        PlayerMono leadingDancer = LeadingDancer;
        // A direct leader wins; otherwise the shared list is indexed by the current way, so a way
        // player follows the leader of whichever way it is on.
        if (LeadingDancer == null && LeadingDancers != null)
        {
            leadingDancer = LeadingDancers[wayIndex];
        }

        _curState = PlayerState.Dance;
        animator.SetInteger(State, (int) PlayerState.Dance);
        animator.SetFloat("dance", leadingDancer != null ? leadingDancer.danceFloat : danceFloat);
        // Starting the clip at the leader's normalized time keeps follower and leader in step;
        // without a leader the clip restarts at 0.
        animator.Play("dance", 0,
            leadingDancer != null ? leadingDancer.animator.GetCurrentAnimatorStateInfo(0).normalizedTime : 0f);
    }

    public void Scare()
    {
        isDown = true;
        CurState = PlayerState.Scare;
    }

    public void Win()
    {
        CurState = PlayerState.Win;
    }

    public void Down()
    {
        isDown = true;
        CurState = PlayerState.Scare;
    }

    private void LateUpdate()
    {
        // The dance clip is restarted once it finishes so the player re-syncs with its leader
        // every loop.
        if (CurState == PlayerState.Dance && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
            Dance();
        // Scared or failed players ease toward the ground collider's position each frame until the
        // ground is under 0.2 units away; the first such frame turns Scare into Fail.
        if (CurState == PlayerState.Scare || CurState == PlayerState.Fail)
        {
            var ray = new Ray(transform.position, -transform.up);
            if (Physics.Raycast(ray, out var hit, 1000, LayerMask.GetMask("Ground")))
            {
                if (hit.distance < 0.2f) return;
                if (CurState == PlayerState.Scare) CurState = PlayerState.Fail;
                transform.position =
                    Vector3.Lerp(transform.position, hit.collider.transform.position, Time.deltaTime);
            }
        }

        // Random hopping is only for non-local way players with a way that are not down and have
        // been started.
        if (wayIndex < 0 || !wayPlayer || isSelf || isDown || !isStart) return;
        if (CurState == PlayerState.Dance && ways.Count > 1)
        {
            danceElapsed += Time.deltaTime;
            // After the random delay, each frame a roll must also beat 98 before a hop happens,
            // which keeps hops rare.
            if (danceElapsed > nextJumpDelay && Utils.Random(0, 100) > 98)
            {
                var nextWay = wayIndex;
                // Needs at least two ways in the list, checked above, so that a different way can
                // be found.
                while (nextWay == wayIndex)
                    nextWay = ways[Utils.Random(0, ways.Count - 1)];
                Jump(nextWay, null, false);
                // A new wait of 3 to 5 seconds starts after each hop.
                nextJumpDelay = Utils.Random(3f, 5f);
                danceElapsed = 0;
            }
        }
    }

    /// <summary>
    /// Turns on random hopping between the given way indexes; the first hop waits 3 to 5 seconds.
    /// </summary>
    public void Start(List<int> ways)
    {
        nextJumpDelay = Utils.Random(3f, 5f);
        this.ways = ways;
        isStart = true;
    }

        public void End()
        {
            isStart = false;
        }

        /// <summary>
        /// Runs from the destroy hook: kills tweens on the transform and unhooks both callbacks so
        /// they are not called again.
        /// </summary>
        private void Destroy()
        {
            DOTween.Kill(transform, false);
            if (monoBehaviour != null)
            {
                if (monoBehaviour.destroyAction != null) monoBehaviour.destroyAction -= Destroy;
                if (monoBehaviour.lateUpdateAction != null) monoBehaviour.lateUpdateAction -= LateUpdate;
            }

            monoBehaviour = null;
        }

        /// <summary>
        /// Puts the player back on its first way at its target point and kills its tweens.
        /// </summary>
        public void Reset()
        {
            wayIndex = initWayIndex;
            transform.position = targetPoint;
            DOTween.Kill(transform, false);
        }
}
