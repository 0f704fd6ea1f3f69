using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace GameLib {
	// host for multiple emitters


	// if you want to make a fancy ParticleController that draws to rendertargets and uses GScreen.SetRenderTarget,
	// you better push and pop the rendertarget to override removed bits! that means particles all over the place
	// when you're rendering nice!
	public class ParticleSystem {
		/// <summary>
		/// One generator shared by every system.
		/// </summary>
		internal static Random			Rand = new Random();
		private List<ParticleController> _controllers = new List<ParticleController>();

		public void Initialize() {
			foreach (var c in _controllers) {
				c.Initialize();
			}
		}

		public void Update() {
			// Controllers run in the order they were added.
			foreach (var c in _controllers) {
				c.Update();
			}
		}

		public void Render() {
			foreach (var c in _controllers) {
				c.Render();
			}
		}

		/// <summary>
		/// skip reaches every controller unchanged.
		/// </summary>
		public void Draw(int skip = 0) {
			foreach (var c in _controllers) {
				c.Draw(skip);
			}
		}

		public void AddController(ParticleController controller) {
			_controllers.Add(controller);
		}

		/// <summary>
		/// Each controller cleans up before removal; the system can be refilled afterwards.
		/// </summary>
		public void CleanAll() {
			_controllers.ForEach(c => c.CleanAll());
			_controllers.Clear();
		}
	}
}
