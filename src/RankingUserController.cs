/*
 * Fills one leaderboard row with a rank, a name, a score and a profile picture fetched from the
 * Facebook Graph API. Awake binds children by index: 0 is the rank, 1/0 the avatar, 2 the name and
 * 3 the score, so the prefab's child order must match. SetInfo colours the text, writes the values
 * and activates the row. It then starts a coroutine that downloads the avatar and swaps it in only
 * on success.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;

public class RankingUserController : MonoBehaviour
{
    private TextMesh _rankingTextMesh;
    private TextMesh _userameTextMesh;
    private TextMesh _scoreTextMesh;
    private SpriteRenderer _avatarSpriteRenderer;

    private void Awake()
    {
        _rankingTextMesh = transform.GetChild(0).GetComponent<TextMesh>();
        _userameTextMesh = transform.GetChild(2).GetComponent<TextMesh>();
        _scoreTextMesh = transform.GetChild(3).GetComponent<TextMesh>();
        _avatarSpriteRenderer = transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
    }

    public void SetInfo(int rank, string facebookID, string username, int score, bool isUser = false)
    {
        SetColorTextMesh(isUser);

        // A row may lack a rank TextMesh. The rank is zero-based, so 0 shows as "1".
        if (_rankingTextMesh != null)
            _rankingTextMesh.text = (rank + 1).ToString(CultureInfo.InvariantCulture);

        // Names are cut by Utility.TrimText to a limit of 20.
        _userameTextMesh.text = Utility.TrimText(username, 20);
        _scoreTextMesh.text = score.ToString(CultureInfo.InvariantCulture);
        // The row is activated before StartCoroutine, because a coroutine cannot start on an
        // inactive object.
        gameObject.SetActive(true);
        var url = string.Format("https://graph.facebook.com/{0}/picture?heigth=98&width=98", facebookID);
        StartCoroutine(DownloadImage(url));
    }

    /// <summary>
    /// The current user is drawn in white and other rows in yellow (244, 232, 0).
    /// </summary>
    private void SetColorTextMesh(bool isUser)
    {
        if (isUser)
        {
            if (_rankingTextMesh != null)
                _rankingTextMesh.color = Color.white;
            _userameTextMesh.color = Color.white;
            _scoreTextMesh.color = Color.white;
        }
        else
        {
            var color = new Color(244 / 255f, 232 / 255f, 0, 1);
            if (_rankingTextMesh != null)
                _rankingTextMesh.color = color;
            _userameTextMesh.color = color;
            _scoreTextMesh.color = color;
        }
    }

    private IEnumerator DownloadImage(string url)
    {
        var request = new WWW(url);
        yield return request;

        if (request.error == null)
        {
            // Takes at most a 98×98 rect from the bottom-left corner: a 200×150 image gives 98×98,
            // and a 50×50 image stays 50×50.
            var desiredWidth = Mathf.Min(98, request.texture.width);
            var desiredHeight = Mathf.Min(98, request.texture.height);
            var sp = Sprite.Create(request.texture, new Rect(0, 0, desiredWidth, desiredHeight), new Vector2(0.5f, 0.5f));
            _avatarSpriteRenderer.sprite = sp;
        }
        else
        {
            print("Download facebook image fail with url: " + url);
        }

        // Disposed on both the success and the failure path.
        request.Dispose();
    }
}
