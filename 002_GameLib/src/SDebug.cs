/*
 * Builds a debug dialog as a scene with three columns of controls. The left column has checkboxes
 * bound to global debug flags, the middle one has the buttons and toggles registered in DebugMenu,
 * and the right one holds panels that each scene adds for itself. A Close button sits at the
 * bottom-right corner. Everything is built in the constructor and handed to the form at the end.
 */
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class SDebug : IScene
    {
        public FormManager _form;

        public SDebug(GameEngine engine)
        {
            // Dialog box
            _form = new FormManager(this);
            var list1 = new LStackPanel(iface, IBaseControl.eDimension.Top, IBaseControl.eDimension.Width)
            {
                Spacing = 15
            };
            // The columns share edges horizontally at 0.2–0.4, 0.4–0.6 and 0.6–0.8, so they sit
            // side by side without gaps.
            layout.PositionOnScreen(list1, 0.2f, 0.1f, 0.4f, 0.9f);
            list1.Add(new CLabel(iface, "Debug:", font.mediumBold));
            // Each bound checkbox gets a setter and a getter, so it writes the static flag and
            // reads it back.
            list1.Add(new CBoundCheckbox(iface, "Interface", i => { InterfaceManager.debug = i; }, () => InterfaceManager.debug));
            list1.Add(new CBoundCheckbox(iface, "Performance", i => { SPerformance.Enabled = i; }, () => SPerformance.Enabled));
            list1.Add(new CBoundCheckbox(iface, "Documents", i => { FlowDocument.Debug = i; }, () => FlowDocument.Debug));
            list1.Add(new CBoundCheckbox(iface, "Throttle Draws", i => { engine.HalfDrawRate = i; }, () => engine.HalfDrawRate));
            // The Hot Load button only appears when HotLoader is not enabled, and each click runs
            // one scan.
            if(!HotLoader.Enabled)
            {
                var bHL = new CButton(iface, "Hot Load");
                bHL.evClick += HotLoader.ScanForChanges;
                list1.Add(bHL);
            }
            var list2 = new LStackPanel(iface, IBaseControl.eDimension.Top, IBaseControl.eDimension.Width)
            {
                Spacing = 15
            };
            layout.PositionOnScreen(list2, 0.4f, 0.1f, 0.6f, 0.9f);
            foreach (var bt in DebugMenu._buttons)
            {
                var b = new CButton(iface, bt.Name);
                // Each lambda captures its own bt, so every button runs its own entry's action.
                b.evClick += () => { bt.Act(); };
                list2.Add(b);
            }
            foreach (var tg in DebugMenu._toggles)
            {
                list2.Add(new CBoundCheckbox(iface, tg.Name, i => { tg.SetAction(i); }, () => tg.State));
            }
            var list3 = new LStackPanel(iface, IBaseControl.eDimension.Top, IBaseControl.eDimension.Width)
            {
                Spacing = 15
            };
            layout.PositionOnScreen(list3, 0.6f, 0.1f, 0.8f, 0.9f);
            // Scenes are visited front to back, which sets the order of their panels in the right
            // column.
            foreach (var iScene in GSceneManager.LoopScenesFrontToBack())
            {
                iScene.GenerateDebugPanel(this, iface, list3);
            }

            // Close
            var bCancel = new CButton(iface, "Close") { Right = meas.ScreenRight(), Bottom = meas.ScreenBottom() };
            bCancel.evClick += delegate
            {
                RequestClose();
            };
            bCancel.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Escape);

            // This runs last, so every control made above, including the scene panels, exists when
            // the form takes them.
            _form.AddAll(iface);
        }
    }
}
