/*
 * Shows two scrollable message lists in the bottom-left corner: ordinary text lines that fade out
 * and may link to an object, and yellow urgent lines that stay until clicked. Update lowers each
 * fade value every frame, and OnGUI draws the text lines first and then the urgent ones, at full
 * opacity while the mouse is over the window. Clicking a linked line in game moves the player to
 * its object and selects it, and clicking an urgent line also removes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class NotificationWindow : MonoBehaviour {
	/// <summary>
	/// textAlpha and textLinkObjects are indexed by textLines' positions, so entries at the same
	/// index belong to one line; notificationLines and notificationObjects pair the same way.
	/// </summary>
	public List<string> textLines = new List<string>();
	public List<float> textAlpha = new List<float>();
	public List<Transform> textLinkObjects = new List<Transform>();
	public List<string> notificationLines = new List<string>();
	public List<Transform> notificationObjects = new List<Transform>();
	public Vector2 chatScrollPosition;
	public Vector2 windowSize = new Vector2(480, 240);
	public float lineHeight = 22;
	public float fadeTime = 20;

	void Update() {
		for (int i = 0; i < textAlpha.Count; i++) {
			// Each frame takes deltaTime / fadeTime off, so with fadeTime 20 a line goes from 1 to
			// 0 in 20 seconds and then stays at 0.
			textAlpha[i] = Mathf.Max(0, textAlpha[i] - Time.deltaTime / fadeTime);
		}
	}

	void OnGUI() {
		GUIManager guiMgr = AManager<GUIManager>.getInstance();
		Rect window = new Rect(8, Screen.height - windowSize.y - 8, windowSize.x, windowSize.y);
		bool hover = window.Contains(Event.current.mousePosition);
		Rect view = new Rect(0, 0, windowSize.x - 24, (textLines.Count + notificationLines.Count) * lineHeight);
		chatScrollPosition = GUI.BeginScrollView(window, chatScrollPosition, view);
		int y = 0;
		for (int i = 0; i < textLines.Count; i++, y++) {
			Rect line = new Rect(4, y * lineHeight, view.width, lineHeight);
			guiMgr.DrawNotification(line, textLines[i], hover ? 1f : textAlpha[i]);
			// The invisible button is only created for in-game lines that have a link, so other
			// text lines take no clicks.
			if (guiMgr.inGame && textLinkObjects[i] != null && GUI.Button(line, string.Empty, guiMgr.hiddenButtonStyle)) {
				Select(textLinkObjects[i]);
			}
		}
		for (int i = 0; i < notificationLines.Count; i++, y++) {
			Rect line = new Rect(4, y * lineHeight, view.width, lineHeight);
			guiMgr.DrawUrgentNotification(line, notificationLines[i], Color.yellow);
			if (GUI.Button(line, string.Empty, guiMgr.hiddenButtonStyle)) {
				if (notificationObjects[i] != null) {
					Select(notificationObjects[i]);
				}
				notificationLines.RemoveAt(i);
				notificationObjects.RemoveAt(i);
				// The lists just shrank, so the loop stops here; the remaining urgent lines are
				// drawn again on the next GUI pass.
				break;
			}
		}
		GUI.EndScrollView();
	}

	private void Select(Transform target) {
		ControlPlayer player = AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>();
		player.MoveToPosition(target.position);
		player.SelectObject(target, false);
	}
}
