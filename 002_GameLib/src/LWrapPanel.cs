/*
 * Places controls on a grid of CellWidth by CellHeight cells, and a control may span several
 * cells. Controls are packed, in the order they were added, into chunks: blocks that are
 * TargetChunkSize cells long on the primary axis and as many cells deep across it as fit. Inside a
 * chunk, cells fill row by row. When a control no longer fits, the chunk is finalized: its
 * controls are bound to panel-relative positions, and a new chunk starts further along the primary
 * axis after ChunkSpacing. Layout is rebuilt on Initialize, on scale change and on Add after
 * initialization. The panel's primary extent is then set from the number of cell columns used.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameLib
{
    public class LWrapPanel : ILayoutControl
    {
        private class ControlGridifier
        {
            public IBaseControl Control;
            public int Width; 
            public int Height;
        }

        private IBaseControl.eDimension _primary;
        private IBaseControl.eDimension _secondary;
        private IBaseControl.eDimension _opposite;
        public IMeasurement CellWidth;
        public IMeasurement CellHeight;
        /// <summary>
        /// True when the primary axis is vertical. The cell height then becomes the step along the
        /// primary axis and the cell width the step across it.
        /// </summary>
        private bool Rotated
        {
            get { return _primary == IBaseControl.eDimension.Top || _primary == IBaseControl.eDimension.Bottom; }
        }
        private IMeasurement CellPrimary
        {
            get { return Rotated ? CellHeight : CellWidth; }
        }
        private IMeasurement CellSecondary
        {
            get { return Rotated ? CellWidth : CellHeight; }
        }

        private List<ControlGridifier> _controls = new List<ControlGridifier>();
        /// <summary>
        /// Minimum chunk length in cells; a chunk is widened to fit a control that spans more cells
        /// than this.
        /// </summary>
        public int TargetChunkSize = 1;
        public IMeasurement Spacing = 0;
        public IMeasurement ChunkSpacing = 0;
        public LWrapPanel(IControlContainer iface, IMeasurement cellWidth, IMeasurement cellHeight, 
            IBaseControl.eDimension primary = IBaseControl.eDimension.Left, IBaseControl.eDimension secondary = IBaseControl.eDimension.Top)
            : base(iface)
        {
            CellWidth = cellWidth;
            CellHeight = cellHeight;
            _primary = primary;
            _opposite = IBaseControl.OppositeDimension(_primary);
            _secondary = secondary;
        }

        public override void Initialize()
        {
            base.Initialize();

            Rebuild();
        }

        public override void onScaleChange(float prevScale, float newScale)
        {
            if (_initialized)
                this.Rebuild();
        }
        /// <summary>
        /// The pixel size includes the spacing inside the span. For example, CellWidth 50, Spacing
        /// 4 and cellw 3 give 150 + 2*4 = 158.
        /// </summary>
        public void Add(IBaseControl ctl, int cellw = 1, int cellh = 1)
        {
            ctl.Width = CellWidth * (float)cellw + Spacing * (float)(cellw - 1);
            ctl.Height = CellHeight * (float)cellh + Spacing * (float)(cellh - 1);
            ControlGridifier gridifier = new ControlGridifier { Control = ctl, Width = cellw, Height = cellh };
            _controls.Add(gridifier);

            if (_initialized)
                this.Rebuild();
        }

        private void Rebuild()
        {
            Grid<ControlGridifier, Position, Position> chunk = null;
            int chunkWidth = TargetChunkSize;
            Position pointer = new Position(0, 0);
            // How many cells fit across the secondary axis, counting one Spacing per cell. For
            // example, H=200, a 40-pixel cell and Spacing 10 give 4.
            int chunkHeight = (Rotated ? W : H) / (CellSecondary.PixelValue + Spacing.PixelValue);
            int completeBlocks = 0;
            int completeChunks = 0;

            #region Local Builders

            // The grid's depth is at least the control's own span, so a control taller than
            // chunkHeight still gets a chunk it fits in.
            void BuildChunk(ControlGridifier cg)
            {
                chunkWidth = math.Max(TargetChunkSize, cg.Width);
                int height = math.Max(chunkHeight, cg.Height);

                chunk = new Grid<ControlGridifier, Position, Position>(chunkWidth, height, null,
                    Position.StaticConstructor, Position.StaticConstructor);
            }

            // Scans from the pointer and steps one cell at a time past occupied cells, wrapping to
            // the next row at the chunk's width. It fails if the control is wider than the chunk
            // or no rows remain. The pointer is not rewound after a placement, so gaps left on
            // earlier rows are never filled.
            bool TryAdd(ControlGridifier cg)
            {
                if (cg.Width > chunkWidth)
                    return false;

                if (pointer.X + cg.Width > chunkWidth)
                {
                    pointer.Y++;

                    if (pointer.Y + cg.Height > chunkHeight)
                        return false;

                    pointer.X = 0;
                    return TryAdd(cg);
                }

                if (chunk.DataInRegion(pointer, cg.Width, cg.Height).Any(f => f != null))
                {
                    pointer.X++;
                    return TryAdd(cg);
                }

                foreach (var p in chunk.PosInRegion(pointer, cg.Width, cg.Height))
                    chunk.Set(p, cg);

                return true;
            }
            // Binds each control's primary and secondary edges to the panel's edges, offset by its
            // cell position and by the blocks and chunks already completed. Every cell a control
            // covers is then cleared, so a spanning control is positioned only once. Finally it
            // advances the block and chunk counters and resets the chunk and pointer.
            void Finalize()
            {
                var secondaryBase = meas.RelativeControl(this, _secondary);
                var primaryBase = meas.RelativeControl(this, _primary) + meas.DeltaInFromControlEdge( _primary,
                    (CellPrimary + Spacing) * (float)completeBlocks + ChunkSpacing * (float)completeChunks);
                foreach (var pos in chunk.AllPos(true, true))
                {
                    var cg = chunk.GetSafe(pos);
                    if (cg != null)
                    {
                        IBaseControl ctl = cg.Control;
                        ctl.SetDimension(_primary, primaryBase + meas.DeltaInFromControlEdge(_primary, 
                            (CellPrimary+Spacing) * (float)pos.X));
                        ctl.SetDimension(_secondary, secondaryBase + meas.DeltaInFromControlEdge(_secondary, 
                            (CellSecondary + Spacing) * (float)pos.Y));

                        foreach (var pos2 in chunk.PosInRegion(pos, cg.Width, cg.Height))
                            chunk.Set(pos2, null);
                    }
                }

                completeBlocks += chunk.W;
                completeChunks++;
                chunk = null;
                pointer = new Position(0, 0);
            }

            #endregion

            foreach (var cg in _controls)
            {
                if (chunk == null)
                    BuildChunk(cg);

                // After finalizing a full chunk, a new chunk is sized for this control and the
                // control is placed again.
                if (!TryAdd(cg))
                {
                    Finalize();
                    BuildChunk(cg);
                    TryAdd(cg);
                }
            }
            if (chunk != null) Finalize();

            // Example: 4 completed blocks in 2 chunks, CellPrimary 50, Spacing 5 and ChunkSpacing
            // 20 give 200 + 2*5 + 1*20 = 230.
            this.SetDimension(IBaseControl.PerpendicularSize(_opposite),
                (CellPrimary * (float)completeBlocks) + (Spacing * (float)(completeBlocks - completeChunks))
                + (ChunkSpacing * (float)(completeChunks - 1)));
        }
    }
}
