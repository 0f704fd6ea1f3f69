/*
 * Particle emitters that decide where new particles appear. On each Update, every emitter asks its
 * Frequncy how many particles to spawn for this time, then requests that many from the
 * ParticleController with a start position chosen its own way: a fixed point, a random point in a
 * rectangle or a disc, a random point on a circle's arc, or a fixed point plus an added velocity.
 * TryGetNewParticle reports whether a particle was obtained and gives its index.
 */
using System;
using Microsoft.Xna.Framework;

namespace GameLib
{
    public static class PEmitters
    {
        public class PointEmitter : IParticleEmitter
        {
            Vector2 _start;
            Frequncy _frequency;

            public PointEmitter(Vector2 pos, Frequncy freq)
            {
                _start = pos;
                _frequency = freq;
            }

            public override void Update(ParticleController controller, int time)
            {
                int count = _frequency.SpawnsThisFrame(time);

                for (int i = 0; i < count; i++)
                {
                    int n;
                    // The returned index and success flag are ignored, since this emitter sets
                    // nothing but the start position.
                    controller.TryGetNewParticle(_start,out n);
                }
            }
        }


        public class RegionEmmitter : IParticleEmitter
        {
            Position _topLeft;
            Position _bottomRight;
            Frequncy _frequency;

            public RegionEmmitter(Position topleft, Position bottomRight, Frequncy freq)
            {
                _topLeft = topleft;
                _bottomRight = bottomRight;
                _frequency = freq;
            }

            public override void Update(ParticleController controller, int time)
            {
                int count = _frequency.SpawnsThisFrame(time);

                for (int i = 0; i < count; i++)
                {
                    int n;
                    // Each coordinate is drawn independently between the two corners' coordinates.
                    int x = ParticleSystem.Rand.Next(_topLeft.X, _bottomRight.X);
                    int y = ParticleSystem.Rand.Next(_topLeft.Y, _bottomRight.Y);

                    controller.TryGetNewParticle(new Vector2(x, y), out n);
                }
            }
        }

        public class CircleEmmitter : IParticleEmitter
        {
            Vector2 _start;
            Frequncy _frequency;
            float _radius;

            public CircleEmmitter(Vector2 pos, Frequncy freq, float radius)
            {
                _start = pos;
                _frequency = freq;
                _radius = radius;
            }

            public override void Update(ParticleController controller, int time)
            {
                int count = _frequency.SpawnsThisFrame(time);

                for (int i = 0; i < count; i++)
                {
                    int n;
                    // A random angle over the full turn and a random distance scaled by the radius
                    // put the point inside the disc around _start.
                    double angle = ParticleSystem.Rand.NextDouble() * 2 * math.fPI;
                    double r = ParticleSystem.Rand.NextDouble() * _radius;

                    Vector2 v = new Vector2((float)(_start.X + r * Math.Cos(angle)), (float)(_start.Y + r * Math.Sin(angle)));

                    controller.TryGetNewParticle(v, out n);
                }
            }
        }


        public class CircleEdgeEmmitter : IParticleEmitter
        {
            Vector2 _start;
            Frequncy _frequency;
            float _radius;
            float _dir;
            float _divert;

            public CircleEdgeEmmitter(Vector2 pos, Frequncy freq, float radius)
            {
                _start = pos;
                _frequency = freq;
                _radius = radius;
                _dir = 0;
                // A spread of pi on each side of _dir covers the whole circle, so by default
                // particles start anywhere on the edge.
                _divert = math.fPI;
            }


            public CircleEdgeEmmitter(Vector2 pos, Frequncy freq, float radius,float dir,float divert)
                : this(pos, freq, radius)
            {
                _dir = dir;
                _divert = divert;
            }

            public override void Update(ParticleController controller, int time)
            {
                int count = _frequency.SpawnsThisFrame(time);

                for (int i = 0; i < count; i++)
                {
                    int n;
                    // The angle falls within _divert either side of _dir; for example _dir 0 and
                    // _divert pi/4 gives angles from -pi/4 to pi/4.
                    double angle = _dir + ParticleSystem.Rand.NextDouble() * 2 * _divert - _divert;
                    // Sine for X and minus cosine for Y put angle 0 at negative Y and pi/2 at
                    // positive X: with radius 10 around (50,50), angle 0 gives (50,40) and pi/2
                    // gives (60,50).
                    Vector2 v = new Vector2((float)(_start.X + _radius * Math.Sin(angle)), (float)(_start.Y - _radius * Math.Cos(angle)));
                    controller.TryGetNewParticle(v, out n);
                }
            }

            /// <summary>
            /// Center and Radius can be changed between updates; the next Update uses the new
            /// values.
            /// </summary>
            public Vector2 Center { get { return _start; } set { _start = value; } }
            public float Radius { get { return _radius; } set { _radius = value; } }
        }

        public class Directed : IParticleEmitter
        {
            Vector2 _start;
            float _speed;
            Frequncy _frequency;
            float _angle; //Rads!
            float _divertAngle; //Rads!
            Vector2[] _velocity;

            public Directed(Vector2 pos, Frequncy freq, float angle, float speed, float divertAngle)
            {
                _start = pos;
                _frequency = freq;
                _speed = speed;
                // Angles arrive in degrees and are stored in radians for Math.Cos and Math.Sin.
                _angle = math.DegreesToRadians(angle);
                _divertAngle = math.DegreesToRadians(divertAngle);
            }

            public override void RegisterVars(ParticleController controller)
            {
                _velocity = controller.VectorGetVars("Velocity", true);
            }

            public override void Update(ParticleController controller, int time)
            {
                int count = _frequency.SpawnsThisFrame(time);

                for (int i = 0; i < count; i++)
                {
                    int n;
                    // The velocity is written only when a particle was obtained, using its index
                    // n.
                    if (controller.TryGetNewParticle(_start, out n))
                    {
                        float angle;

                        // A zero spread skips the random draw; otherwise the angle lies within
                        // _divertAngle either side of _angle.
                        if (_divertAngle != 0)
                            angle = (float)(ParticleSystem.Rand.NextDouble() * 2 - 1) * _divertAngle + _angle;
                        else
                            angle = _angle;

                        // The velocity is added to, not replaced, and angle 0 points along
                        // positive X, unlike CircleEdgeEmmitter; for example 90 degrees with speed
                        // 2 adds about (0, 2).
                        _velocity[n].X += (float)Math.Cos(angle) * _speed;
                        _velocity[n].Y += (float)Math.Sin(angle) * _speed;
                    }
                }
            }
        }
    }
}
