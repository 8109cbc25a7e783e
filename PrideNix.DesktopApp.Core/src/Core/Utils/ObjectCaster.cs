using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace PrideNix.DesktopApp.Core.Utils
{
    /// <summary>
    /// Presents an object as an interface it does not declare, matching members by name: an
    /// ExpandoObject (notification data, settings) through its keys, any other object through its
    /// public properties and methods. A key missing from an ExpandoObject reads as the default
    /// value; a member missing from an object throws MissingMemberException when called.
    /// </summary>
    public static class ObjectCaster
    {
        /// <summary>
        /// With returnIfImplemented, an object that already implements T is handed back as it is;
        /// otherwise it is always wrapped. null gives default(T).
        /// </summary>
        public static T As<T>(this object obj, bool returnIfImplemented = true)
        {
            if (obj == null)
            {
                return default(T);
            }
            if (returnIfImplemented && obj is T)
            {
                return (T)obj;
            }
            // The proxy is built only for interfaces here, so a class type throws instead of being
            // wrapped.
            if (!typeof(T).IsInterface)
            {
                throw new InvalidCastException($"{typeof(T)} is not an interface");
            }
            // Each call makes a new proxy, so two casts of the same object give two different
            // instances.
            return (T)new DuckProxy(typeof(T), obj).GetTransparentProxy();
        }

        private class DuckProxy : RealProxy
        {
            private readonly object _target;

            public DuckProxy(Type interfaceType, object target) : base(interfaceType)
            {
                _target = target;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                try
                {
                    object result;
                    // ToString, Equals, GetHashCode and the other object members go to the wrapped
                    // object, so equality and hashing follow it.
                    if (method.DeclaringType == typeof(object))
                    {
                        result = method.Invoke(_target, call.Args);
                    }
                    else if (_target is IDictionary<string, object> dictionary)
                    {
                        result = InvokeOnDictionary(dictionary, method, call.Args);
                    }
                    else
                    {
                        result = InvokeOnObject(method, call.Args);
                    }
                    // The out arguments are null, so ref and out parameters are never written back
                    // to the caller.
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    return new ReturnMessage(ex.InnerException, call);
                }
                catch (Exception ex)
                {
                    // MissingMemberException and conversion failures are thrown at the caller's
                    // call site rather than here.
                    return new ReturnMessage(ex, call);
                }
            }

            private static object InvokeOnDictionary(IDictionary<string, object> dictionary, MethodInfo method, object[] args)
            {
                if (method.IsSpecialName && method.Name.StartsWith("get_"))
                {
                    object value;
                    // A missing key never throws: it reads as 0 for an int, false for a bool, and
                    // null for references and nullables.
                    return dictionary.TryGetValue(method.Name.Substring(4), out value) ? Convert(value, method.ReturnType) : Default(method.ReturnType);
                }
                if (method.IsSpecialName && method.Name.StartsWith("set_"))
                {
                    // The value is stored as given, without conversion; each later read converts
                    // it again.
                    dictionary[method.Name.Substring(4)] = args[0];
                    return null;
                }
                object member;
                // A method exists only as a delegate stored under its name. DynamicInvoke then
                // needs matching argument count and types.
                if (dictionary.TryGetValue(method.Name, out member) && member is Delegate function)
                {
                    return Convert(function.DynamicInvoke(args), method.ReturnType);
                }
                throw new MissingMemberException(method.DeclaringType.Name, method.Name);
            }

            private object InvokeOnObject(MethodInfo method, object[] args)
            {
                var type = _target.GetType();
                if (method.IsSpecialName && (method.Name.StartsWith("get_") || method.Name.StartsWith("set_")))
                {
                    var property = type.GetProperty(method.Name.Substring(4), BindingFlags.Public | BindingFlags.Instance);
                    if (property != null)
                    {
                        if (method.Name.StartsWith("get_"))
                        {
                            return Convert(property.GetValue(_target), method.ReturnType);
                        }
                        // Unlike the dictionary path, a value written to an object is first
                        // converted to the property's own type.
                        property.SetValue(_target, Convert(args[0], property.PropertyType));
                        return null;
                    }
                }
                var parameterTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
                // The exact parameter types are tried first, then the first public method with the
                // same name and argument count. GetMethods returns methods in no guaranteed order,
                // so overloads with equal counts may bind either way.
                var targetMethod = type.GetMethod(method.Name, BindingFlags.Public | BindingFlags.Instance, null, parameterTypes, null)
                    ?? type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == method.Name && m.GetParameters().Length == args.Length);
                if (targetMethod == null)
                {
                    throw new MissingMemberException(type.Name, method.Name);
                }
                var targetArgs = targetMethod.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
                return Convert(targetMethod.Invoke(_target, targetArgs), method.ReturnType);
            }

            private static object Default(Type type)
            {
                // void has no instance, so it yields null like any reference type.
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }

            /// <summary>
            /// Brings a value read by name to the type the interface declares: nested data becomes
            /// the declared interface, lists their element type, numbers and text each other.
            /// </summary>
            private static object Convert(object value, Type type)
            {
                if (value == null || type == typeof(void))
                {
                    return Default(type);
                }
                if (type.IsInstanceOfType(value))
                {
                    // A value already of the right type is returned as the same instance, not a
                    // copy.
                    return value;
                }
                if (type.IsInterface && !typeof(IEnumerable).IsAssignableFrom(type))
                {
                    // Nested data read through an interface-typed member becomes another proxy,
                    // built again on every access.
                    return new DuckProxy(type, value).GetTransparentProxy();
                }
                if (value is IEnumerable items && !(value is string) && type.IsGenericType)
                {
                    // Only the first generic argument is used. The result is always a new List, so
                    // writes to it never reach the source collection.
                    var elementType = type.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                    foreach (var item in items)
                    {
                        list.Add(Convert(item, elementType));
                    }
                    return list;
                }
                var target = Nullable.GetUnderlyingType(type) ?? type;
                if (target.IsEnum)
                {
                    // Enum names parse case-insensitively, so "textmessage" matches TextMessage;
                    // numbers convert by value.
                    return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value);
                }
                if (target == typeof(Guid))
                {
                    return Guid.Parse(value.ToString());
                }
                if (target == typeof(DateTime) && value is string date)
                {
                    // Date text is read with the invariant culture, as in the sortable "s" format.
                    return DateTime.Parse(date, System.Globalization.CultureInfo.InvariantCulture);
                }
                // This covers the remaining number and text conversions, e.g. the string "14" to
                // the int 14 or a long 5 to an int. A value that is not IConvertible throws
                // InvalidCastException.
                return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
