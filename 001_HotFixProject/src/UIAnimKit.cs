/*
 * Flies copies of a reward icon from a source element to the matching counter of GameView, or of
 * GameInView when GameView is absent, then runs the callback once. Each copy gets a DOTween
 * sequence. With multi, twelve copies first burst outward; every copy then moves to the counter
 * and is destroyed, and gold copies play a sound. With useSrc false, the copies clone a new
 * RawImage object whose texture loads asynchronously.
 */
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIAnimKit
{
    public enum GoodsType
    {
        Gold,
        Cash,
        Power,
        Other
    }

    public static void GoodsAwardAnim(RectTransform src, GoodsType type, bool multi, Action action = null, bool useSrc = true)
    {
        if (src == null) return;
        RectTransform dest = null;
        if (GameView.Instance != null)
        {
            if (type == GoodsType.Gold)
                dest = GameView.Instance.gold;
            else if (type == GoodsType.Cash)
                dest = GameView.Instance.cash;
            else if (type == GoodsType.Power)
                dest = GameView.Instance.power;
            else if (type == GoodsType.Other)
                dest = GameView.Instance.head;
        }
        else if(GameInView.Instance != null)
        {
            if (type == GoodsType.Gold)
                dest = GameInView.Instance.gold;
            else if (type == GoodsType.Power)
                dest = GameInView.Instance.power;
        }
        // Cash and Other have no GameInView target, and with neither view open dest stays null;
        // returning here means action is never invoked.
        if (dest == null) return;

        // The counter position goes to screen space through the UI camera and back onto src's
        // plane as targetPosition, the end point of every copy.
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(ViewMgr.Instance.UICamera, dest.position);
        Vector3 targetPosition;
        if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(src, screenPoint, ViewMgr.Instance.UICamera, out targetPosition))
            return;
        int count = multi ? 12 : 1;
        // The burst radius is twice the counter's larger side: an 80 by 60 counter gives 160.
        float offset = Mathf.Max(dest.rect.width, dest.rect.height) * 2;

        GameObject prefab = src.gameObject;
        if (!useSrc)
        {
            prefab = new GameObject();
            RawImage image = prefab.AddComponent<RawImage>();
            string name = "UIRes/Commom/zise.png";

            if (type == GoodsType.Cash)
                name = "UIRes/Commom/money.png";
            else if (type == GoodsType.Power)
                name = "UIRes/Commom/tili.png";
            MonoSingleton<ResLoader>.Instance.Load(name, (res) =>
            {
                if (res == null) return;
                image.texture = res as Texture;
            }, null);
        }
        for (int i = 0; i < count; i++)
        {
            Sequence sequence = DOTween.Sequence();
            GameObject go = GameObject.Instantiate(prefab, ViewMgr.Instance.topLayer, true);

            if (multi)
            {
                // 360 / count is integer division, 30 for twelve copies, so copy 3 aims at 90
                // degrees, but x and y each multiply that angle by their own random factor in
                // [0, 2): x = offset and y = 0 only when both factors are 1.
                float x = Mathf.Sin(360 / count * i * Mathf.Deg2Rad * Utils.Random(0f, 2f)) * offset;
                float y = Mathf.Cos(360 / count * i * Mathf.Deg2Rad * Utils.Random(0f, 2f)) * offset;
                Vector3 burstPosition = go.transform.localPosition;
                burstPosition.x += x;
                burstPosition.y += y;
                sequence.Append(go.transform.DOLocalMove(burstPosition, 0.5f).SetEase(Ease.OutBack).SetDelay(Utils.Random(0, 0.2f)));
            }
            sequence.Append(go.transform.DOMove(targetPosition, 0.3f));
            int index = i;
            sequence.onComplete = () =>
            {
                GameObject.Destroy(go);
                if (type == GoodsType.Gold)
                    SoundMgr.Instance.PlayEff("zuanshi");
                // The callback follows the sequence of index count - 1, not whichever copy lands
                // last, since each burst has its own random delay.
                if(index == count - 1)
                    action?.Invoke();
            };
        }
        if (!useSrc)
            GameObject.Destroy(prefab);
    }
}
