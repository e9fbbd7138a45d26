/*
 * Drives the startup screen: it releases bundled files on first install, checks the version,
 * downloads changed bundles when the check asks for an update, and finally loads the game scene
 * bundle and switches to the Game scene. Progress and errors are written to one text label, and
 * the confirm dialog is shown only when a new install package is needed. _updating separates the
 * two progress sources. Before a download starts, Update shows release and decompression progress,
 * and afterwards the download callbacks own the label and the bar.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DalroRen.Script.ResMgr;

namespace DalroRen.Script.Update
{
    public sealed class UpdateBoot : MonoSingleton<UpdateBoot>
    {
        //资源释放时候会返回进度值，传入给进度条
        public bool CheckVerOnEditor;
        private Slider _processBar;
        private Text _processText;
        private bool _updating = false;
        private GameObject _confirm;
        private Text _confirmText;
        private Button _btn1;
        private Button _btn2;
        protected override void Awake()
        {
            base.Awake();
            // These child paths must exist under this object, because Find returns null otherwise
            // and GetComponent would throw.
            _processBar = gameObject.transform.Find("LoadingProcessBar").GetComponent<Slider>();
            _processText = _processBar.gameObject.transform.Find("ProcessText").GetComponent<Text>();
            _confirm = transform.Find("Confirm").gameObject;
            _confirmText = transform.Find("Confirm/Content/Text").GetComponent<Text>();
            _btn1 = transform.Find("Confirm/Content/Btn1").GetComponent<Button>();
            _btn2 = transform.Find("Confirm/Content/Btn2").GetComponent<Button>();
            _btn1.onClick.AddListener(()=>{
                //跳转到appstore
                Application.OpenURL(UpdateSetting.Instance.DownLoadUrl);
            });
            _btn2.onClick.AddListener(()=>{
                _confirm.gameObject.SetActive(false);
            });
            _confirm.SetActive(false);
        }

        private void Start()
        {
            ILRBoot.Release();
            BeginUpdate();
        }


        // Update is called once per frame
        private void Update()
        {
            if (!_updating)
            {
                // A negative progress value is skipped. If both values are non-negative in the
                // same frame, the decompression text is written last and is the one shown.
                if (ReleaseStreamingAssets.Instance.ReleaseProgress >= 0)
                {
                    TryShowMsg("正在释放文件" + (int)ReleaseStreamingAssets.Instance.ReleaseProgress + "%");
                }
                if (ReleaseStreamingAssets.Instance.DecompressionProgress >= 0)
                {
                    TryShowMsg("正在解压文件" + (int)ReleaseStreamingAssets.Instance.DecompressionProgress + "%");
                }
            }
        }

        private void BeginUpdate()
        {
            TryShowMsg("正在加载配置");
            // In the editor the check is skipped unless CheckVerOnEditor is set.
            if (Application.isEditor && !CheckVerOnEditor)
            {
                EndUpdate();
                return;
            }
            Action checkVersionAction = () => {
                //查询版本信息
                CheckVersion.Instance.Check(this, (CheckVersion.CheckState state) => {
                    if (CheckVersion.CheckState.Fail == state)
                    {
                        // Failure only shows a message, and nothing retries from here.
                        TryShowMsg("获取配置失败，请检查您的网络");
                    }
                    else if (CheckVersion.CheckState.NoUpdate == state)
                    {
                        Debug.Log("无需更新");
                        EndUpdate();
                    }
                    else if (CheckVersion.CheckState.NeedUpdate == state)
                    {
                        Debug.Log("需要更新");
                        // From here on, Update stops overwriting the label with release progress.
                        _updating = true;
                        //获取文件更新列表
                        this.StartCoroutine(CheckVersion.Instance.GetServerMD5List(UpdateSetting.Instance.MD5Url, (AssetBundleManifest manifest) =>
                        {
                            //修复文件
                            FixFile.State fileFixState = FixFile.Instance.Fix(UpdateSetting.Instance.BackupResServerRoot, manifest);
                            if (FixFile.State.NeedFix == fileFixState)
                            {
                                //开始修复
                                FixFile.Instance.Download.m_OnAllSuccess += (string a, string b) =>
                                {
                                    Debug.Log("更新配置完成");
                                    EndUpdate();
                                };
                                FixFile.Instance.Download.m_OnFailed += (string a, string b) =>
                                {
                                    Debug.Log("更新文件出现异常");
                                    TryShowMsg("更新配置出现异常，请检查您的网络");
                                };
                                FixFile.Instance.Download.m_OnSuccess += (string a, string b) =>
                                {
                                    // The cast avoids integer division, so 3 of 12 files gives
                                    // 0.25 for the bar and 25% in the text.
                                    float progress = (float)FixFile.Instance.Download.CurProgress / FixFile.Instance.Download.Total;
                                    _processBar.value = progress;
                                    progress = progress * 100;
                                    TryShowMsg("正在加载配置" + (int)progress + "%");
                                };
                            }
                            else if (FixFile.State.NoNeedFix == fileFixState)
                            {
                                EndUpdate();
                            }
                            else if (FixFile.State.Fixing == fileFixState)
                            {
                                Debug.Log("正在修复中");
                            }
                        }));
                    }
                    else if (CheckVersion.CheckState.NeedResetup == state)
                    {
                        Debug.Log("需要重新下载安装包");
                        TryShowMsg("有新版本更新，请重新下载安装包");
                        // Btn1 opens DownLoadUrl and Btn2 closes the dialog, so the game is not
                        // entered on this path.
                        _confirm.SetActive(true);
                    }
                });
            };
            // On first install, the files are released before the version check starts.
            if (ReleaseStreamingAssets.Instance.IsFirstSetup)
            {
                Debug.Log("首次安装，释放资源");
                ReleaseStreamingAssets.Instance.ReleaseAssets(this, () => {
                    checkVersionAction();
                });
            }
            else
            {
                checkVersionAction();
            }
        }

        private void EndUpdate()
        {
            TryShowMsg("正在进入游戏");
            string path = "scene/game.unity";
            // The scene bundle is loaded synchronously with no owner, and the scene itself is
            // loaded by name inside the callback.
            ResLoader.Instance.Load(path, (UnityEngine.Object asset) => {
                UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
            }, null, LoadMode.Syn);
        }
        /// <summary>
        /// Unity calls Reset in the editor when the component is added, and this names the object
        /// UpdateBoot.
        /// </summary>
        private void Reset()
        {
            gameObject.name = this.GetType().Name;
        }
        private void TryShowMsg(string str)
        {
            _processText.text = str;

        }
    }
}
