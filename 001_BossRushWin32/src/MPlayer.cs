/*
 * The player-controlled ship. Each frame, CheckInputs reads either keyboard and mouse or a gamepad
 * through a CommandManager. It sets movement, drives both weapon slots, spends and regenerates
 * mana, fires the item and class abilities, and picks a facing point, with optional controller aim
 * assist. Within this class, mana and overheating are linked: draining mana to zero overheats both
 * weapons, and refilling it past the cap clears that. Damage hits the shield before HP. Death
 * starts a colour fade that makes ReadyForCleanup true when it finishes, and Revive undoes that.
 * SaveSettings writes HP, weapons and item back into PlayerConfig, which the constructor reads
 * from.
 */
using GameLib;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;


namespace BossRushWin32 {
  class MPlayer : MActor {
    // A player has a specific ship/mode "template" that determines their stats
    public TShip Template;

    /// <summary>
    /// Starts as NaN so the first UpdateLookAt snaps the crosshair to the look point instead of
    /// easing in from a meaningless position.
    /// </summary>
    public Vector2 CrossHairs = new Vector2(float.NaN, float.NaN);
    public Vector2 Target;
    /// <summary>
    /// Smoothed copy of Target, moved toward it in UpdateLookAt through RollingAverage with a
    /// factor of 30.
    /// </summary>
    public Vector2 _LaggedTarget;

    /// <summary>
    /// Backing field for Shield; writing it directly skips the MaxHP cap that the property setter
    /// applies.
    /// </summary>
    public int _shield;

    /// <summary>
    /// Starts at MaxMana; UseMana and GainMana keep it between 0 and MaxMana.
    /// </summary>
    public int Mana;

    public MWeapon Weapon;

    public MWeapon Secondary;

    private Vector2 _prevFace = Vector2.Zero;

    /// <summary>
    /// Frames left before mana regenerates again; UseMana sets it to 45 and CheckInputs counts it
    /// down.
    /// </summary>
    private int _regenCountdown;

    // Tracks whether we're in overheat mode
    public bool Overheated;

    public PlayerConfig Config;
    
    /// <summary>
    /// Each command below is bound to a trigger in the constructor, to keyboard and mouse or to a
    /// gamepad, depending on PlayerConfig.
    /// </summary>
    private CommandManager _cmdManager = new CommandManager();
    private ICommand cmdPrimaryTrigger = new ICommand();
    private ICommand cmdAltTrigger = new ICommand();
    private ICommand cmdPrimaryHeld = new ICommand();
    private ICommand cmdAltHeld = new ICommand();
    
    private ICommand cmdClassPower = new ICommand();
    private ICommand cmdUseItem = new ICommand();

    public bool Ghosting = false;

    // Indicates whether the player is temporarily invulnerable
    public bool Invincible = false;

    // Keeps track of the enemy we were previously locked onto
    // Used to help positional locking and prevent jittering
    private MActor _prevAimAt = null;

    private AColorFade _fade = null;
    /// <summary>
    /// Set by the death fade's completion handler and cleared again by Revive.
    /// </summary>
    private bool _readyForCleanup = false;

    private Vector2 _lookAt = Vector2.Zero;

    /// <summary>
    /// Returned by GetColor while dead; the death fade rewrites it every step through its binding.
    /// </summary>
    private Color _deathColor = Color.White;

    public MAbility ClassAbility;

    public MAbility ItemAbility;

    public delegate void ModeSwitchedHandler(TShip mode);
    public event ModeSwitchedHandler evModeSwitched;
    public delegate void AbilityChangedHandler(MAbility ability);
    public event AbilityChangedHandler evItemChanged;
    public event AbilityChangedHandler evItemUsed;

    /// <summary>
    /// Offsets from the bullet spawn point, drawn while a weapon charges; CheckInputs keeps at most
    /// nine entries.
    /// </summary>
    private List<Vector2> _chargeParticles = new List<Vector2>();

    public delegate void PlayerEventHandler(MPlayer player);
    public event PlayerEventHandler evDead;
    public event PlayerEventHandler evRevived;

    /// <summary>
    /// Starts with full mana. The item ability exists only if the config names an item, so
    /// ItemAbility may be null.
    /// </summary>
    public MPlayer(PlayerConfig conf, SGame game) : base(game, Vector2.Zero, 13, 12) {
      Config = conf;
      
      Template = conf.Ship;

      Mana = MaxMana();

      if (conf.Primary != null) {
        SetWeapon(TWeapon.eSlot.Primary, conf.Primary);
      }
      if (conf.Secondary != null) {
        SetWeapon(TWeapon.eSlot.Secondary, conf.Secondary);
      }

      // Class ability
      ClassAbility = new MAbility(this, Config.Ship.ClassAbility, true, Config.Ship.ClassCooldown, 0);

      // Item ability
      if(Config.Item != null) {
        ItemAbility = new MAbility(this, Config.Item, false, 1, Config.ItemCount);
      }

      _deathColor = Config.ShipColor;

      // Commands
      if (Config.UseKeyboard) {
        // Because this is an if/else, keyboard bindings win when both UseKeyboard and
        // UseController are set.
        _cmdManager.Add(cmdPrimaryTrigger, new ITrigger.MouseDown(true));
        _cmdManager.Add(cmdAltTrigger, new ITrigger.MouseDown(false));
        _cmdManager.Add(cmdPrimaryHeld, new ITrigger.MouseHeld(true));
        _cmdManager.Add(cmdAltHeld, new ITrigger.MouseHeld(false));
        _cmdManager.Add(cmdUseItem, new ITrigger.KeyPress(Keys.LeftControl));
        _cmdManager.Add(cmdClassPower, new ITrigger.KeyPress(Keys.Space));
      }
      else if(Config.UseController)
      {
        // A trigger counts as pulled at 0.1 and held at 0.5, so a light squeeze fires once without
        // counting as held.
        _cmdManager.Add(cmdPrimaryTrigger, new ITrigger.PadTriggerPulled(Config.Controller, ePadSide.Right, 0.1f));
        _cmdManager.Add(cmdAltTrigger, new ITrigger.PadTriggerPulled(Config.Controller, ePadSide.Left, 0.1f));
        _cmdManager.Add(cmdPrimaryHeld, new ITrigger.PadTriggerHeld(Config.Controller, ePadSide.Right, 0.5f));
        _cmdManager.Add(cmdAltHeld, new ITrigger.PadTriggerHeld(Config.Controller, ePadSide.Left, 0.5f));
        _cmdManager.Add(cmdUseItem, new ITrigger.PadButtonPressed(Config.Controller, eButton.LBumper));
        _cmdManager.Add(cmdClassPower, new ITrigger.PadButtonPressed(Config.Controller, eButton.RBumper));
      }
    }

    /// <summary>
    /// Does nothing while dead or ghosting, so dead or ghosting players neither move, shoot nor
    /// regenerate mana.
    /// </summary>
    public void CheckInputs(SGame game, AnimationManager anim, Camera camera, List<Bullet> enemyBullets) {

      if (IsDead() == false && Ghosting == false) {

        // Read movement input
        if (Config.UseController) {
          Vector2 stick = Config.Controller.Stick(ePadSide.Left);
          if(stick.LengthSquared() > 0.1f) {
            // Stick Y is negated because screen Y grows downward; inputs within the 0.1
            // squared-length deadzone leave Delta unchanged.
            Delta = new Vector2(stick.X, -stick.Y) * Template.Speed;
          }
        }

        if (Config.UseKeyboard) {
          // Each axis is set on its own, so diagonals are not normalised. With Speed 3, holding W
          // and A gives (-3, -3). Keys override the stick axis they touch.
          if (GKeyboard.held(Keys.A)) {
            Delta.X = -Template.Speed;
          }
          else if (GKeyboard.held(Keys.D)) {
            Delta.X = Template.Speed;
          }

          if (GKeyboard.held(Keys.W)) {
            Delta.Y = -Template.Speed;
          }
          else if (GKeyboard.held(Keys.S)) {
            Delta.Y = Template.Speed;
          }
        }

        // Read fire input
        int mana = 0;
        if (Weapon != null) {
          bool trigPull = _cmdManager.IsCommandRequested(cmdPrimaryTrigger);
          if (trigPull) {
            mana += Weapon.OnTriggerPull(anim, game, this);
          }
          bool trigHeld = _cmdManager.IsCommandRequested(cmdPrimaryHeld);
          // Update runs every frame, held or not, so weapons can advance charge or cooldown state
          // between pulls.
          mana += Weapon.Update(_game, anim, trigHeld, this);
        }

        if (Secondary != null) {
          bool trigPull = _cmdManager.IsCommandRequested(cmdAltTrigger);
          if (trigPull) {
            mana += Secondary.OnTriggerPull(anim, game, this);
          }
          bool trigHeld = _cmdManager.IsCommandRequested(cmdAltHeld);
          mana += Secondary.Update(_game, anim, trigHeld, this);
        }

        // Update charge particles
        if(ChargingWeapon) {
          // Dropping the oldest entry before adding a new one caps the list at nine.
          if(_chargeParticles.Count > 8) {
            _chargeParticles.RemoveAt(0);
          }
          if(g.Tick % 2 == 0) {
            // Picks a random angle within half a turn centred on Rotation, so particles appear in
            // front of the ship. Next(5, 8) gives a distance of 5 to 7.
            float dir = (float)g.rand.NextDouble() * math.fPI - math.fPI / 2 + Rotation;
            int dist = g.rand.Next(5, 8);
            _chargeParticles.Add(math.DirectionToVector(dir) * dist);
          }

          for(int i = 0; i < _chargeParticles.Count; i++) {
            // Shrinks each offset toward the spawn point every frame, for example 7, then 6.3,
            // then 5.67.
            _chargeParticles[i] *= 0.9f;
          }
        }
        else { _chargeParticles.Clear(); }


        // Use mana
        UseMana(mana);


        // Check for ability use
        if (ItemAbility != null && ItemAbility.CanTriggerNow() && _cmdManager.IsCommandRequested(cmdUseItem)) {
          ItemAbility.Trigger(_game, enemyBullets);
          if(evItemUsed != null) { evItemUsed(ItemAbility); }
        }
        if (ClassAbility != null && ClassAbility.CanTriggerNow() && _cmdManager.IsCommandRequested(cmdClassPower)) {
          ClassAbility.Trigger(_game, enemyBullets);
        }

        // Update regen stuff
        if (_regenCountdown <= 0) {
          GainMana(SGame.GodMode ? 10 : 1);
        }
        else {
          _regenCountdown--;
        }

        // Calculate where to look at
        if (Config.UseKeyboard) {
          Vector2 mousePos = camera.ScreenToWorld(GMouse.x, GMouse.y);
          LookAt(mousePos);
        }
        else if (Config.UseController) {
          // First, read the analog stick
          Vector2 aim = Config.Controller.Stick(ePadSide.Right);
          // X is negated here and aim is subtracted from Position below. Together these give
          // Position + (stickX, -stickY), so the ship faces where the stick points on screen.
          aim.X = -aim.X;

          // Apply aim assist if we're setup for it
          if(Config.AimAssist == PlayerConfig.eAimAssist.Full || (Config.AimAssist != PlayerConfig.eAimAssist.None && aim.LengthSquared() > 0.1f)) {

            // Full aim assist always takes priority over other settings
            bool stickAiming = Config.Controller.Stick(ePadSide.Right).LengthSquared() > 0.1f;
            Distributor<MActor> aimAssistTargets = new Distributor<MActor>(null);
            float curStickAngle = math.FacingDirection(aim);
            // The default of pi + 1, used by Full with an idle stick, is wider than half a turn.
            // Light narrows the cone to 0.5 and Heavy to 1.0.
            float threshold = math.fPI + 1.0f;
            if (Config.AimAssist == PlayerConfig.eAimAssist.Light) {
              threshold = 0.5f;
            }
            else if(Config.AimAssist == PlayerConfig.eAimAssist.Heavy) {
              threshold = 1.0f;
            }
            else if(Config.AimAssist == PlayerConfig.eAimAssist.Full && stickAiming == true) {
              threshold = 1.0f;
            }

            foreach (MActor enemy in _game.Enemies) {
              if (enemy is MBoss.SubPiece) { continue; } // Don't autotarget boss pieces
              // Points from the enemy to the player, the same convention as aim, so it can be
              // compared with curStickAngle.
              Vector2 diffCenterMass = Position - enemy.Position;
              float directionCenterMass = math.FacingDirection(diffCenterMass);

              // Don't target anything that's outside the aim threshold
              if (Math.Abs(math.DiffBetweenDirections(curStickAngle, directionCenterMass)) >= threshold) { continue; }

              // Each candidate is keyed by its squared distance truncated to int, and
              // GetLowestNode picks by that key.
              aimAssistTargets.AddNode(enemy, (int)diffCenterMass.LengthSquared());
            }

            MActor aimAt = aimAssistTargets.GetLowestNode(null);

            // If we're using full aim assist and we have more than one target available, jitter reduction is applied
            // This is applied because the aim bias "fights" the player for control of facing direction, and an automatic pick like this is not usually
            // what the player wants (they typically want to kill a different target)
            if (stickAiming == false && aimAt != null && _prevAimAt != null && aimAt != _prevAimAt && !_prevAimAt.IsDead()) {
              float distToNewTarget = Vector2.Distance(aimAt.Position, Position);
              if (Vector2.Distance(_prevAimAt.Position, Position) < distToNewTarget * 1.25f) {
                aimAt = _prevAimAt;
              }
            }

            if (aimAt != null) {
              aim = Position - aimAt.Position;
              aim.Normalize();
            }
            // Stored even when null, so the jitter check only applies after two consecutive frames
            // with a target.
            _prevAimAt = aimAt;
          }
          
          // An idle stick keeps the last facing instead of snapping to a zero direction.
          if (aim.LengthSquared() < 0.1f) {
            aim = _prevFace;
          }

          // The look point is placed a quarter of the screen height away along aim.
          LookAt(Position - new Vector2(aim.X, aim.Y) * (GScreen.height / 4));

          _prevFace = aim;
        }

        // Runs for both input types, so Target, CrossHairs and Rotation update every live frame.
        UpdateLookAt();
      }
    }

    public override int MaxHP() {
      if (Template == null) { return 1; }
      return Template.MaxHP;
    }

    public int Shield {
      get { return _shield; }
      // Values above MaxHP are cut to MaxHP. Negative values pass through, which is why Damage
      // clamps to zero itself.
      set {
        _shield = value;
        if(_shield > MaxHP()) {
          _shield = MaxHP();
        }
      }
    }

    public bool WantsToPause() {
      if (Config.UseController) {
        // A disconnected controller always asks to pause.
        if (Config.Controller.Connected == false) { return true; }
        return Config.Controller.WasButtonPressed(eButton.Start);
      }
      if (Config.UseKeyboard) {
        return GKeyboard.press(Keys.Escape);
      }
      return false;
    }

    // Just exists so that people can heal their players
    public void Heal(int amount) {
      // Clamped so healing never exceeds the current template's MaxHP.
      HP += amount;
      if(HP > MaxHP()) {
        HP = MaxHP();
      }
    }

    public override int Damage(int amount) {
      if(SGame.GodMode) { return 0; }

      int actualDmg = 0;
      // A positive shield absorbs the whole hit and returns 0, even if the hit is larger. With
      // shield 3, a hit of 5 leaves shield 0 and HP untouched. I-frames follow either way.
      if(Shield > 0 && IsInvincible() == false) {
        Shield -= amount;
        if(Shield < 0) {
          Shield = 0;
        }
        GiveIFrames();
      }
      else {
        int oldHP = HP;
        actualDmg = base.Damage(amount);
        // The hit sound plays only when HP dropped without reaching zero; the death sound comes
        // from OnDead.
        if(HP < oldHP && HP > 0) {
          GSound.Play(GSound.Game.PlayerHit);
        }
      }

      return actualDmg;
    }

    protected override void onBulletHit(Bullet b, int actDmg) {
      // The screen shake and flicker only happen when damage reached HP, not when the shield
      // soaked it.
      if(actDmg > 0) {
        AnimateImpact(b.Direction);
      }

      base.onBulletHit(b, actDmg);
    }

    public void AnimateImpact(float direction) {
      if (IsDead()) { return; }
      _game.WorldAnimator.AddAnimation(new AScreenShake(_game.Cam, math.DirectionToVector(direction) * 4));
      _game.WorldAnimator.AddAnimation(new AScreenFlicker(Color.Maroon));
    }

    public override void OnDead() {
      GSound.Play(GSound.Game.PlayerDied);
      // evDead is raised before score, HP and gear are cleared, so handlers still see the player's
      // last state.
      if(evDead != null) { evDead(this); }

      // Lose all score
      Config.Score = 0;
      Config.HP = 0;

      // The primary slot is set to a weapon built from a default TWeapon instead of null, while
      // the secondary and the item are dropped.
      Weapon = new MWeapon(new TWeapon(), this);
      Secondary = null;

      ItemAbility = null;

      // Fade and queue up for removal after a few seconds
      _fade = new AColorFade(Config.ShipColor, Color.Transparent, 180);
      _fade.evAnimationComplete += (IAnimation a) => { _readyForCleanup = true; };
      _fade.Bind(c => _deathColor = c);
      _game.WorldAnimator.AddAnimation(_fade);
    }

    public void Revive() {
      // Cancelling the fade stops it from overwriting _deathColor. Overheated, weapons and items
      // are not restored here, and mana starts empty.
      if(_fade != null) { _fade.Cancel(); }
      HP = MaxHP();
      Mana = 0;
      _deathColor = Config.ShipColor;
      _readyForCleanup = false;
      if(evRevived != null) { evRevived(this); }
      Config.Respawn();
    }

    protected override bool UseDetailedCollision {
      get { return true; }
    }

    /// <summary>
    /// If the move hits a wall, the motion is replaced by the average of the original vector and a
    /// same-length vector along the wall's direction. Kickback is added, then X and Y are reapplied
    /// separately through ApplyDelta so each axis can still stop at walls.
    /// </summary>
    protected override void onWallCollision(Vector2 orig, ref Vector2 diff) {

      MRoom room = _game.Room;
      float direction = math.FacingDirection(orig);
      float? wall;
      if(room.CircleCollideWall(Position + orig, direction, (int)CollisionRadius, out wall) == false) { return; }

      if(wall.HasValue) {
        // Deflect the vector and then add it to the diff
        float length = orig.Length();
        Vector2 deflect = math.DirectionToVector(wall.Value) * length;

        Vector2 merge = orig * 0.5f + deflect * 0.5f;

        Vector2 diffX = new Vector2(merge.X + Kickback.X, 0);
        Vector2 diffY = new Vector2(0, merge.Y + Kickback.Y);

        bool dummy = false;
        diffX = ApplyDelta(room, diffX, ref dummy);
        diffY = ApplyDelta(room, diffY, ref dummy);

        diff = new Vector2(diffX.X, diffY.Y);
      }
    }

    public override bool ReadyForCleanup() {
      return _readyForCleanup;
    }

    public void LookAt(Vector2 pos) {
      if (IsDead()) { return; }

      _lookAt = pos;
    }

    /// <summary>
    /// Target is the look point clamped to 400 units from the player. A point 1000 units to the
    /// right gives a Target 400 to the right.
    /// </summary>
    internal void UpdateLookAt() {
      Vector2 diff = _lookAt - Position;

      // Set the crosshair position
    	if(diff.Length() > 400) {
    	  Target = Position + Vector2.Normalize(diff) * 400;
      }
      else {
        Target = Position + diff;
      }
      _LaggedTarget = math.RollingAverage(_LaggedTarget, Target, 30);

      const float dist = 150;
      const int CROSS_LAGFRAMES = 6;
      if (Config.UseKeyboard || float.IsNaN(CrossHairs.X) || float.IsNaN(CrossHairs.Y)) {
        CrossHairs = _lookAt;
      }
      else {
    	  // On a controller, the crosshair eases toward a point 150 units out along the facing,
    	  // over 6 frames, instead of jumping.
    	  CrossHairs = ease.Ease2D(ease.Linear, CrossHairs, Position + Vector2.Normalize(diff) * dist, 1, CROSS_LAGFRAMES);
      }

      // Set the object's rotation
      Rotation = math.FacingDirection(diff);
    }

    internal void SaveSettings() {
      // Mirrors the constructor's inputs, so a new MPlayer built from Config restores this weapon,
      // item and charge state.
      Config.HP = HP;
      Config.Primary = Weapon == null ? null : Weapon.Template;
      Config.Secondary = Secondary == null ? null : Secondary.Template;

      if(ItemAbility != null) {
        Config.Item = ItemAbility.Ability;
        Config.ItemCount = ItemAbility.Charges;
      }
      else {
        Config.Item = null;
        Config.ItemCount = 0;
      }
    }

    public void ChangeMode(TShip mode) {
      Template = mode;
      BulletCollisionRadius = mode.BulletCollisionRadius;
      CollisionRadius = mode.CollisionRadius;
      // Resets the shield to the new mode's value. The setter caps it using MaxHP, which now reads
      // the new template.
      Shield = mode.Shield;
      if(evModeSwitched != null) { evModeSwitched(mode); }
    }

    public MWeapon GetWeapon(TWeapon.eSlot slot) {
      if (slot == TWeapon.eSlot.Primary) { return Weapon; }
      return Secondary;
    }

    public TWeapon SwapWeapon(TWeapon template) {
      // Returns the template previously in that slot, or null, so callers can hand the old weapon
      // back.
      TWeapon slotted = (GetWeapon(template.Slot) == null ? null : GetWeapon(template.Slot).Template);
      SetWeapon(template.Slot, template);
      return slotted;
    }

    public void SetWeapon(TWeapon.eSlot slot, TWeapon template) {
      // Always builds a fresh MWeapon, so any charge or cooldown state in the replaced weapon is
      // lost.
      MWeapon wpn = new MWeapon(template, this);
      if (slot == TWeapon.eSlot.Primary) { Weapon = wpn; }
      else { Secondary = wpn; }
    }

    public void UnloadWeapons(SGame game, bool allRares) {
      if(Weapon != null) { Weapon.Unload(game, allRares); }
      if(Secondary != null) { Secondary.Unload(game, allRares); }
    }

    public override void CheckEnemyCollision(MActor actor) {
      // Contact damage with enemies applies only in single-player games.
      if (_game._config.Players.Count == 1 && CollidesWith(actor)) {
        Damage(1);
      }
    }

    public override int GetCooldown() {
      return Template.WeaponCool;
    }
    public override float GetMaxSpeed() {
      return Template.Speed;
    }
    public override ImageAsset GetImage() {
      return Template.Image;
    }
    public override float GetScale() {
      // Scales the sprite so it draws 128 units wide whatever its source width.
      return 128.0f / Template.Image.Width;
    }

    public override int GetInvulnFrames() {
      // Player has lots of invuln frames because they can just tap a direction and then jump off the map
      return 40;
    }

    public override Color GetColor() {
      Color self = Config.ShipColor;
      if(IsDead()) {
        // Dead players use the fading death colour, ghosting halves the colour, and at 1 HP the
        // colour pulses toward maroon.
        return _deathColor;
      }
      if(Ghosting) {
        self *= 0.5f;
      }
      if (HP == 1) {
        return cycle.Pulse(self, Color.Maroon, g.Tick, 80);
      }
      return self;
    }

    public int MaxMana() {
      return 100;
    }

    public void UseMana(int amount) {
      // Zero or negative costs do nothing, so they neither drain mana nor delay regeneration.
      if(amount <= 0) { return; }

      Mana -= amount;
      if(Mana <= 0) {
        Mana = 0;
        Overheated = true;
        if(Weapon != null) { Weapon.Overheated = Overheated; }
        if(Secondary != null) { Secondary.Overheated = Overheated; }
      }
      _regenCountdown = 45;
    }

    public void GainMana(int amount) {
      int max = MaxMana();
      Mana += amount;
      // Overheating clears only when a gain pushes mana above the cap, not when it lands exactly
      // on it.
      if(Mana > max) {
        Mana = max;
        Overheated = false;
        if(Weapon != null) { Weapon.Overheated = Overheated; }
        if(Secondary != null) { Secondary.Overheated = Overheated; }
      }
    }

    public override bool IsInvincible() {
      return Invincible || base.IsInvincible();
    }
    protected override float SlowAmount() {
      return 2.0f;
    }

    public void SetItemAbility(MAbility ability) {
      ItemAbility = ability;
      if (evItemChanged != null) { evItemChanged(ability); }
    }

    private bool ChargingWeapon {
      get { return (Weapon != null && Weapon.Charging) || (Secondary != null && Secondary.Charging); }
    }
    public override void Draw(Camera cam) {
      base.Draw(cam);

      if(ChargingWeapon) {
        // Particles are drawn 3 units ahead of the bullet spawn point, along the current rotation.
        Vector2 bullStart = GetBulletSpawnPosition();
        bullStart += math.DirectionToVector(Rotation) * 3;

        foreach(Vector2 particle in _chargeParticles) {
          GScreen.DrawCenterRotated(imgs.pixel, bullStart + particle, Rotation);
        }
      }
    }
  }
}
