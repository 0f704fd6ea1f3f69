/*
 * Drives a ParticleController whose emitters are switched on and off at frame offsets measured
 * from the first Advance. Each tick adds or removes emitters whose start or end key equals the
 * current offset, then updates the controller. It keeps running while some emitter's end key lies
 * ahead or particles remain, unless the optional Duration is exceeded.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class AParticles : IAnimation
    {
        private struct KeyFramedEmmitter { public IParticleEmitter Emmitter; public int Start; public int End; }

        private ParticleController _controller;
        private List<KeyFramedEmmitter> _emmitters = new List<KeyFramedEmmitter>();
        /// <summary>
        /// A value of -1 means not yet started; the first Advance records its tick here and
        /// initializes the controller.
        /// </summary>
        private int _offset = -1;
        public int Skip = 0;
        public int? Duration = null;

        public AParticles(int particles = 30)
        {
            _controller = new ParticleController(particles);
        }

        /// <summary>
        /// A keyEnd of -1 never equals a nonnegative offset. Such an emitter is therefore never
        /// removed, and it does not keep the animation alive.
        /// </summary>
        public void AddEmmitter(IParticleEmitter em, int keyStart = 0, int keyEnd = -1)
        {
            _emmitters.Add(new KeyFramedEmmitter { Emmitter = em, Start = keyStart, End = keyEnd });
        }

        public void AddEffect(IParticleEffect effect)
        {
            _controller.AddEffect(effect);
        }

        public void SetRenderer(IParticleRenderer render)
        {
            _controller.Renderer = render;
        }

        public override bool Advance(int tick)
        {
            if (_offset < 0)
            {
                _offset = tick;
                _controller.Initialize();
            }

            bool clean = true;
            foreach (var c in _emmitters)
            {
                if (c.Start == tick - _offset)
                {
                    _controller.AddEmmitter(c.Emmitter);
                }
                if (c.End == tick - _offset)
                {
                    _controller.RemoveEmmitter(c.Emmitter);
                }

                if (clean && c.End > tick - _offset)
                    clean = false;
            }

            _controller.Update();

            if (Duration.HasValue && Duration.Value < (tick - _offset))
                return false;

            // Once every end key has passed, the animation ends as soon as the controller has no
            // live particles left.
            return !clean || _controller.LiveParticles > 0;
        }

        public override void Render(int tick)
        {
            _controller.Render();
        }

        public override void Draw(int tick)
        {
            _controller.Draw(Skip);
        }
    }
}
