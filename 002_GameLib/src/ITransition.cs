/*
 * Base for transition scenes between an outgoing and an incoming list of scenes, plus scenes kept
 * rendering behind them. Its static helpers run every scene's Render, then PreDraw, then
 * Draw(false), either into a render target or straight to the screen. SetStates must run before
 * the Render, PreDraw and Draw overrides, which iterate _alwaysBehind.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace GameLib
{
	public class ITransition : IScene
	{
		protected List<IScene> _fromState;
		protected List<IScene> _toState;

		SShieldOfJustice _shield;
		protected List<IScene> _alwaysBehind;

		public ITransition() {
		}

		/// <summary>
		/// A shield scene is taken out of the to-list first, or else out of the always-behind list,
		/// so it is not drawn with them and only DrawShieldIfPresent draws it. Only the first one
		/// found is removed.
		/// </summary>
		internal void SetStates(List<IScene> from, List<IScene> to, List<IScene> alwaysBeind) {
			_fromState = from;
			_toState = to;
			_alwaysBehind = alwaysBeind;
			
			var shield = _toState.FirstOrDefault(s => s is SShieldOfJustice);
			if (shield != null)
				_toState.Remove(shield);

			if (shield == null) {
				shield = _alwaysBehind.FirstOrDefault(s => s is SShieldOfJustice);
				if (shield != null)
					_alwaysBehind.Remove(shield);
			}
		


			_shield = shield as SShieldOfJustice;
		}

		public static bool IsCurrentlyRenderingToTarget = false;

		public static void RenderScenesToTarget(ref RenderTarget2D target, List<IScene> states) {
			GScreen.MakeRenderTargetIfNeeded(ref target, GScreen.width, GScreen.height);
			_RenderScenesToTargetHelper(target, states);
		}

		public static void RenderScenesToTarget(ORenderTarget target, List<IScene> states) {
			target.AssertSize(GScreen.width, GScreen.height);
			_RenderScenesToTargetHelper(target, states);
		}

		private static void _RenderScenesToTargetHelper(RenderTarget2D target, List<IScene> states) {
			SPerformance.BeginBlock("RenderScenesToTarget");

			// The flag is saved and restored so a nested call keeps the outer value; it is
			// restored inside the draw block, before the target block ends.
			var rend0 = IsCurrentlyRenderingToTarget;
			IsCurrentlyRenderingToTarget = true;

			foreach (var s in states) {
				s.Render();
			}

			using (GScreen.RenderTargetBlock(target)) {
				GScreen.Clear(Color.Transparent);

				foreach (var s in states) {
					s.PreDraw();
				}

				using (GScreen.DrawBlock()) {
					foreach (var s in states) {
						s.Draw(false);
					}
					IsCurrentlyRenderingToTarget = rend0;
				}
			}
			SPerformance.EndBlock();
		}

		public static void RenderScenesOut(List<IScene> states) {
			SPerformance.BeginBlock("RenderScenesOut");

			foreach (var s in states) {
				s.Render();
			}

			GScreen.Clear(Color.Transparent);

			foreach (var s in states) {
				s.PreDraw();
			}

			using (GScreen.DrawBlock()) {
				foreach (var s in states) {
					s.Draw(false);
				}
			}
			
			SPerformance.EndBlock();
		}

		protected void DrawShieldIfPresent() {
			if (_shield != null)
				_shield.Draw(false); 
		}

		public override void PreDraw() {
			_alwaysBehind.ForEach(s => s.PreDraw());
			base.PreDraw();
		}

		public override void Render() {
			_alwaysBehind.ForEach(s => s.Render());
			base.Render();
		}

		public override void Draw(bool active) {
			_alwaysBehind.ForEach(s => s.Draw(false));
			base.Draw(active);
		}

	}
}
