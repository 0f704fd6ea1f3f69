/*
 * Loads room maps from images. Each image is parsed pixel by pixel into a collision grid, a list
 * of enemy spawn cells, a start position, and waypoints ordered by angle around the start. Boss
 * maps are gathered from the maps/boss folder, and the armory is one fixed map. The static getters
 * choose among the maps at random, by floor, or from a seeded Random.
 */
using GameLib;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace BossRushWin32
{
    [AutoInitialize(AutoInitialize.eLoadBy.Immediate)]
    public partial class TRoom : IParsedImageAsset
    {
        [AutoInitialize(AutoInitialize.eLoadBy.Immediate)]
        public static FolderAssetBag<TRoom> _bossRooms = new FolderAssetBag<TRoom>("maps/boss", s => new TRoom(s), "xnb");
        public static TRoom _armory = new TRoom("maps/armory");
        public List<Position> Spawns = new List<Position>();
        public List<Position> Waypoints = new List<Position>();
        internal Grid<MRoom.eCollision, Position, VirtualPosition> Collisions;
        public Position PlayerStart;
        /// <summary>
        /// Known colours map to collision kinds. The start and waypoint colours below are read only
        /// as markers and are never written into the grid.
        /// </summary>
        protected override void _Parse(Color[,] clrs, int w, int h)
        {
            Dictionary<Color, MRoom.eCollision> dOrders = new Dictionary<Color, MRoom.eCollision>();
            dOrders.Add(new Color(0, 255, 0), MRoom.eCollision.Wall);
            dOrders.Add(new Color(0, 0, 255), MRoom.eCollision.Column);
            dOrders.Add(new Color(255, 0, 220), MRoom.eCollision.Elevator);
            dOrders.Add(new Color(255, 0, 0), MRoom.eCollision.Spawn);
            dOrders.Add(new Color(255, 106, 0), MRoom.eCollision.Breakaway); // Passable wall rgb(255,106,0)

            var cStart = new Color(255, 216, 0);
            var cWaypoint = new Color(128, 128, 128);

            // Every cell starts as None (floor) and only mapped colours change a cell, so waypoint,
            // start and unknown pixels stay floor; Wall is what Get returns outside the grid.
            Collisions = new Grid<MRoom.eCollision, Position, VirtualPosition>(w, h, MRoom.eCollision.Wall, Position.StaticConstructor, VirtualPosition.StaticConstructor);
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    var c = clrs[x, y];
                    var p = new Position(x, y);
                    if (dOrders.ContainsKey(c))
                    {
                        // Spawn cells are recorded in Spawns and are also marked as Spawn in the
                        // grid.
                        if (dOrders[c] == MRoom.eCollision.Spawn)
                            Spawns.Add(p);
                        Collisions.Set(p, dOrders[c]);
                    }
                    else if (c == cWaypoint)
                    {
                        // Store all the waypoints except the start
                        Waypoints.Add(p);
                    }
                    else if (c == cStart)
                        PlayerStart = p;
                }
            }
            // With no start pixel, the start falls back to the centre; a 40 by 30 map gives (20,
            // 15). This must come before the sort, because CompareWaypoints measures angles from
            // PlayerStart.
            if (PlayerStart == null)
                PlayerStart = new Position(w / 2, h / 2);

            Waypoints.Sort(CompareWaypoints);
        }
        private TRoom(string filePath) : base(filePath)
        {
        }
        /// <summary>
        /// Only valid after _Parse has created Collisions.
        /// </summary>
        public int Width => Collisions.W;
        public int Height => Collisions.H;


        public static TRoom GetBossRoom()
        {
            return _bossRooms.GetRandomIsh();
        }
        /// <summary>
        /// There are no small-room maps, so a non-boss floor also gets a boss room.
        /// </summary>
        public static TRoom GetSmalRoom()
        {
            return GetBossRoom();
        }
        public static TRoom RoomForFloor(int floor)
        {
            if (floor % TWaveBuilder.BOSS_EVERY == 0)
                return GetBossRoom();
            else
                return GetSmalRoom();
        }
        public static TRoom GetArmory()
        {
            return _armory;
        }
        /// <summary>
        /// Sorting a copy by Path makes the pick depend only on the seed, not on the order the
        /// folder bag holds its rooms, so the same seed yields the same room.
        /// </summary>
        public static TRoom GetBySeed(Random rand)
        {
            var sortedByName = util.CopyList<TRoom>(_bossRooms.Bag);
            sortedByName.Sort((a, b) => a.Path.CompareTo(b.Path));
            return util.Pick(rand, sortedByName);
        }

        /// <summary>
        /// Orders waypoints by the facing angle from PlayerStart to each point, so they run around
        /// the start in angle order.
        /// </summary>
        int CompareWaypoints(Position a, Position b)
        {
            float getAngle(Position p)
            {
                return math.FacingDirection(PlayerStart.ToVector(), p.ToVector());
            }
            return getAngle(a).CompareTo(getAngle(b));
        }
    }
}
