/*
 * Shows a list of score entries as a scrollable, borderless table with a faint white background.
 * The constructor puts one row per entry into a six-column TableRenderer: rank, name, input icon,
 * ship glyph and score. It then lays the table out, places it in a FlowDocument and hosts that in
 * a viewer, which is set up as a scroller from the player's config.
 */
using GameLib;
using static GameLib.doc;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace BossRushWin32 {

    class CHighScores : IFrameControl { 
        public CHighScores(IControlContainer iface, List<ScoreLine> Scores, PlayerConfig config) : base(iface) {
            this.showBorder = false;
            this.clBackground = Color.White * .15f;

            FlowDocument document = new FlowDocument();
			TextStyleClass highscore = new TextStyleClass() { Font = g.font.HighScores, TextColor = Color.White };
			TextStyleClass text = new TextStyleClass() { Font = g.font.Text, TextColor = Color.LightGray };

            // The row count is Scores.Count, so each entry gets exactly one row, and an empty list
            // gives a table with no rows.
            TableRenderer renderer = new TableRenderer( 6, Scores.Count) ;
            int rank = 0;

            renderer.SetColumnWidthPercent(0, 10);
            renderer.SetColumnWidthPercent(1, 20);
            renderer.SetColumnWidthPercent(2, 10);
            renderer.SetColumnWidthPercent(3, 10);
            renderer.SetColumnWidthPercent(4, 40);
            renderer.SetColumnWidthPercent(5, 10);

            foreach( ScoreLine line in Scores) {
                // rank is 1-based for display, while the row index passed to Add is rank - 1, so
                // the first entry shows "1. " in row 0.
                rank++;

                renderer.Add(new TextBlock( text, rank + ". ", TextStyleClass.eAlign.Right), 0, rank - 1);
                renderer.Add(new TextBlock(highscore, line.Name, TextStyleClass.eAlign.Left ), 1, rank - 1);
                // Any entry whose Input is not Controller shows the keyboard icon.
                ImageAsset input = line.Input == ScoreLine.eInput.Controller ? g.imgs.inputs.Controller : g.imgs.inputs.Keyboard;
                renderer.Add(new Glyph(text.Font, input, "", null), 2, rank - 1);
                renderer.Add(new Glyph(text.Font, line.Ship, "", null), 3, rank - 1);  
                renderer.Add(new TextBlock(highscore, line.Score + "", TextStyleClass.eAlign.Right), 4, rank - 1);
            }

			// Layout runs only after every cell has been added and before the table goes into the
			// document.
			renderer.Layout();
			document.Add(new Table(renderer, true), FlowDocument.eHFloat.Left );
			var view = new CFlowDocumentViewer(this, document);
			layout.InsideControl(view, this, 10);
			g.SetupScroller(view, config, false, true );
		}
    }
}
