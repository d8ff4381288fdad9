/*
 * Animates one float, Vector3 or Quaternion between two stored endpoints over a set duration and
 * reports each intermediate value through the matching UnityEvent. A SetupTween overload stores
 * the endpoints, easing and duration, and StartTween then runs a coroutine that interpolates once
 * per frame. When the tween ends, the coroutine fires a forward or backward finished event.
 * SetToStart and SetToEnd jump straight to an endpoint. Type decides which stored endpoint pair is
 * read, so it has to match the overload that was used.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class SimpleTween : MonoBehaviour
{
    public enum ValueType
    {
        Float,
        Vector3,
        Quaternion,
    }

    public enum TweenEasing
    {
        Linear,
        Smooth,
    }

    [System.Serializable]
    public class FloatValueChanged : UnityEvent<float>
    {
    }
    
    public FloatValueChanged onFloatValueChanged = new FloatValueChanged();
    
    [System.Serializable]
    public class Vector3ValueChanged : UnityEvent<Vector3>
    {
    }
    
    public Vector3ValueChanged onVector3ValueChanged = new Vector3ValueChanged();
    
    [System.Serializable]
    public class QuaternionValueChanged : UnityEvent<Quaternion>
    {
    }
    
    public QuaternionValueChanged onQuaternionValueChanged = new QuaternionValueChanged();
    
    public UnityEvent onTweenForwardFinished;
    public UnityEvent onTweenBackwardFinished;
    
    /// <summary>
    /// Selects which endpoint pair and which change event every method uses; the other two pairs
    /// are ignored.
    /// </summary>
    public ValueType Type;
    public TweenEasing Easing;
    
    private float currentValueFloat;
    private Vector3 currentValueVector3;
    private Quaternion currentValueQuat;

    /// <summary>
    /// Index 0 holds the start value and index 1 the end value; the Vector3 and Quaternion arrays
    /// use the same layout.
    /// </summary>
    private float[] minMaxValueFloat = new float[2];
    private Vector3[] minMaxValueVector3 = new Vector3[2];
    private Quaternion[] minMaxValueQuat = new Quaternion[2];

    public float duration = 0f;
    /// <summary>
    /// Fraction of the way from the start value toward the end value, from 0 to 1, whatever the
    /// play direction; a backward tween counts down from 1 to 0.
    /// </summary>
    public float percentAnimated { get; private set; }

    /// <summary>
    /// Only stores the values; nothing is emitted until StartTween, SetToStart or SetToEnd is
    /// called.
    /// </summary>
    public void SetupTween(ValueType type, TweenEasing easing, float duration, float startValue, float endValue)
    {
        Type = type;
        currentValueFloat = startValue;
        minMaxValueFloat[0] = startValue;
        minMaxValueFloat[1] = endValue;
        Easing = easing;
        this.duration = duration;
    }
    
    public void SetupTween(ValueType type, TweenEasing easing, float duration, Vector3 startValue, Vector3 endValue)
    {
        Type = type;
        currentValueVector3 = startValue;
        minMaxValueVector3[0] = startValue;
        minMaxValueVector3[1] = endValue;
        Easing = easing;
        this.duration = duration;
    }
    
    public void SetupTween(ValueType type, TweenEasing easing, float duration, Quaternion startValue, Quaternion endValue)
    {
        Type = type;
        currentValueQuat = startValue;
        minMaxValueQuat[0] = startValue;
        minMaxValueQuat[1] = endValue;
        Easing = easing;
        this.duration = duration;
    }

    public void StartTween(bool isPlayingForward = true)
    {
        // Stops every coroutine on this component, so a tween that is already running cannot keep
        // emitting values against the new one.
        StopAllCoroutines();
        StartCoroutine(AnimateTween(isPlayingForward));
    }

    public void SetToStart()
    {
        // Jumps without animating: it emits the start value once and fires neither finished event.
        percentAnimated = 0f;

        switch (Type)
        {
            case ValueType.Float:
                currentValueFloat = minMaxValueFloat[0];
                onFloatValueChanged.Invoke(currentValueFloat);
                break;
            case ValueType.Vector3:
                currentValueVector3 = minMaxValueVector3[0];
                onVector3ValueChanged.Invoke(currentValueVector3);
                break;
            case ValueType.Quaternion:
                currentValueQuat = minMaxValueQuat[0];
                onQuaternionValueChanged.Invoke(currentValueQuat);
                break;
        }
    }
    
    public void SetToEnd()
    {
        percentAnimated = 1f;

        switch (Type)
        {
            case ValueType.Float:
                currentValueFloat = minMaxValueFloat[1];
                onFloatValueChanged.Invoke(currentValueFloat);
                break;
            case ValueType.Vector3:
                currentValueVector3 = minMaxValueVector3[1];
                onVector3ValueChanged.Invoke(currentValueVector3);
                break;
            case ValueType.Quaternion:
                currentValueQuat = minMaxValueQuat[1];
                onQuaternionValueChanged.Invoke(currentValueQuat);
                break;
        }
    }
    
    private IEnumerator AnimateTween(bool isPlayingForward)
    {
        float t = 0; 
        float percent = 0f;
        float percentToAnimateFor = 0f;

        while (percent < 1f)
        {
            // Progress comes from the time elapsed before this frame, so the first pass emits
            // exactly the start value, and a duration of zero or less jumps to 1 at once. Example:
            // duration 0.5 with 0.2 s frames gives t of 0, 0.2, 0.4 and 0.6, so percent is 0, 0.4,
            // 0.8 and 1.2, which the clamp turns into 1.
            percent = duration > 0f ? t / duration : 1f;
            
            if (Easing == TweenEasing.Smooth)
            {
                // SmoothStep eases in and out while keeping 0 and 1 fixed.
                percent = Mathf.SmoothStep(0f, 1f, percent);
            }

            percent = Mathf.Clamp(percent, 0f, 1f);
            
            // Playing backward maps the same progress onto 1 minus it, so values run from the end
            // toward the start.
            percentToAnimateFor = isPlayingForward ? percent : 1f - percent;
            percentAnimated = percentToAnimateFor;
            
            switch (Type)
            {
                case ValueType.Float:
                    currentValueFloat = Mathf.Lerp(minMaxValueFloat[0], minMaxValueFloat[1], percentToAnimateFor);
                    onFloatValueChanged.Invoke(currentValueFloat);
                    break;
                case ValueType.Vector3:
                    currentValueVector3 = Vector3.Lerp(minMaxValueVector3[0], minMaxValueVector3[1], percentToAnimateFor);
                    onVector3ValueChanged.Invoke(currentValueVector3);
                    break;
                case ValueType.Quaternion:
                    currentValueQuat = Quaternion.Slerp(minMaxValueQuat[0], minMaxValueQuat[1], percentToAnimateFor);
                    onQuaternionValueChanged.Invoke(currentValueQuat);
                    break;
            }

            t += Time.deltaTime;

            // Once the final value has been emitted, the finished event fires after this
            // end-of-frame wait, and the loop then exits because percent has reached 1.
            yield return new WaitForEndOfFrame();

            if (percent >= 1f)
            {
                if (isPlayingForward)
                {
                    onTweenForwardFinished.Invoke();
                }
                else
                {
                    onTweenBackwardFinished.Invoke();
                }
            }
        }
    }
}
