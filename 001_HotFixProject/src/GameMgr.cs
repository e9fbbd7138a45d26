/*
 * Starts the game session from a lazily created singleton that owns a persistent GameObject
 * carrying a BaseMonoBehaviour. Init loads the game config and chooses a login path from values
 * saved in PlayerPrefs. Login sends the device id, and a Weixin openid when there is one, to the
 * server. On success the callback writes the user fields and the device id back to PlayerPrefs, so
 * the next Init skips the login view. It then closes the listed views and opens the game view on
 * the base layer.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using HotFix_Project;
using UnityEngine;

public class GameMgr
{
    private static GameMgr instance;

    public static GameMgr Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go=new GameObject("GameMgr");
                // The object survives scene loads, so the singleton and its BaseMonoBehaviour live
                // for the whole run.
                GameObject.DontDestroyOnLoad(go);
                BaseMonoBehaviour mono = go.AddComponent<BaseMonoBehaviour>();
                instance = new GameMgr(mono);
            }
            return instance;
        }
    }

    public BaseMonoBehaviour mono;

    protected GameMgr(BaseMonoBehaviour mono)
    {
        this.mono = mono;
    }

    public void Init()
    {
        GameConfig.Instance.Load();

        string openId = PlayerPrefs.GetString("openid", "");
        string deviceId = PlayerPrefs.GetString("code", "");
        string nickName = PlayerPrefs.GetString("nickname");
        string iconUrl = PlayerPrefs.GetString("headimgurl");
        // A saved openid wins over a saved device code; with neither saved, the player has to
        // choose a login in LoginView.
        if (!string.IsNullOrEmpty(openId))
        {
            Login(new WXUser()
            {
                openid = openId,
                nickname = nickName,
                headimgurl = iconUrl
            });
        }
        else if (!string.IsNullOrEmpty(deviceId))
        {
            // Only the device code was saved, so the request goes out with an empty weixin field.
            Login(null);
        }
        else
        {
            ViewMgr.Instance.OpenView<LoginView>();
        }
    }

    public static string MD5Encrypt(string password)
    {
        using MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();
        // Each of the 16 hash bytes becomes two lowercase hex digits, which gives a 32-character
        // string.
        byte[] hashBytes = md5CryptoServiceProvider.ComputeHash(Encoding.GetEncoding("utf-8").GetBytes(password));
        StringBuilder builder = new StringBuilder();
        foreach (byte t in hashBytes)
        {
            builder.Append(t.ToString("x2"));
        }

        return builder.ToString();
    }

    void Clear()
    {
        ViewMgr.Instance.CloseAll();
        Game.Clear();
    }

    public void Login(WXUser user = null)
    {
        string deviceId = SystemInfo.deviceUniqueIdentifier;
        // Runs the request with two callbacks: success persists the login and failure only shows a
        // tip. type is 2 on iPhone players and 1 on every other platform.
        Request.Login(new LoginRequestData
        {
            code = deviceId,
            token = "",
            type = Application.platform == RuntimePlatform.IPhonePlayer
                ? 2
                : 1,
            weixin = user==null?"":user.openid
        },
            () =>
            {
                // Empty strings are written when user is null, so a device-only login clears any
                // earlier openid and later Init calls take the device-code branch.
                PlayerPrefs.SetString("openid", user == null ? "" : user.openid);
                PlayerPrefs.SetString("nickname", user == null ? "" : user.nickname);
                PlayerPrefs.SetString("headimgurl", user == null ? "" : user.headimgurl);
                PlayerPrefs.SetString("code", SystemInfo.deviceUniqueIdentifier);
                Clear();
                ViewMgr.Instance.OpenViewOnLayer<GameView>(ViewLayer.Base);
                
                if (user != null)
                {
                    Player.Instance.NickName = user.nickname;
                    Player.Instance.IconUrl = user.headimgurl;
                    Request.UpdateUser(SystemInfo.deviceUniqueIdentifier, user.openid,user.nickname);
                }
            },
            () => { Tips.ShowMsg("网络请求失败，请稍后再试"); });
    }
}
