/*
 * Forwards Android pause, resume and quit to Umeng Analytics from an object kept across scene
 * loads, so Umeng sees the app going to the background and the process exiting.
 */
using UnityEngine;




public class UmengAndroidLifeCycleCallBack : MonoBehaviour
{
    void Awake()
    {
        MonoBehaviour.DontDestroyOnLoad(transform.gameObject);
    }

    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            Umeng.Analytics.onPause();
        }
        else
        {
            Umeng.Analytics.onResume();
        }
    }

    private void OnApplicationQuit()
    {
        Umeng.Analytics.onKillProcess();
    }
}
