/*
 * Base class for the panels drawn by a DebugGUI owner, built on Unity's immediate-mode GUILayout.
 * The owner calls Draw with its current state, and subclasses build their rows from the helpers
 * here. BeginRow, EndRow and the column helpers use the serialized alignment to push content
 * toward one edge. The control helpers report mouse-over back to the Owner, and OnEnable and
 * OnDisable manage a sceneLoaded subscription that ends in OnSceneLoaded.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DebugGUI
{
	public abstract class BaseMonitor : MonoBehaviour
	{
		public abstract string Title { get; }
		public DebugGUI Owner { get; set; }

        #region Add to DebugGUI

		public abstract void Draw(DebugGUI.States guiState);
		/// <summary>
		/// Subclasses that override this or OnDisable must call the base method, or the sceneLoaded
		/// subscription will be missed or left behind.
		/// </summary>
		protected virtual void OnEnable() {
			SceneManager.sceneLoaded += SceneManager_SceneLoaded;
		}
		protected virtual void OnDisable() {
			SceneManager.sceneLoaded -= SceneManager_SceneLoaded;
		}

		/// <summary>
		/// The default shows the monitor in any state except Off; subclasses can narrow this.
		/// </summary>
		public virtual bool GetIsVisible(DebugGUI.States guiState) {
			return guiState != DebugGUI.States.Off;
		}

		public virtual bool IsExclusive {
			get { return false; }
		}

        #endregion // Add to DebugGUI

        #region Alignment

		/// <summary>
		/// Decides which side FlexibleSpace pushes rows and columns toward.
		/// </summary>
		[SerializeField]
		private Alignments m_Alignment = Alignments.BottomRight;

		public Alignments Alignment { get { return m_Alignment; } }

		public bool IsLeftAligned { get { return m_Alignment == Alignments.TopLeft || m_Alignment == Alignments.BottomLeft; } }
		public bool IsRightAligned { get { return m_Alignment == Alignments.TopRight || m_Alignment == Alignments.BottomRight; } }
		public bool IsTopAligned { get { return m_Alignment == Alignments.TopLeft || m_Alignment == Alignments.TopRight; } }
		public bool IsBottomAligned { get { return m_Alignment == Alignments.BottomLeft || m_Alignment == Alignments.BottomRight; } }
        #endregion // Alignment

		public virtual void Sync(DebugGUI.States guiState) {

		}

		public virtual void OnSceneLoaded(Scene scene, LoadSceneMode mode) {

		}

		/// <summary>
		/// Builds a rich-text colour tag in #RRGGBBAA hex; for example Color32(255, 0, 0, 255)
		/// gives "&lt;color=#FF0000FF&gt;".
		/// </summary>
		protected static string Colour(string text, Color32 colour) {
			string rgb = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", colour.r, colour.g, colour.b, colour.a);
			return "<color=" + rgb + ">" + text + "</color>";
		}

		protected static string Bold(string text) {
			return "<b>" + text + "</b>";
		}

		protected static string Highlight(string text) {
			return "<color=white><b>" + text + "</b></color>";
		}

		protected static string Warning(string text) {
			return "<color=yellow><b>" + text + "</b></color>";
		}

		protected static string Error(string text) {
			return "<color=#E00000><b>" + text + "</b></color>";
		}

		protected static string Success(string text) {
			return "<color=#00E000><b>" + text + "</b></color>";
		}

		/// <summary>
		/// Keeps only the text before the first newline, so a multi-line message takes one row. The
		/// highlighted time stamp goes after the message when right-aligned and before it
		/// otherwise, so it sits on the outer edge.
		/// </summary>
		protected string FormatLog(DateTime timeStamp, string message) {
			int idx = message.IndexOf('\n');
			if (idx >= 0)
				message = message.Substring(0, idx);
			if (IsRightAligned) {
				message += Highlight("  [" + timeStamp.ToLongTimeString() + "]");
			} else {
				message = Highlight("[" + timeStamp.ToLongTimeString() + "]  ") + message;
			}
			return message;
		}

        #region GUI Layout Functions

		/// <summary>
		/// Must be paired with EndRow in the same GUI pass, because both the GUILayout horizontal
		/// group and the Owner's row bookkeeping have to balance. For right alignment, space before
		/// the content pushes it to the right edge.
		/// </summary>
		protected void BeginRow() {
			Owner.BeginRow();
			GUILayout.BeginHorizontal();
			if (IsRightAligned)
				GUILayout.FlexibleSpace();
		}
		/// <summary>
		/// For left alignment, space after the content pushes it to the left edge.
		/// </summary>
		protected void EndRow() {
			if (IsLeftAligned)
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			Owner.EndRow();
		}

		/// <summary>
		/// Bottom alignment puts the space first, so rows settle at the bottom; EndColumn adds it
		/// last for top alignment.
		/// </summary>
		protected void BeginColumn() {
			GUILayout.BeginVertical();
			if (IsBottomAligned)
				GUILayout.FlexibleSpace();
		}
		protected void EndColumn() {
			if (IsTopAligned)
				GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
		}

		protected void TitleRow(string text) {
			BeginRow();
				TitleText(text);
			EndRow();
		}

		/// <summary>
		/// Null or whitespace text draws no row at all. Otherwise the text is padded with a space
		/// on each side to keep its outline off the row edges.
		/// </summary>
		protected void LabelRow(string text) {
			if (string.IsNullOrWhiteSpace(text))
				return;
			BeginRow();
				OutlinedText(' ' + text + ' ');
			EndRow();
		}

		protected void EmptyRow() {
			BeginRow();
				Text(string.Empty);
			EndRow();
		}

		/// <summary>
		/// The button goes on the side the monitor is aligned to, before the text when left-aligned
		/// and after it when right-aligned.
		/// </summary>
		protected bool ButtonRow(string text, string buttonText, Color? colour = default(Color?)) {
			bool clicked = false;
			BeginRow();
			if (IsLeftAligned)
				clicked = Button(buttonText, null, colour);
			OutlinedText(text);
			if (IsRightAligned)
				clicked = Button(buttonText, null, colour);
			EndRow();
			return clicked;
		}
        #endregion // GUI Layout Functions

        #region GUI Functions

		protected void Text(string text) {
			GUILayout.Label(text, GUI.skin.label);
		}

		protected void TitleText(string text) {
			GUILayout.Label(text, GUI.skin.box);
		}

		protected void LabelText(string text, int? width = null) {
			OutlinedText(text, 2, width);
		}

		protected void OutlinedText(string text, int thickness = 2, int? width = null) {
			DrawOutlinedText(text, GUI.skin.label, thickness, width);
		}

		/// <summary>
		/// The click result starts from Owner.AddControl(), so a true from the Owner counts as a
		/// click even if the button was not pressed. The background colour defaults to green and is
		/// restored afterward, so later controls are not tinted.
		/// </summary>
		protected bool Button(string text, int? width = null, Color? colour = null, Action onPress = null) {
			Color bak = GUI.backgroundColor;
			GUI.backgroundColor = colour ?? Color.green;
			bool clicked = Owner.AddControl();
			if (width != null ? GUILayout.Button(text, GUILayout.Width(width.Value)) : GUILayout.Button(text)) {
				clicked = true;
			}
			SyncWantsInput();
			GUI.backgroundColor = bak;
			if (clicked && onPress != null) {
				onPress();
			}
			return clicked;
		}

		/// <summary>
		/// Draws a green button when on and red when off, and returns the flipped state when
		/// clicked. It stores nothing itself, so the caller must keep the returned value or flip
		/// its own state in onPress.
		/// </summary>
		protected bool ToggleButton(string text, bool isOn, int? width = null, Action onPress = null) {
			Color bak = GUI.backgroundColor;
			bool clicked = Button(text, width, isOn ? Color.green : Color.red);
			GUI.backgroundColor = bak;
			if (clicked) {
				isOn = !isOn;
				if (onPress != null) {
					onPress();
				}
			}
			return isOn;
		}

		protected bool RepeatButton(string text, int? width = null, Action onPress = null) {
			bool clicked = width != null ? GUILayout.RepeatButton(text, GUILayout.Width(width.Value)) : GUILayout.RepeatButton(text);
			SyncWantsInput();
			if (clicked && onPress != null) {
				onPress();
			}
			return clicked;
		}

		/// <summary>
		/// The handler runs only when the slider moved by more than Mathf.Approximately allows, so
		/// it does not fire on every frame.
		/// </summary>
		protected float Slider(float value, float min, float max, Action<float> handler = null) {
			float slider = GUILayout.HorizontalSlider(value, min, max, GUILayout.Width(200f));
			SyncWantsInput();
			if (!Mathf.Approximately(value, slider) && handler != null) {
				handler(slider);
			}
			return slider;
		}

		protected int IntSlider(int value, int min, int max, Action<int> handler = null) {
			// The float slider result is rounded and then clamped, so a drag to 3.6 in a 0..5
			// range yields 4.
			int slider = Mathf.Clamp(Mathf.RoundToInt(GUILayout.HorizontalSlider(value, min, max, GUILayout.Width(200f))), min, max);
			SyncWantsInput();
			if (value != slider && handler != null) {
				handler(slider);
			}
			return slider;
		}

		/// <summary>
		/// GetLastRect only gives the true layout rect during Repaint, so the check is limited to
		/// that event. If the mouse is over the last control, the Owner is told that the GUI wants
		/// input.
		/// </summary>
		private void SyncWantsInput() {
			if (Owner != null && Event.current.type == EventType.Repaint) {
				if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition)) {
					Owner.SetWantsInput();
				}
			}
		}

		/// <summary>
		/// The colour tags are stripped for the four black outline copies, so rich-text colours
		/// cannot tint them. The copies are offset left, right, up and down by the thickness, and
		/// the original coloured text is drawn on top in the reserved rect.
		/// </summary>
		private void DrawOutlinedText(string text, GUIStyle style, int thickness, int? width = null) {
			if (!string.IsNullOrEmpty(text)) {
				var content = new GUIContent(System.Text.RegularExpressions.Regex.Replace(text, "<(/?)color(.*?)>", string.Empty));
				var rect = width != null ? GUILayoutUtility.GetRect(content, style, GUILayout.Width(width.Value)) : GUILayoutUtility.GetRect(content, style);
				var col = GUI.color;
				GUI.color = Color.black;
				GUI.Label(new Rect(rect.x-thickness, rect.y, rect.width, rect.height), content, style);
				GUI.Label(new Rect(rect.x+thickness, rect.y, rect.width, rect.height), content, style);
				GUI.Label(new Rect(rect.x, rect.y-thickness, rect.width, rect.height), content, style);
				GUI.Label(new Rect(rect.x, rect.y+thickness, rect.width, rect.height), content, style);
				GUI.color = col;
				GUI.Label(rect, text, style);
			}
		}
        #endregion
        private void SceneManager_SceneLoaded(Scene scene, LoadSceneMode mode) {
			OnSceneLoaded(scene, mode);
		}
	}
}
