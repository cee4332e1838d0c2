/*
 * Resolves a ScriptedContext either from a directly assigned asset or by loading it from Resources
 * at the stored path, depending on the serialized reference type.
 */
using UnityEngine;
using System;

namespace Sellerix.IOC.Injector
{
    [Serializable]
    public class ScriptedContextReference
    {
        enum ReferenceType
        {
            Direct,
            Resource,
        }

        [SerializeField] ReferenceType _referenceType;
        [SerializeField] ScriptedContext _scriptedContext;
        [SerializeField] string _resourcePath;

        public ScriptedContext ScriptedContext
        {
            get
            {
                switch (_referenceType)
                {
                    case ReferenceType.Direct:
                        return _scriptedContext;
                    case ReferenceType.Resource:
                        // The asset is loaded on every read; a path with no matching asset yields
                        // null, which callers treat as no base context and fall back to the global
                        // one.
                        return Resources.Load<ScriptedContext>(_resourcePath);
                    default:
                        return null;
                }
            }
        }
    }
}
