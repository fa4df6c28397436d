// Stand-in for Unity's UI (UnityEngine.UI): only the members that the app's scripts call.
namespace UnityEngine.UI {

	public class Text : Component {
		public string text="";
	}

	public class InputField : Component {
		public string text="";
	}

	public class Dropdown : Component {
		/// <summary>
		/// Any int is kept, unlike Unity's Dropdown, which clamps to its options.
		/// </summary>
		public int value;
	}

	public class Button : Component {}

	public class LayoutElement : Component {
		public float preferredHeight,minHeight;
	}
}
