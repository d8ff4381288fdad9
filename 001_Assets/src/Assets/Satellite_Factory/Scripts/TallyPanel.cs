using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A panel that sums up simple statistics from each telemetry part attached to the satellite
/// </summary>
public class TallyPanel : MonoBehaviour
{
    #region Singleton
    private static TallyPanel _instance;
    public static TallyPanel Instance
    {
        get
        {
            return _instance;
        }
    }
    #endregion
    #region Tallies
    float electricityRequired = 0f;
    public Text sign_electricityRequired;
    float electricityAvailable = 0f;
    public Text sign_electricityAvailable;
    public Image batteryImage;
    float weight = 0f;
    public Text sign_weight;
    float price = 0f;
    public Text sign_price;
    public GameObject definer;
    public InputField definer_electricityRequired;
    public InputField definer_electricityAvailable;
    public InputField definer_weight;
    public InputField definer_price;
    public Sprite[] batterySprites;
    #endregion
    private void Awake() {
        //singleton setup
        if (_instance != null && _instance != this){
            Destroy(gameObject);
        }
        else{
            _instance = this;
        }
        Refresh();
    }
    /// <summary>
    /// Resets the definer fields, hides the definer, then refreshes the GUI
    /// </summary>
    public void SaveDefinerValues()
    {
        if (definer.activeSelf)
        {
            // A field that is not a number adds nothing
            float Value(InputField field) => float.TryParse(field.text, out float value) ? value : 0f;
            AddValues(new[] { Value(definer_electricityRequired), Value(definer_electricityAvailable), Value(definer_weight), Value(definer_price) });
            definer_electricityAvailable.text = "0.0";
            definer_electricityRequired.text = "0.0";
            definer_weight.text = "0.0";
            definer_price.text = "0.0";
            definer.SetActive(false);
            Refresh();
        }
    }
    /// <summary>
    /// Adds a set of all stats
    /// </summary>
    /// <param name="values"></param>
    public void AddValues(float[] values){
        electricityRequired += values[0];
        electricityAvailable += values[1];
        weight += values[2];
        price += values[3];
    }
    /// <summary>
    /// Returns all stats compacted into one string.
    /// </summary>
    /// <returns></returns>
    public string GetValues()
    {
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", electricityRequired, electricityAvailable, weight, price);
    }
    /// <summary>
    /// Sets all tallies to zero
    /// </summary>
    public void ClearValues()
    {
        electricityRequired = 0f;
        electricityAvailable = 0f;
        weight = 0f;
        price = 0f;
        sign_electricityRequired.text = electricityRequired.ToString() + " Watts";
        sign_electricityAvailable.text = electricityAvailable.ToString() + " Watts";
        sign_weight.text = weight.ToString() + " kg";
        sign_price.text = price.ToString() + " USD";
        batteryImage.sprite = batterySprites[0];
    }
    /// <summary>
    /// Updates the visual/GUI representation of the stats
    /// </summary>
    public void Refresh()
    {
        sign_electricityRequired.text = electricityRequired.ToString() + " Watts";
        sign_electricityAvailable.text = electricityAvailable.ToString() + " Watts";
        sign_weight.text = weight.ToString() + " kg";
        sign_price.text = price.ToString() + " USD";

        //set the battery image...
        if (electricityAvailable == 0f)
        {
            batteryImage.sprite = batterySprites[0];
        }
        else
        {
            float ratio = electricityAvailable / electricityRequired;
            if (ratio >= 1f)
            {
                batteryImage.sprite = batterySprites[batterySprites.Length-1];
            }
            else
            {
                for (int i = 1; i <= batterySprites.Length - 2; i++)
                {
                    if (ratio < i / (batterySprites.Length - 2f))
                    {
                        batteryImage.sprite = batterySprites[i];
                        break;
                    }
                }
            }
        }
    }
}
