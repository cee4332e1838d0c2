/*
 * Supplies the one root context of the injector: Instance loads the single GlobalContext asset
 * from Resources on first access and caches it in a static field, and ResetInstance drops that
 * cache when the runtime initializes so the next access loads it again.
 */
using UnityEngine;

namespace Sellerix.IOC.Injector
{
    public abstract class GlobalContext : ScriptedContext
    {
        public const string AssetName = "ProjectContext";


        private static GlobalContext _instance;
        internal static GlobalContext Instance => _instance ?? (_instance = GetGlobalContext());

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)] 
        public static void ResetInstance()
        {
            _instance = null;
        }

        private static GlobalContext GetGlobalContext()
        {
            // Exactly one asset must match; finding none or several throws rather than picking
            // one.
            var contexts = Resources.LoadAll<GlobalContext>(AssetName);

            if (contexts.Length == 0)
                throw new System.InvalidOperationException("Project doesn't contains any global context in Resources folder");
            if (contexts.Length > 1)
                throw new System.InvalidOperationException("Project contains multiple global contexts in Resources folder. There should be only one");


            return contexts[0];
        }
    }
}
