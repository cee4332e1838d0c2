/*
 * Registers a Unity object in a ContextBuilder as an instance under its interfaces and its own
 * type. If the object has a public instance method marked with InjectAttribute, activation also
 * calls that method with arguments resolved from the context.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Sellerix.IOC.Injector
{
    /// <summary>
    /// Deriving from PreserveAttribute keeps marked methods from being removed by Unity code
    /// stripping, since they are only reached through reflection.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class InjectAttribute: UnityEngine.Scripting.PreserveAttribute
    {
    }

    public static class ComponentsInjectionExtension
    {
        public static TypeRegistrationBuilder RegisterComponent(this ContextBuilder builder, Component component)
        {
            return builder.RegisterObjects(component);
        }
    }

    public static class ObjectsInjectionExtension
    {
        public static TypeRegistrationBuilder RegisterObjects(this ContextBuilder builder, UnityEngine.Object component)
        {
            var methods = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance);

            // Only the first marked method found is used.
            var injectMethod = methods.FirstOrDefault(mi => mi.GetCustomAttribute<InjectAttribute>() != null);

            var registration = builder.RegisterInstance(component)
                .AsInterfacesAndSelf();

            if (injectMethod != null)
            {
                registration.OnActivated((context, instance) =>
                {
                    var parameterInfos = injectMethod.GetParameters();
                    var parameters = new object[parameterInfos.Length];

                    for (int i = 0; i < parameterInfos.Length; i++)
                    {
                        // Each argument is resolved by its declared parameter type from the
                        // context passed at activation, so every parameter type must be resolvable
                        // there.
                        parameters[i] = context.Resolve(parameterInfos[i].ParameterType);
                    }

                    injectMethod.Invoke(instance, parameters);
                });
            }

            return registration;
        }
    }
}
