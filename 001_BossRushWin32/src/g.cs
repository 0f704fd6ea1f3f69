/*
 * Static hub for the game. It holds a shared Random and tick counter, a collision-aware movement
 * step, the saved settings, font and UI image assets, and helpers for menus and saved runs.
 * PhysicsStep takes a collision test where true means blocked, and walks a move in fractions so an
 * object can slide along a wall. SaveGame keeps one in-memory snapshot of the current run, filled
 * by Save or Load, and LoadContinue copies it back into a PlayerConfig. AScrollBinding and
 * SetupScroller make a document scroll by itself and respond to controller sticks.
 * CleanupForReturnToMenu resets a game config before the menu is shown.
 */
namespace BossRushWin32
{
	using System;
	using System.Threading.Tasks;
	using GameLib;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Media;
	using Vector2 = Microsoft.Xna.Framework.Vector2;

	[AutoInitialize(AutoInitialize.eLoadBy.PostProcessing)]
	static class g
	{
		public static Random rand = new Random();
		public static int Tick = 0;
		public static int SeedVersion = 1; //Increment when adding/removing/changing ordering/huge changes to level layout RNG and difficulty

		//Collision Stuff
		public delegate bool ColisionTestHandler(Vector2 pos);
		/// <summary>
		/// Returns start plus the furthest offset toward delta that the test accepts. The full move
		/// is tried first.
		/// </summary>
		public static Vector2 PhysicsStep(Vector2 start, Vector2 delta, ColisionTestHandler test)
		{
			if(!test(start + delta))
				return start + delta;

			// Otherwise the move is walked in max_steps equal fractions. Each pass first grows x and
			// y and then tests the new offset. For delta (10, 0) the offsets go 2, 4, 6, 8, 10 on X.
			Vector2 delta_accepted = Vector2.Zero;

			bool new_x_unusable = false;
			bool new_y_unusable = false;

			float x = 0.0f;
			float y = 0.0f;

			int max_steps = 5; //this should approximately not be very much

			for(int i = 1; i <= max_steps; i++)
			{
				if(!new_x_unusable)
					x = delta.X * i / (float)max_steps;
				if(!new_y_unusable)
					y = delta.Y * i / (float)max_steps;
				Vector2 attempt = new Vector2(x, y);
				// When the combined offset is blocked, each axis is retried alone. An axis blocked
				// on its own is locked for the rest of the walk at its last accepted value, so the
				// other axis keeps moving. Example: delta (10, 10) with a wall at offset x of 5 or
				// more. Pass 3 tries (6, 6), locks X and falls back to (4, 6), and the walk ends
				// at (4, 10).
				if(test(start + attempt))
				{
					Vector2 delta_x = new Vector2(x, 0);
					if(test(start + delta_x)) //prev memory of locking?
						new_x_unusable = true;

					Vector2 delta_y = new Vector2(0, y);
					if(test(start + delta_y)) //prev memory of locking?
						new_y_unusable = true;

					if(new_x_unusable)
						x = delta_accepted.X;
					if(new_y_unusable)
						y = delta_accepted.Y;
					attempt = new Vector2(x, y);
					// If the mixed offset is still blocked, this pass makes no progress and keeps
					// the previous accepted offset.
					if(test(start + attempt))
						attempt = delta_accepted;
				}
				// attempt is the offset tested in this pass, kept only when it was free.
				delta_accepted = attempt;

				// Once both axes are locked, x and y stay at the accepted values, so later passes
				// could not change the result.
				if(new_x_unusable & new_y_unusable)
					break;
			}

			return start + delta_accepted;
		}

		/// <summary>
		/// Shared settings object. GMusic.TargetVolume and GSound.Volume read and write their
		/// levels here.
		/// </summary>
		public static OSettings Settings = new OSettings();

		[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
		public static class font
		{
			public static void Load() { /* Forces static constructor to kick start font building */ }
			public static ScaledFont Large = new ScaledFont("font/large");
			public static ScaledFont Medium = new ScaledFont("font/medium");
			public static ScaledFont SmallHeader = new ScaledFont("font/small header");
			public static ScaledFont HighScores = new ScaledFont("font/high scores");
			public static ScaledFont Text = new ScaledFont("font/text");
			public static ScaledFont Small = new ScaledFont("font/small");
		}

		[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
		public static class imgs
		{
			public static ImageAsset Pip = new ImageAsset("UI/pip");

			[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
			public static class controller
			{
				public static ImageAsset A = new ImageAsset("UI/controller/a");
				public static ImageAsset B = new ImageAsset("UI/controller/b");
				public static ImageAsset X = new ImageAsset("UI/controller/x");
				public static ImageAsset Y = new ImageAsset("UI/controller/y");
				public static ImageAsset Start = new ImageAsset("UI/controller/start");
				public static ImageAsset Select = new ImageAsset("UI/controller/select");
				public static ImageAsset CircleBack = new ImageAsset("UI/controller/background");
				public static ImageAsset RB = new ImageAsset("UI/controller/RB");
				public static ImageAsset LB = new ImageAsset("UI/controller/LB");
				public static ImageAsset RT = new ImageAsset("UI/controller/RT");
				public static ImageAsset LT = new ImageAsset("UI/controller/LT");
				public static ImageAsset RStick = new ImageAsset("UI/controller/R stick");
				public static ImageAsset LStick = new ImageAsset("UI/controller/L stick");
			}

			[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
			public static class inputs
			{
				public static ImageAsset Controller = new ImageAsset("UI/inputs/controller");
				public static ImageAsset Keyboard = new ImageAsset("UI/inputs/keyboard");
			}

			public static void Load()
			{
				// Reading controller.A makes the runtime run the nested class's static field
				// initializers first. The throw happens only if that field is still null
				// afterwards.
				if(controller.A == null)
					throw new Exception("dependency stuff is silly");
			}
		}

		public static CImage AddControllerIcon(IBaseControl ctl, ImageAsset button, IBaseControl.eDimension side = IBaseControl.eDimension.Right, float scale = 1.0f)
		{
			// The icon is created in the control's parent, not inside ctl, so layout positions it
			// next to ctl as a sibling. Left or Right places it beside ctl, with Center passed as
			// the second dimension. Top or Bottom centres it horizontally on ctl and then places
			// it on that side. Any other side value gets neither layout call.
			var img = new CImage(ctl._parent, button, true, scale);
			if(side == IBaseControl.eDimension.Left || side == IBaseControl.eDimension.Right)
			{
				layout.RelativeToControl(img, ctl, side, IBaseControl.eDimension.Center);
			}
			else if(side == IBaseControl.eDimension.Top || side == IBaseControl.eDimension.Bottom)
			{
				layout.CenterOnControlHorizontally(img, ctl);
				layout.RelativeToControl(img, ctl, side);
			}
			return img;
		}

		/// <summary>
		/// Persisted to settings.sav with format version 1. The field initializers are the values a
		/// new instance starts with.
		/// </summary>
		public class OSettings : OSaveGame
		{
			public enum eQuality { Performance, Quality }
			public enum eScale { Auto, Small, Normal, Large }
			public OSettings() : base("settings.sav") { }

			public bool FullScreen = true;
			public eScale ScaleOverride;
			public float MusicVolume = 0.75f;
			public float EffectsVolume = 0.75f;
			public eQuality Quality = eQuality.Quality;
			public bool ComfortMode = false;
			public PlayerConfig.eAimAssist DefaultAim = PlayerConfig.eAimAssist.Light;
			public int Progress = 1;

			public override int Version() { return 1; }

			public bool HasUnlocks()
			{
				// True while Progress is below TShip.ShipCount. With the default Progress of 1, it
				// is true whenever there is more than one ship.
				return Progress < TShip.ShipCount;
			}

		}
		/// <summary>
		/// Snapshot of a run in progress, saved to run.sav with format version 2. SeedVersion is
		/// copied from g.SeedVersion at construction, so Load can reject a run written under other
		/// level-generation rules. A null PrimaryLevel or SecondaryLevel means that slot had no
		/// weapon.
		/// </summary>
		class ORun : OSaveGame
		{
			public ORun() : base("run.sav") { }
			public int SeedVersion = g.SeedVersion;
			public bool CanContinue = false;
			public int ShipIndex = 0;
			public Color ShipColor;
			public int NextLevel = 0;
			public PlayerConfig.eAimAssist AimAssist;
			public int HighScore = 0;
			public int RunScore = 0;
			public int HP;
			public int ItemCount = -1;
			public string Item = null;
			public TAbility.eRarity ItemRarity;
			public int? PrimaryLevel;
			public int? PrimarySeed;
			public int? SecondaryLevel;
			public int? SecondarySeed;
			public override int Version() { return 2; }
		}

		public static class SaveGame
		{
			/// <summary>
			/// In-memory copy of the last saved or loaded run. A fresh ORun has CanContinue false,
			/// so continuing is off until Save or a successful Load.
			/// </summary>
			static ORun _current = new ORun();
			public static void Clear()
			{
				_current = new ORun();
				try
				{
					// Any error while deleting is swallowed, because the in-memory state has
					// already been reset.
					_current.DeleteFile();
				}
				catch { }
			}

			public static async Task Save(PlayerConfig config, int nextLevel)
			{
				var run = new ORun() { CanContinue = true };
				run.ShipIndex = TShip.GetShipIndex(config.Ship);
				run.ShipColor = config.ShipColor;
				run.NextLevel = nextLevel;
				run.AimAssist = config.AimAssist;
				run.HighScore = config.HighScore;
				run.RunScore = config.Score;
				run.HP = config.HP;
				run.ItemCount = config.ItemCount;
				if(config.Item != null)
				{
					// The item is stored by its runtime type name, and a nested type's name uses a
					// plus sign, e.g. BossRushWin32.TAbility+ClearBullets. GetItemByName must list
					// exactly the same strings.
					run.Item = config.Item.GetType().ToString();
					run.ItemRarity = config.Item.Rarity;
				}
				if(config.Primary != null)
				{
					run.PrimaryLevel = config.Primary._levelSeed;
					run.PrimarySeed = config.Primary._seed;
				}
				if(config.Secondary != null)
				{
					run.SecondaryLevel = config.Secondary._levelSeed;
					run.SecondarySeed = config.Secondary._seed;
				}
				// _current is replaced only after SaveAsync completes, so if saving throws, the
				// previous snapshot stays.
				await run.SaveAsync();
				_current = run;
			}
			public static async Task Load(PlayerConfig config)
			{
				_current = new ORun();
				try
				{
					await _current.LoadAsync();
					// A file written under another SeedVersion is discarded, as is any load that
					// throws. Either way a default run with CanContinue false is left.
					if(_current.SeedVersion != SeedVersion)
						_current = new ORun();
				}
				catch { _current = new ORun(); }
			}

			public static void LoadContinue(PlayerConfig config)
			{
				// The config is reset even when there is nothing to continue, so the caller always
				// starts from a reset state.
				config.Reset();
				if(!_current.CanContinue)
					return;
				config.SetShip(TShip.GetShipAtIndex(_current.ShipIndex));
				config.ShipColor = _current.ShipColor;
				config.AimAssist = _current.AimAssist;
				config.HighScore = _current.HighScore;
				config.Score = _current.RunScore;
				config.HP = _current.HP;
				config.ItemCount = _current.ItemCount;
				if(!string.IsNullOrEmpty(_current.Item))
				{
					config.Item = GetItemByName(_current.Item, _current.ItemRarity);
				}
				if(_current.PrimaryLevel != null)
					config.Primary = new TWeapon(_current.PrimaryLevel.Value, _current.PrimarySeed.Value, TWeapon.eSlot.Primary);
				if(_current.SecondaryLevel != null)
					config.Secondary = new TWeapon(_current.SecondaryLevel.Value, _current.SecondarySeed.Value, TWeapon.eSlot.Secondary);
			}

			static TAbility GetItemByName(string item, TAbility.eRarity rarity)
			{
				// A name not listed here returns null, and config.Item is then set to null.
				switch(item)
				{
					case "BossRushWin32.TAbility+ClearBullets": return new TAbility.ClearBullets(rarity);
					case "BossRushWin32.TAbility+Decoy": return new TAbility.Decoy(rarity, 600);
					case "BossRushWin32.TAbility+FullHealSingle": return new TAbility.FullHealSingle(rarity);
					case "BossRushWin32.TAbility+HealParty": return new TAbility.HealParty(rarity);
					case "BossRushWin32.TAbility+ShieldAll": return new TAbility.ShieldAll(rarity);
					case "BossRushWin32.TAbility+ShieldWall": return new TAbility.ShieldWall(rarity, 4);
					case "BossRushWin32.TAbility+Turret": return new TAbility.Turret(rarity);
					case "BossRushWin32.TAbility+UnloadWeapons": return new TAbility.UnloadWeapons(rarity);
					case "BossRushWin32.TSpell+BlackHole": return new TSpell.BlackHole(rarity, 240);
					case "BossRushWin32.TSpell+Freeze": return new TSpell.Freeze(rarity, 240);
					case "BossRushWin32.TSpell+ShieldShpere": return new TSpell.ShieldShpere(rarity, 300, false);
					case "BossRushWin32.TSpell+Slow": return new TSpell.Slow(rarity, 300);
				}
				return null;
			}

			public static bool CanContinue()
			{
				return _current.CanContinue;
			}

			public static int NextLevel => _current.NextLevel;
		}

		/// <summary>
		/// Animation that scrolls a document up and down by itself and can map controller sticks to
		/// scrolling. The stick flags are set only when the player uses a controller, so for other
		/// players both stay false.
		/// </summary>
		class AScrollBinding : IAnimation
		{
			CFlowDocumentViewer _doc;
			PlayerConfig _config;
			public AScrollBinding(CFlowDocumentViewer doc, PlayerConfig config, bool leftStick, bool rightStick)
			{
				_doc = doc;
				_config = config;
				if(_config.UseController)
				{
					_leftStick = leftStick;
					_rightStick = rightStick;
				}
			}

			bool _goingDown;
			int _prevScroll;
			int _pauseUntil;

			public override void Initialize(AnimationManager manager)
			{
				// Automatic scrolling waits 120 ticks after the animation starts.
				_pauseUntil = manager.Tick + 120;
				base.Initialize(manager);
			}

			bool _leftStick, _rightStick;

			public override bool Advance(int tick)
			{
				if(!_doc.Visible)
				{
					// While the document is hidden, the pause keeps being pushed forward, so
					// scrolling resumes 120 ticks after it is shown again.
					_pauseUntil = tick + 120;
					return true;
				}
				if(_leftStick)
					StickScroll(ePadSide.Left);
				if(_rightStick)
					StickScroll(ePadSide.Right);
				// A position that differs from the one recorded at the end of the last Advance
				// means a stick or other input moved it, which postpones automatic scrolling for
				// 120 ticks. The automatic moves are not caught, because _prevScroll is taken
				// after them.
				if(_doc.CurrentScrollTop != _prevScroll)
				{
					_pauseUntil = tick + 120;
				}
				if(_pauseUntil < tick)
				{
					// Moves by 2 times GScreen.Scale, truncated, each tick: at scale 1.5 that is
					// 3. At either end the direction reverses and another 120-tick pause starts.
					_doc.ScrollRelative((int)(2 * GScreen.Scale) * (_goingDown ? 1 : -1));

					if((_goingDown && _doc.CurrentScrollTop == _doc.TopScrollMax) || (!_goingDown && _doc.CurrentScrollTop == 0))
					{
						_goingDown = !_goingDown;
						_pauseUntil = tick + 120;
					}
				}
				_prevScroll = _doc.CurrentScrollTop;
				return true;
			}

			private void StickScroll(ePadSide side)
			{
				var stick = _config.Controller.Stick(side);
				var y = stick.Y;
				// Stick values under 0.1 in magnitude are ignored as a dead zone. Otherwise the
				// scroll is -y * 8 * Scale truncated, so y 0.5 at scale 1.5 scrolls by -6.
				if(Math.Abs(y) < 0.1)
					return;
				_doc.ScrollRelative((int)(-y * 8 * GScreen.Scale));
			}
		}

		public static void SetupScroller(CFlowDocumentViewer doc, PlayerConfig config, bool leftStick = false, bool rightStick = true)
		{
			// By default only the right stick scrolls. The animation is added to the animation
			// manager of the document's base interface.
			var manager = doc.GetBaseIFace();

			var anim = new AScrollBinding(doc, config, leftStick, rightStick);
			manager.AnimManager.AddAnimation(anim);
		}

		public static PlayerConfig CleanupForReturnToMenu(GameConfig conf)
		{
			// Only a single-player Normal game updates the default aim assist, and the settings
			// are saved only when that value changed.
			if((conf.Mode == eGameMode.Normal) && conf.Players.Count == 1 && Settings.DefaultAim != conf.Players[0].AimAssist)
			{//save aim assist default
				Settings.DefaultAim = conf.Players[0].AimAssist;
				util.Defer(Settings.SaveAsync);
			}

			var config = conf.Players[0];

			// Player 0's config is reset and returned for the menu. Players from index 1 on lose
			// their controllers, while player 0 keeps its own.
			config.Reset();

			conf.Mode = eGameMode.Normal;
			conf.Rand = new Random();
			conf.SetupComplete = true;

			SGame.ReleaseStaticRef();

			//When returning to menu, disconnect all cotnrollers
			for(int i = 1; i < conf.Players.Count; i++)
				conf.Players[i].Controller = null;

			return config;
		}

	}
}
