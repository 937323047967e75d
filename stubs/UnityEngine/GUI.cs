// Stand-in for Unity's immediate-mode GUI and Gizmos (Unity cannot run here): GUI, GUIStyle,
// GUIContent and Gizmos keep what the code sets and draw nothing.
// Only the members the game's code calls.
namespace UnityEngine
{
	public enum ScaleMode
	{
		StretchToFill,
	}

	public class GUIContent
	{
		public string text { get; set; } = string.Empty;
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }

		// No glyphs to measure here: each character is taken as half the font size wide and each line as
		// one font size tall (font size 0 is the default size, 13, as in Unity).
		public Vector2 CalcSize(GUIContent content)
		{
			float size = 0 < fontSize ? fontSize : 13;
			string[] lines = (null != content && null != content.text ? content.text : string.Empty).Split('\n');
			int chars = 0;
			for (int i = 0; i < lines.Length; ++i) {
				chars = Mathf.Max(chars, lines[i].Length);
			}
			return new Vector2(chars * size * 0.5f, lines.Length * size);
		}
	}

	public class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static void Label(Rect position, string text, GUIStyle style) { }

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
	}

	public class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }

		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
