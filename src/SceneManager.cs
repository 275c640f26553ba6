/*
 * Shows queued notifications one at a time and keeps track of a single current popup.
 * ShowNotification creates the notification object on first use and queues (text, duration) pairs.
 * Once the current duration has passed, Update hides the shown item and displays the next. Popups
 * go through InstantiatePopup, which remembers the instance so later calls can find or destroy it
 * by name.
 */
using System.Collections.Generic;
using System.Linq;
using Eppy;
using UnityEngine;

public class SceneManager : MonoBehaviour
{
    public GameObject Notification;

    public GameObject WaitingPopup;

    private GameObject _currentPopup;

    private GameObject _currentNotification;

    /// <summary>
    /// Time.time at which the current notification expires; it starts at 0, so the first queued
    /// item shows on the next frame.
    /// </summary>
    private float _nextTimeCanShowNotifcation;

    private bool _isNotificationRunning;

    private Queue<Tuple<string, float>> _listNotifcation = new Queue<Tuple<string, float>>();

    // Update is called once per frame
    private void Update()
    {
        if (Time.time > _nextTimeCanShowNotifcation)
        {
            // Hiding moves the object back to its spawn point rather than disabling it.
            if (_isNotificationRunning)
                HideNotification();
            if (_listNotifcation.Any())
            {
                var notification = _listNotifcation.Dequeue();
                DisplayNotification(notification.Item1, notification.Item2);
            }
        }
    }

    public void ShowNotification(string content, float duration = 2.0f)
    {
        if (_currentNotification == null)
        {
            // Spawned at (0, 5.5, -6), the same spot HideNotification returns it to.
            _currentNotification = Instantiate(Notification, new Vector3(0, 5.5f, -6), Quaternion.identity);
        }
        _listNotifcation.Enqueue(new Tuple<string, float>(content, duration));
    }

    private void DisplayNotification(string content, float duration)
    {
        // A notification shown at 10 s with duration 2 lets the next one appear after 12 s.
        _nextTimeCanShowNotifcation = Time.time + duration;
        _currentNotification.GetComponent<NotificationController>().SetContent(content);
        _isNotificationRunning = true;
    }

    private void HideNotification()
    {
        _currentNotification.transform.position = new Vector3(0, 5.5f, -6);
        _isNotificationRunning = false;
    }

    public void ShowWaitingPopup(string message, bool showInHost)
    {
        var waitingPopup = InstantiatePopup(WaitingPopup);
        waitingPopup.GetComponent<WaitingPopupController>().SetContent(message);
        waitingPopup.GetComponentInChildren<QuitMultiplayerModeButtonController>().IsHost = showInHost;
    }

    public void DestroyCurrentPopup()
    {
        Destroy(_currentPopup);
        _currentPopup = null;
    }

    public void DestroyPopupWithName(string popupName)
    {
        if (ExistPopup(popupName))
        {
            DestroyCurrentPopup();
        }
    }

    public bool ExistPopup(string popupName)
    {
        // Instance names carry Unity's "(Clone)" suffix, so callers must pass the suffixed name.
        return _currentPopup != null && _currentPopup.name == popupName;
    }

    public GameObject InstantiatePopup(GameObject popup, float depth = -5f)
    {
        // An open instance of the same prefab returns null and no duplicate is made. A different
        // prefab overwrites _currentPopup, and the earlier popup is no longer tracked.
        if (ExistPopup(popup.name + "(Clone)"))
        {
            return null;
        }
        _currentPopup = Instantiate(popup, new Vector3(0, 0, depth), Quaternion.identity);
        return _currentPopup;
    }
}
