/*
 * Static counterparts of the by-name calls, all going through Invoke. Invoke matches member names
 * on the runtime type without regard to case, and unlike LateBindingExtensions it does not fall
 * back to interfaces.
 */
using System;
using System.Reflection;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Members called by name (late bound, so COM objects reached through IDispatch work too) and
    /// private static fields set from outside their class.
    /// </summary>
    public static class ReflectionUtilities
    {
        public static void SetStaticField(Type type, string fieldName, object value)
        {
            // Static fields declared in a base type are not found, because FlattenHierarchy is not
            // set; such a field then fails with MissingFieldException.
            FieldInfo field = type.GetField(fieldName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            if (field == null)
            {
                throw new MissingFieldException(type.FullName, fieldName);
            }

            // The target is null because the field is static, and a value of an unfitting type
            // makes SetValue throw.
            field.SetValue(null, value);
        }

        public static object InvokeMethod(object target, string name, object[] args)
        {
            return Invoke(target, name, BindingFlags.InvokeMethod, args);
        }

        public static object GetPropertyValue(object target, string name, object[] args)
        {
            return Invoke(target, name, BindingFlags.GetProperty, args);
        }

        public static T GetPropertyValue<T>(object target, string name, object[] args)
        {
            object value = GetPropertyValue(target, name, args);
            // A Nullable target converts through its underlying type, and Convert.ChangeType
            // throws when the value cannot convert.
            return value == null ? default(T) : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        /// <summary>
        /// The property's value, or null when it cannot be read.
        /// </summary>
        public static object FailSafeGetPropertyValue(object target, string name, object[] args)
        {
            try
            {
                return target == null ? null : GetPropertyValue(target, name, args);
            }
            catch (Exception)
            {
                // Every exception gives null, including one raised by the property itself, and
                // nothing is logged.
                return null;
            }
        }

        public static void SetProperty(object target, string name, object value)
        {
            // The value is wrapped as the single argument of the setter.
            Invoke(target, name, BindingFlags.SetProperty, new[] { value });
        }

        private static object Invoke(object target, string name, BindingFlags kind, object[] args)
        {
            try
            {
                // IgnoreCase lets "name" match a member named Name, and args are passed to the
                // method or indexed property.
                return target.GetType().InvokeMember(name, kind | BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, null, target, args);
            }
            catch (TargetInvocationException e)
            {
                // The exception raised inside the member is thrown in place of the reflection
                // wrapper.
                throw e.InnerException ?? e;
            }
        }
    }
}
