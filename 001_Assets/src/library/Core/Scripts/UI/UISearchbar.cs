using UnityEngine;
using UnityEngine.Events;
using TMPro;


/// <summary>
/// This extends TMP_Inputfield to allow finer tuning of what should happen in response to queries,
/// as well as readjusted event invocations. Furthermore also allows placeholder text adjustment.
/// </summary>
public class UISearchbar : TMP_InputField
{
    public class ValueChangedEvent : UnityEvent<string, bool> { }

    private TextMeshProUGUI Placeholder;
    public string PlaceholderText
    {
        get
        {
            return Placeholder.text;
        }
        set
        {
            Placeholder.text = value;
        }
    }

    private string PrevSearchQuery = "";
    public new ValueChangedEvent onValueChanged = new ValueChangedEvent();

    protected override void Awake()
    {
        base.Awake();

        Placeholder = placeholder.GetComponent<TextMeshProUGUI>();
        base.onValueChanged.AddListener(Search);
    }

    /// <summary>
    /// Invokes custom listeners of the search query.
    /// </summary>
    private void Search(string query)
    {
        bool isQueryCumulative = IsQueryCumulative(query);
        PrevSearchQuery = query;

        onValueChanged.Invoke(query, isQueryCumulative);
    }

    /// <summary>
    /// A query is cumulative, if it is a non-empty extension of the previous query by one character.
    /// </summary>
    private bool IsQueryCumulative(string query)
    {
        return !(query == "" || query == PrevSearchQuery || query.Remove(query.Length - 1) != PrevSearchQuery);
    }

    public void Clear()
    {
        text = "";
    }
}
