/*
 * Builds a playable room from a TRoom template and answers collision, line-of-sight and drawing
 * queries for it. The constructor copies the template's cells into a live collision grid, makes a
 * Breakable for each Breakaway cell, queues the template's spawn points in shuffled order, and
 * traces the outlines of wall, column and elevator regions into WallDrawer lists. World
 * coordinates become cells by dividing by SCALE, and Wall, Column and Breakaway cells are treated
 * as solid. Breakables share that grid with the queries: destroying one sets its cell to None, and
 * a reset sets it back to Breakaway. Waypoint helpers read the template's waypoint list and use
 * CanSee to pick a visible one.
 */
using GameLib;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;


namespace BossRushWin32
{
    [AutoInitialize(AutoInitialize.eLoadBy.All)]
    class MRoom
    {
        /// <summary>
        /// IsCollidable treats Wall, Column and Breakaway as solid; None, Elevator and Spawn can be
        /// walked through but are drawn differently.
        /// </summary>
        public enum eCollision { None, Wall, Column, Elevator, Spawn, Breakaway }
        public delegate void RoomGenerator(Grid<eCollision, Position, VirtualPosition> collisions, int w, int h);

        /// <summary>
        /// World pixels per grid cell, so cell (3,2) has its center at (3*32+16, 2*32+16) =
        /// (112,80).
        /// </summary>
        public const int SCALE = 32;
        /// <summary>
        /// Frames are 64 pixels square and are drawn at scale 0.5, so each frame covers exactly one
        /// 32-pixel cell.
        /// </summary>
        public static SpriteSheet sprBreakable = new SpriteSheet("maps/breakable", SCALE * 2, SCALE * 2, true, true);

        /// <summary>
        /// The room's live collision state, which Breakables rewrite as they are destroyed and
        /// respawned.
        /// </summary>
        private Grid<eCollision, Position, VirtualPosition> _collision;
        private Color _wall;
        private Color _groundColor;

        /// <summary>
        /// Each WallDrawer is one closed outline traced by FollowWall; LinesForCollision decides
        /// which of these three lists it joins.
        /// </summary>
        public List<WallDrawer> Walls = new List<WallDrawer>();
        public List<WallDrawer> Columns = new List<WallDrawer>();
        public List<WallDrawer> Elevators = new List<WallDrawer>();

        private TRoom Template;
        public Vector2 PlayerStart;

        /// <summary>
        /// One wall color and one ground tint are picked at random per room in the constructor.
        /// </summary>
        static Color[] WallColors = { Color.Green, Color.Yellow, Color.LightBlue, Color.Cyan, Color.HotPink, Color.Lime };
        static Color[] FloorColors = { Color.Green, Color.Yellow, Color.LightBlue, Color.Cyan, Color.HotPink, Color.Lime };

        /// <summary>
        /// Marks which faces of a floor cell already lie on a traced outline, so each edge is
        /// traced only once and FollowWall can tell when a loop has closed.
        /// </summary>
        class Visited
        {
            public bool N;
            public bool S;
            public bool E;
            public bool W;

            /// <summary>
            /// Any direction other than W, N or E reads the S flag.
            /// </summary>
            public bool HasVisited(MDirection dir)
            {
                if (dir == MDirection.W)
                    return W;
                if (dir == MDirection.N)
                    return N;
                if (dir == MDirection.E)
                    return E;
                return S;
            }
            /// <summary>
            /// Unlike HasVisited, a direction that matches none of the four sets no flag.
            /// </summary>
            public void Visit(MDirection dir)
            {
                if (dir == MDirection.W)
                    W = true;
                if (dir == MDirection.N)
                    N = true;
                if (dir == MDirection.E)
                    E = true;
                if (dir == MDirection.S)
                    S = true;
            }
        }

        public MRoom(TRoom template, int floor)
        {
            _floor = floor;
            Template = template;
            int w = template.Width;
            int h = template.Height;

            _wall = util.QuickPick(WallColors);
            _groundColor = util.QuickPick(FloorColors);

            // Cells start as None (floor); Wall, passed here, is what Get returns outside the grid.
            _collision = new Grid<eCollision, Position, VirtualPosition>(w, h, eCollision.Wall, Position.StaticConstructor, VirtualPosition.StaticConstructor);
            // Each Breakaway cell gets its own Breakable, so BulletCollision can later find a
            // block by the cell it occupies.
            foreach (Position pos in template.Collisions.AllPos())
            {
                eCollision coll = template.Collisions.Get(pos);
                _collision.Set(pos, coll);

                if (coll == eCollision.Breakaway)
                {
                    var block = new Breakable(this, pos);
                    _breakables.Add(block);
                }
            }

            // Fill gives every cell its own Visited object, replacing the null default so
            // GetSafe(...).HasVisited never sees null.
            Grid<Visited, Position, VirtualPosition> visited = new Grid<Visited, Position, VirtualPosition>(w, h, null, Position.StaticConstructor, VirtualPosition.StaticConstructor);
            visited.Fill((x, y) => { return new Visited(); });

            PlayerStart = PosToVector(template.PlayerStart);

            // The spawns are shuffled once here, so NextSpawn cycles through them in an order that
            // is random but fixed for this room.
            List<Position> spawnPoints = util.CopyList(template.Spawns);
            util.Shuffle(spawnPoints);
            foreach (Position pos in spawnPoints)
            {
                _spanws.Enqueue(PosToVector(pos));
            }

            // Outlines start only from None cells. For each unvisited face whose neighbour is
            // Wall, Column or Elevator, a new outline begins; Breakaway and Spawn neighbours get
            // no outline because LinesForCollision returns null for them. Cells outside the grid
            // read as Wall, so the room's border is outlined as well.
            foreach (Position N in _collision.FilteredPos((eCollision c) => { return c == eCollision.None; }))
            {
                foreach (MDirection dir in MDirection.All())
                {
                    if (!visited.GetSafe(N).HasVisited(dir))
                    {
                        eCollision coll = _collision.Get(dir.Translate(N, 1));
                        List<WallDrawer> drawers = LinesForCollision(coll);
                        if (drawers == null)
                            continue;

                        var wd = new WallDrawer(ColorForWall(coll));
                        // The first point is the corner between this face and its left side;
                        // FollowWall adds a point at each turn and the closing point when it
                        // returns to this face.
                        VirtualPosition pos = CellCorner(N, dir, dir.Left);
                        AddPoint(wd, pos);

                        FollowWall(wd, N, dir, coll, _collision, visited);

                        wd.DoneAdding();
                        drawers.Add(wd);
                    }
                }
            } 
        }
        /// <summary>
        /// Gives the pixel center of a cell, so cell (0,0) maps to (16,16).
        /// </summary>
        public static Vector2 PosToVector(Position pos)
        {
            return new Vector2(pos.X * SCALE + (SCALE / 2), pos.Y * SCALE + (SCALE / 2));
        }

        protected virtual void BuildRoom(Grid<eCollision, Position, VirtualPosition> collisions, int w, int h)
        {
        }

        private Queue<Vector2> _spanws = new Queue<Vector2>();
        /// <summary>
        /// Rotates the queue so that repeated calls cycle through the spawns: with A,B,C queued it
        /// returns A and leaves B,C,A. On an empty queue, Dequeue throws InvalidOperationException.
        /// </summary>
        public Vector2 NextSpawn()
        {
            Vector2 ret = _spanws.Dequeue();
            _spanws.Enqueue(ret);
            return ret;
        }
        /// <summary>
        /// The list follows the current rotation, so it begins with the spawn that NextSpawn will
        /// return next.
        /// </summary>
        public List<Vector2> GetSpawns()
        {
            return _spanws.ToList();
        }
        /// <summary>
        /// Counts the template's spawns, which is the same number the constructor put in the queue.
        /// </summary>
        public int SpawnCount()
        {
            return Template.Spawns.Count();
        }

        /// <summary>
        /// Pixel size of the room: a 20-cell-wide grid is 640 pixels wide.
        /// </summary>
        public int ScreenWidth { get { return _collision.W * SCALE; } }
        public int ScreenHeight { get { return _collision.H * SCALE; } }
        public int GridWidth { get { return _collision.W; } }
        public int GridHeight { get { return _collision.H; } }

        /// <summary>
        /// Only Wall counts here, unlike IsCollidable, which also treats Column and Breakaway as
        /// solid.
        /// </summary>
        public bool CollideCellSafe(Position pos)
        {
            return _collision.GetSafe(pos) == eCollision.Wall;
        }

        private Color ColorForWall(eCollision coll)
        {
            switch (coll)
            {
                case eCollision.Wall:
                    return _wall;
                case eCollision.Column:
                    return Color.Gray;
                case eCollision.Elevator:
                    return Color.LightSalmon;
                default:
                    return Color.Green;
            }
        }

        /// <summary>
        /// A null result tells the constructor not to outline a face whose neighbour is of this
        /// type.
        /// </summary>
        private List<WallDrawer> LinesForCollision(eCollision coll)
        {
            switch (coll)
            {
                case eCollision.Column:
                    return Columns;
                case eCollision.Wall:
                    return Walls;
                case eCollision.Elevator:
                    return Elevators;
            }
            return null;
        }

        #region Breakables
        /// <summary>
        /// _decayState runs from 0 (intact) to 5 (destroyed). States 0 to 4 are active and pick the
        /// sprite frame; 5 stops collision and, through the Transparent color, stops drawing.
        /// </summary>
        private class Breakable
        {
            public MRoom Parent;
            public Position Cell;
            private int _decayState;
            public Color clrBlock;
            public int LastDamage;
            /// <summary>
            /// Serves both as the number of ticks a block ignores hits after being damaged and as
            /// the upper clamp on _decayState.
            /// </summary>
            const int invinc = 5;
            /// <summary>
            /// Capped at 4 so a destroyed block, at state 5, still maps to a valid frame.
            /// </summary>
            public int ImageIndex { get { return System.Math.Min(_decayState, 4); } }
            public Breakable(MRoom room, Position pos)
            {
                Parent = room;
                Cell = pos;
                clrBlock = colors[0];
            }
            bool IsActive { get { return _decayState <= 4; } }
            /// <summary>
            /// A destroyed block may respawn once more than 600 ticks have passed since its last
            /// hit.
            /// </summary>
            public bool ReadyForReset { get { return !IsActive && g.Tick > LastDamage + 600; } }

            /// <summary>
            /// The cell becomes solid again at once, while the block fades in from Transparent over
            /// 60 ticks.
            /// </summary>
            public void Reset()
            {
                _decayState = 0;
                Parent._collision.Set(Cell, eCollision.Breakaway);
                clrBlock = Color.Transparent;

                AFor anim = new AFor(60, (int i) =>
                    {
                        clrBlock = math.Fade(Color.Transparent, colors[0], i, 60);
                    });
                // LastDamage is set 60 ticks ahead, so together with the invinc window Damage
                // ignores hits for about 65 ticks after a reset.
                LastDamage = g.Tick + 60; // respawn anim
                AnimationManager.Global.AddAnimation(anim);
            }
            /// <summary>
            /// Indexed by decay state. Index 5 is Transparent, so a destroyed block fades out to
            /// nothing.
            /// </summary>
            private static Color[] colors = new Color[] { 
                new Color(0, 38, 255), 
                new Color(72, 0, 255), 
                new Color(178, 0, 255), 
                new Color(255, 0, 220), 
                new Color(255, 0, 110), 
                Color.Transparent
            };

            /// <summary>
            /// Bullets deal 1 per hit, so five hits spaced more than 5 ticks apart destroy a fresh
            /// block. Blowup deals 4: from state 0 that leaves it at 4, still active, and from
            /// state 1 it is destroyed.
            /// </summary>
            public void Damage(int amount=1)
            {
                if (!IsActive)
                    return;
                // A hit at tick 100 blocks any further damage up to and including tick 105.
                if (g.Tick <= LastDamage + invinc)
                    return;

                _decayState = math.Clamp(_decayState + amount, 0, invinc);
                LastDamage = g.Tick;

                AFor anim = new AFor(invinc, (int i) =>
                    {
                        // The lambda reads _decayState on every frame, so the flash fades from
                        // white toward the color of the state the block is in at that moment.
                        clrBlock = math.Fade(Color.White, colors[_decayState], i, invinc);
                    });
                // The cell stays solid until the 5-tick flash finishes, and only then becomes
                // floor.
                if (!IsActive)
                {
                    anim.evAnimationComplete += (IAnimation a) =>
                    {
                        Parent._collision.Set(Cell, eCollision.None);
                    };
                }

                AnimationManager.Global.AddAnimation(anim);
            }
            public void Blowup()
            {
                Damage(4);
            }
        }

        private List<Breakable> _breakables = new List<Breakable>();
        private int _floor;
        /// <summary>
        /// Respawns at most one block per call, chosen at random among the destroyed blocks that
        /// are ready. The respawn is skipped for this call if the chosen block's cell lies inside
        /// the bounding square of any given actor's circle, widened by 1 pixel, so the block does
        /// not reappear on top of an actor.
        /// </summary>
        public void TryRespawnBreakable(List<MActor> actors)
        {
            Distributor<Breakable> distributor = new Distributor<Breakable>(null);
            foreach (var b in _breakables)
            {
                if (b.ReadyForReset)
                {
                    distributor.AddNode(b);
                }
            }
            var node = distributor.GetRandomNode();
            if (node == null)
                return;

            foreach (MActor a in actors)
            {
                if (CircleBoxCollision(a.Position, (int)a.Radius()+1, node.Cell))
                {
                    return;
                }
            }

            node.Reset();
        }

        /// <summary>
        /// Returns whether the point is in a solid cell, and also applies 1 damage when that cell
        /// is a Breakaway block.
        /// </summary>
        public bool BulletCollision(Vector2 vec)
        {
            VirtualPosition pos = new VirtualPosition(
                math.Div((int)vec.X, SCALE),
                math.Div((int)vec.Y, SCALE));
            eCollision coll = _collision.Get(pos);
            if (coll == eCollision.Breakaway)
            {
                _breakables.FirstOrDefault((b) => { return b.Cell.CompareTo(pos) == 0; }).Damage();
            }
            return IsCollidable(coll);
        }
        /// <summary>
        /// Damage for each block equals how many of its four cell corners lie strictly within
        /// radius of the blast. A blast at (176,176) with radius 30 reaches all four corners of
        /// cell (5,5), about 22.6 pixels away, and deals 4, as much as Blowup.
        /// </summary>
        public void ExplodeBreakables(Vector2 vec, float radius)
        {
            float radiusSquared = radius * radius;
            foreach (var breakable in _breakables)
            {
                int count = 0;
                Position cell = breakable.Cell;
                for (int x = 0; x < 2; ++x)
                {
                    for (int y = 0; y < 2; ++y)
                    {
                        if (Vector2.DistanceSquared(vec, (
                            new Vector2(cell.X + x, cell.Y + y))*SCALE)
                            < radiusSquared)
                        {
                            ++count;
                        }
                    }
                }
                if (count > 0)
                {
                    breakable.Damage(count);
                }
            }
        }

        #endregion

        /// <summary>
        /// Tests whether a world point lies in a solid cell; points outside the grid read as Wall
        /// and count as solid.
        /// </summary>
        public bool PointCollision(Vector2 vec)
        {
            VirtualPosition pos = new VirtualPosition(
                math.Div((int)vec.X, SCALE),
                math.Div((int)vec.Y, SCALE));
            eCollision coll = _collision.Get(pos);
            return IsCollidable(coll);
        }
        /// <summary>
        /// Tests for one exact cell type, such as Elevator, instead of solidity.
        /// </summary>
        public bool PointCollision(Vector2 vec, eCollision isType)
        {
            VirtualPosition pos = new VirtualPosition(
                math.Div((int)vec.X, SCALE),
                math.Div((int)vec.Y, SCALE));
            return _collision.Get(pos) == isType;
        }

        /// <summary>
        /// True when any of the four corners of the axis-aligned square with half-side radius
        /// around vec lies on a cell of isType.
        /// </summary>
        public bool AreaCollision(Vector2 vec, float radius, eCollision isType)
        {
            return (PointCollision(vec + new Vector2(-radius, -radius), isType)
                || PointCollision(vec + new Vector2(+radius, -radius), isType)
                || PointCollision(vec + new Vector2(-radius, +radius), isType)
                || PointCollision(vec + new Vector2(+radius, +radius), isType));
        }

        private bool IsCollidable(eCollision coll)
        {
            switch (coll)
            {
                case eCollision.Wall:
                case eCollision.Column:
                case eCollision.Breakaway:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Scans every cell under the circle's bounding square. Without detailed, any solid cell
        /// there counts as a hit; with detailed, the hit also needs the cell's nearest point to lie
        /// within radius. For center (50,50) and radius 10, only cell (1,1) is checked.
        /// </summary>
        public bool CircleBoxCollision(Vector2 center, int radius, bool detailed=false)
        {
            int minX = math.Div((int)(center.X - radius),  SCALE);
            int minY = math.Div((int)(center.Y - radius),  SCALE);
            int maxX = math.Div((int)(center.X + radius),  SCALE);
            int maxY = math.Div((int)(center.Y + radius),  SCALE);
            for (int x = minX; x <= maxX; ++x)
            {
                for (int y = minY; y <= maxY; ++y)
                {
                    VirtualPosition p = new VirtualPosition(x, y);
                    if (IsCollidable(_collision.Get(p)))
                    {
                        if (!detailed)
                            return true;
                        if ((GetClosestPoint(p, center) - center).LengthSquared() < (radius * radius))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clamps the center into the cell's pixel square. For cell (2,0) and center (100,10), x is
        /// clamped into 64..96 and y into 0..32, giving (96,10); a center inside the cell comes
        /// back unchanged apart from truncation.
        /// </summary>
        public static Vector2 GetClosestPoint(Position pos, Vector2 center)
        {
            int xMin = pos.X * SCALE;
            int yMin = pos.Y * SCALE;
            xMin = math.Clamp((int)center.X, xMin, xMin + SCALE);
            yMin = math.Clamp((int)center.Y, yMin, yMin + SCALE);
            return new Vector2(xMin, yMin);
        }

        /// <summary>
        /// counter sums the vectors from the center to the nearest point of every solid cell under
        /// the bounding square, so -counter points away from the walls. pushback is the movement
        /// direction turned a quarter turn, toward the side given by the sign of the difference,
        /// which lets the mover slide along the wall. It stays null when counter is zero, when the
        /// difference is exactly zero, or when the mover heads almost straight into the wall. The
        /// result is true whenever any solid cell lies under the bounding square.
        /// </summary>
        public bool CircleCollideWall(Vector2 center, float direction, int radius, out float? pushback)
        {
            bool p = false;
            Vector2 counter = Vector2.Zero;
            pushback = null;
            int minX = math.Div((int)(center.X - radius), SCALE);
            int minY = math.Div((int)(center.Y - radius), SCALE);
            int maxX = math.Div((int)(center.X + radius), SCALE);
            int maxY = math.Div((int)(center.Y + radius), SCALE);
            for (int x = minX; x <= maxX; ++x)
            {
                for (int y = minY; y <= maxY; ++y)
                {
                    VirtualPosition nearby = new VirtualPosition(x, y);
                    if (IsCollidable(_collision.Get(nearby)))
                    {
                        Vector2 win = GetClosestPoint(nearby, center);
                        counter += (win - center);
                        p = true;
                    }
                }
            }
            if (p)
            {
                if (counter.X != 0 || counter.Y != 0)
                {
                    float facing = math.FacingDirection(-counter);
                    float diffBetween = math.DiffBetweenDirections(direction, facing);
                    if (System.Math.Abs(diffBetween) > math.fPI * 0.98f)
                    {
                        // abort abort, too close to fix
                        pushback = null; // see you next frame!
                    }
                    else if (diffBetween > 0)
                    {
                        pushback = direction - math.fPI / 2;
                    }
                    else if (diffBetween < 0)
                    {
                        pushback = direction + math.fPI / 2;
                    }
                }
            }
            return p;
        }

        /// <summary>
        /// Ignores the collision grid: it only checks whether pos falls among the cells covered by
        /// the circle's bounding square. For center (50,50) and radius 20 these are cells 0..2 on
        /// each axis, so (2,2) matches.
        /// </summary>
        public bool CircleBoxCollision(Vector2 center, int radius, Position pos)
        {
            int minX = math.Div((int)(center.X - radius), SCALE);
            int minY = math.Div((int)(center.Y - radius), SCALE);
            int maxX = math.Div((int)(center.X + radius), SCALE);
            int maxY = math.Div((int)(center.Y + radius), SCALE);
            for (int x = minX; x <= maxX; ++x)
            {
                for (int y = minY; y <= maxY; ++y)
                {
                    if (x == pos.X && y == pos.Y)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Negates the summed offsets from the center to each nearby solid cell's center, giving a
        /// push away from the surrounding solid mass. The result is zero when there are no such
        /// cells or when they balance out.
        /// </summary>
        public Vector2 CollisionInvert(Vector2 center, int radius)
        {
            int minX = math.Div((int)(center.X - radius), SCALE);
            int minY = math.Div((int)(center.Y - radius), SCALE);
            int maxX = math.Div((int)(center.X + radius), SCALE);
            int maxY = math.Div((int)(center.Y + radius), SCALE);
            Vector2 ret = Vector2.Zero;
            for (int x = minX; x <= maxX; ++x)
            {
                for (int y = minY; y <= maxY; ++y)
                {
                    if (IsCollidable(_collision.Get(new VirtualPosition(x, y))))
                    {
                        ret += (GridCenterToWorld(x, y) - center);
                    }
                }
            }
            return -ret;
        }

        /// <summary>
        /// Fails as soon as the ray meets a solid cell before target, including when origin itself
        /// lies in one.
        /// </summary>
        public bool CanSee(Vector2 origin, Vector2 target)
        {
            /// scale both to grid space
            origin /= SCALE;
            target /= SCALE;
            float distance = (origin - target).Length();
            var second = _RayCastHelper(origin, target, distance);

            if (second != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The default range is in pixels, like the origin.
        /// </summary>
        public Vector2 RayCast(Vector2 origin, float rotation, float range = 9999)
        {
            bool throwAway;
            return RayCast(origin, rotation, range, out throwAway);
        }

        /// <summary>
        /// Returns the world point where the ray enters the first solid cell, or the end point at
        /// full range; hitWall tells which of the two was returned.
        /// </summary>
        public Vector2 RayCast(Vector2 origin, float rotation, float range, out bool hitWall)
        {
            /// scale both to grid space
            origin /= SCALE;

            Vector2 target = origin + math.DirectionToVector(rotation) * (range / SCALE);
            var second = _RayCastHelper(origin, target, range / SCALE);

            hitWall = second != null;
            if (second != null)
                return second.Value * SCALE;
            return target * SCALE;
        }

        /// <summary>
        /// Walks cell to cell along the ray. At each step it finds where the ray meets the next row
        /// boundary; if that point is still in the current column it moves to the next row,
        /// otherwise it crosses the column boundary first. It returns the entry point on the first
        /// solid cell, or null once the walked distance reaches distance. From (0.5,0.5) to
        /// (2.5,0.5), with distance 2, it checks cells (0,0), (1,0) and (2,0), then stops at x=3,
        /// where 2.5 squared is 6.25 and is at least 4.
        /// </summary>
        private Vector2? _RayCastHelper(Vector2 origin, Vector2 target, float distance)
        {
            /// all vectors in this function are scaled to grid space
            Vector2 step = target - origin;

            // A zero component is given sign -1, so the next boundary along that axis is the
            // current cell's near edge.
            int signX = (step.X > 0) ? 1 : -1;
            int signY = (step.Y > 0) ? 1 : -1;

            float maxDist_2 = distance * distance;

            float curDist_2 = 0;
            Vector2 curPos = origin;
            int curCellX = (int)origin.X;
            int curCellY = (int)origin.Y;
            while (curDist_2 < maxDist_2)
            {
                eCollision cell = _collision.Get(curCellX, curCellY);
                if (IsCollidable(cell))
                {
                    return curPos;
                }

                Vector2 newStop;
                if (step.Y == 0)
                {
                    // For a horizontal ray there is no row boundary to reach, so the stop is
                    // pushed far along x instead: with distance 2 it lands 8 cells ahead, which
                    // sends the walk into the column-crossing branch.
                    newStop = curPos + new Vector2(step.X * (distance + 2), step.Y);
                }
                else
                {
                    int yStop = (signY > 0) ? curCellY + 1 : curCellY;
                    float xForYrun = (step.X / step.Y * (yStop - curPos.Y)) + curPos.X;
                    newStop = new Vector2(xForYrun, yStop);
                }

                if ((int)newStop.X == curCellX)
                {
                    curPos = newStop;
                    curCellY += signY;
                }
                else
                {
                    int xStop = (signX > 0) ? curCellX + 1 : curCellX;
                    float yForXrun = (step.Y / step.X * (xStop - curPos.X)) + curPos.Y;
                    curPos = new Vector2(xStop, yForXrun);
                    curCellX += signX;
                }

                curDist_2 = (curPos - origin).LengthSquared();
            }
            return null;
        }
        /// <summary>
        /// Starts from the cell's pixel center and moves half a cell along face and then along
        /// perp, which lands on the corner shared by those two sides. For cell (1,1) the center is
        /// (48,48), and the corner has 32 or 64 on each axis.
        /// </summary>
        private VirtualPosition CellCorner(Position cell, MDirection face, MDirection perp)
        {
            Position real = new Position(cell.X * SCALE + (SCALE / 2),
                cell.Y * SCALE + (SCALE / 2));
            VirtualPosition pos = face.Translate(real, (SCALE / 2));
            pos = perp.Translate(pos, (SCALE / 2));
            return pos;
        }

        public Vector2 GridCenterToWorld(int x, int y)
        {
            return new Vector2(x * SCALE + (SCALE / 2), y * SCALE + (SCALE / 2));
        }
        public Vector2 GridCenterToWorld(Position pos)
        {
            return pos.ToVector() * SCALE + new Vector2(SCALE)/2;
        }
        /// <summary>
        /// Returns a Position, unlike the VirtualPosition that the collision queries build from the
        /// same division.
        /// </summary>
        public Position GetGridCoord(Vector2 vec)
        {
            return new Position(
                math.Div((int)vec.X, SCALE),
                math.Div((int)vec.Y, SCALE)
                );
        }

        /// <summary>
        /// Walks the outline of a coll region while standing in floor cells, adding one point at
        /// each turn. When the face is already visited the loop has closed, so it adds the closing
        /// corner and stops. If there is no coll across the face, it adds a corner, steps into that
        /// cell and turns to face.Left. If the cell on the right is also coll, it adds a corner and
        /// turns right on the spot. Otherwise it moves one cell to the right with the same face,
        /// which extends a straight edge and adds no point. The recursion goes one level deeper for
        /// each step along the outline.
        /// </summary>
        private void FollowWall(WallDrawer wd, Position pos, MDirection face, eCollision coll, 
            Grid<eCollision, Position, VirtualPosition> collision, Grid<Visited, Position, VirtualPosition> visited)
        {
            if (visited.Get(pos).HasVisited(face))
            {
                AddPoint(wd, CellCorner(pos, face, face.Left));
                return;
            }

            visited.GetSafe(pos).Visit(face);

            eCollision front = collision.Get(face.Translate(pos, 1));
            eCollision sideRight = collision.Get(face.Right.Translate(pos, 1));
            if (front != coll)
            {
                AddPoint(wd, CellCorner(pos, face, face.Left));
                FollowWall(wd, face.Translate(pos, 1),
                    face.Left, coll, collision, visited);
                return;
            }

            if (sideRight == coll)
            {
                AddPoint(wd, CellCorner(pos, face, face.Right));
                FollowWall(wd, pos, face.Right, coll, collision, visited);
                return;
            }

            FollowWall(wd, face.Right.Translate(pos, 1),
                face, coll, collision, visited);
        }

        private void AddPoint(WallDrawer wd, Position pos)
        {
            wd.AddPoint2D(pos);
        }


        /// <summary>
        /// Draws in this order: floor, spawn and elevator tiles, then breakable blocks, then
        /// pulsing elevator outlines, then stacked wall and column outlines, so later layers
        /// overlap earlier ones.
        /// </summary>
        public void DrawFloors(Camera cam, bool roomClear, bool supressTeleport)
        {
            Color clrElevatorLight;
            // Elevator tiles glow cyan when the next floor number is a multiple of
            // TWaveBuilder.BOSS_EVERY and purple otherwise, and both are brighter once the room is
            // clear.
            if ((_floor + 1) % TWaveBuilder.BOSS_EVERY == 0)
            {
                clrElevatorLight = new Color(0, 22, 22);
                if (roomClear)
                {
                    clrElevatorLight = new Color(0, 44, 44);
                }
            }
            else
            {
                clrElevatorLight = new Color(22, 5, 20);
                if (roomClear)
                {
                    clrElevatorLight = new Color(51, 11, 45);
                }

            }
            Color clrSpawn = new Color(20, 0, 0);

            foreach (var _pos in _collision.AllPos())
            {
                eCollision type = _collision.GetSafe(_pos);
                if (type == eCollision.Elevator && !supressTeleport)
                {
                    GScreen.DrawRect(_pos.X * SCALE, _pos.Y * SCALE, SCALE, SCALE, clrElevatorLight, 0 );
                }
                else if (type == eCollision.Spawn)
                {
                    GScreen.DrawRect(_pos.X * SCALE, _pos.Y * SCALE, SCALE, SCALE, clrSpawn, 0);
                }
                else if (type == eCollision.None || type == eCollision.Elevator)
                {
                    Vector2 draw = new Vector2(_pos.X * SCALE, _pos.Y * SCALE);
                    sprBreakable.Draw(0, cam.Fake3DVector(draw, 0), 0.5f, _groundColor * 0.2f);
                }
            }
            foreach (Breakable b in _breakables)
            {
                if (b.clrBlock != Color.Transparent)
                {
                    Vector2 draw = new Vector2(b.Cell.X * SCALE, b.Cell.Y * SCALE);
                    sprBreakable.Draw(0, cam.Fake3DVector(draw, 0), 0.5f, b.clrBlock);
                    // The base sprite frame is drawn first, then the decay frame at a slight 3D
                    // height above it.
                    sprBreakable.Draw(b.ImageIndex, cam.Fake3DVector(draw, 0.02f), 0.5f, b.clrBlock);
                }
            }
            if (roomClear && !supressTeleport)
            {
                int period = 150;
                for(int dPeriod = 0; dPeriod < 3; dPeriod++)
                {
                    foreach (WallDrawer wd in Elevators)
                    {
                        // Three pulses run offset by a third of the 150-tick period, at ticks 0,
                        // 50 and 100. rOffset cycles from 0 to 0.25, while the last argument falls
                        // from 0.5 to 0.
                        float rOffset = math.CycleOneWay(0, 0.25f, g.Tick + (dPeriod * period/3), period);
                        wd.Draw(cam, rOffset, 0.5f - (rOffset*2));
                    }
                }
            }

            // Walls get three layers at heights 0, 0.05 and 0.1; columns below use half those
            // steps, so columns look lower than walls.
            foreach (WallDrawer wd in Walls)
            {
                wd.Draw(cam);
                wd.Draw(cam, 0.05f);
                wd.Draw(cam, 0.1f);
            }
            foreach (WallDrawer wd in Columns)
            {
                wd.Draw(cam);
                wd.Draw(cam, 0.025f);
                wd.Draw(cam, 0.05f);
            }
        }

        public bool HasWayPoints { get { return Template.Waypoints.Count > 0; } }
        /// <summary>
        /// Steps one place forward or back in the waypoint list and wraps at the ends. A pos that
        /// is not in the list has index -1, so a clockwise step from it returns the first waypoint.
        /// </summary>
        public Position GetNextWaypoint(Position pos, bool clockwise)
        {
            if (Template.Waypoints.Count == 0)
                return null;

            int index = Template.Waypoints.IndexOf(pos);
            index = math.Mod(index + (clockwise ? 1 : -1), Template.Waypoints.Count);
            return Template.Waypoints[index];
        }
        /// <summary>
        /// Sorts the waypoints by distance from vec to their cell centers and returns the nearest
        /// one with a clear line of sight, or null when none is visible.
        /// </summary>
        public Position FindNearbyWaypoint(Vector2 vec)
        {
            Position cell = GetGridCoord(vec);

            var l = util.CopyList(Template.Waypoints);
            l.Sort((a, b) => { return Vector2.Distance(GridCenterToWorld(a), vec).CompareTo(Vector2.Distance(GridCenterToWorld(b), vec)); });

            return l.FirstOrDefault((a) => { return CanSee(vec, GridCenterToWorld(a)); });
        }
    }
}
