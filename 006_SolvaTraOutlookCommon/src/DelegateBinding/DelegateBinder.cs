/*
 * Fills a type's public fields with delegates built at run time from metadata tokens. The static
 * constructor stores the assembly's manifest module. BindDelegates then resolves a type from the
 * number it is given. For each field of that type, it resolves a method from the field's own token
 * and stores a delegate of the same type. Both constructors call ModuleInitializer.Initialize
 * before anything else.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DelegateBinding
{
	internal class DelegateBinder
	{
		internal delegate void ObjectCallback(object o);

		internal static Module manifestModule;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void BindDelegates(int typemdt)
		{
			// typemdt is offset by a constant to form the token ResolveType expects, so callers
			// pass the value without that prefix.
			Type type = manifestModule.ResolveType((int)(33554432u + (uint)typemdt));
			FieldInfo[] fields = type.GetFields();
			for (int i = 0; i < fields.Length; i++)
			{
				FieldInfo fieldInfo = fields[i];
				// The method is found by adding a constant to the field's own metadata token, so
				// each field is paired with a method by token position alone, not by name or
				// signature.
				MethodInfo method = (MethodInfo)manifestModule.ResolveMethod(fieldInfo.MetadataToken + 100663296);
				// SetValue with a null target works only for static fields, and the resolved type
				// itself is used as the delegate type. So it must be a delegate type whose public
				// fields are all static and whose signature fits every paired method. A mismatch
				// throws after earlier fields were already set.
				fieldInfo.SetValue(null, Delegate.CreateDelegate(type, method));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DelegateBinder()
		{
			ModuleStartup.ModuleInitializer.Initialize();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static DelegateBinder()
		{
			ModuleStartup.ModuleInitializer.Initialize();
			// BindDelegates reads manifestModule, and this static constructor completes before any
			// static member is used, so the field is set in time.
			manifestModule = typeof(DelegateBinder).Assembly.ManifestModule;
		}
	}
}
