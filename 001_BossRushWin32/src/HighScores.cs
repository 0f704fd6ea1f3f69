/*
 * Keeps two top-ten score tables, single-player and multiplayer, in memory as ScoreLine lists and
 * persists them as parallel columns in scores.sav. The constructor loads the file and falls back
 * to a built-in default table when loading fails or throws. TryInsertScores merges new results and
 * tells the caller which of its lines survived the cut. CommitChanges then copies both lists into
 * the shared save object and hands the write to util.Defer. ScoreLine also has a
 * backtick-separated text form, which Pack and Unpack join and split.
 */
namespace BossRushWin32 {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using GameLib;
	using static BossRushWin32.TShip;

	class OHighScoreSave : OSaveGame
	{
		public OScoreTable SinglePlayer = new OScoreTable();
		public OScoreTable MultiPlayer = new OScoreTable();

		public OHighScoreSave() : base("scores.sav") { }
		public override int Version() { return 1; }
	}

	/// <summary>
	/// Index i across all four lists is one score line, so the lists must stay the same length and
	/// order.
	/// </summary>
	class OScoreTable : OSaveObject
	{
		public List<string> Names = new List<string>();
		public List<int> Scores = new List<int>();
		public List<ScoreLine.eInput> Inputs = new List<ScoreLine.eInput>();
		public List<int> ShipIdx = new List<int>();
	}

	class HighScores
	{
		const int MAX = 10;
		public List<ScoreLine> SinglePlayer = new List<ScoreLine>();
		public List<ScoreLine> MultiPlayer = new List<ScoreLine>();
		public HighScores()
		{
			Load();
		}

		/// <summary>
		/// Static, so every HighScores instance loads from and commits into the same save object.
		/// </summary>
		public static OHighScoreSave _save = new OHighScoreSave();
		public void Load()
		{
			try
			{
				// Both a false result and an exception leave the built-in defaults in place.
				bool success = _save.Load();
				if(!success)
				{
					PopulateDefaultScores();
					return;
				}

				PopulateFromSave(SinglePlayer, _save.SinglePlayer);
				PopulateFromSave(MultiPlayer, _save.MultiPlayer);
			}
			catch
			{
				PopulateDefaultScores();
				return;
			}
		}

		void PopulateFromSave(List<ScoreLine> lines, OScoreTable save)
		{
			// Rebuilds each row from the four columns. ScoreLine's constructor also looks up the
			// ship image for each row.
			for(int i = 0; i < save.Names.Count; i++)
			{
				var line = new ScoreLine(save.Names[i], save.Scores[i], save.Inputs[i], save.ShipIdx[i]);
				lines.Add(line);
			}
		}

		public void PopulateDefaultScores()
		{
			SinglePlayer = new List<ScoreLine>()
			{
				new ScoreLine("AAN", 19999, ScoreLine.eInput.Keyboard, 1),
				new ScoreLine("AAN", 16410, ScoreLine.eInput.Keyboard, 2),
				new ScoreLine("FLO",  8430, ScoreLine.eInput.Keyboard, 0),
				new ScoreLine("INP",  6833, ScoreLine.eInput.Controller, 4),
				new ScoreLine("KIL",  3344, ScoreLine.eInput.Keyboard, 3),
				new ScoreLine("FOO",  3177, ScoreLine.eInput.Keyboard, 0),
				new ScoreLine("BAR",  2820, ScoreLine.eInput.Controller, 2),
				new ScoreLine("FLT",  2675, ScoreLine.eInput.Keyboard, 1),
				new ScoreLine("FLO",  2014, ScoreLine.eInput.Keyboard, 2),
				new ScoreLine("GEL",  1890, ScoreLine.eInput.Controller, 4),
			};
			MultiPlayer = new List<ScoreLine>()
			{
				new ScoreLine("AAN", 9999, ScoreLine.eInput.Controller, 4),
				new ScoreLine("AAN", 8165, ScoreLine.eInput.Controller, 3),
				new ScoreLine("FOO", 4890, ScoreLine.eInput.Keyboard, 1),
				new ScoreLine("BAR", 3870, ScoreLine.eInput.Controller, 0),
				new ScoreLine("PDB", 3365, ScoreLine.eInput.Controller, 0),
				new ScoreLine("BIN", 3116, ScoreLine.eInput.Keyboard, 2),
				new ScoreLine("POL", 2140, ScoreLine.eInput.Controller, 3),
				new ScoreLine("FLT", 1800, ScoreLine.eInput.Controller, 2),
				new ScoreLine("TRI", 1633, ScoreLine.eInput.Keyboard, 1),
				new ScoreLine("INP", 1605, ScoreLine.eInput.Controller, 4),
			};
		}

		/* This function takes a list of scores that we inserted new values into
		 * takes a master list of scores for a mode (single/multi)
		 * and updates the master to reflect modifications
		 */
		public static void TryInsertScores(List<ScoreLine> values, List<ScoreLine> highScores)
		{
			// With the default single-player table, a new 1000 sorts to 11th place and is cut, so
			// its entry in values becomes null. A new 5000 lands 5th, pushes out 1890 and stays in
			// values.
			highScores.AddRange(values);
			// Sorts by descending score. List.Sort is unstable, so the order among equal scores is
			// not fixed.
			highScores.Sort((a, b) => b.Score.CompareTo(a.Score));
			highScores.RemoveRange(MAX, highScores.Count - MAX);

			// A specific line is in both lists, so we have to compare instances.
			for(int i = 0; i < values.Count; i++)
			{
				if(!highScores.Contains(values[i]))
					values[i] = null;
			}
		}

		public void CommitChanges()
		{
			CommitScores(SinglePlayer, _save.SinglePlayer);
			CommitScores(MultiPlayer, _save.MultiPlayer);

			// SaveAsync is passed to util.Defer rather than awaited, so this method returns
			// without waiting for the file write.
			util.Defer(_save.SaveAsync);
		}
		void CommitScores(List<ScoreLine> scores, OScoreTable table)
		{
			// All four columns are cleared and refilled together so that they stay aligned with
			// the order of the list.
			table.Names.Clear();
			table.Scores.Clear();
			table.Inputs.Clear();
			table.ShipIdx.Clear();

			foreach(var line in scores)
			{
				table.Names.Add(line.Name);
				table.Scores.Add(line.Score);
				table.Inputs.Add(line.Input);
				table.ShipIdx.Add(line._shipIdx);
			}
		}

		string Pack(List<ScoreLine> list)
		{
			string packed = "";
			// Joins the Serialize output of each line with "|" through util.AppendPiece.
			list.ForEach((s) => packed = util.AppendPiece(packed, "|", s.Serialize()));
			return packed;
		}

		List<ScoreLine> Unpack(string packed)
		{
			var lines = util.Split(packed, "|");
			List<ScoreLine> all = new List<ScoreLine>();
			foreach(var l in lines)
				all.Add(ScoreLine.Deserialize(l));
			// Unpack re-sorts by descending score, so the result is ordered whatever order the
			// packed text had.
			all.Sort((a, b) => b.Score.CompareTo(a.Score));

			return all;
		}
	}

	class ScoreLine
	{
		public enum eInput { Keyboard, Controller }
		public ScoreLine(string name, int score, eInput input, int shipIdx)
		{
			Name = name;
			Score = score;
			Input = input;
			_shipIdx = shipIdx;
			// The ship image is resolved once here from the index. _shipIdx is also kept because
			// it is the value that gets saved.
			Ship = GetShipAtIndex(shipIdx).Image;
		}
		public string Name;
		public int Score;
		public eInput Input;
		public int _shipIdx;
		public GameLib.ImageAsset Ship;

		public string Serialize()
		{
			// Input is written as 0 for keyboard and 1 for controller, so ("FLO", 8430, Keyboard,
			// 0) gives FLO`8430`0`0.
			return Name + "`" + Score + "`" + (Input == eInput.Keyboard ? 0 : 1) + "`" + _shipIdx;
		}
		public static ScoreLine Deserialize(string packed)
		{
			var parts = util.Split(packed, "`");
			// Any third field other than "0" is read as Controller. The score and ship index go
			// through int.Parse.
			return new ScoreLine(parts[0], int.Parse(parts[1]), (parts[2] == "0" ? eInput.Keyboard : eInput.Controller), int.Parse(parts[3]));
		}
	}
}
