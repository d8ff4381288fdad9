/*
 * Fades the alpha of this object's Image from startAlpha to endAlpha using the sibling
 * SimpleTween, keeping the RGB channels. Awake configures the tween and subscribes
 * HighlightEffect, so StartTween only works after Awake has run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EVRAFEN.Tweening
{
    /// <summary>
    /// RequireComponent guarantees that both GetComponent calls in Awake find a component.
    /// </summary>
    [RequireComponent(typeof(Image), typeof(SimpleTween))]
    public class HighlightBackground : MonoBehaviour
    {
        Image highlight;
        SimpleTween tweener;

        [SerializeField] float startAlpha = 0.3f;
        [SerializeField] float endAlpha;
        [SerializeField] float duration = 1f;

        void Awake()
        {
            highlight = GetComponent<Image>();
            tweener = GetComponent<SimpleTween>();
            // The field values are read once here, so editing them after Awake has no effect.
            tweener.SetupTween(SimpleTween.ValueType.Float, SimpleTween.TweenEasing.Smooth, duration, startAlpha, endAlpha);
            tweener.onFloatValueChanged.AddListener(HighlightEffect);
        }

        public void StartTween()
        {
            // Rewinding first makes a repeated call replay the fade from startAlpha.
            tweener.SetToStart();
            tweener.StartTween(true);
        }

        private void HighlightEffect(float alpha)
        {
            Color c = highlight.color;
            highlight.color = new Color(c.r, c.g, c.b, alpha);
        }
    }
}
