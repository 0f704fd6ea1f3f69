/*
 * Holds one player's settings and run state. Respawn clears weapons, item and score and refills HP
 * from the ship; Reset also zeroes the high score, and SetShip calls Reset. The Controller setter
 * keeps each pad's Assigned flag matching whether a player holds it.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BossRushWin32 {
    class PlayerConfig {
        public int ID;
        private OGamePad _controller;
        public bool UseController { get { return Controller != null; } }
        public bool UseKeyboard;
        TShip _ship = TShip.Triangle ;
        public TShip Ship { get { return _ship; } }
        public enum eAimAssist { None, Light, Heavy, Full }
        public eAimAssist AimAssist = eAimAssist.Light;
        public bool AnyWeapon { get { return Primary != null || Secondary != null; } }
        public Color ShipColor = Color.White;
        public OGamePad Controller {
            get { return _controller; }
            set {
                // The old pad is freed before the new one is marked, so setting null frees it and
                // setting the same pad again leaves it assigned.
                if(_controller != null) { _controller.Assigned = false; }
                _controller = value;
                if(_controller != null) { _controller.Assigned = true; }
            }
        }
        public void ToggleAimAssist() {
            if(AimAssist == eAimAssist.None) {
                AimAssist = eAimAssist.Light;
            } else if(AimAssist == eAimAssist.Light) {
                AimAssist = eAimAssist.Heavy;
            } else if(AimAssist == eAimAssist.Heavy) {
                AimAssist = eAimAssist.Full;
            } else if(AimAssist == eAimAssist.Full) {
                AimAssist = eAimAssist.None;
            }
        }

        public TWeapon Primary = new TWeapon();
        public TWeapon Secondary;
        public TAbility Item;
        public int ItemCount;
        public int HP = 5;
        public void Respawn() {
            Primary = new TWeapon();
            Secondary = null;
            Item = null;
            ItemCount = 0;
            // HP comes from the ship's MaxHP, so the field's starting 5 holds only until the first
            // respawn.
            HP = _ship.MaxHP;
            Score = 0;
        }
        public void Reset() {
            Respawn();
            HighScore = 0;
        }
        public PlayerConfig(int id) {
            ID = id;
            // Only player 1 takes the default aim level from settings; the others start at Light.
            if(id == 1) {
                AimAssist = g.Settings.DefaultAim;
            }
        }
        public void SetShip(TShip ship) {
            _ship = ship;
            // Reset also clears HighScore, so a ship change starts the record over.
            Reset();
        }

        int _score;
        public int Score { 
            get { return _score; } 
            set { 
                _score = value;
                // HighScore keeps the largest value ever assigned: scoring 10 and then respawning
                // to 0 leaves HighScore at 10.
                if(_score > HighScore) {
                    HighScore = _score;
                }
            } 
        }
        public int HighScore;
    }
}
