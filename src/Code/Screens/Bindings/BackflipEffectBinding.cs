/*
 * Plays a timed reward effect: Start hides the text and icon and builds one paused sequence, and
 * runAnimations replays it. Over 0.4 s the text scales from 2.5 down to 1 while fading in, then
 * the icon is shown and its own tween restarts, and at 2.5 s both are hidden again.
 */
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Components.Interfaces;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Bindings
{
    public class BackflipEffectBinding : MonoBehaviour, IMB_Start
    {
        public DOTweenAnimation iconAnim;
        public Image textImage;

        private Tween textTween;

        public void Start()
        {
            disableItems();

            // Paused and not auto-killed, so the same sequence stays alive after it finishes and
            // runAnimations can restart it any number of times.
            textTween = DOTween.Sequence()
                .Pause()
                .SetAutoKill(false)
                .AppendCallback(() => textImage.gameObject.SetActive(true))
                .Insert(0, textImage.transform.DOScale(1, 0.4f).ChangeStartValue(Vector3.one * 2.5f).SetEase(Ease.InQuint))
                .Insert(0, textImage.DOFade(1, 0.4f).ChangeStartValue(new Color(0, 0, 0, 0)).SetEase(Ease.Linear))
                .InsertCallback(0.4f, () =>
                {
                    iconAnim.gameObject.SetActive(true);
                    iconAnim.tween.Restart(true);
                })
                .InsertCallback(2.5f, disableItems)
                ;
        }

        private void disableItems()
        {
            iconAnim.gameObject.SetActive(false);
            textImage.gameObject.SetActive(false);
        }

        public void runAnimations()
        {
            textTween.Restart(true);
        }
    }
}
