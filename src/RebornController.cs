/*
 * Shows the number of remaining reborns as text, placed opposite the pause button on the same row.
 */
using System.Globalization;
using UnityEngine;

public class RebornController : MonoBehaviour
{
    public const int DefaultRebornCount = 10;
    private TextMesh _text;
    private int _rebornCount;

    private void Awake()
    {
        _text = GetComponentInChildren<TextMesh>();
        // The setter writes the label, so _text must be found first.
        RebornCount = DefaultRebornCount;
    }

	// Use this for initialization
	private void Start()
	{
        var pauseButton = GameObject.Find("PauseButton");
	    // Negating x mirrors the position across the centre: a pause button at x=4 puts this at
	    // x=-4.
	    transform.position = new Vector3(-pauseButton.transform.position.x, pauseButton.transform.position.y, pauseButton.transform.position.z);
	}

    public int RebornCount
	{
        get { return _rebornCount; }
        // Every assignment rewrites the label text.
        set
        {
            _rebornCount = value;
            _text.text = _rebornCount.ToString(CultureInfo.InvariantCulture);
        }
    }
}
