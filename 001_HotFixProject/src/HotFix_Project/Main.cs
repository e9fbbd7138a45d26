/*
 * Entry methods: ILRMain locks portrait orientation, keeps the screen awake and initialises
 * GameMgr. LoginByWX turns a JSON user string into a WXUser for GameMgr.Login.
 */
using LitJson;
using UnityEngine;

namespace HotFix_Project
{
    public class WXUser
    {
        public string openid;
        public string nickname;
        public int sex;
        public string city;
        public string province;
        public string country;
        public string headimgurl;
        public string unionid;
    }

    public class Main
    {
        public static void ILRMain()
        {
            Screen.orientation = ScreenOrientation.Portrait;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            GameMgr.Instance.Init();
        }

        public static void LoginByWX(string userJson)
        {
            Debug.Log("Main ==> LoginByWX ==> " + userJson);
            // A null or empty string logs in with a null user.
            if (string.IsNullOrEmpty(userJson))
            {
                GameMgr.Instance.Login(null);
                return;
            }
            Debug.Log("Main ==> LoginByWX ==> 1 ");
            JsonData json = JsonMapper.ToObject(userJson);
            Debug.Log("Main ==> LoginByWX ==> 2 ");
            // Only openid, nickname and headimgurl are read, each through the indexer, so the JSON
            // must contain all three; the other fields keep their defaults.
            WXUser user = new WXUser()
            {
                openid = json["openid"].ToString(),
                nickname = json["nickname"].ToString(),
                headimgurl = json["headimgurl"].ToString(),
            };
            GameMgr.Instance.Login(user);
        }
    }
}
