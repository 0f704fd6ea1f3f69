/*
 * Plays background music through the XNA MediaPlayer and fades it over 30-tick animations for
 * Stop, Pause and Resume. The target level is the saved music volume, read through TargetVolume by
 * Play and every fade. Only one fade is tracked in _anim. Each new fade is passed to
 * ReplaceAnimation together with the previous one, and Play cancels whatever fade is tracked
 * before starting a song at the target volume.
 */
namespace BossRushWin32
{
	using GameLib;

	[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
	public static class GMusic
	{
		[AutoInitialize(AutoInitialize.eLoadBy.PerAppConstructor)]
		public static MusicAsset Menu = new MusicAsset("music/Numinous Shine");
		[AutoInitialize(AutoInitialize.eLoadBy.PostProcessing)]
		public static MusicAsset Victory = new MusicAsset("music/Inspired");

		[AutoInitialize(AutoInitialize.eLoadBy.PostProcessing)]
		public static FolderAssetBag<MusicAsset> BossSongs = new FolderAssetBag<MusicAsset>("music/Boss", MusicAsset.StaticConstructor);

		public static float TargetVolume
		{
			get => g.Settings.MusicVolume;
			set
			{
				g.Settings.MusicVolume = value;
				// The setter applies the new level to MediaPlayer at once, so the playing song
				// changes without a fade.
				Microsoft.Xna.Framework.Media.MediaPlayer.Volume = g.Settings.MusicVolume;
			}
		}

		public static void Play(MusicAsset song)
		{
			_anim?.Cancel();
			Microsoft.Xna.Framework.Media.MediaPlayer.Volume = TargetVolume;
			Microsoft.Xna.Framework.Media.MediaPlayer.Play(song);
			CurrentlyPlaying = song;
		}
		/// <summary>
		/// Play sets this, and only a completed Stop fade clears it. Pause and Resume leave it
		/// unchanged.
		/// </summary>
		public static MusicAsset CurrentlyPlaying;

		static IAnimation _anim = null;
		public static void Stop()
		{
			// The fade starts from TargetVolume rather than the current volume, so stopping while
			// ducked first jumps back to the target level and then falls to 0.
			var anim = new AFor(30, (i) =>
			{
				Microsoft.Xna.Framework.Media.MediaPlayer.Volume = ease.Linear(TargetVolume, 0f, i, 30);
			});
			anim.evAnimationComplete += (a) =>
			{
				Microsoft.Xna.Framework.Media.MediaPlayer.Stop();
				CurrentlyPlaying = null;
			};
			_anim = AnimationManager.Global.ReplaceAnimation(_anim, anim);
		}

		public static void Pause()
		{
			var start = Microsoft.Xna.Framework.Media.MediaPlayer.Volume;
			// Pause ducks the music instead of silencing it. With the default volume of 0.75, the
			// fade ends at 0.09375.
			var target = TargetVolume / 8;
			var anim = new AFor(30, (i) =>
			{
				Microsoft.Xna.Framework.Media.MediaPlayer.Volume = ease.Linear(start, target, i, 30);
			});
			_anim = AnimationManager.Global.ReplaceAnimation(_anim, anim);
		}
		public static void Resume()
		{
			// The fade starts from whatever level the last fade left, so a resume halfway through
			// a pause climbs from that point.
			var start = Microsoft.Xna.Framework.Media.MediaPlayer.Volume;
			var anim = new AFor(30, (i) =>
			{
				Microsoft.Xna.Framework.Media.MediaPlayer.Volume = ease.Linear(start, TargetVolume, i, 30);
			});
			_anim = AnimationManager.Global.ReplaceAnimation(_anim, anim);
		}
	}
}
