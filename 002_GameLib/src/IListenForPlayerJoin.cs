/*
 * Declares a listener that is handed the gamepad when a new player joins.
 */
namespace GameLib {
	public interface IListenForPlayerJoin {
		void GGamepad_NewPlayerJoined(OGamePad pad);
	}
}
