/*
 * Wraps UnityWebRequest in coroutines run on a persistent singleton. Each public method returns at
 * once and delivers its result through a callback after the request finishes. Get and both Post
 * overloads hand the raw request back, so the caller must check its error state and read it before
 * returning, as the request is disposed then. The texture
 * helper passes null on a network or HTTP error, and the audio helper skips the callback entirely.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;

public class NetMgr : MonoSingleton<NetMgr>
{
    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
    }

    //Get请求
    public void Get(string url, Action<UnityWebRequest> actionResult)
    {
        StartCoroutine(_Get(url, null, actionResult));
    }
    IEnumerator _Get(string url, Dictionary<string, string> header, Action<UnityWebRequest> actionResult)
    {
        var uwr = UnityWebRequest.Get(url);
        yield return uwr.SendWebRequest();
        actionResult?.Invoke(uwr);
        // The request is disposed right after the callback returns, so the callback must read the
        // response synchronously and not keep the request.
        uwr.Dispose();
    }

    //纹理获取
    public void GetTexture(string url, Action<Texture2D> actionResult)
    {
        StartCoroutine(_GetTexture(url, actionResult));
    }
    //音频获取
    public void GetAudioClip(string url, Action<AudioClip> actionResult, AudioType audioType = AudioType.MPEG)
    {
        StartCoroutine(_GetAudioClip(url,actionResult,audioType));
    }

    //表单提交
    public void Post(string serverURL, List<IMultipartFormSection> lstformData, Action<UnityWebRequest> actionResult)
    {
        // Sends the sections as a multipart form body.
        StartCoroutine(_Post(serverURL, lstformData, actionResult));
    }

    //json 提交
    public void Post(string serverURL, string formData, Action<UnityWebRequest> actionResult)
    {
        // Sends the string as a raw JSON body.
        StartCoroutine(_PostJson(serverURL, formData, actionResult));
    }

    IEnumerator _Post(string serverURL, List<IMultipartFormSection> lstformData, Action<UnityWebRequest> actionResult)
    {
        var uwr = UnityWebRequest.Post(serverURL, lstformData);
        yield return uwr.SendWebRequest();
        actionResult?.Invoke(uwr);
        uwr.Dispose();
    }
    //自定义表单提交
    IEnumerator _PostJson(string url, string bodyJsonString, Action<UnityWebRequest> actionResult)
    {
        var request = new UnityWebRequest(url, "POST");
        // The string is only UTF-8 encoded, not checked as JSON. The Content-Type header below is
        // set by hand because a raw upload handler sets none of its own.
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(bodyJsonString);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        // A buffer handler is needed so the callback can read the response text.
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        yield return request.SendWebRequest();
        actionResult?.Invoke(request);
        request.Dispose();
    }
    //下载文件
    IEnumerator _DownloadFile(string url, string downloadFilePathAndName, Action<UnityWebRequest> actionResult)
    {
        var request = new UnityWebRequest(url, "GET");
        // Streams the response body straight into the file at the given path instead of memory.
        request.downloadHandler = new DownloadHandlerFile(downloadFilePathAndName);
        yield return request.SendWebRequest();
        actionResult?.Invoke(request);
    }
    //获得纹理
    IEnumerator _GetTexture(string url, Action<Texture2D> actionResult)
    {
        var uwr = new UnityWebRequest(url);
        // Passing true keeps the texture readable, so its pixels stay accessible from script.
        DownloadHandlerTexture downloadTexture = new DownloadHandlerTexture(true);
        uwr.downloadHandler = downloadTexture;
        yield return uwr.SendWebRequest();
        Texture2D texture = null;
        // On failure the texture stays null, but the callback still fires, so the caller always
        // hears back.
        if (uwr.isNetworkError == false && uwr.isHttpError == false)
        {
            texture = downloadTexture.texture;
        }
        actionResult?.Invoke(texture);
        uwr.Dispose();
    }
    IEnumerator _GetAudioClip(string url, Action<AudioClip> actionResult, AudioType audioType = AudioType.MPEG)
    {
        // The using block disposes the request once parsing is done. On a network or HTTP error
        // the callback is never called.
        using (var uwr = UnityWebRequestMultimedia.GetAudioClip(url, audioType))
        {
            //发送请求并等待
            yield return uwr.SendWebRequest();
            //解析
            if (!uwr.isNetworkError && !uwr.isHttpError) actionResult?.Invoke(DownloadHandlerAudioClip.GetContent(uwr));
        }
    }
}
