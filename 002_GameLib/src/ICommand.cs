namespace GameLib {
	/// <summary>
	/// An input command such as fire; only its identity matters. Bind triggers to it in a
	/// CommandManager.
	/// </summary>
	public class ICommand {
	}
}
