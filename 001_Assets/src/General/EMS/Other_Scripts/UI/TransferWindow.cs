/*
 * Holds references to a transfer window's buttons, table content parent and heading text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransferWindow : MonoBehaviour
{
    public Button ExecuteBtn;
    public Button SwapOptimizeBtn;
    public Button SelectTargetBtn;

    public Transform TransferTableContent;

    public Text Heading;
}
