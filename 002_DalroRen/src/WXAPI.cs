/*
 * Runs a WeChat login. ReqLogin asks the Android side to start it, and an authorization code
 * passed to onCode is exchanged over HTTP for an access token. onAccessToken then uses that token
 * and the openid to fetch the user's profile. Each HTTP step runs as a coroutine on this
 * persistent singleton, and the final response text goes to a LoginByWX method in the hot-fix
 * code.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

// 微信 单例 
public class WXAPI : MonoSingleton<WXAPI> {

    // 参数
    public const string WXAppid = "YOUR_WX_APPID";

    // 参数
    public const string WXSecret = "YOUR_WX_SECRET";

    // 保存
    protected override void Awake() {
        // Registers this as the singleton, or destroys a duplicate, before the object is kept
        // across scene loads.
        base.Awake();
        DontDestroyOnLoad(this.gameObject);
    }

    // 向Android 发出生成二维码的请求
    public void ReqLogin() {
        Debug.Log("Unity2AndroidAction WXReqLogin");
        Unity2Android.Unity2AndroidAction("WXReqLogin");
    }

    // 得到授权 code 通过code 换取 token
    protected void onAccessToken(string result) {
        // JsonUtility fills AccessToken's public fields from JSON keys with the same names.
        AccessToken accessToken = UnityEngine.JsonUtility.FromJson<AccessToken>(result);
        Debug.Log("C# WXAPI onAccessToken");
        // 得到请求链接的后半部分授权参数
        string accessTokenParam = "access_token=" + accessToken.access_token + "&openid=" + accessToken.openid;
        // 组合请求链接
        string userInfoUrl = "https://api.weixin.qq.com/sns/userinfo?" + accessTokenParam;
        // 向网页 请求 用信息
        StartCoroutine(GetUserInfo(userInfoUrl));
    }

    // 扫码获得 code
    protected void onCode(string code) {
        // 得到请求链接的后半部分确认参数
        string authParam = "appid=" + WXAppid + "&secret=" + WXSecret + "&code=" + code + "&grant_type=authorization_code";
        // 组合请求链接
        string accessTokenUrl = "https://api.weixin.qq.com/sns/oauth2/access_token?" + authParam;
        Debug.Log("C# WXAPI onCode");
        // 请求链接
        StartCoroutine(GetAccessToken(accessTokenUrl));
    }

    // 打印错误
    protected void MessageError(string error) {
        Debug.Log("WXAPI Error : " + error);
    }

    // 通过 code 查询 access_token
    protected IEnumerator GetAccessToken(string url) {
        WWW www = new WWW(url);
        // Polls each frame until the request finishes, whether it succeeds or fails.
        yield return new WaitUntil(() => www.isDone == true);
        // On error the chain stops here, so onAccessToken never runs.
        if (!string.IsNullOrEmpty(www.error)) {
            UnityEngine.Debug.LogError(www.error);
            www.Dispose();
            yield break;
        }
        string result = www.text;
        www.Dispose();
        onAccessToken(result);
    }

    // 通过 access_token 查询用户信息
    protected IEnumerator GetUserInfo(string url) {
        WWW www = new WWW(url);
        yield return new WaitUntil(() => www.isDone == true);
        if (!string.IsNullOrEmpty(www.error)){
            UnityEngine.Debug.LogError(www.error);
        }
        string result = www.text;
        www.Dispose();
        // The response text is passed as the single argument to the static LoginByWX method, which
        // is why the instance is null.
        ILRBoot.Instance.appdomain.Invoke("HotFix_Project.Main", "LoginByWX", null, result);
    }
}

// 微信 access_token 实体类
public class AccessToken {
    public string access_token;
    public string expires_in;
    public string refresh_token;
    public string openid;
    public string scope;
}
