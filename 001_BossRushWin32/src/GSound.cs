/*
 * Routes sound effects through the saved effects volume and groups the game's sound assets by use.
 * Every Play overload multiplies its own volume by Volume before calling SoundEffect.Play.
 * PlayThrottled adds a per-effect cooldown measured in GameEngine ticks and kept in _delays, so a
 * sound fired every frame is heard at most once per delay. The nested Weapon and Game classes only
 * hold asset references, each tagged with an AutoInitialize load phase.
 */
namespace BossRushWin32
{
	using Microsoft.Xna.Framework.Audio;
	using System.Collections.Generic;
	using System.Linq;
	using GameLib;

	[AutoInitialize(AutoInitialize.eLoadBy.PostProcessing)]
	public static class GSound
	{
		#region Sound Variability
		/// <summary>
		/// Maps each throttled effect to the first tick at which it may play again. Only
		/// PlayThrottled reads or writes it.
		/// </summary>
		static Dictionary<SoundEffect, int> _delays = new Dictionary<SoundEffect, int>();
		/// <summary>
		/// Nothing here passes this value to XNA, so a change affects only sounds started after it.
		/// </summary>
		public static float Volume
		{
			get => g.Settings.EffectsVolume;
			set
			{
				g.Settings.EffectsVolume = value;
			}
		}
		public static void Play(SoundEffect eff)
		{
			eff.Play(Volume, 0, 0);
		}
		/// <summary>
		/// The caller's volume is a factor on top of Volume: 0.5 with the default 0.75 plays at
		/// 0.375. Pitch and pan go to SoundEffect.Play unchanged.
		/// </summary>
		public static void Play(SoundEffect eff, float volume, float pitch, float pan)
		{
			eff.Play(Volume * volume, pitch, pan);
		}
		public static void Play(SoundEffect eff, float volume)
		{
			eff.Play(Volume * volume, 0, 0);
		}

		public static void PlayThrottled(SoundEffect eff, float volume, float pitch, float pan, int delay)
		{
			// The sound is dropped while its stored tick is still ahead of GameEngine.Tick. With
			// delay 10 at tick 100 the entry becomes 110. A call at tick 105 returns, and a call
			// at tick 110 plays and stores 120.
			if(_delays.Keys.Contains(eff))
			{
				if(_delays[eff] > GameEngine.Tick)
					return;
				// The expired entry is removed so that the Add below does not throw on a duplicate
				// key.
				_delays.Remove(eff);
			}
			Play(eff, volume, pitch, pan);
			_delays.Add(eff, GameEngine.Tick + delay);
		}
		/// <summary>
		/// Plays at full relative volume, with no pitch shift and centre pan.
		/// </summary>
		public static void PlayThrottled(SoundEffect eff, int delay)
		{
			PlayThrottled(eff, 1, 0, 0, delay);
		}
		#endregion

		[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
		public static class Weapon
		{
			[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
			public static FolderIdAssets<SoundAsset> Light = new FolderIdAssets<SoundAsset>("sound/light", SoundAsset.StaticConstructor);
			[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
			public static FolderIdAssets<SoundAsset> Medium = new FolderIdAssets<SoundAsset>("sound/med", SoundAsset.StaticConstructor);
			[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
			public static FolderIdAssets<SoundAsset> Heavy = new FolderIdAssets<SoundAsset>("sound/heavy", SoundAsset.StaticConstructor);
			[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
			public static SoundAsset Default = new SoundAsset("sound/pew");

			public static SoundAsset Drop = new SoundAsset("sound/drop");
		}

		[AutoInitialize(AutoInitialize.eLoadBy.PostProcessing)]
		public static class Game
		{
			public static SoundAsset EnemyHit = new SoundAsset("sound/enemyhit");
			public static SoundAsset PlayerHit = new SoundAsset("sound/playerhit");
			public static SoundAsset PlayerDied = new SoundAsset("sound/defeat");

			public static SoundAsset FireEffect = new SoundAsset("sound/fire");

			public static SoundAsset ShockWave = new SoundAsset("sound/shockwave");

			public static SoundAsset Freeze = new SoundAsset("sound/freeze");
			public static SoundAsset Slow = new SoundAsset("sound/slow");
			public static SoundAsset BlackHole = new SoundAsset("sound/blackhole");
			public static SoundAsset ClearScreen = new SoundAsset("sound/clear");
			public static SoundAsset Summon = new SoundAsset("sound/summon");

			[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
			public static FolderIdAssets<SoundAsset> Explosions = new FolderIdAssets<SoundAsset>("sound/explosion", SoundAsset.StaticConstructor);

			public static SoundAsset Alarm = new SoundAsset("sound/alarm");

			public static SoundAsset Coin = new SoundAsset("sound/coin");
			public static SoundAsset Health = new SoundAsset("sound/health");
			public static SoundAsset Pickup = new SoundAsset("sound/pickup");

			public static SoundAsset Charge = new SoundAsset("sound/charge");
			public static SoundAsset Mortar = new SoundAsset("sound/mortar");
		}
	}
}
