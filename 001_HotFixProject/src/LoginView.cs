/*
 * Login screen with two buttons: one calls WXAPI.Instance.ReqLogin and the other calls
 * GameMgr.Instance.Login. Listeners are added on enable and cleared on disable, so showing the
 * screen again does not stack handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginView:ViewBase
{
    protected Button btn1;
    protected Button btn2;
    
    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        btn1 = transform.Find("btn1").GetComponent<Button>();
        btn2 = transform.Find("btn2").GetComponent<Button>();
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();
        btn1.onClick.AddListener(() =>
        {
            WXAPI.Instance.ReqLogin();
        });
        btn2.onClick.AddListener(() =>
        {
             GameMgr.Instance.Login();
        });
    }
    
    protected override void OnDisable()
    {
        base.OnDisable();
        btn1.onClick.RemoveAllListeners();
        btn2.onClick.RemoveAllListeners();
    }
    
    /// <summary>
    /// Only activates the object; the base Show is not called.
    /// </summary>
    public override void Show(params object[] parameters)
    {
        gameObject.SetActive(true);
    }
}
