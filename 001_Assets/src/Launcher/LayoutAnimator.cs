using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class containing parameters for animating specified objects to a given width or height for UI elements
/// </summary>
public class LayoutAnimator : MonoBehaviour
{
    [SerializeField]
    private float StartPosition = 85;

    [SerializeField]
    private float EndPosition = 375;

    [SerializeField]
    private float Duration = 1f;

    [SerializeField]
    private Type DirectionType;

    private SimpleTween tween;
    private LayoutElement layout;

    private float currentValue;
    private AnimationState state;

    /// <summary>
    /// Animation State, either at the beginning, middle, or ending of an animation
    /// </summary>
    private enum AnimationState
    {
        Start, Mid, End
    }

    public enum Type
    {
        Width, Height
    }

    void Awake()
    {
        tween = GetComponent<SimpleTween>();
        layout = GetComponent<LayoutElement>();

        tween.SetupTween(SimpleTween.ValueType.Float, SimpleTween.TweenEasing.Smooth, Duration, StartPosition, EndPosition);
        tween.onFloatValueChanged.AddListener(UpdateLayoutValue);
        
        tween.onTweenForwardFinished.AddListener(() =>
        {
            state = AnimationState.End;
        });

        tween.onTweenBackwardFinished.AddListener(() =>
        {
            state = AnimationState.Start;
        });
    }

    private void SetToStart()
    {
        tween.SetToStart();
    }

    private void SetToEnd()
    {
        tween.SetToEnd();
    }

    /// <summary>
    /// Move height forward or backwards based on the given bool argument
    /// </summary>
    /// <param name="shouldMoveForward">Toggle for animating to the end value or back to start value</param>
    /// <param name="shouldDoInstantly">Toggle to skip animation, and instantly set width</param>
    public void Move(bool shouldMoveForward, bool shouldDoInstantly)
    {
        if (shouldDoInstantly)
        {
            if (shouldMoveForward)
            {
                SetToEnd();
                state = AnimationState.End;
            }
            else
            {
                SetToStart();
                state = AnimationState.Start;
            }
        }
        else if ((shouldMoveForward && state != AnimationState.End) || (!shouldMoveForward && state != AnimationState.Start))
        {
            state = AnimationState.Mid;
            tween.StartTween(shouldMoveForward);
        }
    }

    public void Move(bool shouldMoveForward)
    {
        Move(shouldMoveForward, false);
    }

    /// <summary>
    /// Force-move to "End Size"
    /// </summary>
    public void MoveDown()
    {
        tween.StartTween(true);
    }

    /// <summary>
    /// Force-move to "Start Size"
    /// </summary>
    public void MoveUp()
    {
        tween.StartTween(false);
    }

    private void UpdateLayoutValue(float value)
    {
        if (DirectionType == Type.Width)
        {
            layout.preferredWidth = value;
        }
        else if (DirectionType == Type.Height)
        {
            layout.preferredHeight = value;
        }
    }
}
