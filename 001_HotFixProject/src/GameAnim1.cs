/*
 * Drives the stage presentation of one round: it finds the camera, light, stage points, per-way
 * platform animators and answer texts in the scene, then groups players behind leading dancers so
 * they dance in step. StartAnim drops every player in from the birth point, lands them on stage
 * and runs them to their places, then fires the start callback once the local player arrives.
 * StartGame or StartAnim2 reveals the answers. EndAnim scares the players on the losing ways, lets
 * the others win and drops those platforms. Clear stops pending timers and returns the scene
 * objects to their idle state.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class GameAnim1 : IGameAnim
{
    private static readonly int Light = Animator.StringToHash("light");

    private static readonly int CameraState = Animator.StringToHash("CameraState");
    private static readonly int WayState = Animator.StringToHash("WayState");

    private Animator _efLight01;

    private Animator _cameraAnimator;
    /// <summary>
    /// The list passed in by the caller; InitScene links leaders into these same player objects.
    /// </summary>
    private readonly List<PlayerMono> _allPlayer;
    private readonly List<PlayerMono> _leadingDancers = new List<PlayerMono>(4);

    private List<Animator> _wayAnimators;
    private List<TextMesh> _texts;

    /// <summary>
    /// Answer strings shown on the stage texts; index i goes to text i, so it needs at least as
    /// many entries as there are texts.
    /// </summary>
    private readonly List<string> _answers;
    /// <summary>
    /// One transform per way; its count sets how many way animators, texts and leading dancers are
    /// created.
    /// </summary>
    private readonly List<Transform> _selectes;

    private Transform _birthPoint;

    private List<Transform> _stagePoints;
    private System.Action _startAction;

    private bool isFirst = true;
    private Timer _timer1;
    private Timer _timer2;

    public GameAnim1(List<PlayerMono> allPlayer, List<string> answers, List<Transform> selectes)
    {
        _allPlayer = allPlayer;
        _answers = answers;
        _selectes = selectes;
        // Scene lookups use GameObject.Find by name, so the named objects must exist when the
        // constructor runs.
        InitScene();
    }

    private void InitScene()
    {
        if (Camera.main != null)
            _cameraAnimator = Camera.main.gameObject.GetComponent<Animator>();
        _birthPoint = GameObject.Find("birthPoint").transform;
        _efLight01 = GameObject.Find("ef_light_01").GetComponent<Animator>();
        _efLight01.SetInteger(Light, 0);
        var stagePointsRoot = GameObject.Find("stagePoints").transform;
        _stagePoints = new List<Transform>();
        for (var i = 0; i < stagePointsRoot.childCount; i++)
            _stagePoints.Add(stagePointsRoot.GetChild(i));

        _texts = new List<TextMesh>();
        _wayAnimators = new List<Animator>();

        // Scene object names are numbered from 1, while list indexes start at 0, so way i is
        // stored at index i - 1.
        for (int i = 1; i <= _selectes.Count; i++)
        {
            _wayAnimators.Add(GameObject.Find("WT_01_PD_Anim_" + i).GetComponent<Animator>());
            _texts.Add(GameObject.Find("stage_text_" + i).GetComponent<TextMesh>());
        }

        // For each way, the first non-way player becomes the leader that the other non-way players
        // on that way follow; wayIndex must be below the number of selections to index this array.
        var firstDancerOfWay = new PlayerMono[_selectes.Count];

        _allPlayer.ForEach(item =>
        {
            if (item.wayPlayer) return;
            if (firstDancerOfWay[item.wayIndex] == null)
            {
                firstDancerOfWay[item.wayIndex] = item;
            }
            else item.LeadingDancer = firstDancerOfWay[item.wayIndex];
        });


        // Any leading dancer left over from an earlier round is destroyed before a fresh one is
        // made for each way, so the names stay unique.
        for (var i = 0; i < _selectes.Count; i++)
        {
            var go = GameObject.Find("LeadingDancer" + i);
            if (go != null)
                UnityEngine.Object.Destroy(go);
            // Leading dancers are created far below the stage at y = -100 and start dancing
            // straight away, giving the way players a rhythm to follow without being seen.
            var leadingDancer = new PlayerMono(false, _selectes.Count, i, new Vector3(0, -100, 0), false);
            leadingDancer.transform.name = "LeadingDancer" + i;
            leadingDancer.Dance();
            leadingDancer.wayCount = _selectes.Count;
            _leadingDancers.Add(leadingDancer);
            _allPlayer.ForEach(item =>
            {
                if (item.wayIndex == leadingDancer.wayIndex && item.wayPlayer)
                {
                    // Every way player receives the same shared list, which fills up as the loop
                    // runs, so by the end PlayerMono.Dance can index it by any way.
                    item.LeadingDancers = _leadingDancers;
                }
            });
        }
    }

    public void StartAnim(System.Action action, bool needCameraAnim)
    {
        _startAction = action;
        // The light's integer parameter is set to the number of ways; Clear sets it back to 0.
        _efLight01.SetInteger(Light, _texts.Count);
        _selectes.ForEach(item =>
        {
            // Any running tween on the platform piece is killed before it is snapped back, so an
            // unfinished move cannot pull it away again.
            DOTween.Kill(item.Find("JianBianPP_01"), false);
            item.Find("JianBianPP_01").localPosition = Vector3.zero;
        });
        // 开始动画
        _wayAnimators.ForEach(a => a.SetInteger(WayState, 0));
        _selectes.ForEach(item => item.Find("JianBianPP_01").localPosition = Vector3.zero);
        if (needCameraAnim)
        {
            _cameraAnimator.SetInteger(CameraState, 2);
            _cameraAnimator.Play("WT_01_Camer_down", 0, 0);
        }
        // Tweens left on the players from a previous round are killed before the new entrance
        // starts.
        _allPlayer.ForEach(item => DOTween.Kill(item.transform, false));
        Timer.Start(0.5f, () =>
        {
            for (var i = 0; i < _allPlayer.Count; i++)
            {
                var item = _allPlayer[i];
                // Each player waits a random delay that grows with its index, for example player 4
                // waits between 0.4 and 0.6 seconds after the first 0.5 seconds, so players land
                // one after another.
                Timer.Start(Utils.Random(i * 0.1f, i * 0.15f), () =>
                {
                    // 玩家跳跃
                    var endpos = _stagePoints[Utils.Random(0, _stagePoints.Count - 1)].position;
                    var birthpos = _birthPoint.position;
                    // 对象已经被销毁，但是Timer没有结束。导致访问空对象。
                    if (item == null || item.transform == null)
                        return;
                    item.transform.position = birthpos;
                    item.Jump(endpos, 7f, 0.8f, () =>
                    {
                        // 到达计时板后开始跑动
                        item.Run(() =>
                        {
                            // Only the local player's arrival releases the start callback, and
                            // clearing it afterwards makes it fire at most once per StartAnim.
                            if (!item.isSelf) return;
                            _startAction?.Invoke();
                            _startAction = null;
                        });
                    });
                }, 1);
            }
        }, 1);
    }

    public void StartGame()
    {
        // The answer texts are filled only on the first call; later calls only restart the
        // dancing.
        if (isFirst)
        {
            Timer.Start(0.5f, () =>
            {
                for (int i = 0; i < _texts.Count; i++)
                    _texts[i].text = _answers[i];
            }, 1);
            isFirst = false;
        }

        // 跑动结束后玩家开始摇摆
        _allPlayer.ForEach(item =>
        {
            item.Dance();
        });
    }

    // 无跑动，跳出跳进
    public void StartAnim2(Action action)
    {
        _startAction = action;
        _efLight01.SetInteger(Light, _texts.Count);
        // The timer is kept in _timer1 so Clear can stop it before the texts are filled and the
        // callback runs.
        _timer1 = Timer.Start(2, () =>
        {
            for (int i = 0; i < _texts.Count; i++)
                _texts[i].text = _answers[i];
            _startAction?.Invoke();
        }, 1);
    }

    public void EndAnim(int right, System.Action action)
    {
        PlayerMono self = null;
        foreach (var player in _allPlayer)
        {
            if (!player.isSelf) continue;
            self = player;
            break;
        }

        // Holds the indexes of the ways whose platforms drop and whose players are scared.
        var downs = new List<int>();
        // 改成如果跑对了 也要弹走 如果把自己的台板弹走 就不变
        if (self != null && right == self.wayIndex)
        {
            for (int j = 0; j < _wayAnimators.Count; j++)
                if (j != self.wayIndex) downs.Add(j);
        }
        else
        {
            if (self != null) downs.Add(self.wayIndex);
        }


        if (self != null)
            _texts[self.wayIndex].GetComponent<Renderer>().material.DOFade(0, .5f).SetLoops(2);
        Timer.Start(1, () =>
        {
            if (self != null && right == self.wayIndex)
                SoundMgr.Instance.PlayEff("huhu");
            else
                SoundMgr.Instance.PlayEff("giveup");
            // 结束时播放动画
            _allPlayer.ForEach(item =>
            {
                // Only way players react to the result; the hidden leaders and non-way players
                // keep their current state.
                if (!item.wayPlayer) return;
                var isDown = false;
                foreach (var it in downs)
                {
                    if (item.wayIndex == it)
                    {
                        isDown = true;
                        break;
                    }
                }

                if (isDown)
                    item.Scare();
                else
                {
                    item.Win();
                }
            });
            // One second after the reactions, every text's alpha is restored to 1 and each dropped
            // way plays its drop state, clears its text and pushes its platform piece to z = -30.
            _timer2 = Timer.Start(1, () =>
            {
                for (var i = 0; i < _wayAnimators.Count; i++)
                {
                    var c = _texts[i].GetComponent<Renderer>().material.color;
                    c.a = 1f;
                    _texts[i].GetComponent<Renderer>().material.color = c;
                    foreach (var t in downs)
                    {
                        if (i != t) continue;
                        SoundMgr.Instance.PlayEff("boli");
                        _wayAnimators[i].SetInteger(WayState, 1);
                        _texts[i].text = string.Empty;
                        _texts[i].GetComponent<Renderer>().material.DOFade(1, 0);
                        var localPosition = _selectes[i].Find("JianBianPP_01").localPosition;
                        localPosition.z = -30;
                        _selectes[i].Find("JianBianPP_01").localPosition = localPosition;
                    }
                }
            }, 1);
            // The finishing callback is scheduled 3.5 seconds after the reactions, so about 4.5
            // seconds after EndAnim is called.
            Timer.Start(3.5f, action, 1);
        }, 1);
    }

    /// <summary>
    /// Undoes what StartAnim2 and EndAnim leave behind: pending timers, the start callback,
    /// platform pieces, way animator states, texts and the light.
    /// </summary>
    public void Clear()
    {
        _timer1?.Stop();
        _timer2?.Stop();
        _timer1 = _timer2 = null;
        _startAction = null;
        _selectes.ForEach(item => item.Find("JianBianPP_01").localPosition = Vector3.zero);
        _wayAnimators.ForEach(item => item.SetInteger(WayState, 0));
        _texts.ForEach(item =>
        {
            item.text = string.Empty;
        });
        _efLight01.SetInteger(Light, 0);
    }
}
