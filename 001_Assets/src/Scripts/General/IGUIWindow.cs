/// <summary>
/// Declares the single method GUIwindow for types that draw a GUI window.
/// </summary>
public interface IGUIWindow
{
	void GUIwindow();
}
