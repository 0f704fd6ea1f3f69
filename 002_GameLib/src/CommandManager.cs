using System.Collections.Generic;

namespace GameLib {
	/// <summary>
	/// Binds commands to triggers; a command can have several triggers.
	/// </summary>
	public class CommandManager {
		Dictionary<ICommand, List<ITrigger>> _bindings = new Dictionary<ICommand, List<ITrigger>>();

		public void Add(ICommand command, ITrigger trigger) {
			List<ITrigger> triggers;
			if (!_bindings.TryGetValue(command, out triggers)) {
				triggers = new List<ITrigger>();
				_bindings[command] = triggers;
			}
			triggers.Add(trigger);
		}

		/// <summary>
		/// True if any trigger bound to the command fires this update.
		/// </summary>
		public bool IsCommandRequested(ICommand command) {
			List<ITrigger> triggers;
			if (!_bindings.TryGetValue(command, out triggers))
				return false;
			foreach (ITrigger trigger in triggers)
				if (trigger.Fired())
					return true;
			return false;
		}
	}
}
