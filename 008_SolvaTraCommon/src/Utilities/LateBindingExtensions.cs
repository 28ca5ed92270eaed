/*
 * Extension methods that read, set and call members of any object by name, all going through
 * Invoke. Invoke first looks on the object's runtime type, then falls back to the first
 * implemented interface that declares the name. It also rethrows the exception raised inside the
 * called member itself. The FailSafe variants log at debug level and return null or default
 * instead of throwing, and the typed readers shape the raw value through ConvertTo.
 */
using System;
using System.Linq;
using System.Reflection;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Members called by name: through IDispatch on COM objects, through reflection (also on the
    /// interfaces a type implements) on managed ones.
    /// </summary>
    public static class LateBindingExtensions
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static object GetPropertyValue(this object target, string name)
        {
            return Invoke(target, name, BindingFlags.GetProperty, null);
        }

        public static T GetPropertyValue<T>(this object target, string name)
        {
            // This throws on failure, including a value that ConvertTo cannot turn into T.
            return ConvertTo<T>(target.GetPropertyValue(name));
        }

        public static object FailSafeGetPropertyValue(this object target, string name)
        {
            try
            {
                // A null target gives null without any call.
                return target == null ? null : target.GetPropertyValue(name);
            }
            catch (Exception e)
            {
                _log.DebugFormat("Could not read [{0}]: {1}", name, e.Message);
                return null;
            }
        }

        public static T FailSafeGetPropertyValue<T>(this object target, string name)
        {
            try
            {
                // Conversion failures are caught as well, so a string that does not parse as an
                // int gives default(T).
                return target == null ? default(T) : target.GetPropertyValue<T>(name);
            }
            catch (Exception e)
            {
                _log.DebugFormat("Could not read [{0}]: {1}", name, e.Message);
                return default(T);
            }
        }

        public static void FailSafeSetProperty(this object target, string name, object value)
        {
            try
            {
                // A null target throws inside Invoke when GetType is called, and that is logged
                // like any other failure.
                Invoke(target, name, BindingFlags.SetProperty, new[] { value });
            }
            catch (Exception e)
            {
                _log.DebugFormat("Could not set [{0}]: {1}", name, e.Message);
            }
        }

        public static object InvokeMethod(this object target, string name, params object[] args)
        {
            // Unlike the FailSafe methods, this lets every exception through to the caller.
            return Invoke(target, name, BindingFlags.InvokeMethod, args);
        }

        private static object Invoke(object target, string name, BindingFlags kind, object[] args)
        {
            // Members are looked up on the runtime type, not on the declared type of the
            // reference.
            Type type = target.GetType();
            try
            {
                return type.InvokeMember(name, kind | BindingFlags.Public | BindingFlags.Instance, null, target, args);
            }
            catch (MissingMemberException)
            {
                // An explicitly implemented interface member is found on the interface only.
                var owner = type.GetInterfaces().FirstOrDefault(i => kind == BindingFlags.InvokeMethod ? i.GetMethods().Any(m => m.Name == name) : i.GetProperty(name) != null);
                if (owner == null)
                {
                    // When no interface declares the name, the original MissingMemberException is
                    // rethrown.
                    throw;
                }

                // The first interface in GetInterfaces order that declares the name is used. A
                // method matches by name alone, whatever its parameters.
                return owner.InvokeMember(name, kind | BindingFlags.Public | BindingFlags.Instance, null, target, args);
            }
            catch (TargetInvocationException e)
            {
                // The exception the member threw is rethrown in place of the reflection wrapper,
                // so callers can catch it by its own type.
                throw e.InnerException ?? e;
            }
        }

        private static T ConvertTo<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }

            // A value that is already a T, including a boxed value type, is returned as it is.
            if (value is T)
            {
                return (T)value;
            }

            // For a Nullable<T>, the underlying type is the target, so int? converts through int.
            var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (targetType.IsEnum)
            {
                // Enum.ToObject takes the integral value, so a 2 becomes the enum member whose
                // value is 2.
                return (T)Enum.ToObject(targetType, value);
            }

            // Convert.ChangeType needs an IConvertible value and throws when it cannot convert,
            // for example "abc" to int.
            return (T)Convert.ChangeType(value, targetType);
        }
    }
}
