/*
 * Generic confirm dialog: static ShowMsg opens it through ViewMgr with a message and optional ok
 * and cancel callbacks, and Show unpacks them from the parameter array. Either button plays the
 * click sound, runs its callback if one is set and then closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmView : ViewBase
{
    protected Text text;
    protected Button btn1;
    protected Button btn2;
    protected Button closeBtn;
    protected System.Action okAction;
    protected System.Action cancelAction;
    /// <summary>
    /// The arguments are passed in the order Show reads them: message, ok action, cancel action.
    /// </summary>
    public static void ShowMsg(string msg, System.Action okAction, System.Action cancelAction = null)
    {
        ViewMgr.Instance.OpenView<ConfirmView>(msg, okAction, cancelAction);
    }

    public static void Hide()
    {
        ViewMgr.Instance.CloseView<ConfirmView>(true);
    }

    public override void InitUIMono(BaseMonoBehaviour uiMono)
    {
        base.InitUIMono(uiMono);
        text = transform.Find("Text").GetComponent<Text>();
        btn1 = transform.Find("btn1").GetComponent<Button>();
        btn2 = transform.Find("btn2").GetComponent<Button>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        btn1.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            okAction?.Invoke();
            ViewMgr.Instance.CloseView<ConfirmView>(true);
        });
        btn2.onClick.AddListener(() =>
        {
            SoundMgr.Instance.PlayBtnClick();
            cancelAction?.Invoke();
            ViewMgr.Instance.CloseView<ConfirmView>(true);
        });
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        btn1.onClick.RemoveAllListeners();
        btn2.onClick.RemoveAllListeners();
    }

    public override void Show(params object[] parameters)
    {
        base.Show(parameters);
        // Missing entries fall back to empty text and null actions, so a dialog given only a
        // message just closes when either button is pressed.
        text.text = parameters.Length >= 1?parameters[0].ToString() : "";
        okAction = parameters.Length >= 2? (System.Action)parameters[1] : null;
        cancelAction = parameters.Length >= 3 ? (System.Action)parameters[2] : null;
    }
}
