/*
 * Runs a fixed-capacity particle system whose per-particle data lives in parallel arrays, one per
 * named variable, kept in typed dictionaries on the controller. Emitters, effects and a renderer
 * each call RegisterVars to fetch the arrays they need by key, so the same key always hands every
 * component the same shared array. Each Update advances the frame counter, lets emitters spawn
 * through TryGetNewParticle, runs every effect over the live particles, adds acceleration into
 * velocity and velocity into position, then drops expired timed emitters. Live particles always
 * occupy indices 0 to LiveParticles-1, because killing one moves the last live particle into its
 * slot.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLib {
    /// <summary>
    /// Capacity is fixed at construction and arrays are never resized, so every slot index handed
    /// out is below that count.
    /// </summary>
    public class ParticleController {
        /// <summary>
        /// Counts Update calls; spawn timestamps and emitter expiry are compared against it.
        /// </summary>
        private int _time;
        private int _particleCount;
        /// <summary>
        /// Both the number of live particles and the index of the first free slot.
        /// </summary>
        private int _liveParticles;

        public int LiveParticles{
            get { return _liveParticles; }
        }

        #region StandardArrays
        /// <summary>
        /// Cached references to arrays owned by the dictionaries below, kept to save lookups in the
        /// per-frame loops. _velocity and _acceleration stay null while no component has asked for
        /// them, and that null skips the matching step in Update.
        /// </summary>
        private int [] _timestamps;

        private Vector2 [] _startPos;
        private Vector2 [] _position;
        private Vector2 [] _velocity;
        private Vector2 [] _acceleration;

        #endregion

        /// <summary>
        /// Components that pass the same key string share one array. A misspelt key silently
        /// creates a separate array rather than failing.
        /// </summary>
        public const string KEY_POSITION="Position";
        public const string KEY_POSITION_START="PositionStart";
        public const string KEY_POSITION_END="PositionEnd";
        public const string KEY_SCALE="Scale";
        public const string KEY_ROTATION="Rotation";
        public const string KEY_TIMESTAMP="Time";
        public const string KEY_TIMEEND="TimeEnd";
        public const string KEY_COLOR="Color";
        public const string KEY_COLOR_INIT="ColorStart";
        public const string KEY_COLOR_CYCLE="ColorCycle";
        public const string KEY_FRAME="SpriteFrame";
        public const string KEY_TEXT="Text";
        public const string KEY_ROTATION_VELOCITY="RotationVelocity";
        public const string KEY_ACCELERATION="Acceleration";
        public const string KEY_VELOCITY="Velocity";
        public const string KEY_INITIAL_VELOCITY="Velocity--INITIAL";

        private IParticleRenderer _renderer;
        private List<IParticleEmitter> _emmitters=new List<IParticleEmitter>();
        private List<IParticleEffect> _effects=new List<IParticleEffect>();
        /// <summary>
        /// Each entry pairs an expiry frame with an emitter added through the timed AddEmmitter
        /// overload.
        /// </summary>
        private List<KeyValuePair<int,IParticleEmitter>> _cleanupEmmitters=new List<KeyValuePair<int,IParticleEmitter>>();

        //holds all varaibles
        private SortedDictionary<string,int []> _intVars=new SortedDictionary<string,int []>();
        /// <summary>
        /// Every array here has exactly particleCount entries. KillParticle walks all five
        /// dictionaries and ResetParticle all but the string one, so each extra variable adds work
        /// to every spawn and death.
        /// </summary>
        private SortedDictionary<string,float []> _floatVars=new SortedDictionary<string,float []>();
        private SortedDictionary<string,Vector2 []> _vectorVars=new SortedDictionary<string,Vector2 []>();
        private SortedDictionary<string,Color []> _colorVars=new SortedDictionary<string,Color []>();

        //wierd ones that are used for particular things
        private SortedDictionary<string,string []> _stringVars=new SortedDictionary<string,string []>();

        /// <summary>
        /// Time and Position are created up front because ResetParticle writes both for every
        /// spawned particle.
        /// </summary>
        public ParticleController(int particleCount) {
            _particleCount=particleCount;
            _timestamps=IntGetVars(KEY_TIMESTAMP);
            _position=VectorGetVars(KEY_POSITION);
        }

        /// <summary>
        /// Should run after adding the components that use PositionStart: _startPos is looked up
        /// only here, and GetVars does not refresh it, so an array registered later is never filled
        /// with spawn positions. Velocity is created here only if Acceleration already exists.
        /// </summary>
        public void Initialize() {
            _liveParticles=0;

            // A renderer assigned earlier keeps its registration; otherwise the default one is
            // created and registers through the setter.
            if(Renderer==null){
                Renderer=new PRenderer.PixelSimple();
            }
            Renderer.Initialize(_particleCount);

            _acceleration=VectorGetVars(KEY_ACCELERATION,false);
            _velocity=VectorGetVars(KEY_VELOCITY,_acceleration!=null);
            _startPos=VectorGetVars(KEY_POSITION_START,false);
        }

        /// <summary>
        /// Assigning registers the renderer's variables at once, so assigning null throws on the
        /// RegisterVars call.
        /// </summary>
        public IParticleRenderer Renderer {
            get {
                return _renderer;
            }
            set {
                _renderer=value;
                _renderer.RegisterVars(this);
            }
        }

        /// <summary>
        /// Order matters here. Particles spawned by emitters are processed by effects in the same
        /// frame, and effects see positions from before this frame's velocity is applied.
        /// </summary>
        public void Update() {
            _time++;

            foreach(IParticleEmitter p in _emmitters){
                p.Update(controller: this,time: _time);
            }

            // Each effect finishes its pass before the next one starts, so a particle killed by
            // one effect is already gone for the effects after it.
            foreach(IParticleEffect e in _effects){
                for (int i=0;i<_liveParticles;i++) {
                    if(!e.UpdateParticle(i,_time)){
                        // The i-- makes the loop recheck this index, which now holds the particle
                        // moved in from the end. Without it, that particle would skip this effect
                        // for the frame.
                        KillParticle(i--);
                    }
                }
            }

            // Whenever _acceleration is set, _velocity is set too, because creating Acceleration
            // in GetVars also creates Velocity.
            if(_acceleration!=null){
                for (int i=0;i<_liveParticles;i++) {
                    _velocity[i]+=_acceleration[i];
                }
            }

            if(_velocity!=null){
                for (int i=0;i<_liveParticles;i++) {
                    _position[i]+=_velocity[i];
                }
            }
            // An entry with key K is removed on the first Update where K < _time, after that
            // frame's emitter pass. For example, an emitter added at time 10 with duration 5 gets
            // key 15 and runs for the last time on tick 16.
            foreach(var p in _cleanupEmmitters.Where(p=>p.Key<_time)){
                _emmitters.Remove(p.Value);
            }

            // The pair list is pruned only after the loop, so the list is not modified while Where
            // is still enumerating it.
            _cleanupEmmitters.RemoveAll(p=>p.Key<_time);
        }

        /// <summary>
        /// Swap-remove: the last live particle's values are copied from every dictionary into idx.
        /// Order is not preserved, and an index held elsewhere may now name a different particle.
        /// When the count drops to zero nothing is copied; when idx was the last slot, it copies
        /// onto itself.
        /// </summary>
        private void KillParticle(int idx) {
            _liveParticles--;
            if(_liveParticles>0){
                foreach(var v in _floatVars)
                    v.Value[idx]=v.Value[_liveParticles];
                foreach(var v in _vectorVars)
                    v.Value[idx]=v.Value[_liveParticles];
                foreach(var v in _intVars)
                    v.Value[idx]=v.Value[_liveParticles];
                foreach(var v in _colorVars)
                    v.Value[idx]=v.Value[_liveParticles];
                foreach(var v in _stringVars)
                    v.Value[idx]=v.Value[_liveParticles];
            }
        }

        /// <summary>
        /// Render and Draw pass only the live count; the renderer reads slots 0 to count-1 from the
        /// arrays it registered.
        /// </summary>
        public void Render() {
            _renderer.Render(_liveParticles);
        }


        /// <summary>
        /// With the base Draw, a skip of 1 draws indices 0, 2, 4 and so on.
        /// </summary>
        public void Draw(int skip) {
            _renderer.Draw(_liveParticles,skip);
        }

        /// <summary>
        /// With create=false, a missing key returns null instead of allocating; Initialize relies
        /// on this to detect optional arrays.
        /// </summary>
        public int[] IntGetVars(string key,bool create=true) {
            return GetVars<int>(key,_intVars,create);
        }
        public float[] FloatGetVars(string key,bool create=true) {
            return GetVars<float>(key,_floatVars,create);
        }
        public Vector2[] VectorGetVars(string key,bool create=true) {
            return GetVars<Vector2>(key,_vectorVars,create);
        }
        public Color[] ColorGetVars(string key,bool create=true) {
            return GetVars<Color>(key,_colorVars,create);
        }
        public string[] StringGetVars(string key,bool create=true) {
            return GetVars<string>(key,_stringVars,create);
        }

        /// <summary>
        /// A new array gets particleCount default-valued entries, and live particles keep those
        /// defaults until something writes them. Creating Velocity or Acceleration refreshes the
        /// cached fields so Update starts integrating, and the nested VectorGetVars call finds the
        /// key just added. Acceleration also forces Velocity to exist, because acceleration reaches
        /// position only through velocity.
        /// </summary>
        private T[] GetVars<T>(string key,SortedDictionary<string,T []> arr,bool create=true) {
            if(!arr.ContainsKey(key)){
                if(!create){
                    return null;
                }
                arr.Add(key,new T[_particleCount]);

                if(key==KEY_VELOCITY)
                    _velocity=VectorGetVars(key,false);
                else if(key==KEY_ACCELERATION) {
                    _acceleration=VectorGetVars(key,false);
                    _velocity=VectorGetVars(KEY_VELOCITY);
                }
            }
            return arr[key];
        }

        /// <summary>
        /// Effects run in the order they were added, both at spawn and each frame, so an effect
        /// that reads a value another one sets at spawn must be added after it. Particles already
        /// live never get InitializeParticle from an effect added later.
        /// </summary>
        public void AddEffect(IParticleEffect effect) {
            _effects.Add(effect);
            effect.RegisterVars(this);
        }

        /// <summary>
        /// When the pool is full, it returns false with idx -1 and changes nothing. Otherwise the
        /// new particle takes slot LiveParticles. The count is raised only after ResetParticle, so
        /// effects initialize an index not yet counted as live.
        /// </summary>
        public bool TryGetNewParticle(Vector2 startingPos,out int idx) {
            if(_liveParticles < _particleCount){
                idx=_liveParticles;
                ResetParticle(idx,startingPos);
                _liveParticles++;
                return true;
            }
            idx=-1;
            return false;
        }

        /// <summary>
        /// Clears the slot a dead particle left behind: numbers and vectors go to zero and colors
        /// to White, while strings keep their old values. Any TimeEnd array is zeroed here like
        /// other ints, so the spans that time-based effects use depend on something writing it
        /// after spawn. Effects initialize in the order added, then the renderer.
        /// </summary>
        private void ResetParticle(int idx,Vector2 startingPos) {
            foreach(var v in _floatVars)
                v.Value[idx]=(0);
            foreach(var v in _vectorVars)
                v.Value[idx]=(Vector2.Zero);
            foreach(var v in _intVars)
                v.Value[idx]=(0);
            foreach(var v in _colorVars)
                v.Value[idx]=(Color.White);
            _position[idx]=startingPos;
            if(_startPos!=null)
                _startPos[idx]=startingPos;
            // Every time-based effect measures elapsed frames from this stamp.
            _timestamps[idx]=_time;
            foreach(IParticleEffect e in _effects){
                e.InitializeParticle(idx,_time);
            }
            Renderer.InitializeParticle(idx,_time);
        }

        public void AddEmmitter(IParticleEmitter emit) {
            _emmitters.Add(emit);
            emit.RegisterVars(this);
        }

        /// <summary>
        /// duration counts Update ticks from the current frame.
        /// </summary>
        public void AddEmmitter(IParticleEmitter emit,int duration) {
            AddEmmitter(emit);
            _cleanupEmmitters.Add(new KeyValuePair<int,IParticleEmitter>(duration+_time,emit));
        }

        /// <summary>
        /// Removing a timed emitter early leaves its cleanup entry in place; the later Remove finds
        /// nothing and has no effect.
        /// </summary>
        public void RemoveEmmitter(IParticleEmitter emit) {
            _emmitters.Remove(emit);
        }

        /// <summary>
        /// Only emitters and the live count are reset. Effects, the renderer, time and pending
        /// timed entries stay, and old slot data is overwritten as slots are reused.
        /// </summary>
        public void CleanAll() {
            _emmitters.Clear();
            _liveParticles=0;
        }
    }
    /// <summary>
    /// Both hooks do nothing here, so an emitter that spawns particles has to override Update and
    /// call TryGetNewParticle on the controller it receives.
    /// </summary>
    public class IParticleEmitter {
        public virtual void Update(ParticleController controller,int time) {

        }

        public virtual void RegisterVars(ParticleController controller) {

        }

        /// <summary>
        /// Answers how many particles to spawn on a given frame. The base class, and Chance, which
        /// overrides nothing, always return 0.
        /// </summary>
        public class Frequncy {
            public virtual int SpawnsThisFrame(int time) {
                return 0;
            }

            /// <summary>
            /// Lets a plain int stand for a rate: 3 becomes FrameDelay(3,0), which spawns one
            /// particle, then waits 3 frames plus Rand.Next(0).
            /// </summary>
            public static implicit operator Frequncy(int freq) {
                return new FrameDelay(freq,0);
            }

            public class EachFrame:Frequncy {
                private int _count;
                private int _variance;

                public EachFrame(int count,int variance=0) {
                    _count=count;
                    _variance=variance;
                }

                /// <summary>
                /// Returns count plus Rand.Next(variance) on every call, ignoring time.
                /// </summary>
                public override int SpawnsThisFrame(int time) {
                    return _count+ParticleSystem.Rand.Next(_variance);
                }
            }

            public class FrameDelay:Frequncy {
                private int _frames;
                private int _variance;
                /// <summary>
                /// _next starts at 0, so the first call at any non-negative time spawns.
                /// </summary>
                private int _next;

                public FrameDelay(int frames,int variance=0) {
                    _frames=frames;
                    _variance=variance;
                }

                /// <summary>
                /// Spawns one particle and schedules the next: at time 10 with frames 3, _next
                /// becomes 13 plus Rand.Next(variance). Missed frames don't accumulate; a call made
                /// late still returns only 1.
                /// </summary>
                public override int SpawnsThisFrame(int time) {
                    if(time>=_next){
                        _next=time+_frames+ParticleSystem.Rand.Next(_variance);
                        return 1;
                    }else{
                        return 0;
                    }
                }
            }

            public class Chance:Frequncy {
            }

            public class OneTime:Frequncy {
                private int amount;

                public OneTime(int count) {
                        amount=count;
                }

                /// <summary>
                /// Returns the whole count on the first call and 0 from then on. State is kept per
                /// instance, so an instance shared by several emitters fires only once overall.
                /// </summary>
                public override int SpawnsThisFrame(int time) {
                    if(amount==0){
                        return 0;
                    }

                    int ret=amount;
                    amount=0;
                    return ret;
                }
            }
        }
    }
    /// <summary>
    /// If UpdateParticle returns false, Update kills the particle; the default keeps it alive.
    /// </summary>
    public class IParticleEffect {
        public virtual bool UpdateParticle(int idx,int time) {
            return true;
        }

        public virtual void RegisterVars(ParticleController controller) {

        }

        public virtual void InitializeParticle(int idx,int time) {

        }
    }
    /// <summary>
    /// Render receives the live count each frame, and Draw by default calls DrawParticle on every
    /// (1+skip)th live index.
    /// </summary>
    public class IParticleRenderer {
        public virtual void Render(int liveParticles) {

        }

        public virtual void Draw(int liveParticles,int skip) {
            for (int i=0;i<liveParticles;i+=1+skip) {
                DrawParticle(i);
            }
        }

        public virtual void DrawParticle(int idx) {

        }

        public virtual void RegisterVars(ParticleController controller) {

        }

        public virtual void Initialize(int maxParticles) {

        }

        public virtual void InitializeParticle(int idx,int time) {

        }
    }

    public static class PEffect {
        /// <summary>
        /// Maps NextDouble through *2-1 and scales the result by off: val 10, off 2 and a draw of
        /// 0.75 give 10 + 0.5*2 = 11.
        /// </summary>
        internal static float fDivert(float val,float off) {
            if(off==0){
                return val;
            }else{
                return val + ((float)ParticleSystem.Rand.NextDouble()*2-1)*off;
            }
        }

        /// <summary>
        /// Offsets by twice a draw minus off: val 10, off 3 and a draw of 2 give 10 + 4 - 3 = 11.
        /// </summary>
        internal static int iDivert(int val,int off) {
            if(off==0){
                return val;
            }else{
                return val + (ParticleSystem.Rand.Next(off)*2-off);
            }
        }


        /// <summary>
        /// Slides the variable named Scale, the same string as KEY_SCALE.
        /// </summary>
        public class ScaleSlide:FloatSlide {
            public ScaleSlide(float start,float end) : base("Scale",start,end) { }
        }

        /// <summary>
        /// Sets the variable to start at spawn. Each frame it passes math.Slide the start, the end,
        /// frames since spawn and the span TimeEnd minus Time.
        /// </summary>
        public class FloatSlide:IParticleEffect {
            private float [] _var;
            private int [] _startTimes;
            private int [] _endTimes;
            private float _start;
            private float _end;
            private string _key;

            public FloatSlide(string key,float start,float end) {
                _key=key;
                _start=start;
                _end=end;
            }

            public override void RegisterVars(ParticleController controller) {
                _var=controller.FloatGetVars(_key);
                _startTimes=controller.IntGetVars(ParticleController.KEY_TIMESTAMP);
                _endTimes=controller.IntGetVars(ParticleController.KEY_TIMEEND);
            }

            public override void InitializeParticle(int idx,int time) {
                _var[idx]=_start;
            }

            public override bool UpdateParticle(int idx,int time) {
                var span=_endTimes[idx]-_startTimes[idx];
                _var[idx]=math.Slide(_start,_end,time-_startTimes[idx],span);
                return true;
            }

        }

        /// <summary>
        /// Works like FloatSlide, but each particle draws its own start (start ± startDivert) and
        /// end (end ± endDivert), stored under key--START and key--END. Two instances on the same
        /// key share those arrays.
        /// </summary>
        public class FloatSlideRange:IParticleEffect {
            private float [] _var;
            private int [] _startTimes;
            private int [] _endTimes;
            private float [] _endActual;
            private float [] _startActual;
            private float _start;
            private float _end;
            private float _startDivert;
            private float _endDivert;
            private string _key;

            public FloatSlideRange(string key,float start,float startDivert,float end,float endDivert) {
                _key=key;
                _start=start;
                _startDivert=startDivert;
                _end=end;
                _endDivert=endDivert;
            }

            public override void RegisterVars(ParticleController controller) {
                _var=controller.FloatGetVars(_key);
                _endActual=controller.FloatGetVars(_key+"--END");
                _startActual=controller.FloatGetVars(_key+"--START");
                _startTimes=controller.IntGetVars(ParticleController.KEY_TIMESTAMP);
                _endTimes=controller.IntGetVars(ParticleController.KEY_TIMEEND);
            }

            public override void InitializeParticle(int idx,int time) {
                _var[idx]=PEffect.fDivert(_start,_startDivert);
                _startActual[idx]=_var[idx];
                _endActual[idx]=PEffect.fDivert(_end,_endDivert);
            }

            public override bool UpdateParticle(int idx,int time) {
                var span=_endTimes[idx]-_startTimes[idx];
                // The start comes from the diverted start recorded at spawn.
                _var[idx]=math.Slide(_startActual[idx],_endActual[idx],time-_startTimes[idx],span);
                return true;
            }

        }

        /// <summary>
        /// Each frame, an offset that util.QuickPick chooses from -delta and delta is blended into
        /// the particle's trend by math.RollingAverage, and the trend is added to the value. Every
        /// WiggleFloat shares the one WiggleVelocity array, whatever key it drives.
        /// </summary>
        public class WiggleFloat:IParticleEffect {
            private float _delta;
            private int _rolling;
            private string _key;

            private float[] _floats;
            private float[] _trend;

            public WiggleFloat(string key,float delta,int rolling=5) {
                _key=key;
                _delta=delta;
                _rolling=rolling;
            }

            public override void RegisterVars(ParticleController controller) {
                _floats=controller.FloatGetVars(_key);
                _trend=controller.FloatGetVars("WiggleVelocity");
            }

            public override bool UpdateParticle(int idx,int time) {
                //we need a 'trend'.
                var off=util.QuickPick<float>(-_delta,_delta);
                var trend=math.RollingAverage(_trend[idx],off,_rolling);
                _trend[idx]=trend;
                _floats[idx]+=trend;
                return true;
            }
        }

        /// <summary>
        /// The force is divided by 60 per frame, so the default 4.9 adds about 0.0817 to Y velocity
        /// every Update; the acceleration written at spawn is not changed again here. Registering
        /// Acceleration also creates Velocity.
        /// </summary>
        public class Gravity:IParticleEffect {
            private float _force;

            private Vector2[] _accel;

            public Gravity(float force=4.9f) {
                _force=force/60; //seconds per second
            }

            public override void RegisterVars(ParticleController controller) {
                _accel=controller.VectorGetVars(ParticleController.KEY_ACCELERATION);
            }

            public override void InitializeParticle(int idx,int time) {
                _accel[idx].Y=_force;
            }
        }

        /// <summary>
        /// Overwrites position each frame with an eased point between PositionStart and the target,
        /// so any velocity still shifts the particle after effects run that frame. PositionStart is
        /// filled only if it existed when Initialize ran.
        /// </summary>
        public class MoveTowards:IParticleEffect {
            private Vector2 [] _position;
            private Vector2 [] _startPos;
            private Vector2 [] _endPos;

            // A time range
            private int [] _startTimes;
            private int [] _endTimes;

            private Vector2 _target;
            private ease.funcEasing _ease;

            /// <summary>
            /// Without an easing function, movement uses ease.Linear.
            /// </summary>
            public MoveTowards(Vector2 target,ease.funcEasing easeFunc=null) {
                _target=target;
                if(easeFunc==null){
                    easeFunc=ease.Linear;
                }
                _ease=easeFunc;
            }

            public override void RegisterVars(ParticleController controller) {
                _startTimes=controller.IntGetVars(ParticleController.KEY_TIMESTAMP);
                _endTimes=controller.IntGetVars(ParticleController.KEY_TIMEEND);
                _position=controller.VectorGetVars(ParticleController.KEY_POSITION);
                _startPos=controller.VectorGetVars(ParticleController.KEY_POSITION_START);
                _endPos=controller.VectorGetVars(ParticleController.KEY_POSITION_END);
            }

            public override void InitializeParticle(int idx,int time) {
            }

            public override bool UpdateParticle(int idx,int time) {
                var span=_endTimes[idx]-_startTimes[idx];
                _position[idx]=ease.Ease2D(_ease,_startPos[idx],_target,time-_startTimes[idx],span);
                return true;
            }
        }

        /// <summary>
        /// Eases velocity to zero on the chosen axes with ease.InQuad, over the span from Time to
        /// TimeEnd.
        /// </summary>
        public class Decelerate:EaseVelocity {
            public Decelerate(bool applyX=true,bool applyY=true):base(ease.InQuad,0,0,applyX,applyY) {
            }
        }

        /// <summary>
        /// On a particle's first update, after spawn-time code has set its velocity, the velocity
        /// is captured into Velocity--INITIAL. From then on each chosen axis is set to
        /// _ease(initial, target, frames since spawn, span). The --TAKEN flag is an int, so
        /// ResetParticle clears it and a reused slot captures again.
        /// </summary>
        public class EaseVelocity:IParticleEffect {
            private Vector2[] _velocity;
            private Vector2[] _initial;
            private int[] _initialTaken;

            // A time range
            private int [] _startTimes;
            private int [] _endTimes;
            private bool _x;
            private bool _y;
            private float _targetX;
            private float _targetY;

            private ease.funcEasing _ease;
            public EaseVelocity(ease.funcEasing ease,float targetX=0,float targetY=0,bool applyX=true,bool applyY=true) {
                _x=applyX;
                _y=applyY;
                _targetX=targetX;
                _targetY=targetY;
                _ease=ease;
            }

            public override void RegisterVars(ParticleController controller) {
                _velocity=controller.VectorGetVars(ParticleController.KEY_VELOCITY);
                _initial=controller.VectorGetVars(ParticleController.KEY_INITIAL_VELOCITY);
                _initialTaken=controller.IntGetVars(ParticleController.KEY_INITIAL_VELOCITY+"--TAKEN");
                _startTimes=controller.IntGetVars(ParticleController.KEY_TIMESTAMP);
                _endTimes=controller.IntGetVars(ParticleController.KEY_TIMEEND);
            }

            public override bool UpdateParticle(int idx,int time) {
                // The initial velocity is taken on the first update, after an emitter has set it.
                if(_initialTaken[idx]==0){
                    _initial[idx]=_velocity[idx];
                    _initialTaken[idx]=1;
                }
                if(_x){
                    _velocity[idx].X=_ease(_initial[idx].X,_targetX,time-_startTimes[idx],_endTimes[idx]-_startTimes[idx]);
                }
                if(_y){
                    _velocity[idx].Y=_ease(_initial[idx].Y,_targetY,time-_startTimes[idx],_endTimes[idx]-_startTimes[idx]);
                }

                // The base always returns true, so this effect never kills a particle.
                return base.UpdateParticle(idx,time);
            }
        }

        /// <summary>
        /// Rescales the spawn velocity to a random speed between min and max while keeping its
        /// direction. It divides by the current length, so it needs a nonzero velocity set by an
        /// effect added earlier, such as InitialVelocity; ResetParticle leaves velocity at zero.
        /// </summary>
        public class WiggleInitialVelocity:IParticleEffect {
            private float _min;
            private float _max;
            private Vector2 [] _velocity;

            public WiggleInitialVelocity(float min,float max) {
                _min=min;
                _max=max;
            }

            public override void RegisterVars(ParticleController controller) {
                _velocity=controller.VectorGetVars(ParticleController.KEY_VELOCITY);
            }

            public override void InitializeParticle(int idx,int time) {
                var velo=_velocity[idx].Length();
                var spd=(float)(ParticleSystem.Rand.NextDouble()*(_max-_min) + _min);
                _velocity[idx]*=spd/velo;
            }
        }

        /// <summary>
        /// Adds a velocity of the given speed at angle ± divertAngle, both in degrees. The default
        /// spread of 180 allows any direction, and because it adds, several instances stack.
        /// </summary>
        public class InitialVelocity:IParticleEffect {
            private float _speed;
            private float _angle;
            private float _divertAngle;
            private Vector2[] _velocity;

            public InitialVelocity(float speed,float angle=0,float divertAngle=180) {
                _speed=speed;
                _angle=math.DegreesToRadians(angle); //static
                _divertAngle=math.DegreesToRadians(divertAngle);
            }

            public override void RegisterVars(ParticleController controller) {
                _velocity=controller.VectorGetVars(ParticleController.KEY_VELOCITY);
            }

            public override void InitializeParticle(int idx,int time) {
                float ang;  
                if(_divertAngle!=0){
                    // With angle 0, divert 180 and a draw of 0.75, ang is half of pi, which adds
                    // roughly (0, speed).
                    ang=((float)ParticleSystem.Rand.NextDouble()*2-1)*_divertAngle + _angle; 
                }else{
                    ang=_angle;
                }
                _velocity[idx].X+=(float)System.Math.Cos(ang)*_speed;
                _velocity[idx].Y+=(float)System.Math.Sin(ang)*_speed;
            }
        }

        /// <summary>
        /// Fades Color from a start value to end over the span from Time to TimeEnd. The start is
        /// fixed, picked from a palette, or taken from the particle's existing color.
        /// </summary>
        public class ColorFade:IParticleEffect {
            private Color? _start;
            private Color _end;

            // Actual values
            private Color [] _colors;
            private Color [] _startColors;

            // A time range
            private int [] _startTimes;
            private int [] _endTimes;

            // This is the pallete to randomly select a color from to use for the fade
            private Distributor<Color> _pallete;

            public ColorFade(Color start,Color end) {
                _start=start;
                _end=end;
            }

            public ColorFade(Distributor<Color> pallate,Color end) {
                _pallete=pallate;
                _end=end;
            }

            public ColorFade(Color end) {
                _end=end;
            }

            public override void RegisterVars(ParticleController controller) {
                _colors=controller.ColorGetVars(ParticleController.KEY_COLOR);
                _startTimes=controller.IntGetVars(ParticleController.KEY_TIMESTAMP);
                _endTimes=controller.IntGetVars(ParticleController.KEY_TIMEEND);

                // If we are using a pallette or don't have a given starting point
                // we need a per particle starting point
                if(_pallete!=null||!_start.HasValue){
                    _startColors=controller.ColorGetVars(ParticleController.KEY_COLOR_INIT);
                }
            }

            /// <summary>
            /// Palette mode saves a random start color per particle. Fixed-start mode writes the
            /// start straight to Color. Otherwise whatever Color already holds (White unless an
            /// earlier effect set it) is saved as the start.
            /// </summary>
            public override void InitializeParticle(int idx,int time) {
                if(_pallete!=null){
                    _colors[idx]=_pallete.GetRandomNode(null);
                    _startColors[idx]=_colors[idx];
                }else{
                    if(_start.HasValue){
                        _colors[idx]=_start.Value;
                    }else{
                        _startColors[idx]=_colors[idx];
                    }
                }
            }

            /// <summary>
            /// _startColors is non-null only in the palette and no-start modes, which use the
            /// per-particle start.
            /// </summary>
            public override bool UpdateParticle(int idx,int time) {
                var span=_endTimes[idx]-_startTimes[idx];
                var sinceStart=time-_startTimes[idx];
                Color init;
                if(_startColors!=null){
                    init=_startColors[idx];
                }else{
                    init=_start.Value;
                }
                _colors[idx]=math.Fade(init,_end,sinceStart,span);
                return true;
            }
        }

        /// <summary>
        /// Fades start to mid over the first midFrame frames, then mid to end over the rest of the
        /// span.
        /// </summary>
        public class ColorCurve:IParticleEffect {
            private Color _start;
            private Color _end;
            private Color _mid;

            private Color [] _colors;

            // A time range
            private int [] _startTimes;
            private int [] _endTimes;
            private int _midFrame;

            public ColorCurve(Color start,Color mid,Color end,int midFrame) {
                _start=start;
                _end=end;
                _mid=mid;
                _midFrame=midFrame;
            }

            public override void RegisterVars(ParticleController controller) {
                _colors=controller.ColorGetVars(ParticleController.KEY_COLOR);
                _startTimes=controller.IntGetVars(ParticleController.KEY_TIMESTAMP);
                _endTimes=controller.IntGetVars(ParticleController.KEY_TIMEEND);
            }

            public override void InitializeParticle(int idx,int time) {
                _colors[idx]=_start;
            }

            public override bool UpdateParticle(int idx,int time) {
                var span=_endTimes[idx]-_startTimes[idx];
                var sinceStart=time-_startTimes[idx];

                // With midFrame 10 and span 30, at 15 frames since spawn it fades mid to end with
                // 5 of 20 frames done.
                if(sinceStart<_midFrame){
                    _colors[idx]=math.Fade(_start,_mid,sinceStart,_midFrame);
                }else{
                    _colors[idx]=math.Fade(_mid,_end,sinceStart-_midFrame,span-_midFrame);
                }
                return true;
            }
        }

        /// <summary>
        /// Each particle gets a random phase from Rand.Next(cycle) at spawn. math.Mod of time minus
        /// phase keeps the position within one cycle, and that position is passed to
        /// cycle.FadeBetween, so particles shift between the two colors out of step.
        /// </summary>
        public class ColorCycle:IParticleEffect {
            private Color[] _colors;
            private int[] _cycle;
            private int _span;
            private Color _first;
            private Color _second;

            public ColorCycle(Color first,Color second,int cycle) {
                _span=cycle;
                _first=first;
                _second=second;
            }

            public override void RegisterVars(ParticleController controller) {
                _colors=controller.ColorGetVars(ParticleController.KEY_COLOR);
                _cycle=controller.IntGetVars(ParticleController.KEY_COLOR_CYCLE);
            }

            public override void InitializeParticle(int idx,int time) {
                _cycle[idx]=ParticleSystem.Rand.Next(_span);
            }

            public override bool UpdateParticle(int idx,int time) {
                var sinceStart=math.Mod(time-_cycle[idx],_span);
                _colors[idx]=cycle.FadeBetween(_first,_second,sinceStart,_span);
                return true;
            }
        }

        /// <summary>
        /// Converts degrees to radians; the parameterless form gives 0 ± 180 degrees, that is, any
        /// angle.
        /// </summary>
        public class InitialRotation:InitialFloat{
            public InitialRotation(float angle,float divertAngle) 
                : base("Rotation",math.DegreesToRadians(angle),math.DegreesToRadians(divertAngle)) {
            }

            public InitialRotation() : this(0,180) { }
        }

        /// <summary>
        /// Sets the value once at spawn to target plus (NextDouble*2-1)*divert.
        /// </summary>
        public class InitialFloat:IParticleEffect {
            private float _target;
            private float _divert;
            private float[] _vals;
            private string _key;

            public InitialFloat(string key,float target,float divert) {
                _key=key;
                _target=target;
                _divert=divert;
            }

            public override void RegisterVars(ParticleController controller) {
                _vals=controller.FloatGetVars(_key);
            }

            public override void InitializeParticle(int idx,int time) {
                float val;
                if(_divert!=0){
                    val=((float)ParticleSystem.Rand.NextDouble()*2-1)*_divert + _target;
                }else{
                    val=_target;
                }
                _vals[idx]=val;
            }

        }
        /// <summary>
        /// Speeds are given in degrees per second and converted to radians per frame by dividing by
        /// 60, so a speed of 60 turns 1 degree each Update. Each particle's rate is drawn once at
        /// spawn into RotationVelocity and added to Rotation every frame.
        /// </summary>
        public class Rotate:IParticleEffect {
            private float[] _rotations;
            private float[] _rotationSpeed; //yes might as well

            private float _speed;
            private float _variance;

            public Rotate(float speed,float variance) {
                _speed=math.DegreesToRadians(speed)/60;
                _variance=math.DegreesToRadians(variance)/60;
            }

            public override void RegisterVars(ParticleController controller) {
                _rotations=controller.FloatGetVars(ParticleController.KEY_ROTATION);
                _rotationSpeed=controller.FloatGetVars(ParticleController.KEY_ROTATION_VELOCITY);
            }

            public override void InitializeParticle(int idx,int time) {
                float speed;
                if(_variance!=0){
                    speed=((float)ParticleSystem.Rand.NextDouble()*2-1)*_variance + _speed;
                }else{
                    speed=_speed;
                }
                _rotationSpeed[idx]=speed;
            }

            public override bool UpdateParticle(int idx,int time) {
                _rotations[idx]+=_rotationSpeed[idx];
                return true;
            }
        }
    }
}
