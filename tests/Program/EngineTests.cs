using Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Program
{
    /// <summary>The Unity behaviour that the scripts rest on, through the scripts: lifecycle order, coroutines, Instantiate.</summary>
    [Collection("Player")]
    public class EngineTests
    {
        public EngineTests() => Scene.Clear();

        [Fact]
        public void LoadingCircleTurnsFromItsFirstFrame()
        {
            // Start finds the RectTransform that Update turns at 150 degrees a second
            var wheel = new GameObject("LoadingWheel", typeof(RectTransform), typeof(LoadingCircle));
            for (int i = 0; i < 10; i++)
            {
                FrameRunner.Step(0.1f);
            }
            // Ten frames of 0.1 seconds turn the wheel -150 degrees, and eulerAngles reports that
            // in 0 to 360 as 210. Missing the first frame would read 225.
            Assert.Equal(210f, wheel.transform.eulerAngles.z, 2f);
        }

        [Fact]
        public void QuantityInputHidesItsErrorAfterTheDelay()
        {
            UIQuantityInput quantity = Quantity();
            quantity.gameObject.SetActive(true);
            quantity.Input.text = "9";
            // Setting the text does not fire onEndEdit, so it is invoked here. A value of 9 is
            // above the maximum and becomes 6.
            quantity.Input.onEndEdit.Invoke("9");
            Assert.Equal("6", quantity.Input.text);
            Assert.True(quantity.ErrorBox.activeSelf);
            FrameRunner.Step(0.2f);
            Assert.True(quantity.ErrorBox.activeSelf);
            // The error is still shown after 0.2 seconds and gone by 0.3, so the delay lies
            // between the two.
            FrameRunner.Step(0.1f);
            Assert.False(quantity.ErrorBox.activeSelf);
        }

        [Fact]
        public void InstantiatedQuantityInputWorksItsOwnChildren()
        {
            UIQuantityInput prefab = Quantity();
            // The copy comes out inactive like the prefab, and the next line activates it.
            UIQuantityInput copy = Object.Instantiate(prefab);
            copy.gameObject.SetActive(true);
            // The copy's fields must point at its own children, not at the prefab's.
            Assert.Same(copy.transform, copy.Increase.transform.parent);
            copy.transform.Find("Increase").GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
            Assert.Equal("4", copy.Input.text);
            // The prefab was never activated, so it keeps its empty text.
            Assert.Equal("", prefab.Input.text);
        }

        /// <summary>A quantity input (1 to 6, starting at 3) whose controls are its children, inactive as a prefab is.</summary>
        static UIQuantityInput Quantity()
        {
            var go = new GameObject("Quantity");
            // The object is made inactive before AddComponent, so Awake waits for activation, as
            // it does on a prefab.
            go.SetActive(false);
            return SceneBuilder.Fill(go.AddComponent<UIQuantityInput>());
        }
    }
}
