/*
 * Exposes the most recently awakened UIMgr, which is kept alive across scene loads.
 */
using DG.Tweening;
using UnityEngine;


public class UIMgr : MonoBehaviour{
    public static UIMgr Instance { get; private set; }

    void Awake() {
        DontDestroyOnLoad(this.gameObject);
        Instance = this;
    }
}
