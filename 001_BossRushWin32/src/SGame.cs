/*
 * Runs one floor of play as a scene. The constructor picks a room and fits the camera to it.
 * _OnInitialize creates the players from the config, starts the wave storyboard and builds the
 * HUD. Each Update advances the global tick, then steps enemies, players, allies, bullets, spells
 * and pickups in a fixed order. Bullets fired during a tick are queued and only join the live
 * lists after the collision passes. When the storyboard ends, the floor either completes at once
 * or plays a victory cinematic that revives dead players. The next floor launches once every
 * initial player stands on the elevator. Render builds a bloom image when quality allows, PreDraw
 * puts the world on screen, and Draw overlays the crosshair cursors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using static BossRushWin32.SMenu;

namespace BossRushWin32
{
	[AutoInitialize(AutoInitialize.eLoadBy.Reflection)]
	class SGame : IScene, INeedToHideCursor
	{
		/// <summary>
		/// Set at the end of _OnInitialize and cleared by ReleaseStaticRef. While it is null,
		/// GetPan returns 0.
		/// </summary>
		private static SGame _currentGame;

		private MRoom _room;
		public MRoom Room { get { return _room; } }
		/// <summary>
		/// Living players. Entries leave when ReadyForCleanup is true, and the fail scene is
		/// scheduled once the list is empty. Pause and GenerateLeveledLoot(int) read index 0, so
		/// they need at least one living player.
		/// </summary>
		internal List<MPlayer> _players = new List<MPlayer>();
		/// <summary>
		/// Index order here fixes each player's HUD corner and cursor pip direction. Revived
		/// players are re-added to _players and _allies from this list.
		/// </summary>
		internal List<MPlayer> _initPlayers = new List<MPlayer>(); // all players that were initially in the stage (in order to revive)
		/// <summary>
		/// One comparison popup per player, created in PlacePlayerControl. Update indexes it by
		/// player, so each player who touches a weapon or item pickup needs an entry.
		/// </summary>
		Dictionary<MPlayer, CDiffer> _infoPopups = new Dictionary<MPlayer, CDiffer>();
		/// <summary>
		/// Players plus summons. Enemy bullets, enemy spells and enemy explosions are tested
		/// against this list.
		/// </summary>
		List<MActor> _allies = new List<MActor>();
		/// <summary>
		/// Typed as MActor, but Update, BulletExplosion and WorldScreenDraw cast every entry to
		/// MEnemy. AddEnemy is the only method shown that adds to it, and it only accepts MEnemy.
		/// </summary>
		List<MActor> _enemies = new List<MActor>();
		List<Bullet> _enemyBullets = new List<Bullet>();
		List<Bullet> _playerBullets = new List<Bullet>();
		List<MPickup> _pickups = new List<MPickup>();
		/// <summary>
		/// AddEnemyBullet and AddHumanBullet queue bullets here. They are set up and moved into the
		/// live lists at the end of Update, so the live lists are not changed while ForEach walks
		/// them.
		/// </summary>
		List<Bullet> _pendingEnemyBullets = new List<Bullet>();
		List<Bullet> _pendingHumanBullets = new List<Bullet>();

		/// <summary>
		/// Cleared on victory and on every tick after the level is complete.
		/// </summary>
		List<Mortar> _mortars = new List<Mortar>();

		/// <summary>
		/// World-space animations such as spawn markers and particle bursts. They are drawn under
		/// the camera transform in WorldScreenDraw, unlike iface.AnimManager.
		/// </summary>
		AnimationManager _worldManager = new AnimationManager();
		private Camera _camera;
		private CButton btNextWave;
		private IBaseControl ctlNextWaveKeyImg;
		private CLabel lblMoveToMiddle;
		private CLabel lblWaitingForOtherPlayers;
		private IAnimation _storyboard;
		/// <summary>
		/// Once true, enemy bullets and mortars are wiped every tick, weapon and item popups can
		/// open, and the elevator check runs.
		/// </summary>
		public bool _levelComplete = false;
		/// <summary>
		/// The debug "Jump To lvl" button overwrites this so that AdvanceLevel computes the next
		/// floor from it.
		/// </summary>
		public int _floor;
		private List<CPlayerStatus> _playerStatuses = new List<CPlayerStatus>();

		/// <summary>
		/// Sampling statistics, filled only while _collectStats is set. The sample count starts at
		/// 1 and gains one every 120 ticks alongside the other counters.
		/// </summary>
		internal int _statSampleCount = 1, _statPlayerDamageTaken;
		internal int _statBossClose, _statAbilityUse, _statManaUse, _statInOpen;
		/// <summary>
		/// Unscaled size of each cursor corner sprite, and also the largest extra spread of the
		/// corners when mana is full.
		/// </summary>
		private const int CURSOR_CORNER = 12;
		public GameConfig _config;

		List<IBaseControl> _bossHealthControls = new List<IBaseControl>();

		/// <summary>
		/// Spawn markers whose enemy has not yet entered _enemies. AnimateVictory cancels them all.
		/// </summary>
		List<IAnimation> _pendingEnemies = new List<IAnimation>();

		ParticleSystem _particles;
		ParticleController _pExplosionSmoke, _pExplosionSparks;
		ParticleController _pDamageNumbers;
		ParticleController _pLaserResidue;
		DamageEmmitter _peDamage;
		ParticleController _pDust;

		/// <summary>
		/// Shared by every SGame instance. Render recreates all four when the screen size no longer
		/// matches _buffScene.
		/// </summary>
		static RenderTarget2D _buffScene, _buffBlur1, _buffBlur2, _buffCombined;

		public static ShaderAsset
			effBlur = new ShaderAsset("shaders/blur"),
			effBloomExtract = new ShaderAsset("shaders/bloom extract"),
			effBloomCombine = new ShaderAsset("shaders/bloom combine");

		/// <summary>
		/// Set by the constructor only on a set-up floor outside Normal mode. AnimateVictory clears
		/// it in Challenge mode.
		/// </summary>
		bool _collectStats = false;
		/// <summary>
		/// Set by AnimateVictory. It stops enemy updates, physics and contact checks unless
		/// Core.Debug is on, and holds queued enemy bullets. In Challenge mode it also stops player
		/// input, ally physics and cursors.
		/// </summary>
		bool _partyStarted = false;
		private int _takeScreenshotAtTick;

		List<MSpell> _playerSpells = new List<MSpell>(), _enemySpells = new List<MSpell>();

		static public ImageAsset
			imgCursor = new ImageAsset("UI/cross"),
			imgCursorPip = new ImageAsset("UI/cross pip");
		/// <summary>
		/// Toggled from the debug panel checkbox.
		/// </summary>
		static public bool GodMode = false;
		static public SpriteSheet
			spriteCursor = new SpriteSheet("UI/cross", 12, 12, true, true);
		public static ImageAsset
			imgSquare = new ImageAsset("bullet/square");

		/// <summary>
		/// True only at the eQuality.Quality setting. It selects the bloom path in Render and
		/// PreDraw instead of drawing the world directly.
		/// </summary>
		public static bool DrawBlur
		{
			get { return g.Settings.Quality == g.OSettings.eQuality.Quality; }
		}

		/// <summary>
		/// Gameplay code calls Emit at any point in a tick, which only queues a request. The
		/// controller's Update later turns each request into a text particle showing the damage
		/// number.
		/// </summary>
		public class DamageEmmitter : IParticleEmitter
		{
			struct Spawn
			{
				public Vector2 Pos;
				public float Angle;
				public int Damage;
				public Color TextColor;
			}
			/// <summary>
			/// Per-particle variable arrays owned by the controller and bound in RegisterVars. They
			/// are indexed by the slot index that TryGetNewParticle returns.
			/// </summary>
			Vector2[] _velocity;
			Color[] _startColors;
			string[] _strings;
			/// <summary>
			/// Launch speed added to each number's velocity along its angle.
			/// </summary>
			float _speed = 3;
			Queue<Spawn> _spawns = new Queue<Spawn>();
			public DamageEmmitter() : base()
			{
			}

			/// <summary>
			/// Binds the Velocity, Text and ColorStart arrays. It has to run before Update writes
			/// to them.
			/// </summary>
			public override void RegisterVars(ParticleController controller)
			{
				_velocity = controller.VectorGetVars("Velocity", true);
				_strings = controller.StringGetVars("Text", true);
				_startColors = controller.ColorGetVars("ColorStart", true);
			}

			/// <summary>
			/// Drains the whole queue every frame. A request that gets no free particle slot is
			/// dropped, not retried.
			/// </summary>
			public override void Update(ParticleController controller, int time)
			{
				while (_spawns.Count > 0)
				{
					var spawn = _spawns.Dequeue();
					int index;
					if (controller.TryGetNewParticle(spawn.Pos, out index))
					{
						// Jitters the angle by up to 0.2 radians either way. For an angle of 0,
						// velocity changes by (0, -3), so the number moves up the screen.
						float angle = (float)(g.rand.NextDouble() * 2 - 1) * .2f + spawn.Angle;
						_velocity[index].Y -= (float)Math.Cos(angle) * _speed;
						_velocity[index].X += (float)Math.Sin(angle) * _speed;
						_strings[index] = "" + spawn.Damage;
						_startColors[index] = spawn.TextColor;
					}
				}
			}

			/// <summary>
			/// Only records the request, so it is cheap inside collision loops.
			/// </summary>
			public void Emit(Vector2 pos, float angle, int damage, Color color)
			{
				_spawns.Enqueue(new Spawn { Angle = angle, Pos = pos, Damage = damage, TextColor = color });
			}
		}

		/// <summary>
		/// In Normal mode the room comes from the floor number. In other modes the armory is used
		/// until SetupComplete is set, then a room chosen from config.Rand.
		/// </summary>
		public SGame(int floor, GameConfig config)
		{
			_floor = floor;
			_config = config;

			if (_config.Mode == eGameMode.Normal)
				_room = new MRoom(TRoom.RoomForFloor(_floor), _floor);
			else
			{
				if (config.SetupComplete)
				{
					_collectStats = true; // collect stats on final level
					_room = new MRoom(TRoom.GetBySeed(config.Rand), _floor);
				}
				else
					_room = new MRoom(TRoom.GetArmory(), _floor);
			}
			// The camera is sized to the screen. It is bounded to the room before FitMap and
			// Update so that the first frame is already framed.
			_camera = new Camera(meas.ScreenRight(), meas.ScreenBottom());

			_camera.SetBounds(_room.ScreenWidth, _room.ScreenHeight);
			_camera.FitMap(true);
			_camera.Update();
		}

		/// <summary>
		/// Order matters here. Players must exist before the storyboard and HUD are built, and
		/// SetupParticles must run before any gameplay code emits particles.
		/// </summary>
		public override void _OnInitialize()
		{
			PlayUnlockMusic = false;

			foreach (var pc in _config.Players)
			{
				var player = new MPlayer(pc, this);
				
				// On a set-up floor each player takes the room's next spawn point. Otherwise all
				// players start at PlayerStart.
				if (_config.SetupComplete)
					player.Position = _room.NextSpawn();
				else
					player.Position = _room.PlayerStart;
				// HP carries over between floors through the player config.
				player.HP = pc.HP;
				_initPlayers.Add(player);
				_players.Add(player);
				_allies.Add(player);
			}
			// The storyboard runs the waves. Its cleanup event ends the floor through
			// storyboard_evAnimationComplete.
			_storyboard = TWaveBuilder.CreateWave(_floor, this, _config);
			iface.AnimManager.AddAnimation(_storyboard);
			_storyboard.evAnimationCleanup += storyboard_evAnimationComplete;

			SetupParticles();

			// Hidden until Update finds every initial player on the elevator. A click, Enter, or a
			// controller player's pause request in Update all call AdvanceLevel.
			btNextWave = new CButton(iface, "CONNECT", g.font.Large);
			layout.CenterOn(btNextWave, meas.ScreenWidthPercent(0.5f), meas.ScreenHeightPercent(0.85f));
			btNextWave.clrButtonFill = Color.Black;
			btNextWave.Visible = false;
			btNextWave.evClick += AdvanceLevel;
			btNextWave.AddKeyHandler(Keys.Enter);
			// The hint under the button shows the controller Start icon if any player uses a
			// controller, and an "[Enter]" label otherwise.
			if (_players.Any(p => p.Config.UseController))
			{
				// use controller button
				ctlNextWaveKeyImg = g.AddControllerIcon(btNextWave, g.imgs.controller.Start, IBaseControl.eDimension.Bottom, 1);
			}
			else
			{
				// use keyboard key
				ctlNextWaveKeyImg = new CLabel(iface, "[Enter]", g.font.Medium);
				layout.RelativeToControl(ctlNextWaveKeyImg, btNextWave, IBaseControl.eDimension.Bottom, 10);
				layout.CenterOnControlHorizontally(ctlNextWaveKeyImg, btNextWave);
			}

			// Update keeps this in step with the button's visibility once the level is complete.
			ctlNextWaveKeyImg.Visible = false;

			// In Normal mode this is shown while no initial player is on the elevator, pulsing
			// between gray and white.
			lblMoveToMiddle = new CLabel(iface, "connection ready", g.font.Large);
			lblMoveToMiddle.TextColor = Color.Gray;
			layout.CenterOn(lblMoveToMiddle, meas.ScreenWidthPercent(0.5f), meas.ScreenHeightPercent(0.85f));
			lblMoveToMiddle.Visible = false;

			// In Normal mode this is shown while some, but not all, initial players are on the
			// elevator.
			lblWaitingForOtherPlayers = new CLabel(iface, "cooperation is required", g.font.Large);
			lblWaitingForOtherPlayers.TextColor = Color.Gray;
			layout.CenterOn(lblWaitingForOtherPlayers, meas.ScreenWidthPercent(0.5f), meas.ScreenHeightPercent(0.75f));
			lblWaitingForOtherPlayers.Visible = false;

			if (_initPlayers.Count > 1) // more players, more sensitive
			{
				_camera.TargetSensitivity = 1;
			}
			else if(_players[0].Config.UseController)
			{
				// A single keyboard player keeps the camera's default sensitivity.
				_camera.TargetSensitivity = 2;
			}
			// only do a bit for singlpayers, because it zooms out the camera naturally
			PlacePlayerControl(_initPlayers[0], IBaseControl.eDimension.Left, IBaseControl.eDimension.Top);

			// Status panels fill the corners in the order top-left, top-right, bottom-left,
			// bottom-right, matching the pip directions in Draw. Only the first four initial
			// players get a panel and a comparison popup.
			if (_initPlayers.Count > 1)
			{
				PlacePlayerControl(_initPlayers[1], IBaseControl.eDimension.Right, IBaseControl.eDimension.Top);
			}
			if (_initPlayers.Count > 2)
			{
				PlacePlayerControl(_initPlayers[2], IBaseControl.eDimension.Left, IBaseControl.eDimension.Bottom);
			}
			if (_initPlayers.Count > 3)
			{
				PlacePlayerControl(_initPlayers[3], IBaseControl.eDimension.Right, IBaseControl.eDimension.Bottom);
			}

			if (_config.SetupComplete)
			{
				// Boss music starts 90 ticks after a set-up floor begins.
				base.Animator.Postpone(90, () => { GMusic.Play(GMusic.BossSongs.GetRandomIsh()); });
			}
			
			// Set last, so GetPan returns 0 until initialization has finished.
			_currentGame = this;
		}

		public override OLoad _StaticContent { get { return load.Game; } }
		/// <summary>
		/// Returns the interface animation manager, not the world one.
		/// </summary>
		public AnimationManager GetAnimationManager()
		{
			return iface.AnimManager;
		}

		/// <summary>
		/// Anchors the panel to the safe-area edges given by horiz and vert. It also creates the
		/// player's comparison popup and hooks its swap event.
		/// </summary>
		private void PlacePlayerControl(MPlayer player, IBaseControl.eDimension horiz, IBaseControl.eDimension vert)
		{
			var ctl = new CPlayerStatus(iface, player, horiz, vert);
			if (horiz == IBaseControl.eDimension.Left)
				ctl.Left = meas.ScreenSafe.Left();
			else if (horiz == IBaseControl.eDimension.Right)
				ctl.Right = meas.ScreenSafe.Right();
			if (vert == IBaseControl.eDimension.Top)
				ctl.Top = meas.ScreenSafe.Top();
			else if (vert == IBaseControl.eDimension.Bottom)
				ctl.Bottom = meas.ScreenSafe.Bottom();
			// Kept so AnimateVictory can hide and restore all panels around the cinematic.
			_playerStatuses.Add(ctl);

			// The last argument turns auto-compare on. _players already holds everyone here, so it
			// is true only in a one-player game.
			var diff = new CDiffer(iface, this, player, _camera, _players.Count==1);
			// Dictionary.Add throws if the same player is placed twice.
			_infoPopups.Add(player, diff);
			diff.evSwap += ctlDiff_evSwapWeapons;

		}

		public Camera Cam
		{
			get
			{
				return _camera;
			}
		}
		public AnimationManager WorldAnimator { get { return _worldManager; } }
		
		/// <summary>
		/// Maps the screen X of a world point to a pan in [-1, 1]. With halfWidth 640, screen X 960
		/// gives 0.5, and screen X 1600 gives 1.5, clamped to 1.
		/// </summary>
		public static float GetPan(Vector2 worldCoord)
		{
			if (_currentGame == null)
				return 0;
			return (math.Clamp((_currentGame.Cam.WorldToScreen(worldCoord, 0).X - GScreen.halfWidth) / GScreen.halfWidth, -1, 1));
		}

		/// <summary>
		/// After this call, GetPan returns 0 until another game initializes.
		/// </summary>
		public static void ReleaseStaticRef()
		{
			_currentGame = null;
		} // called by menu when it becomes active again

		/// <summary>
		/// On a set-up floor the end of the storyboard starts the victory sequence. In the armory
		/// it only marks the level complete.
		/// </summary>
		private void storyboard_evAnimationComplete(IAnimation anim)
		{
			if (_config.SetupComplete)
			{
				// used for boss animations, or defeating the last boss
				AnimateVictory();
			}
			else
			{
				// simply spawn stuff to make the room interesting
				_levelComplete = true;
			}
		}

		/// <summary>
		/// The latest boss reported through OnBossDeath. AnimateVictory uses whatever it holds when
		/// the storyboard ends, or null if no boss was reported.
		/// </summary>
		MBoss _lastKilled;
		public void OnBossDeath(MBoss boss)
		{
			_lastKilled = boss;
		}
		/// <summary>
		/// Stops the fight and shows the boss cinematic. Afterwards it revives dead players, clears
		/// the enemies and sets _levelComplete.
		/// </summary>
		private void AnimateVictory()
		{
			var boss = _lastKilled;

			GMusic.Stop();
			
			if (_config.Mode == eGameMode.Challenge)
				_collectStats = false; // do not include this in your stats

			// Pending spawns are cancelled and enemy projectiles and spells removed, so nothing
			// can land during the cinematic. _partyStarted then freezes the remaining enemies.
			_pendingEnemies.ForEach(a => a.Cancel());
			_enemyBullets.Clear();
			_mortars.Clear();
			_enemySpells.Clear();
			_partyStarted = true;

			// Ordinary enemies get 0 HP and a dust puff. Bosses and their sub-pieces are left for
			// the cinematic.
			foreach (var enemy in _enemies)
			{
				if (!(enemy is MBoss || enemy is MBoss.SubPiece))
				{
					enemy.HP = 0;
					KickupDust(enemy.Position, 0.5f);
				}
			}

			// The cinematic and the camera zoom start together. The status panels stay hidden
			// until the cinematic cleans up.
			var anim = new ACinematic(this, boss);
			iface.AnimManager.AddAnimation(anim);
			iface.AnimManager.AddAnimation(new AZoomCamera(_camera, boss));
			_playerStatuses.ForEach((s) => { s.Visible = false; });
			anim.evAnimationCleanup += (_) =>
			{
				// Sixty ticks after the cinematic, dead initial players come back at spawn points,
				// enemy lists are emptied and the elevator check is enabled.
				_playerStatuses.ForEach((s) => { s.Visible = true; });
				// jump to next wave
				base.Animator.Postpone(60, () =>
				{
					// REVIVE
					foreach (var player in _initPlayers)
					{
						if (player.IsDead())
						{
							player.Revive();
							// Contains guards against duplicates, because a dead player may or may
							// not have been removed by cleanup yet.
							if (!_players.Contains(player))
								_players.Add(player);

							if (!_allies.Contains(player))
								_allies.Add(player);
							player.Position = NextSpawnPos();
							// Zeroing Delta stops the revived player from keeping the velocity
							// they had when they died.
							player.Delta = Vector2.Zero;
							PuffSmoke(player.Position, 20);
						}
					}

					_enemies.Clear();
					_pendingEnemies.Clear();
					_levelComplete = true;
					GMusic.Play(GMusic.Victory);


				});

				// In Challenge mode the stats page opens right after the cinematic, without
				// waiting for the 60-tick revive. It uses the first initial player's config.
				if (_config.Mode == eGameMode.Challenge)
				{

					util.Defer(() => GSceneManager.BeginRunModal(new SStatsPage(this, _initPlayers[0].Config), null));
				}
			};
		}

		/// <summary>
		/// Moves the enemy to the next spawn and shows a red marker for 120 ticks, 40 wide for
		/// bosses and 20 otherwise. The enemy only joins _enemies when the marker completes, so it
		/// cannot act or be hit before that.
		/// </summary>
		public void SummonEnemy(MEnemy enemy, List<MEnemy> subs = null)
		{
			Teleport(enemy, NextSpawnPos());
			var spawnNotice = new ASpawn(_camera, enemy.Position, enemy is MBoss?40:20, Color.Red, 120);
			_worldManager.AddAnimation(spawnNotice);
			_pendingEnemies.Add(spawnNotice);
			spawnNotice.evAnimationComplete += (_) =>
			{
				_pendingEnemies.Remove(spawnNotice);
				if (enemy is MBoss)
				{
					var boss = enemy as MBoss;
					var health = new CBossHealth(iface);
					layout.FillHorizontalPortion(health, 0.2f, 0.8f);
					health.Height = 5;
					// The first boss bar sits 120 above the safe bottom. Each later bar is placed
					// 8 above the name label of the previous bar, because labels, not bars, are
					// stored in _bossHealthControls.
					if (_bossHealthControls.Count == 0)
					{
						health.Top = meas.ScreenSafe.Bottom() - 120;
					}
					else
					{
						layout.RelativeToControl(health, _bossHealthControls[_bossHealthControls.Count - 1], IBaseControl.eDimension.Top, IBaseControl.eDimension.Left, -8, null);
					}

					CLabel lblBossName = new CLabel(iface, "", g.font.Text);
					layout.RelativeToControl(lblBossName, health, IBaseControl.eDimension.Top, IBaseControl.eDimension.Left, null, null);
					_bossHealthControls.Add(lblBossName);
					
					health.SetBoss(boss);
					lblBossName.Text = boss.Name;
					lblBossName.Visible = true;
					boss.evOnDead += (b) =>
					{
						lblBossName.Visible = false;
						health.Visible = false;
					};

					// Only Normal mode drops boss loot, 60 ticks after the boss cleans up.
					if (_config.Mode == eGameMode.Normal)
						boss.evOnCleanup += (b) =>
						{
							iface.Postpone(60, () =>{ 
								GenerateBossLoot(boss);
							});
						};
				}
				AddEnemy(enemy);
				// Sub-enemies start on the parent's position.
				if (subs != null)
					foreach (var sub in subs)
					{
						sub.Position = enemy.Position;
						AddEnemy(sub);
					}
				// A one-time burst of 8 fading white squares marks the arrival.
				var anim = new AParticles(8);
				anim.AddEmmitter(new PEmitters.CircleEmmitter(enemy.Position, new IParticleEmitter.Frequncy.OneTime(8), 16), 0);
				anim.AddEffect(new PEffect.InitialVelocity(0.25f));
				anim.AddEffect(new PEffect.ColorFade(Color.White * 0.4f, Color.Transparent));
				anim.AddEffect(new PEffect.ScaleSlide(1, 3));
				anim.SetRenderer(new PRenderer.TextureAdvanced(imgSquare, -0.01f));
				anim.AddEffect(new PConstraints.Duration(45));
				_worldManager.AddAnimation(anim);
			};
		}

		/// <summary>
		/// Boss loot uses the current floor as its level and scatters around the boss's position.
		/// </summary>
		void GenerateBossLoot(MBoss boss)
		{
			GenerateLeveledLoot(_floor, boss.Position);
		}
		/// <summary>
		/// Each loop bound below is evaluated again on every check, so random bounds are re-rolled
		/// each time. With 2 initial players, the weapon loop stops after 3 or 4 weapons. The
		/// ability loop adds up to one ability per player, because Next(1) is 0, and ends early if
		/// no drop is left. The health loop adds 0 to 4 pickups. Gold always adds at least 10.
		/// </summary>
		void GenerateLeveledLoot(int level, Vector2 pos)
		{
			// little weapons that assist
			for (int i = 0; i < (_initPlayers.Count + 1 + g.rand.Next(2)); i++)
			{
				var weapon = new TWeapon(level, g.rand.Next(), null);
				var pickup = new MPickup.Weapon(Jigger(pos), weapon);
				_pickups.Add(pickup);
			}

			// abilities
			var levelDrops = TItemDrop.DropsForLevel(level);
			for (int i = 0; i < (_initPlayers.Count + g.rand.Next(1)); i++)
			{
				var drop = levelDrops.GetRandomNode();
				if (drop == null)
					break;
				var pickup = new MPickup.Item(Jigger(pos), drop.Ability, drop.DefaultCount);
				_pickups.Add(pickup);
			}

			// hp replenish
			for (int i = 0; i < g.rand.Next(_initPlayers.Count*2+1); i++)
				_pickups.Add(new MPickup.Health(Jigger(pos)));
			
			// points - maybe destorys the aesteetics
			for (int i = 0; i < (g.rand.Next(5 * _initPlayers.Count) + 10); i++)
			{
				// Gold scatters 50 units wide instead of 20, and 1 in 4 pieces is rare.
				_pickups.Add(new MPickup.Gold(Jigger(pos, 50), g.rand.Next(4) == 0));
			}

			// Shuffles the whole pickup list, including pickups that were already on the ground.
			util.Shuffle(_pickups, null);
		}

		public void DropShieldPickup(Vector2 pos)
		{
			_pickups.Add(new MPickup.Shield(pos));
		}
		/// <summary>
		/// Point pickups expire 800 ticks after they drop, unlike loot pickups.
		/// </summary>
		public void DropPointPickup(Vector2 pos, bool rare)
		{
			var pickup = new MPickup.Gold(pos, rare);
			pickup.CleanupAt = g.Tick + 800;
			_pickups.Add(pickup);
		}
		/// <summary>
		/// Offsets each axis by Next(mag) - mag/2. For mag 20 that is -10 to +9.
		/// </summary>
		private Vector2 Jigger(Vector2 pos, int mag = 20)
		{
			return new Vector2(pos.X + g.rand.Next(mag) - mag / 2,
				pos.Y + g.rand.Next(mag) - mag / 2);
		}
		/// <summary>
		/// Centers the loot on the first living player, so at least one must be alive.
		/// </summary>
		public void GenerateLeveledLoot(int level)
		{
			GenerateLeveledLoot(level, _players[0].Position);
		}

		public void SpawnLoot(MPickup pickup)
		{
			_pickups.Add(pickup);
			PuffSmoke(pickup.Position, 0.5f);
		}

		public Vector2 NextSpawnPos()
		{
			return _room.NextSpawn();
		}

		/// <summary>
		/// Compares squared distances. If there are no spawns, or every spawn sits at curr, it
		/// returns curr.
		/// </summary>
		public Vector2 FurthestSpawn(Vector2 curr)
		{
			float bestDist = 0;
			var best = curr;
			foreach (var space in _room.GetSpawns())
			{
				var dtn = (space - curr).LengthSquared();
				if (dtn > bestDist)
				{
					best = space;
					bestDist = dtn;
				}
			}
			return best;

		}

		/// <summary>
		/// Picks the spawn whose direction from curr differs least from facing. It returns curr
		/// when the room has no spawns.
		/// </summary>
		public Vector2 GetSpawnBehind(Vector2 curr, float facing)
		{
			float bestAngle = float.MaxValue;
			var best = curr;
			foreach (var space in _room.GetSpawns())
			{
				var angle = Math.Abs(math.DiffBetweenDirections(math.FacingDirection(curr, space), facing));
				if (angle < bestAngle)
				{
					best = space;
					bestAngle = angle;
				}
			}
			return best;
		}

		/// <summary>
		/// Only shows a green marker for duration ticks and moves nothing.
		/// </summary>
		public void TelegraphTeleport(Vector2 pos, int duration)
		{
			var anim = new ASpawn(_camera, pos, 40, Color.Green * 0.5f, duration);
			_worldManager.AddAnimation(anim);
		}
		public void Teleport(MEnemy enemy, Vector2 pos)
		{
			enemy.Position = pos;
		}

		/// <summary>
		/// On death each enemy leaves a 90-tick particle burst. Ordinary enemies other than
		/// HeatSeeker have a 1 in 6 chance to drop health 60 ticks later, at wherever the enemy's
		/// Position is by then.
		/// </summary>
		public void AddEnemy(MEnemy enemy)
		{
			_enemies.Add(enemy);
			enemy.evOnDead += (e) =>
			{
				var anim = new AParticles(16);
				anim.AddEmmitter(new PEmitters.CircleEmmitter(e.Position, new IParticleEmitter.Frequncy.EachFrame(1, 1), 16), 0, 10);
				anim.AddEffect(new PEffect.InitialVelocity(0.35f));
				anim.AddEffect(new PEffect.Decelerate(true, true));
				anim.AddEffect(new PEffect.ColorFade(Color.White * 0.4f, Color.Transparent));
				anim.AddEffect(new PEffect.ScaleSlide(1, 4));
				anim.SetRenderer(new PRenderer.TextureAdvanced(imgSquare, -0.01f));
				anim.AddEffect(new PConstraints.Duration(90));
				_worldManager.AddAnimation(anim);
				if (g.rand.Next(6) == 0 && !(enemy is MBoss) && !(enemy is MEnemy.HeatSeeker))
				{
					iface.AnimManager.Postpone(60, () => _pickups.Add(new MPickup.Health(enemy.Position)));
				}
			};
		}

		public List<MActor> Enemies { get { return _enemies; } }

		/// <summary>
		/// Saves every initial player, including dead ones. It sets SetupComplete so the next scene
		/// uses spawn points and the non-armory room. The floor grows by 1 + players/2 with integer
		/// division: +1 for one player, +2 for two or three, +3 for four.
		/// </summary>
		private void AdvanceLevel()
		{
			foreach (var player in _initPlayers)
			{
				player.SaveSettings();
			}
			GMusic.Stop();
			_config.SetupComplete = true;
			util.Defer(
				GSceneManager.Launch(new SGame(_floor + 1 + _config.Players.Count/2, _config), new STFade(60)));
		}

		/// <summary>
		/// When a decoy is summoned, every boss and boss sub-piece drops its current target.
		/// </summary>
		public void AddSummon(MActor act)
		{
			_allies.Add(act);
			// decoys
			if(act is MDecoy)
				_enemies.ForEach((e) =>
				{
					if (e is MBoss || e is MBoss.SubPiece)
					{
						((MEnemy)e).ClearTarget();
					}
				});
		}

		/// <summary>
		/// Queued until the end of Update. It is held back entirely once _partyStarted is set.
		/// </summary>
		public void AddEnemyBullet(Bullet bull)
		{
			_pendingEnemyBullets.Add(bull);
		}
		public void AddHumanBullet(Bullet bull)
		{
			_pendingHumanBullets.Add(bull);
		}
		/// <summary>
		/// Marks the bullets for removal. They are actually removed by the next Update's RemoveAll,
		/// after the tick has been incremented.
		/// </summary>
		public void ClearEnemyBullets()
		{
			foreach (var bull in _enemyBullets)
				bull.CleanupAt = g.Tick;
		}
		public void FireEnemyMortar(MEnemy owner, Vector2 target)
		{
			// Mortars fly from the owner's current position toward target.
			_mortars.Add(new Mortar(this, owner.Position, target, 180));
		}

		/// <summary>
		/// While the window is inactive the game pauses instead of ticking. Otherwise g.Tick
		/// advances, so every CleanupAt comparison in this pass uses the new tick.
		/// </summary>
		public override void Update()
		{
			if (!GameEngine.Current.IsActive && _players.Count > 0)
			{
				Pause(_players[0].Config);
				return;
			}
			g.Tick++;

			// Enemies run PreUpdate before the interface and animations update.
			_enemies.ForEach((e) =>
			{
				e.PreUpdate();
			});

			// updates iface etc
			base.Update();
			_worldManager.Update();
			_particles.Update();

			// After the level is complete, enemy projectiles are wiped every tick instead of being
			// aged out.
			if (_levelComplete)
			{
				_enemyBullets.Clear();
				_mortars.Clear();
			}
			else
			{
				// bullets cleanup
				foreach(var bull in _enemyBullets.Where(b=>b.DidHit))
				{
					KickupDust(bull.Position, math.RadiansToDegrees(bull.Direction) + 90);
				}
				_enemyBullets.RemoveAll(b => b.CleanupAt <= g.Tick);


				// DoCleanup runs before removal, so each finished mortar resolves exactly once.
				foreach (var mortar in _mortars.Where(m => m.CanCleanup()))
					mortar.DoCleanup(this);
				_mortars.RemoveAll(m => m.CanCleanup());
			}

			foreach (var bull in _playerBullets.Where(b => b.DidHit))
			{
				KickupDust(bull.Position, math.RadiansToDegrees(bull.Direction) + 90);
			}

			_playerBullets.RemoveAll(b => b.CleanupAt <= g.Tick);

			_camera.Update();

			// update players
			MPlayer PauseRequestor = null;
			// Players read input only outside cinematics, and in Challenge mode only before
			// victory. If several players ask to pause in one tick, the last one in the list wins.
			if (!_camera.InCinematic)
			if (_config.Mode != eGameMode.Challenge || !_partyStarted)
			foreach (var player in _players)
			{
				player.PreUpdate();
				player.CheckInputs(this, iface.AnimManager, _camera, _enemyBullets);

				if (player.WantsToPause())
					PauseRequestor = player;
			}

			// actor updates
			_allies.ForEach((a) =>
			{
				// Allies update even when player input is skipped.
				a.Update(iface.AnimManager);
			});

			// Pausing is blocked while the next-floor button is shown, because a controller
			// player's pause request advances the level instead.
			if (PauseRequestor != null && !btNextWave.Visible)
			{
				foreach (var player in _initPlayers)
					player.SaveSettings();
				Pause(PauseRequestor.Config);
			}

			_camera.FitPlayers(_players, _enemies);

			// After victory, enemy AI, enemy physics and contact damage stop unless Core.Debug is
			// on.
			if (!_partyStarted || Core.Debug)
				_enemies.ForEach((e) =>
				{
					((MEnemy)e).Update(_allies);
				});

			UpdateSpells();

			// physics
			if (!_partyStarted || Core.Debug)
				_enemies.ForEach((e) => { e.ApplyPhysics(_room, _playerBullets, _enemies, _allies); });

			// enemy player collisions
			if (!_partyStarted || Core.Debug)
				_enemies.ForEach((e) => {
				_allies.ForEach((p) => {
					p.CheckEnemyCollision(e);
				});
			});

			// Bullets move after the physics pass. Enemy bullets test allies and player bullets
			// test enemies.
			_enemyBullets.ForEach((b) => b.Update(this, _room, _allies));
			_playerBullets.ForEach((b) => b.Update(this, _room, _enemies));

			// more physics - on seriously sides
			if (!_camera.InCinematic)
				if (_config.Mode != eGameMode.Challenge || !_partyStarted)
			_allies.ForEach((p) => p.ApplyPhysics(_room, _enemyBullets, _allies, _enemies));


			_pickups.ForEach((p) => p.ApplyPhysics(_room, _pickups));

			// bullet add
			if (_pendingEnemyBullets.Any() && !_partyStarted)
			{
				foreach (var b in _pendingEnemyBullets)
					b.Setup(this, _room);
				_enemyBullets.AddRange(_pendingEnemyBullets);
				_pendingEnemyBullets.Clear();
			}
			if (_pendingHumanBullets.Any())
			{
				foreach (var b in _pendingHumanBullets)
					b.Setup(this, _room);
				_playerBullets.AddRange(_pendingHumanBullets);
				_pendingHumanBullets.Clear();
			}

			// cleanup
			_enemies.RemoveAll((e) => e.ReadyForCleanup());
			// Players are removed from _allies and _players by separate checks of the same
			// ReadyForCleanup flag.
			_allies.RemoveAll((a) => a.ReadyForCleanup());
			_players.RemoveAll((p) => p.ReadyForCleanup());
			// Once no player is left, the fail scene opens after 90 ticks.
			if (_players.Count == 0)
			{
				iface.AnimManager.Postpone(90, () =>
				{
					util.Defer(
						GSceneManager.BeginRunModal(new SFail(_config, _floor), null));
				});
			}


			// An auto pickup is used on touch. A weapon or item pickup opens the player's
			// comparison popup only after the level is complete, when no popup already shows it,
			// and while the player's speed is below about 1.41. Auto pickups the player is not
			// touching but could use start vacuuming toward them once in range.
			foreach (var pickup in _pickups)
			{
				foreach (var player in _players)
				{
					if (player.CollidesWith(pickup))
					{
						if (pickup.AutoPickup)
							pickup.Use(player);
						else
						{
							if (_levelComplete && (pickup is MPickup.Weapon || pickup is MPickup.Item) &&
								!IsAnyonePeekingAtPickup(pickup)
								&& player.Delta.LengthSquared() < 2)
							{

								// setup info popup
								var p = pickup;
								var info = _infoPopups[player];
								bool wasVisible = info.Visible;
								info.SetDiffItem(p);
								
								// The popup is positioned only when it first appears. After that,
								// EnsureInfoTooltipsVisible moves it.
								if(!wasVisible)
									info.SetWorldPosition(GetTooltipTarget(info, p));

							}
						}
					}
					else 
					if (pickup.AutoPickup && pickup.CouldUse(player))
					{
						if (pickup.InVacuumRange(player))
						{
							pickup.Vacuum = player;
						}
					}
				}
			}

			// Uses a strict < on CleanupAt, while bullets use <=.
			_pickups.RemoveAll((p) => p.Used || p.CleanupAt < g.Tick);
			// Counts every initial player, dead ones included at their stored positions. For
			// example, with 3 players and 2 on the elevator, the button stays hidden and the
			// waiting label shows.
			if (_levelComplete)
			{
				var totalPlayers = _initPlayers.Count();
				var res = _initPlayers.Count(p => _room.AreaCollision(p.Position, p.Radius(), MRoom.eCollision.Elevator));
				btNextWave.Visible =  res == totalPlayers;
				if (_config.Mode == eGameMode.Normal)
				{
					lblWaitingForOtherPlayers.Visible = res > 0 && res < totalPlayers;
					lblMoveToMiddle.Visible = res == 0;
					if (lblMoveToMiddle.Visible)
						lblMoveToMiddle.TextColor = cycle.FadeBetween(Color.Gray, Color.White, g.Tick, 90);
				}

				// gamepads
				if (btNextWave.Visible)
				{
					// A controller player's pause button doubles as confirm for the next floor.
					if (_initPlayers.Any(p=>p.Config.UseController && p.WantsToPause()))
						AdvanceLevel();
				}
				ctlNextWaveKeyImg.Visible = btNextWave.Visible;

				EnsureInfoTooltipsVisible();
			}

			// stat update
			if (_collectStats && (g.Tick%120) == 37)
			{
				var avatar = _initPlayers[0];
				_statSampleCount++;
				if (avatar.Mana < avatar.MaxMana())
					_statManaUse++;
				if (!avatar.ClassAbility.CanTriggerNow())
					_statAbilityUse++;
				var bosses = _enemies.Where(a => a is MBoss).Select(a=>a as MBoss).ToList();
				if (bosses.Any(b => _room.CanSee(b.Position, avatar.Position)))
					_statInOpen++;
				if (bosses.Any(b => Vector2.DistanceSquared(b.Position, avatar.Position) < b.GetRelativeGridSize()*32 * b.GetRelativeGridSize()*32 * 2 * 2))
					_statBossClose++;
			}
			// Every 30 ticks the room may restore breakables, given every ally and enemy.
			if ((g.Tick%30) == 0)
			{
				var all = new List<MActor>();
				all.AddRange(_allies);
				all.AddRange(_enemies);
				_room.TryRespawnBreakable(all);
			}
			// Every 15 ticks a single smoke puff marks each player who is at 1 HP.
			if (g.Tick%15 ==0)
			{
				foreach (var player in _players)
					if (player.HP == 1)
						PuffOneSmoke(player.Position, player.Radius());
			}
		}

		/// <summary>
		/// The pause scene runs deferred, with 30-tick fades in and out.
		/// </summary>
		private void Pause(PlayerConfig requestor)
		{
			util.Defer(
					GSceneManager.RunScene(new SPause(this, _config, requestor), new STFade(30), new STFade(30))

					);
		}

		/// <summary>
		/// Damage falls off linearly from center to edge. With explosion radius 40, enemy radius 10
		/// and distance 20, percent is 0.6, so 10 damage deals 7 and the kickback is 0.3 long.
		/// Every enemy hit counts toward kills. The owner, resolved through summons, scores kills²
		/// × damage: 3 hits at 10 damage give 90.
		/// </summary>
		public void BulletExplosion(MActor actor, Vector2 center, float radius, int damage)
		{
			CreateExplosion(center, radius);
			int kills = 0;
			
			var owner = MSummon.GetRightfulOwner(actor);
			foreach (MEnemy e in _enemies)
			{
				if (e.CollidesWith(center, radius))
				{
					var vector = e.Position - center;
					float total = radius + e.Radius();
					float percent = (total - vector.Length()) / total;
					// A zero vector would normalize to NaN, so an enemy exactly at the center is
					// pushed diagonally.
					if (vector == Vector2.Zero)
						vector = new Vector2(1, 1);
					vector.Normalize();
					vector *= percent / 2;
					e.Kickback = vector;
					var realDamage = e.Damage((int)(damage * percent) + 1);
					if (realDamage > 0)
					{
						TriggerDamage(e, math.FacingDirection(vector), realDamage, Color.Crimson);
					}
					kills++;
				}
			}

			_room.ExplodeBreakables(center, radius);
			if (owner != null)
			{
				owner.Config.Score += (kills * kills) * damage;
			}
		}

		/// <summary>
		/// Deals flat damage to every ally touched, with no falloff, kickback or damage numbers.
		/// </summary>
		public void EnemyTriggerExplosion(Vector2 center, float radius, int damage)
		{
			CreateExplosion(center, radius);
			foreach (var ally in _allies)
			{
				if (ally.CollidesWith(center, radius))
				{
					ally.Damage(damage);
				}
			}
			_room.ExplodeBreakables(center, radius);
		}

		/// <summary>
		/// A weapon swap puts the previous weapon back on the ground at the player's position, or
		/// deletes the pickup if nothing was returned. An item with an equivalent ability adds its
		/// charges to the current one. Otherwise the new ability replaces the old one, which is
		/// dropped only if it still has charges. The popup closes in every non-null case.
		/// </summary>
		private void ctlDiff_evSwapWeapons(CDiffer diff, MPickup pickup)
		{
			if (pickup == null)
				return;
			GSound.Play(GSound.Game.Pickup, 0.75f, 0, GetPan(pickup.Position));
			if (pickup is MPickup.Weapon)
			{
				MPickup.Weapon weaponPickup = pickup as MPickup.Weapon;
				var taken = diff.Player.SwapWeapon(weaponPickup.WeaponPickup);
				if (taken != null)
				{
					weaponPickup.WeaponPickup = taken;
					weaponPickup.Position = diff.Player.Position;
				}
				else
				{
					weaponPickup.Delete();
					diff._pickup = null;
				}
			}
			else
			if (pickup is MPickup.Item)
			{
				MPickup.Item itemPickup = pickup as MPickup.Item;
				var curr = diff.Player.ItemAbility;
				if (curr != null && curr.Ability.BasicallyEquivilent(itemPickup.Ability))
				{
					curr.Charges += itemPickup.Charges;
					itemPickup.Delete();
					diff._pickup = null;
					// SetItemAbility is called again with the same ability after its charges
					// change.
					diff.Player.SetItemAbility(diff.Player.ItemAbility);
				}
				else
				{
					diff.Player.SetItemAbility(new MAbility(diff.Player, itemPickup.Ability, false, 10, itemPickup.Charges));
					if (curr != null && curr.Charges > 0)
					{
						itemPickup.Ability = curr.Ability;
						itemPickup.Charges = curr.Charges;
						itemPickup.Position = diff.Player.Position;
					}
					else
					{
						diff._pickup = null;
						itemPickup.Delete();
					}
				}
			}
			diff.Visible = false;
		}

		/// <summary>
		/// True while any visible popup is showing this pickup, which stops a second player opening
		/// the same one.
		/// </summary>
		public bool IsAnyonePeekingAtPickup(MPickup pickup)
		{
			foreach (var pair in _infoPopups)
				if(pair.Value.Visible && pair.Value._pickup == pickup)
					return true;
			return false;
		}
		/// <summary>
		/// Places the popup 10 units past the pickup, flipped toward screen center. On the right
		/// half it shifts left by zoom × width + 20, and on the lower half up by zoom × height +
		/// 20.
		/// </summary>
		private Vector2 GetTooltipTarget(CDiffer info, MPickup pickup)
		{
			int offset = 10;
			var sp = _camera.WorldToScreen(pickup.Position, 0);
			var target = pickup.Position + new Vector2(offset, offset);

			if (sp.X > GScreen.halfWidth)
				target.X -= (_camera.Zoom * info.W + offset*2);
			if (sp.Y > GScreen.halfHeight)
				target.Y -= (_camera.Zoom * info.H + offset*2);
			return target;
		}
		/// <summary>
		/// Popups are handled in descending SortKey order. A popup snaps to its target if that spot
		/// is free of all visible popups, players and walls. If its current spot overlaps
		/// lower-order popups, it is pushed 2 units away from their summed centers. Otherwise it
		/// steps half a unit toward the target until blocked.
		/// </summary>
		private void EnsureInfoTooltipsVisible()
		{
			var visibleInfos = new List<CDiffer>(4);
			foreach (var pair in _infoPopups)
				if (pair.Value.Visible)
					visibleInfos.Add(pair.Value);

			visibleInfos.Sort((a, b) => b.SortKey.CompareTo(a.SortKey));
			for (int i = 0; i < visibleInfos.Count; i++)
			{
				var info = visibleInfos[i];
				// The popups after this one in sort order, which this popup has to avoid.
				var remaining = visibleInfos.GetRange(i+1, visibleInfos.Count - i - 1);
				// A visible popup without a pickup ends the whole pass, so later popups are not
				// moved this tick.
				if (info._pickup == null)
					return;
				var target = GetTooltipTarget(info, info._pickup);
				if (GetTooltipCollisions(visibleInfos, info, target).Count == 0)
				{
					info.WorldPosition = target;
				}
				else
				{
					var wouldIntersect = GetTooltipCollisions(remaining, info, info.WorldPosition);

					if(wouldIntersect.Count > 0)
					{
						var vector = target - info.WorldPosition;
						if (vector.X != 0 || vector.Y != 0)
							vector.Normalize();
						Vector2 head = Vector2.Zero;

						var start = info.GetCenter();
						wouldIntersect.ForEach((v) =>
						{
							head = head + (start - v);
						});
						if (head.X != 0 || head.Y != 0)
							head.Normalize();
						info.WorldPosition += head*2;
					}
					else
					{
						// cannot generally equal, so move towards
						var vector = target - info.WorldPosition;
						if (vector.X != 0 || vector.Y != 0)
							vector.Normalize();


						info.WorldPosition = g.PhysicsStep(info.WorldPosition, vector*0.5f, 
							pos=>GetTooltipCollisions(remaining, info, pos).Count > 0);
						
					}
				}
			}

		}
		/// <summary>
		/// Returns points to move away from. These are the screen positions of players the popup
		/// would cover, the centers of overlapping popups, and a point 10 × offset beyond its own
		/// center when it would hit a wall.
		/// </summary>
		private List<Vector2> GetTooltipCollisions(List<CDiffer> infoPriority, CDiffer info, Vector2 worldpos)
		{
			var ret = new List<Vector2>();
			ret.AddRange(_players.Where(a => info.WouldCollideWith(a, worldpos)).Select(a => _camera.WorldToScreen(a.Position, 0)));

			for (int i = 0; i < infoPriority.Count; i++)
				if (infoPriority[i] != info)
					if (info.WouldCollideWith(infoPriority[i], worldpos))
						ret.Add(infoPriority[i].GetCenter());

			Vector2 offset;
			if (info.WouldCollideWithWalls(worldpos, out offset))
				ret.Add(info.GetCenter() + 10 * offset);
			return ret;
		}

		public void CastSpell(MPlayer owner, TSpell spell, int radius)
		{
			// The effect is placed at the crosshair or at the owner, and enemies are gathered
			// around that same point.
			var pos = spell.TargetType == TSpell.eTarget.Crosshairs ?
				owner.CrossHairs : owner.Position;

			// Enemies are gathered once at cast time. After that, UpdateSpells re-gathers them
			// every tick.
			var msp = new MSpell(this, owner, pos, spell, radius);
			msp.OnCast(this, EnemiesInRange(pos, radius), _playerBullets, _enemyBullets);
			_playerSpells.Add(msp);
		}

		/// <summary>
		/// Uses the spell's own radius, not one supplied by the caller.
		/// </summary>
		public void GenerateSpellEffect(MPlayer owner, Vector2 pos, TSpell spell)
		{
			var msp = new MSpell(this, owner, pos, spell, spell.Radius);
			GenerateSpellEffect(msp, owner);
		}
		/// <summary>
		/// The cast uses the enemy list and the same bullet order as player spells. On later ticks
		/// UpdateSpells passes allies with the bullet lists swapped.
		/// </summary>
		public void GenerateEnemySpellEffect(MSpell spell)
		{
			spell.OnCast(this, EnemiesInRange(spell.Position, spell.Radius), _playerBullets, _enemyBullets);
			var anim = spell.CreateAnimation(this, null);
			if (anim != null)
				WorldAnimator.AddAnimation(anim);
			_enemySpells.Add(spell);
		}
		public void GenerateSpellEffect(MSpell spell, MPlayer owner)
		{
			spell.OnCast(this, EnemiesInRange(spell.Position, spell.Radius), _playerBullets, _enemyBullets);
			var anim = spell.CreateAnimation(this, owner);
			if (anim != null)
				WorldAnimator.AddAnimation(anim);
			_playerSpells.Add(spell);
		}

		/// <summary>
		/// Player spells get enemies with (player, enemy) bullets. Enemy spells get allies with the
		/// lists swapped, so each side's own bullets come first. A spell is dropped once CleanupAt
		/// is behind the tick.
		/// </summary>
		private void UpdateSpells()
		{
			foreach (var spell in _playerSpells)
			{
				spell.PreUpdate(this);
				spell.OnUpdate(this, EnemiesInRange(spell.Position, spell.Radius), _playerBullets, _enemyBullets);
			}
			_playerSpells.RemoveAll(s => s.CleanupAt < g.Tick);

			foreach (var spell in _enemySpells)
			{
				spell.PreUpdate(this);
				spell.OnUpdate(this, AlliesInRange(spell.Position, spell.Radius), _enemyBullets, _playerBullets);
			}
			_enemySpells.RemoveAll(s => s.CleanupAt < g.Tick);
		}

		/// <summary>
		/// Lazy and strict, so a radius of 0 matches nothing. The range filters are evaluated when
		/// the caller enumerates them.
		/// </summary>
		private IEnumerable<MActor> EnemiesInRange(Vector2 pos, int radius)
		{
			return _enemies.Where(a => (pos - a.Position).LengthSquared() < radius*radius);
		}
		private IEnumerable<MActor> AlliesInRange(Vector2 pos, int radius)
		{
			return _allies.Where(a => (pos - a.Position).LengthSquared() < radius*radius);
		}
		public IEnumerable<MSpell> EnemySpellsInRange(Vector2 pos, int radius)
		{
			return _enemySpells.Where(a => (pos - a.Position).LengthSquared() < radius * radius);
		}

		/// <summary>
		/// Builds every particle controller and registers it with the system. _particles.Initialize
		/// runs last, after the damage emitter is attached.
		/// </summary>
		public void SetupParticles()
		{
			_particles = new ParticleSystem();

			// explosion smoke
			_pExplosionSmoke = new ParticleController(90);
			_pExplosionSparks = new ParticleController(60);
			_pDust = new ParticleController(80);
			// damage numbers
			_pDamageNumbers = new ParticleController(40);

			_pLaserResidue = new ParticleController(200);

			_pExplosionSmoke.AddEffect(new PEffect.InitialVelocity(0.25f));
			_pExplosionSmoke.AddEffect(new PEffect.WiggleInitialVelocity(.2f, 1.5f));
			_pExplosionSmoke.AddEffect(new PEffect.ColorFade(Color.White * 0.2f, Color.Transparent));
			_pExplosionSmoke.AddEffect(new PEffect.ScaleSlide(1, 3));
			_pExplosionSmoke.AddEffect(new PEffect.EaseVelocity(ease.InQuad));
			_pExplosionSmoke.AddEffect(new PConstraints.Duration(45));

			_pExplosionSmoke.Renderer = new PRenderer.TextureAdvanced(imgSquare, -.01f);

			_particles.AddController(_pExplosionSmoke);

			_pExplosionSparks.AddEffect(new PEffect.InitialVelocity(2));
			_pExplosionSparks.AddEffect(new PEffect.WiggleInitialVelocity(2, 3f));
			_pExplosionSparks.AddEffect(new PEffect.ColorCurve(Color.White, Color.Orange, Color.Black, 5));
			_pExplosionSparks.AddEffect(new PEffect.EaseVelocity(ease.InQuad));
			_pExplosionSparks.AddEffect(new PConstraints.Duration(15));
			_pExplosionSparks.AddEffect(new PEffect.ScaleSlide(3, 1));
			_pExplosionSparks.Renderer = new PRenderer.TextureAdvanced(imgs.pixel, -.01f);

			_particles.AddController(_pExplosionSparks);

			_pDust.AddEffect(new PEffect.ColorFade(Color.White, Color.Black));
			_pDust.AddEffect(new PConstraints.Duration(15));
			_pDust.Renderer = new PRenderer.TextureAdvanced(imgs.pixel, -.01f);
			_particles.AddController(_pDust);

			_pDamageNumbers.AddEffect(new PEffect.ColorFade(Color.Transparent));
			_pDamageNumbers.AddEffect(new PConstraints.Duration(45));
			_pDamageNumbers.AddEffect(new PEffect.Decelerate(true, true));
			
			_pDamageNumbers.Renderer = new PRenderer.Text(g.font.Small);

			_peDamage = new DamageEmmitter();
			_pDamageNumbers.AddEmmitter(_peDamage);
			_particles.AddController(_pDamageNumbers);

			_pLaserResidue.AddEffect(new PEffect.ColorFade(Color.White, Color.Black));
			_pLaserResidue.AddEffect(new PConstraints.Duration(15));
			_pLaserResidue.Renderer = new PRenderer.TextureAdvanced(imgs.pixel, -.01f);
			_particles.AddController(_pLaserResidue);

			_particles.Initialize();
		}

		public void CreateExplosion(Vector2 pos, float radius)
		{
			// Smoke spreads over two-thirds of the explosion radius, and 16 sparks fire once from
			// the center.
			var pe = new PEmitters.CircleEmmitter(pos, new IParticleEmitter.Frequncy.EachFrame(5, 1), radius * 2 / 3);
			_pExplosionSmoke.AddEmmitter(pe, 6);
			var spark = new PEmitters.PointEmitter(pos, new IParticleEmitter.Frequncy.OneTime(16));
			_pExplosionSparks.AddEmmitter(spark);

			// randMod / 8 passes Play a value in [-1/16, 1/16), so repeated explosions sound
			// slightly different.
			float randMod = (float)g.rand.NextDouble() - 0.5f;
			GSound.Play(GSound.Game.Explosions.Assets.QuickPick(), 1, randMod / 8, GetPan(pos));
		}
		public void PuffSmoke(Vector2 pos, float radius)
		{
			var pe = new PEmitters.CircleEmmitter(pos, new IParticleEmitter.Frequncy.EachFrame(2, 1), radius * 2 / 3);
			_pExplosionSmoke.AddEmmitter(pe, 6);
		}
		public void PuffOneSmoke(Vector2 pos, float radius)
		{
			var pe = new PEmitters.CircleEmmitter(pos, new IParticleEmitter.Frequncy.OneTime(1), radius);
			_pExplosionSmoke.AddEmmitter(pe, 6);
		}
		public void KickupDust(Vector2 pos, float face)
		{
			// Emits 2 to 4 dust pixels depending on the tick modulo 3, spread around face.
			var pe = new PEmitters.Directed(pos, new IParticleEmitter.Frequncy.OneTime((GameEngine.Tick % 3) + 2), face, 1.6f, 60);
			_pDust.AddEmmitter(pe, 1);
		}
		public void KickupLasrResidue(Vector2 start, Vector2 end)
		{
			// One particle per 16 units of beam: a 100-unit beam gives 6.
			int particles = (int)(start - end).Length() / 16;
			var angleMain = math.FacingDirection(start, end);


			var a1 = angleMain + math.fPI/4;
			var a2 = angleMain - math.fPI/4;
			var halfSize = a2 - angleMain;
			float mod = math.DegreesToRadians(45);

			var vels = _pLaserResidue.VectorGetVars("Velocity");
			int index;
			for (int i = 0; i < particles; i++)
			{
				var rand = (float)g.rand.NextDouble();

				// With r at or below 0.5, the angle falls between the beam direction and 45° off
				// it. Above 0.5, halfSize is -π/4, so the angle falls between 135° and 180° off
				// the beam direction.
				float angle = a1 + 2 * rand * mod - mod;
				if (rand > .5f)
					angle -= halfSize * 2;
				
				// Positions are eased along the beam at step i plus 0 to 2, out of particles + 1
				// steps.
				Vector2 pos = ease.Ease2D(ease.Linear, start, end, i + (int)(rand*3), particles + 1);
				if(_pLaserResidue.TryGetNewParticle(pos, out index))
					vels[index] = math.DirectionToVector(angle);
			}
		}

		/// <summary>
		/// Enemies show a floating damage number. Other actors only add one to the taken-damage
		/// count while stats are collected, which counts hits, not amounts.
		/// </summary>
		public void TriggerDamage(MActor act, float angle, int damage, Color color)
		{
			if (act is MEnemy)
				_peDamage.Emit(act.Position, angle, damage, color);
			else if (_collectStats)
				_statPlayerDamageTaken++;
		}

		public override void Render()
		{
			base.Render();
			SPerformance.BeginBlock("SGame Render world");
			_worldManager.Render();
			SPerformance.SplitBlock("SGame Render particles");
			_particles.Render();

			// Only _buffScene's size is checked. All four targets are recreated together, so they
			// always share the screen size.
			if(_buffScene == null ||
				GScreen.width != _buffScene.Width || GScreen.height != _buffScene.Height)
			{
				GScreen.MakeRenderTargetIfNeeded(ref _buffScene, GScreen.width, GScreen.height,
					false, SurfaceFormat.Color, DepthFormat.None, 4, RenderTargetUsage.DiscardContents);

				GScreen.MakeRenderTargetIfNeeded(ref _buffBlur1, GScreen.width, GScreen.height,
					false, SurfaceFormat.Color, DepthFormat.None, 4, RenderTargetUsage.DiscardContents);

				GScreen.MakeRenderTargetIfNeeded(ref _buffBlur2, GScreen.width, GScreen.height,
					false, SurfaceFormat.Color, DepthFormat.None, 4, RenderTargetUsage.DiscardContents);

				GScreen.MakeRenderTargetIfNeeded(ref _buffCombined, GScreen.width, GScreen.height,
					false, SurfaceFormat.Color, DepthFormat.None, 4, RenderTargetUsage.DiscardContents);

			}
			if (DrawBlur)
			{
				// world do draw
				GScreen.device.SetRenderTarget(_buffScene);
				WorldScreenDraw();
				SPerformance.SplitBlock("SGame PreDraw shaders");

				// Pass 1: draw the scene into rendertarget 1, using a
				// shader that extracts only the brightest parts of the image.
				GScreen.device.SetRenderTarget(_buffBlur1);
				GScreen.Clear(Color.Transparent);
				using(GScreen.DrawBlock(Matrix.Identity, SpriteSortMode.Immediate, BlendState.AlphaBlend, effBloomExtract))
					GScreen.Draw(_buffScene, 0, 0);

				DrawGaussBlur(_buffBlur1, _buffBlur2, 1.0f / GScreen.width, 0);
				DrawGaussBlur(_buffBlur2, _buffBlur1, 0, 1.0f / GScreen.width);

				GScreen.device.SetRenderTarget(_buffCombined);
				var effectParams = effBloomCombine.BaseEffect.Parameters;
				// Set the values of parameters, and draw the shader
				effectParams["BloomIntensity"].SetValue(2);
				effectParams["BaseIntensity"].SetValue(1);
				effectParams["BloomSaturation"].SetValue(1);
				effectParams["BaseSaturation"].SetValue(1);
				effBloomCombine.BaseEffect.Parameters["BaseTexture"].SetValue(_buffScene);
				GScreen.Clear(Color.Transparent);
				using (GScreen.DrawBlock(Matrix.Identity, SpriteSortMode.Immediate, BlendState.AlphaBlend, effBloomCombine))
					GScreen.Draw(_buffBlur1, 0, 0);
				// Clearing the target returns drawing to the back buffer for PreDraw.
				GScreen.device.SetRenderTargets(null);
			}
			SPerformance.EndBlock();
		}
		/// <summary>
		/// Shows _buffCombined from Render on the bloom path. Otherwise it draws the world straight
		/// to the screen.
		/// </summary>
		public override void PreDraw()
		{
			SPerformance.BeginBlock("SGame:PreDraw");
			if (!DrawBlur)
			{
				WorldScreenDraw();
			}
			else
			{
				GScreen.Clear(Color.Transparent);
				using (GScreen.DrawBlock(Matrix.Identity, SpriteSortMode.Immediate, BlendState.AlphaBlend))
					GScreen.Draw(_buffCombined, 0, 0);
			}
			SPerformance.EndBlock();
		}
		/// <summary>
		/// Later draws appear on top. The order is floors, spells, mortar targets, enemies, allies,
		/// on-screen bullets, pickups, world animations, particles, and mortar missiles last.
		/// </summary>
		private void WorldScreenDraw()
		{
			using (GScreen.DrawBlock(_camera.GetTransform(), SpriteSortMode.Deferred))
			{
				GScreen.Clear(Color.Transparent);
				// Bullets are only drawn inside the visible area widened by 10 screen pixels on
				// each side.
				var upLeftWorld = _camera.ScreenToWorld(-10, -10);
				var downRigthWorld = _camera.ScreenToWorld(GScreen.width + 10, GScreen.height + 10);

				_room.DrawFloors(_camera, _levelComplete, _config.Mode == eGameMode.Challenge && _config.SetupComplete);

				_playerSpells.ForEach(s => s.Draw(_camera));
				_enemySpells.ForEach(s => s.Draw(_camera));

				_mortars.ForEach(m => m.DrawTarget());
				foreach (MEnemy enemy in _enemies) enemy.Draw(_camera);
				_allies.ForEach((p) => p.Draw(_camera));

				foreach (var b in _playerBullets)
				{
					if (b.InRegion(upLeftWorld, downRigthWorld))
						b.Draw();
				}
				foreach (var b in _enemyBullets)
				{
					if (b.InRegion(upLeftWorld, downRigthWorld))
						b.Draw();
				}
				foreach (var pickup in _pickups)
					pickup.Draw();

				_worldManager.Draw();

				_particles.Draw();


				_mortars.ForEach(m => m.DrawMissle(_camera));
			}
		}
		/// <summary>
		/// Fills the shader's weight and offset arrays, then draws source into target once. With 15
		/// samples there is a center tap plus 7 mirrored pairs, at offsets 1.5, 3.5, … 13.5 times
		/// (dx, dy).
		/// </summary>
		void DrawGaussBlur(RenderTarget2D source, RenderTarget2D target, float dx, float dy)
		{
			var effectParams = effBlur.BaseEffect.Parameters;

			// Look up the sample weight and offset effect parameters.
			EffectParameter weightsParameter, offsetsParameter;

			weightsParameter = effectParams["SampleWeights"];
			offsetsParameter = effectParams["SampleOffsets"];

			// Look up how many samples our gaussian blur effect supports.
			int sampleCount = weightsParameter.Elements.Count;

			// Create temporary arrays for computing our filter settings.
			float[] sampleWeights = new float[sampleCount];
			Vector2[] sampleOffsets = new Vector2[sampleCount];

			// The first sample always has a zero offset.
			sampleWeights[0] = ComputeGaussian(0);
			sampleOffsets[0] = new Vector2(0);

			// Maintain a sum of all the weighting values.
			float totalWeights = sampleWeights[0];

			// Add pairs of additional sample taps, positioned
			// along a line in both directions from the center.
			for (int i = 0; i < sampleCount / 2; i++)
			{
				// Store weights for the positive and negative taps.
				float weight = ComputeGaussian(i + 1);

				sampleWeights[i * 2 + 1] = weight;
				sampleWeights[i * 2 + 2] = weight;

				totalWeights += weight * 2;

				// To get the maximum amount of blurring from a limited number of
				// pixel shader samples, we take advantage of the bilinear filtering
				// hardware inside the texture fetch unit. If we position our texture
				// coordinates exactly halfway between two texels, the filtering unit
				// will average them for us, giving two samples for the price of one.
				// This allows us to step in units of two texels per sample, rather
				// than just one at a time. The 1.5 offset kicks things off by
				// positioning us nicely in between two texels.
				float sampleOffset = i * 2 + 1.5f;

				Vector2 delta = new Vector2(dx, dy) * sampleOffset;

				// Store texture coordinate offsets for the positive and negative taps.
				sampleOffsets[i * 2 + 1] = delta;
				sampleOffsets[i * 2 + 2] = -delta;
			}

			// Normalize the list of sample weightings, so they will always sum to one.
			for (int i = 0; i < sampleWeights.Length; i++)
			{
				// Dividing by the sum makes the weights add to 1, so the blur keeps overall
				// brightness.
				sampleWeights[i] /= totalWeights;
			}

			// Tell the effect about our new filter settings.
			weightsParameter.SetValue(sampleWeights);
			offsetsParameter.SetValue(sampleOffsets);

			// Draw the source image, blurring it horizontally.
			GScreen.device.SetRenderTarget(target);
			GScreen.Clear(Color.Transparent);
			using (GScreen.DrawBlock(Matrix.Identity, SpriteSortMode.Immediate, BlendState.AlphaBlend, effBlur))
			{
				GScreen.Draw(source, 0, 0);
			}
		}
		/// <summary>
		/// Computes 1/√(8π) × e^(−n²/32). n = 0 gives about 0.1995 and n = 4 about 0.121. The
		/// constant factor cancels when DrawGaussBlur normalizes.
		/// </summary>
		float ComputeGaussian(float n)
		{
			float theta = 4;
			return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
						   Math.Exp(-(n * n) / (2 * theta * theta)));
		}

		public override void Draw(bool active)
		{
			SPerformance.BeginBlock("SGame Draw");
			base.Draw(active);

			// Cursors are skipped during cinematics, while a transition renders to a target, and
			// in Challenge mode after victory.
			if (!_camera.InCinematic)
			if ( !ITransition.IsCurrentlyRenderingToTarget)
			if (_config.Mode != eGameMode.Challenge || !_partyStarted)
			foreach (var player in _players)
			{
				if (player.Config.UseController)
				{

					// A controller player's cursor hides when the crosshair is within 5 units of
					// the player.
					if ((player.CrossHairs - player.Position).LengthSquared() <= 25)
						continue;
				}
				var sp = _camera.WorldToScreen(player.CrossHairs, 0);
				// Corners spread with mana. At 50 of 100 mana and scale 2, modLength is 6 × 2 =
				// 12.
				float modLength = ease.Linear(0, CURSOR_CORNER, player.Mana, player.MaxMana()) * GScreen.Scale;
				Color clr;
				// Overheating shows maroon. Below 25 mana the colour fades toward dark orange,
				// reaching it fully at 0.
				if (player.Overheated)
					clr = Color.Maroon;
				else
					if (player.Mana < 25)
						clr = math.Fade(player.GetColor(), Color.DarkOrange, 25 - player.Mana, 25, null);
				else
				clr = player.GetColor();
				float cw = CURSOR_CORNER * GScreen.Scale;
				GScreen.DrawScaled(spriteCursor[0],
					(int)(sp.X - cw - modLength), (int)(sp.Y - cw - modLength), GScreen.Scale, clr);
				GScreen.DrawScaled(spriteCursor[1],
					(int)(sp.X + modLength), (int)(sp.Y - cw - modLength), GScreen.Scale, clr);
				GScreen.DrawScaled(spriteCursor[2],
					(int)(sp.X - cw - modLength), (int)(sp.Y + modLength), GScreen.Scale, clr);
				GScreen.DrawScaled(spriteCursor[3],
					(int)(sp.X + modLength), (int)(sp.Y + modLength), GScreen.Scale, clr);

				// When the class ability is ready, a pip sits diagonally past the cursor corner
				// matching the player's HUD corner.
				if(player.ClassAbility.CanTriggerNow())
				{
					Vector2 extLength;
					switch(_initPlayers.IndexOf(player))
					{
						case 0:
							extLength = new Vector2(-1, -1);
							break;
						case 1:
							extLength = new Vector2(1, -1);
							break;
						case 2:
							extLength = new Vector2(-1, 1);
							break;
						case 3:
							extLength = new Vector2(1, 1);
							break;
						default:
							extLength = Vector2.Zero;
							break;
					}
					// Moves the pip beyond the spread corner, plus a pixel gap and half the pip's
					// width.
					extLength *= modLength + (CURSOR_CORNER + 1) * GScreen.Scale + imgCursorPip.Width / 2;

					extLength += sp;
					GScreen.DrawCentered(imgCursorPip, (int)extLength.X, (int)extLength.Y, GScreen.Scale, clr);

				}
			}
			SPerformance.EndBlock();
		}

		/// <summary>
		/// Draws val bars stacked downward, each 8 wide and 18 tall on a 20-pixel pitch.
		/// </summary>
		private void DrawHealth(int val, int x, int y, Color clr)
		{
			int border = 2;
			int thick = 10;
			int length = 20;
			for (int i = 0; i < val; i++)
				GScreen.DrawRect(x + border, y + border + i * length, thick - border, length - border, clr);
		}

		/// <summary>
		/// Debug controls for spawning loot, killing enemies, god mode, level jumps, score and
		/// dummies.
		/// </summary>
		public override void GenerateDebugPanel(SDebug debugScene, InterfaceManager iface, LStackPanel pane)
		{
			int targetLevel = 20;
			var btGenerateLoot = new CButton(iface, "Spawn Loot");
			pane.Add(btGenerateLoot);
			btGenerateLoot.evClick += () =>
			{
				GenerateLeveledLoot(_floor);
				debugScene.RequestClose();
			};

			var btKill = new CButton(iface, "KILL");
			pane.Add(btKill);
			btKill.evClick += () =>
			{
				DebugKill();
			};

			pane.Add(new CRectangle(iface, Color.White) { Height = 1 });
			var cbGod = new CBoundCheckbox(iface, "God Mode", (i) => { GodMode = i; }, () => GodMode);
			pane.Add(cbGod);
			pane.Add(new CRectangle(iface, Color.White) { Height = 1 });

			var	txtLevel = new CNumberEntry(iface, g.font.Medium, targetLevel);
			txtLevel.Minimum = 1;
			txtLevel.IntegerOnly = true;
			pane.Add(txtLevel);
			txtLevel.SelectAllOnClick = true;

			var btGenerateLootAtLevel = new CButton(iface, "Spawn Loot of lvl");
			pane.Add(btGenerateLootAtLevel);
			btGenerateLootAtLevel.evClick += () =>
			{
				debugScene._form.Validate(status =>
				{
					
					targetLevel = txtLevel.GetInt(1);
					GenerateLeveledLoot(targetLevel);
					debugScene.RequestClose();
				});
				
			};

			var btKillToLevel = new CButton(iface, "Jump To lvl");
			pane.Add(btKillToLevel);
			btKillToLevel.evClick += () =>
			{
				debugScene._form.Validate(status =>
				{
					
					targetLevel = txtLevel.GetInt(1);
					DebugKill();
					// AdvanceLevel adds 1 + players/2 when the floor next advances, so only a
					// one-player game lands exactly on the entered level.
					_floor = targetLevel - 1;
					debugScene.RequestClose();
				});
			};
			
			var btAddScore = new CButton(iface, "+1000 pts");
			pane.Add(btAddScore);
			btAddScore.evClick += () =>
			{
				_players[0].Config.Score += 1000;
			};

			var btResetScores = new CButton(iface, "Reset Scores");
			pane.Add(btResetScores);
			btResetScores.evClick += () =>
			{
				var hscore = new HighScores();
				hscore.PopulateDefaultScores();
				hscore.CommitChanges();
				var anim = new AErrorText("Reset scores!", g.font.Medium, meas.ScreenHorizCenter(), 40);
				Animator.AddAnimation(anim);
			};

			var btSummonDummy = new CButton(iface, "Spawn Dummy");
			pane.Add(btSummonDummy);
			btSummonDummy.evClick += () =>
			{
				SummonEnemy(new MEnemy.Dummy(this, _room.NextSpawn(), 16, 16));
			};
		}

		/// <summary>
		/// Deals 999999 damage to every current enemy, bosses included.
		/// </summary>
		internal void DebugKill()
		{
			_enemies.ForEach((MActor act) =>
			{
				act.Damage(999999);
			});
		}



	}
}
