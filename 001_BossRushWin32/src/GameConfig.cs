/*
 * Keeps the game mode, random source and player list; Reset restores Normal mode, makes a new
 * Random and respawns each listed player.
 */
using System;
using System.Collections.Generic;

namespace BossRushWin32 {
    class GameConfig {
        public List<PlayerConfig> Players = new List<PlayerConfig>();
        public eGameMode Mode;
        public Random Rand;
        public bool SetupComplete;

        public GameConfig() {
            // The list is still empty here, so no player respawns.
            Reset();
            
        }
        public void Reset() {
            Mode = eGameMode.Normal;
            Rand = new Random();
            SetupComplete = true;
            foreach(var p in Players) {
                p.Respawn();
            }
        }
    }
}
