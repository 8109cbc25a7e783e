/*
 * Provides reflection helpers for dynamic objects: casting an ExpandoObject to an interface by
 * delegating to ObjectCaster.As, and collecting the public instance properties of a type. For
 * interfaces, the property search walks every inherited interface breadth-first, because
 * reflection on an interface type alone does not return members declared on the interfaces it
 * extends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PrideNix.DesktopApp.Core.Utils {

    public static class DynamicExtensions {
        public static T CastToInterface<T>(this System.Dynamic.ExpandoObject obj) {
            return ObjectCaster.As<T>(obj);
        }

        public static PropertyInfo[] GetPublicProperties(this Type type) {
            if (type.IsInterface) {
                var propertyInfos = new List<PropertyInfo>();

                // considered keeps an interface that is reachable through two paths from being
                // queued twice.
                var considered = new List<Type>();
                var queue = new Queue<Type>();
                considered.Add(type);
                queue.Enqueue(type);
                while (queue.Count > 0) {
                    var subType = queue.Dequeue();
                    foreach (var subInterface in subType.GetInterfaces()) {
                        if (considered.Contains(subInterface)) {
                            continue;
                        }

                        considered.Add(subInterface);
                        queue.Enqueue(subInterface);
                    }

                    var typeProperties = subType.GetProperties(
                        BindingFlags.FlattenHierarchy
                        | BindingFlags.Public | BindingFlags.Instance);

                    var newPropertyInfos = typeProperties
                        .Where(x => !propertyInfos.Contains(x));

                    // Prepending puts the properties of interfaces dequeued later, the more
                    // distant bases, ahead of earlier ones; Contains skips a PropertyInfo that has
                    // already been collected.
                    propertyInfos.InsertRange(0, newPropertyInfos);
                }

                return propertyInfos.ToArray();
            }

            return type.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
