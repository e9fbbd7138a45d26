/*
 * Shows a three-tab task panel (daily, achievement, special) whose rows are rebuilt from
 * Player.Instance.TaskList each time the task request finishes. Setup runs in a fixed order: UI
 * lookup, the hidden row template, three TaskList wrappers, a slide-in tween, then the request.
 * The request callback converts the data to TaskItemModel lists, fills each TaskList with reusable
 * TaskItem rows, lights tab hints and opens a tab. Claiming a reward from a row calls back into
 * ConfigTask, so the whole panel reloads after every claim. Update drives a once-per-second
 * countdown on special-task rows.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DailyTaskView : ViewBase
{

    protected Button _closeBtn;
    protected Button _dailyBtn;
    protected Button _achiveBtn;
    protected Button _specialBtn;

    private TaskList _dailyTaskList;
    private TaskList _achiveTaskList;
    private TaskList _specialTaskList;

    private List<TaskItemModel> _dailyModelList;
    private List<TaskItemModel> _achiveModelList;
    private List<TaskItemModel> _specialModelList;

    private RectTransform _dailyHint;
    private RectTransform _achiveHint;
    private RectTransform _specialHint;

    private RectTransform _topPanel;
    private RectTransform _listPanel;
    private RectTransform _bottomPanel;

    private RectTransform _itemPrefab;
    /// <summary>
    /// Later steps depend on earlier ones: InitTaskLists needs _listPanel and _itemPrefab from the
    /// first two calls. ConfigTask comes last because its callback fills the lists built here.
    /// </summary>
    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        GetUIElement();
        SetPrefabs();
        InitTaskLists();
        OpenShow();
        ConfigTask();
    }

    /// <summary>
    /// Listeners are added on enable and all of them are removed in OnDisable. Without that
    /// pairing, disabling and re-enabling the view would stack duplicate click handlers.
    /// </summary>
    protected override void OnEnable()
    {
        AddBtnEvent();
    }

    /// <summary>
    /// The callback ignores its data argument and reads Player.Instance.TaskList through GetModel.
    /// TaskItem.GetReward calls this again after every claim, so it must rebuild everything from
    /// scratch: models, rows, hints and the selected tab.
    /// </summary>
    private void ConfigTask()
    {
        Request.TaskList(data =>
        {
            GetModel();
            RefreshTaskList();
            InitHint();
            JumpToList();
        });
    }

    /// <summary>
    /// Subtracting 1 instead of resetting keeps the leftover fraction, so ticks follow real
    /// seconds. With frames of 0.4s, time goes 0.4, 0.8, 1.2, then ticks and keeps 0.2. A very long
    /// frame still ticks only once.
    /// </summary>
    protected override void Update()
    {
        time += Time.deltaTime;
        if (time > 1)
        {
            time--;
            if (_specialTaskList != null)
                _specialTaskList.RefreshTime();
        }
    }

    /// <summary>
    /// Opens the first tab with a pending reward, checking in the order daily, achievement,
    /// special, and falls back to daily. It reads hint state, so InitHint must run first. Each
    /// Click method then hides the hint of the tab it opens.
    /// </summary>
    private void JumpToList()
    {
        if (_dailyHint.gameObject.activeSelf)
        {
            ClickDailyBtn();
        }
        else if (_achiveHint.gameObject.activeSelf)
        {
            ClickAchiveBtn();
        }
        else if (_specialHint.gameObject.activeSelf)
        {
            ClickSpecialBtn();
        }
        else ClickDailyBtn();
    }

    /// <summary>
    /// A tab's hint is shown when any of its rows is in TOGET. HadFinishTask reads the rows, so
    /// this is only valid after RefreshTaskList.
    /// </summary>
    private void InitHint()
    {
        _dailyHint.gameObject.SetActive(_dailyTaskList.HadFinishTask());
        _specialHint.gameObject.SetActive(_specialTaskList.HadFinishTask());
        _achiveHint.gameObject.SetActive(_achiveTaskList.HadFinishTask());
    }

    /// <summary>
    /// All three lists share the one hidden template row and start hidden until a tab is clicked.
    /// </summary>
    private void InitTaskLists()
    {
        _dailyTaskList = new TaskList(_listPanel.Find("DailyTaskList").GetComponent<RectTransform>(), _itemPrefab, this);
        _achiveTaskList = new TaskList(_listPanel.Find("AchivementTaskList").GetComponent<RectTransform>(), _itemPrefab, this);
        _specialTaskList = new TaskList(_listPanel.Find("SpecialTaskList").GetComponent<RectTransform>(), _itemPrefab, this);
    }

    private void RefreshTaskList()
    {
        _dailyTaskList.GenerateItem(_dailyModelList);
        _achiveTaskList.GenerateItem(_achiveModelList);
        _specialTaskList.GenerateItem(_specialModelList);
    }

    private void AddBtnEvent()
    {
        _closeBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ClickCloseBtn();
        });

        _dailyBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ClickDailyBtn();
        });

        _achiveBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ClickAchiveBtn();
        });

        _specialBtn.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            ClickSpecialBtn();
        });
    }
    /// <summary>
    /// This only strips row button listeners through DestroyList; the row objects go away with the
    /// view hierarchy.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        _dailyTaskList.DestroyList();
        _achiveTaskList.DestroyList();
        _specialTaskList.DestroyList();
    }

    /// <summary>
    /// Tab hints are children named BtnHint under each tab button. The node paths are looked up
    /// once here, so a missing child fails during InitUIMono.
    /// </summary>
    private void GetUIElement()
    {
        _topPanel = transform.Find("Bg/bdTop").GetComponent<RectTransform>();
        _bottomPanel = transform.Find("Bg/bdBottom").GetComponent<RectTransform>();
        _listPanel = transform.Find("ListPanel").GetComponent<RectTransform>();

        _closeBtn = _topPanel.Find("CloseBtn").GetComponent<Button>();
        _dailyBtn = _topPanel.Find("DaillyTaskBtn").GetComponent<Button>();
        _dailyHint = _dailyBtn.transform.Find("BtnHint").GetComponent<RectTransform>();

        _achiveBtn = _topPanel.Find("AchivementTaskBtn").GetComponent<Button>();
        _achiveHint = _achiveBtn.transform.Find("BtnHint").GetComponent<RectTransform>();
        _specialBtn = _topPanel.Find("SpecialTaskBtn").GetComponent<Button>();
        _specialHint = _specialBtn.transform.Find("BtnHint").GetComponent<RectTransform>();
    }

    /// <summary>
    /// The confirm view receives both claim callbacks of the row, so the choice between the ad
    /// claim and the normal claim is made inside that popup.
    /// </summary>
    private void ShowPop(TaskItemModel model, Action clickADBtn, Action clickNormalBtn)
    {
        ViewMgr.Instance.OpenView<DailyTaskConfirmView>(model, clickADBtn, clickNormalBtn);
    }

    /// <summary>
    /// The template lives in the view and is deactivated, so it never shows as a row. GenerateItem
    /// activates each clone it makes.
    /// </summary>
    private void SetPrefabs()
    {
        _itemPrefab = transform.Find("Item").GetComponent<RectTransform>();
        _itemPrefab.gameObject.SetActive(false);
    }


    /// <summary>
    /// Slides the top, list and bottom panels to fixed local X positions over half a second.
    /// </summary>
    private void OpenShow()
    {
        _topPanel.DOLocalMoveX(-66.5f, 0.5f).SetEase(Ease.InOutBack);
        _listPanel.DOLocalMoveX(0f, 0.5f).SetEase(Ease.InOutBack);
        _bottomPanel.DOLocalMoveX(27.5f, 0.5f).SetEase(Ease.InOutBack);
    }

    private void ClickCloseBtn()
    {
        ViewMgr.Instance.CloseView<DailyTaskView>();
    }

    private void ClickDailyBtn()
    {
        _dailyTaskList.Rect.gameObject.SetActive(true);
        _achiveTaskList.Rect.gameObject.SetActive(false);
        _specialTaskList.Rect.gameObject.SetActive(false);
        _dailyHint.gameObject.SetActive(false);
        RefreshTab(0);
    }

    private void ClickAchiveBtn()
    {
        _dailyTaskList.Rect.gameObject.SetActive(false);
        _achiveTaskList.Rect.gameObject.SetActive(true);
        _specialTaskList.Rect.gameObject.SetActive(false);
        _achiveHint.gameObject.SetActive(false);
        RefreshTab(1);
    }

    private void ClickSpecialBtn()
    {
        _dailyTaskList.Rect.gameObject.SetActive(false);
        _achiveTaskList.Rect.gameObject.SetActive(false);
        _specialTaskList.Rect.gameObject.SetActive(true);
        _specialHint.gameObject.SetActive(false);
        RefreshTab(2);
    }

    /// <summary>
    /// Index 0, 1 and 2 mark the daily, achievement and special tab as selected; every other tab
    /// gets its unselected texture. The loads finish asynchronously, so each callback checks that
    /// the button still exists. Unity's overloaded null check is true for a destroyed view. The
    /// sprite covers the whole texture with its pivot at the bottom-left.
    /// </summary>
    private void RefreshTab(int i)
    {
        MonoSingleton<ResLoader>.Instance.Load(i == 0 ? "UIRes/DailyTask/task_richangrenwuxuanze.png" : "UIRes/DailyTask/task_richangrenwu.png", ab =>
        {
            if (ab == null || _dailyBtn == null || _dailyBtn.gameObject == null)
                return;
            Texture2D texture2D = ab as Texture2D;
            _dailyBtn.GetComponent<Image>().sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), Vector2.zero);
        });

        MonoSingleton<ResLoader>.Instance.Load(i == 1 ? "UIRes/DailyTask/task_chengjiurenwuxuanze.png" : "UIRes/DailyTask/task_chengjiurenwuweixuanzhong.png", ab =>
        {
            if (ab == null || _achiveBtn == null || _achiveBtn.gameObject == null)
                return;
            Texture2D texture2D = ab as Texture2D;
            _achiveBtn.GetComponent<Image>().sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), Vector2.zero);
        });

        MonoSingleton<ResLoader>.Instance.Load(i == 2 ? "UIRes/DailyTask/task_teshurenwuxuanze.png" : "UIRes/DailyTask/task_teshurenwu.png", ab =>
        {
            if (ab == null || _specialBtn == null || _specialBtn.gameObject == null)
                return;
            Texture2D texture2D = ab as Texture2D;
            _specialBtn.GetComponent<Image>().sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), Vector2.zero);
        });
    }

    /// <summary>
    /// Pairs with AddBtnEvent in OnEnable; RemoveAllListeners also drops any listener added on
    /// these buttons elsewhere.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        _closeBtn.onClick.RemoveAllListeners();
        _dailyBtn.onClick.RemoveAllListeners();
        _achiveBtn.onClick.RemoveAllListeners();
        _specialBtn.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Parameters are ignored; showing the view only activates its GameObject.
    /// </summary>
    public override void Show(params object[] parameters)
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Models are grouped by taskType into the three tab lists, and ONLINETASK and WITHDRAWTASK
    /// entries are left out. Each list is then sorted with claimable tasks first and the rest by
    /// enum value. For example, states [GETED, TOCONTINUE, TOGET, OVERTIME] become [TOGET,
    /// TOCONTINUE, GETED, OVERTIME]. List.Sort is not stable, so tasks with equal state may not
    /// keep their source order.
    /// </summary>
    private void GetModel()
    {
        _dailyModelList = new List<TaskItemModel>();
        _achiveModelList = new List<TaskItemModel>();
        _specialModelList = new List<TaskItemModel>();

        List<Task> dataList = Player.Instance.TaskList;
        for (int i = 0; i < dataList.Count; ++i)
        {
            TaskItemModel itemModel = Data2TaskModel(dataList[i]);
            if (itemModel == null)
                return;

            switch (itemModel.taskType)
            {
                case TaskType.DAILYTASK:
                    _dailyModelList.Add(itemModel);
                    break;
                case TaskType.ACHIVEMENTASK:
                    _achiveModelList.Add(itemModel);
                    break;
                case TaskType.SPECIALTASK:
                    _specialModelList.Add(itemModel);
                    break;
                default:
                    break;
            }
        }

        _dailyModelList.Sort((t1, t2) =>
        {
            if ((t1.taskState == TaskState.TOGET) != (t2.taskState == TaskState.TOGET))
                return t1.taskState == TaskState.TOGET ? -1 : 1;
            else
                return t1.taskState - t2.taskState;
        });
        _achiveModelList.Sort((t1, t2) =>
        {
            if ((t1.taskState == TaskState.TOGET) != (t2.taskState == TaskState.TOGET))
                return t1.taskState == TaskState.TOGET ? -1 : 1;
            else
                return t1.taskState - t2.taskState;
        });
        _specialModelList.Sort((t1, t2) =>
        {
            if ((t1.taskState == TaskState.TOGET) != (t2.taskState == TaskState.TOGET))
                return t1.taskState == TaskState.TOGET ? -1 : 1;
            else
                return t1.taskState - t2.taskState;
        });
    }
    /// <summary>
    /// Copies every field across and casts the integer codes to the local enums by value. A code
    /// outside an enum's declared values still casts, and it then matches no case in the switch
    /// statements that read it.
    /// </summary>
    private TaskItemModel Data2TaskModel(Task data)
    {
        TaskItemModel taskModel = new TaskItemModel();
        taskModel.rewardNum = data.rewardNum;
        taskModel.rewardType = (RewardType)data.rewardType;
        taskModel.taskNum = data.taskNum;
        taskModel.id = data.id;
        taskModel.targetNum = data.targetNum;
        taskModel.taskFrontID = data.taskFrontID;
        taskModel.taskDescribe = data.taskDescribe;
        taskModel.taskState = (TaskState)data.taskState;
        taskModel.taskTime = data.taskTime;
        taskModel.taskType = (TaskType)data.taskType;
        taskModel.videoGain = (VideoGainType)data.videoGain;
        taskModel.taskTimeLimit = data.taskTimeLimit;
        return taskModel;
    }

    private int i = 0;
    /// <summary>
    /// Seconds accumulated since the last countdown tick in Update.
    /// </summary>
    private float time = 0f;

    /// <summary>
    /// Wraps one scroll list whose rows go under Viewport/Content. It keeps a pool of TaskItem rows
    /// that GenerateItem reuses by index across refreshes.
    /// </summary>
    public class TaskList
    {
        private RectTransform _rectTransform;
        private RectTransform _content;

        private RectTransform _itemPrefab;

        private List<TaskItem> _itemList;
        private List<TaskItemModel> _itemModelList;

        private DailyTaskView _view;


        public RectTransform Rect => _rectTransform;
        public TaskList(RectTransform rect, RectTransform itemPrefab, DailyTaskView view)
        {
            _view = view;
            _rectTransform = rect;
            _itemPrefab = itemPrefab;
            _content = _rectTransform.Find("Viewport/Content").GetComponent<RectTransform>();
            _itemList = new List<TaskItem>();
            _rectTransform.gameObject.SetActive(false);
        }
        /// <summary>
        /// Listeners are stripped from all current rows first, because SetModel adds them again and
        /// they would otherwise pile up. Rows are reused by index, extra rows are cloned from the
        /// template, and surplus rows are destroyed from the end. For example, 5 rows and 3 models
        /// reuse rows 0 to 2, then destroy row 4 and row 3. An empty model list destroys every row.
        /// </summary>
        public void GenerateItem(List<TaskItemModel> modelList)
        {
            DestroyList();
            GameObject itemObject = null;
            TaskItem taskItem = null;
            RectTransform specialGet = null;
            // An optional GetSpecialBtn child of Content is rewired on every refresh: it closes
            // this view and opens ShopView, clearing its old listeners each time.
            if (_content.Find("GetSpecialBtn") != null)
            {
                specialGet = _content.Find("GetSpecialBtn").GetComponent<RectTransform>();
                if (specialGet != null)
                {
                    specialGet.GetComponent<Button>().onClick.RemoveAllListeners();
                    specialGet.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        ViewMgr.Instance.CloseView<DailyTaskView>();
                        ViewMgr.Instance.OpenView<ShopView>();
                        if (specialGet != null && specialGet.GetComponent<Button>() != null)
                            specialGet.GetComponent<Button>().onClick.RemoveAllListeners();
                    });
                }
            }
            // Clones are appended as last children of Content. Moving this button out and then
            // back in puts it after every task row.
            if (specialGet != null)
                specialGet.SetParent(_view.transform);
            for (int i = 0; i < modelList.Count; ++i)
            {
                if (i >= _itemList.Count)
                {
                    itemObject = GameObject.Instantiate(_itemPrefab.gameObject, _content);
                    itemObject.SetActive(true);
                    taskItem = new TaskItem(itemObject, _view);
                    _itemList.Add(taskItem);
                }
                else
                {
                    taskItem = _itemList[i];
                }
                taskItem.SetModel(modelList[i]);
            }
            for (int i = _itemList.Count - 1; i >= modelList.Count; --i)
            {
                GameObject.Destroy(_itemList[i].Rect.gameObject);
                _itemList.RemoveAt(i);
            }
            if (specialGet != null)
                specialGet.SetParent(_content);
        }
        /// <summary>
        /// Called once per second from the view's Update; each row decides for itself whether it is
        /// counting down.
        /// </summary>
        public void RefreshTime()
        {
            foreach (TaskItem item in _itemList)
            {
                item.ElapsedTime();
            }
        }

        /// <summary>
        /// Returns true as soon as one row is in TOGET, and false for an empty list. It reads row
        /// state, not a model list.
        /// </summary>
        public bool HadFinishTask()
        {
            bool hasFinished = false;
            for (int i = 0; i < _itemList.Count; ++i)
            {
                if (_itemList[i].TaskState == TaskState.TOGET)
                {
                    hasFinished = true;
                    break;
                }
            }
            return hasFinished;
        }

        /// <summary>
        /// This removes only the normal, pop and ad click listeners of each row; rows and their
        /// objects are kept.
        /// </summary>
        public void DestroyList()
        {
            foreach (TaskItem item in _itemList)
            {
                item.RemoveBtnEvent();
            }
        }
        /// <summary>
        /// Stores the list and rebuilds the rows from it through GenerateItem.
        /// </summary>
        public void RefreshList(List<TaskItemModel> modelList)
        {
            _itemModelList = modelList;
            GenerateItem(_itemModelList);
        }
    }
    /// <summary>
    /// One row of the list. It caches its child widgets by name once, and SetModel repaints them
    /// for whatever model the row currently holds.
    /// </summary>
    public class TaskItem
    {
        private RectTransform _rectTransform;
        private RectTransform _hint;

        private RawImage _itemBg;

        private Text _describe;
        private TaskItemModel _model;
        private RawImage _rewardIcon;
        private Text _rewardText;

        private Text _time;

        private Button _normalBtn;
        private Button _adBtn;
        private Button _popBtn;
        private Button _overBtn;
        private Button _getedBtn;

        private RectTransform _completeBar;

        private float _maxBarWidth;

        private int _remainingSeconds;

        private DailyTaskView _view;

        // What GetedTask greys out, put back when the item shows an unclaimed task.
        private Color _describeColor;
        private Color _rewardColor;
        private Texture _barTexture;

        public TaskItemModel Model => _model;
        public RectTransform Rect => _rectTransform;
        /// <summary>
        /// _maxBarWidth is the bar's width in the template, taken as full progress. The colours and
        /// texture saved here are the original look that SetModel puts back.
        /// </summary>
        public TaskItem(GameObject itemObject, DailyTaskView view)
        {
            _view = view;
            _rectTransform = itemObject.GetComponent<RectTransform>();
            _hint = _rectTransform.Find("Hint").GetComponent<RectTransform>();
            _itemBg = _rectTransform.Find("ItemBg").GetComponent<RawImage>();
            _describe = _rectTransform.Find("Describe").GetComponent<Text>();
            _rewardIcon = _describe.rectTransform.Find("Reward/RewardIcon").GetComponent<RawImage>();
            _rewardText = _describe.rectTransform.Find("Reward/RewardText").GetComponent<Text>();
            _time = _rectTransform.Find("Time").GetComponent<Text>();
            _time.gameObject.SetActive(false);
            _normalBtn = _rectTransform.Find("NormalBtn").GetComponent<Button>();
            _adBtn = _rectTransform.Find("AdBtn").GetComponent<Button>();
            _popBtn = _rectTransform.Find("PopBtn").GetComponent<Button>();
            _overBtn = _rectTransform.Find("OverBtn").GetComponent<Button>();
            _getedBtn = _rectTransform.Find("GetedBtn").GetComponent<Button>();
            _getedBtn.gameObject.SetActive(false);
            _getedBtn.enabled = false;
            _overBtn.gameObject.SetActive(false);
            _completeBar = _rectTransform.Find("CompeteBarBg/CompleteBar").GetComponent<RectTransform>();
            _maxBarWidth = _completeBar.rect.width;
            _describeColor = _describe.color;
            _rewardColor = _rewardText.color;
            _barTexture = _completeBar.GetComponent<RawImage>().texture;
        }

        /// <summary>
        /// The text reads, for example, "Win games 3/5" when taskNum is 3 and targetNum is 5.
        /// SetGetBtn picks the button layout first, and GetedTask then overrides it for claimed
        /// tasks. Rows are reused, so the else branch must undo any grey styling left from an
        /// earlier model.
        /// </summary>
        public void SetModel(TaskItemModel model)
        {
            _model = model;
            _describe.text = model.taskDescribe + " " + model.taskNum.ToString() + "/" + model.targetNum.ToString();
            SetItemBg(_model.taskState);
            SetReward(_model, _rewardIcon, _rewardText);
            SetTime(_model);
            SetGetBtn(_model);
            SetBar(_model);
            _hint.gameObject.SetActive(_model.taskState == TaskState.TOGET);
            AddBtnEvent();
            if (_model.taskState == TaskState.GETED)
                GetedTask();
            else
            {
                _getedBtn.gameObject.SetActive(false);
                _describe.color = _describeColor;
                _rewardText.color = _rewardColor;
                _completeBar.GetComponent<RawImage>().texture = _barTexture;
            }
        }

        public void ClickNormalBtn()
        {
            GetReward(_model.id, false);
        }

        /// <summary>
        /// The claim is sent only when the rewarded ad reports full viewing, and it then passes
        /// true for the doubled reward. Otherwise the row only logs and stays as it was.
        /// </summary>
        public void ClickADBtn()
        {
            ShareAdExt.LoadAutoShowRewardAd(res =>
            {
                if (res)
                {
                    Request.VideoReport(Request.VideoType.TaskDouble);
                    GetReward(_model.id, true);
                }
                else
                {
                    Debug.Log("任务视频未完整观看");
                }

            });
        }

        private void ClickPopBtn(TaskItemModel model)
        {
            _view.ShowPop(model, ClickADBtn, ClickNormalBtn);
        }

        /// <summary>
        /// On success the server's totals overwrite Cash, Gold and Power. The award animation plays
        /// from the reward icon, and the panel reloads when it ends. On failure the panel reloads
        /// at once. Both paths go through ConfigTask, which rebuilds every row, including this one.
        /// </summary>
        private void GetReward(int id, bool whetherVideo)
        {
            Request.TaskAward(id, whetherVideo, data =>
            {
                Player.Instance.Cash = int.Parse(data["receiveCashNum"].ToString());
                Player.Instance.Gold = int.Parse(data["receiveGoldNum"].ToString());
                Player.Instance.Power = int.Parse(data["receiveLifeNum"].ToString());
                UIAnimKit.GoodsAwardAnim(_rewardIcon.GetComponent<RectTransform>(), (UIAnimKit.GoodsType)_model.rewardType, true, () =>
                {
                    _view.ConfigTask();
                });
            }, data =>
            {
                _view.ConfigTask();
            });

        }

        /// <summary>
        /// Handlers read _model when clicked, so they act on the current model even after SetModel
        /// swaps it.
        /// </summary>
        private void AddBtnEvent()
        {
            _normalBtn.onClick.AddListener(() =>
            {
                ClickNormalBtn();
            });
            _popBtn.onClick.AddListener(() =>
            {
                ClickPopBtn(_model);
            });
            _adBtn.onClick.AddListener(() =>
            {
                ClickADBtn();
            });
        }
        public void RemoveBtnEvent()
        {
            _normalBtn.onClick.RemoveAllListeners();
            _popBtn.onClick.RemoveAllListeners();
            _adBtn.onClick.RemoveAllListeners();
        }
        /// <summary>
        /// The icon is chosen from the reward type and loaded asynchronously, so it appears after
        /// the text is set. A reward type outside the three cases leaves iconPath empty.
        /// </summary>
        public void SetReward(TaskItemModel model, RawImage icon, Text txt)
        {
            string iconPath = "";
            switch (model.rewardType)
            {
                case RewardType.COIN:
                    iconPath = "ui/taskResource/task_zuanshi.png";
                    break;
                case RewardType.RMB:
                    iconPath = "ui/taskResource/task_zuanshizise.png";
                    break;
                case RewardType.POWER:
                    iconPath = "ui/taskResource/task_tili.png";
                    break;
                default:
                    break;
            }
            MonoSingleton<ResLoader>.Instance.Load(iconPath, sp =>
            {
                icon.texture = sp as Texture2D;
            });
            txt.text = model.rewardNum.ToString();
        }

        /// <summary>
        /// TOCONTINUE, TOGET and unknown states share one background; claimed and timed-out tasks
        /// get their own.
        /// </summary>
        private void SetItemBg(TaskState state)
        {
            string path = "";
            switch (state)
            {
                case TaskState.TOCONTINUE:
                    path = "ui/taskresource/task_renwudi.png";
                    break;
                case TaskState.TOGET:
                    path = "ui/taskresource/task_renwudi.png";
                    break;
                case TaskState.GETED:
                    path = "ui/taskresource/task_huisedi.png";
                    break;
                case TaskState.OVERTIME:
                    path = "ui/taskresource/task_chaoshidi.png";
                    break;
                default:
                    path = "ui/taskresource/task_renwudi.png";
                    break;
            }
            MonoSingleton<ResLoader>.Instance.Load(path, sp =>
            {
                _itemBg.texture = sp as Texture2D;
            });
        }

        /// <summary>
        /// Shows the claimed button in place of all three claim buttons and greys the bar, the text
        /// and the reward icon. Text is set to mid-grey, 0.5 on each channel with full alpha. The
        /// two textures change only when their asynchronous loads finish.
        /// </summary>
        private void GetedTask()
        {
            _getedBtn.gameObject.SetActive(true);
            _normalBtn.gameObject.SetActive(false);
            _popBtn.gameObject.SetActive(false);
            _adBtn.gameObject.SetActive(false);
            string path = "UI/taskresource/task_huisejindutiao.png";
            var barImage = _completeBar.GetComponent<RawImage>();
            MonoSingleton<ResLoader>.Instance.Load(path, sp =>
            {
                barImage.texture = sp as Texture2D;
            });
            _rewardText.color = new Vector4(0.5f, 0.5f, 0.5f, 1f);
            _describe.color = new Vector4(0.5f, 0.5f, 0.5f, 1f);
            path = "UI/taskresource/huisezuanshi.png";
            var greyIcon = _rewardIcon.GetComponent<RawImage>();
            MonoSingleton<ResLoader>.Instance.Load(path, sp =>
            {
                greyIcon.texture = sp as Texture2D;
            });
        }
        /// <summary>
        /// The timer text is shown only for special tasks still in progress. The remaining time is
        /// the deadline minus now, with now taken as UTC plus eight hours. The difference is
        /// divided by 1000 and truncated to whole seconds, so a past deadline gives zero or less.
        /// </summary>
        private void SetTime(TaskItemModel model)
        {
            _time.gameObject.SetActive(model.taskType == TaskType.SPECIALTASK && model.taskState == TaskState.TOCONTINUE);
            DateTime deadline = Utils.GetTime(model.taskTimeLimit);
            _remainingSeconds = (int)((Utils.GetTime(deadline) - Utils.GetTime(DateTime.UtcNow.AddHours(8))) / 1000);
            SetTimeStr(_remainingSeconds);
        }
        /// <summary>
        /// The countdown only runs while seconds remain on an in-progress special task. When it
        /// reaches 0 the row switches to the timed-out look. The model state is not changed, but
        /// the guard stops any later ticks.
        /// </summary>
        public void ElapsedTime()
        {
            if (_remainingSeconds > 0 && _model.taskType == TaskType.SPECIALTASK && _model.taskState == TaskState.TOCONTINUE)
            {
                _remainingSeconds--;
                if (_remainingSeconds == 0)
                {
                    OverTime();
                }
                SetTimeStr(_remainingSeconds);
            }
        }

        /// <summary>
        /// This changes only visuals locally; the task's state on the server and in _model is
        /// untouched until the next ConfigTask rebuild.
        /// </summary>
        private void OverTime()
        {
            SetItemBg(TaskState.OVERTIME);
            _overBtn.gameObject.SetActive(true);
            _normalBtn.gameObject.SetActive(false);
            _popBtn.gameObject.SetActive(false);
            _adBtn.gameObject.SetActive(false);
        }

        private void SetTimeStr(int time)
        {
            _time.text = "任务时间还剩 " + SecondToString(time);
        }

        /// <summary>
        /// Minutes are not capped at 59 and not zero-padded, while seconds always show two digits.
        /// For example, 125 gives 2 minutes, tens 0 and ones 5, which is "2:05". 3725 gives
        /// "62:05", and 0 or less gives "00:00".
        /// </summary>
        private string SecondToString(int seconds)
        {
            if (seconds <= 0) return "00:00";
            else
            {
                float minutes = Mathf.Floor(seconds / 60);
                float tens = Mathf.Floor((seconds - minutes * 60f) / 10f);
                float ones = seconds - minutes * 60f - tens * 10f;
                return minutes.ToString() + ":" + tens.ToString() + ones.ToString();
            }


        }
        /// <summary>
        /// Claim buttons are clickable only in TOGET. The visible claim button follows videoGain:
        /// NOADGET shows the normal button, DOUBLEGET the ad button and POPGET the popup button.
        /// Any other value hides all three.
        /// </summary>
        private void SetGetBtn(TaskItemModel model)
        {
            _normalBtn.interactable = model.taskState == TaskState.TOGET;
            _adBtn.interactable = model.taskState == TaskState.TOGET;
            _popBtn.interactable = model.taskState == TaskState.TOGET;
            _overBtn.gameObject.SetActive(model.taskState == TaskState.OVERTIME);
            _normalBtn.gameObject.SetActive(model.videoGain == VideoGainType.NOADGET);
            _adBtn.gameObject.SetActive(model.videoGain == VideoGainType.DOUBLEGET);
            _popBtn.gameObject.SetActive(model.videoGain == VideoGainType.POPGET);
        }
        /// <summary>
        /// The counts are floats, so this is a real ratio, capped at 1 so extra progress never
        /// overfills the bar. For example, 3 of 5 gives 0.6 of the template width.
        /// </summary>
        private void SetBar(TaskItemModel model)
        {
            float progress = Mathf.Min(1, model.taskNum / model.targetNum);
            _completeBar.sizeDelta = new Vector2(_maxBarWidth * progress, _completeBar.rect.height);
        }
        public TaskState TaskState => _model.taskState;
    }

    /// <summary>
    /// Display copy of one task entry. taskNum and targetNum are floats, so SetBar divides them
    /// without integer truncation.
    /// </summary>
    public class TaskItemModel
    {
        public string taskDescribe;
        public int id;
        public TaskType taskType;
        public float targetNum;
        public float taskNum;
        public int taskTime;
        public VideoGainType videoGain;
        public RewardType rewardType;
        public int rewardNum;
        public int taskFrontID;
        public TaskState taskState;
        public long taskTimeLimit;
    }
    /// <summary>
    /// The value is also cast to UIAnimKit.GoodsType when a reward is claimed, so the two enums are
    /// matched by integer value.
    /// </summary>
    public enum RewardType
    {
        COIN,
        RMB,
        POWER
    }

    /// <summary>
    /// Declaration order matters: GetModel's sort uses these values after TOGET, so in-progress
    /// rows come before claimed ones, and claimed rows come before timed-out ones.
    /// </summary>
    public enum TaskState
    {
        TOCONTINUE,
        TOGET,
        GETED,
        OVERTIME
    }

    /// <summary>
    /// Only the first three values have a tab; GetModel leaves out rows of the other two types.
    /// </summary>
    public enum TaskType
    {
        DAILYTASK,
        ACHIVEMENTASK,
        SPECIALTASK,
        ONLINETASK,
        WITHDRAWTASK
    }

    /// <summary>
    /// The explicit values are what Data2TaskModel's cast maps incoming integer codes onto, so 1, 0
    /// and 9 select the ad, popup and normal claim buttons in SetGetBtn.
    /// </summary>
    public enum VideoGainType
    {
        DOUBLEGET = 1,
        POPGET = 0,
        NOADGET = 9
    }
}
