using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GameLib
{
    /// <summary>
    /// Marks a class (or a static field or method in it) for the startup pass InitializeAll, which
    /// runs its static initializer and queues its static assets into a load group.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class AutoInitialize : Attribute
    {
        public enum eLoadBy
        {
            Default,
            Launch,
            Menu,
            Variable,
            Ready,
            RunType,
            Immediate,
            InitializeMethod,
            MethodInPhase2,
            stBeginGameResource,
            OnContentLoad,
            All,
            Reflection,
            PostProcessing,
            PerAppConstructor,
            Manifest,
        }

        public enum eLoadPriority { Normal, Elevated }

        eLoadBy _loadBy;
        string _key;
        int _priority;

        public AutoInitialize(eLoadBy loadBy = eLoadBy.Default, string key = "", int priority = 0)
        {
            _loadBy = loadBy;
            _key = key;
            _priority = priority;
        }

        public AutoInitialize(eLoadBy loadBy, string key, eLoadPriority priority)
            : this(loadBy, key, priority == eLoadPriority.Elevated ? 1 : 0)
        {
        }

        /// <summary>
        /// Launch (and Default, the application's own class, whose cursor is drawn from launch on)
        /// loads before anything shows; RunType with a key loads with that keyed group;
        /// values used on types that are only drawn on a floor go with the game; the rest go with
        /// the menu.
        /// </summary>
        OLoad _Group()
        {
            switch (_loadBy)
            {
                case eLoadBy.Launch:
                case eLoadBy.Default:
                    return load.Launch;
                case eLoadBy.RunType:
                    return _key != "" ? load.GetKeyedLoad(_key) : load.Menu;
                case eLoadBy.Ready:
                case eLoadBy.Reflection:
                case eLoadBy.stBeginGameResource:
                case eLoadBy.InitializeMethod:
                case eLoadBy.MethodInPhase2:
                case eLoadBy.OnContentLoad:
                case eLoadBy.Variable:
                case eLoadBy.All:
                    return load.Game;
                default:
                    return load.Menu;
            }
        }

        /// <summary>
        /// For every type marked [AutoInitialize] (nested ones included) in GameLib and the loaded
        /// assemblies that reference it: runs its static initializer, queues each asset held in its
        /// static fields (a field's own attribute overrides the type's) and runs its marked
        /// parameterless static methods (e.g. TItemDrop.Initialize, called from nowhere else).
        /// </summary>
        public static void InitializeAll()
        {
            var lib = typeof(AutoInitialize).Assembly;
            var libName = lib.GetName().Name;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == lib || a.GetReferencedAssemblies().Any(n => n.Name == libName));

            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
            {
                var attr = type.GetCustomAttribute<AutoInitialize>(false);
                if (attr == null || type.ContainsGenericParameters)
                    continue;

                RuntimeHelpers.RunClassConstructor(type.TypeHandle);

                foreach (var field in type.GetFields(statics))
                {
                    var asset = field.GetValue(null) as IAsset;
                    if (asset == null)
                        continue;
                    var by = field.GetCustomAttribute<AutoInitialize>(false) ?? attr;
                    by._Group().Queue(asset, by._priority);
                }

                foreach (var method in type.GetMethods(statics))
                {
                    if (method.GetCustomAttribute<AutoInitialize>(false) != null && method.GetParameters().Length == 0)
                        method.Invoke(null, null);
                }
            }
        }
    }
}
