/*
 * Registers a managed control as a per-user COM class, then creates, tracks and deletes custom
 * task panes built from it. The constructor writes the registry entries first, because CreateCTP
 * resolves the control only through the ProgId that registration sets up. Created panes are kept
 * in a locked list. CloseCustomTaskPane removes one pane and Dispose removes all of them, and both
 * delete panes outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Office.Common;
using Office.Common.Interop.CTP;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.CustomRegions.CTP
{
	/// <summary>
	///  CustomTaskPaneManager manages a task pane for an application.
	/// </summary>
	internal sealed class CustomTaskPaneManager : IDisposable
	{
		#region Fields

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly ICustomTaskPaneProvider _taskPaneProvider;
		private readonly List<CustomTaskPane> _customTaskPanes = new List<CustomTaskPane>();
		/// <summary>
		/// Not readonly: the provider may not have a factory yet at construction, so
		/// CreateCustomTaskPane fills this in later.
		/// </summary>
		private ICTPFactory _ctpFactory;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomTaskPaneManager"/> class.
		/// </summary>
		/// <param name="taskPaneProvider">The task pane provider.</param>
		public CustomTaskPaneManager(ICustomTaskPaneProvider taskPaneProvider)
		{
			ArgChecker.AssertArgNotNull(taskPaneProvider, "taskPaneProvider");
			_taskPaneProvider = taskPaneProvider;

			// factory instance
			_ctpFactory = taskPaneProvider.CtpFactoryInstance;

			// Runs on every construction and overwrites the same keys each time. Any registry
			// failure comes out of the constructor wrapped in a generic Exception.
			Register();
		}

		/// <summary>
		/// Check whether the fix is required or not.
		/// </summary>
		/// <param name="customRegion">The custom region.</param>
		/// <returns>
		///   <c>true</c> if [is fix required] [the specified version]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsFixRequired(CustomExplorerRegionLocation customRegion)
		{
			// Both conditions must hold. With OfficeVersion 12 and DockRight this returns true,
			// while OfficeVersion 10 with DockRight, or 12 with another location, returns false.
			return OutlookContext.Context.OfficeVersion >= 11 &&
				customRegion == CustomExplorerRegionLocation.DockRight;
		}


		/// <summary>
		/// Creates the custom task pane.
		/// </summary>
		/// <param name="explorer">The explorer.</param>
		/// <returns></returns>
		public CustomTaskPane AddCustomTaskPane(IExplorer explorer)
		{
			ArgChecker.AssertArgNotNull(explorer, "explorer");

			if (SolvaTraContext.Is2003())
			{
				throw new InvalidProgramException("Custom task panes are not supported for outlook 2003");
			}

			CustomTaskPane taskPane = CreateCustomTaskPane(explorer);
			// A null pane means no factory was available. It is not tracked and the null reaches
			// the caller unchanged.
			if (taskPane != null)
			{
				lock (_customTaskPanes)
				{
					_customTaskPanes.Add(taskPane);
				}
			}

			return taskPane;
		}

		/// <summary>
		/// Removes the custom task pane.
		/// </summary>
		/// <param name="pane">The pane.</param>
		public void CloseCustomTaskPane(CustomTaskPane pane)
		{
			ArgChecker.AssertArgNotNull(pane, "pane");
			Log.Info("Close custom task pane...");

			lock (_customTaskPanes)
			{
				// List.Remove just returns false for a pane that isn't tracked, so an untracked
				// pane still reaches Delete below.
				_customTaskPanes.Remove(pane);
			}

			pane.Delete();
		}

		#region Helper methods

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			Log.Info("Dispose...");

			CustomTaskPane[] taskPanes;

			lock (_customTaskPanes)
			{
				// Copies and clears the list under the lock, then deletes outside it so pane
				// deletion never runs while the lock is held. A second Dispose finds an empty list
				// and does nothing.
				taskPanes = _customTaskPanes.ToArray();
				_customTaskPanes.Clear();
			}

			foreach (CustomTaskPane customTaskPane in taskPanes)
			{
				customTaskPane.Delete();
			}
		}

		/// <summary>
		/// Registers this instance.
		/// </summary>
		private void Register()
		{
			try
			{
				Log.Info("Register assembly for COM...");
				// Writing under HKCU\Software\Classes registers the class for the current user
				// only, so no machine-wide write is needed.
				const string RegistryPath = "HKEY_CURRENT_USER\\Software\\Classes\\";

				string assemblyName = GetType().Assembly.FullName;
				string version = GetType().Assembly.GetName().Version.ToString();

				#region ProgId

				// ProgId key: its CLSID subkey points to the class registered below, which is how
				// the name passed to CreateCTP resolves.
				Registry.SetValue(
					RegistryPath + "OutlookCommon.CustomTaskPaneControl",
					string.Empty,
					"SolvaTra.Outlook.Common.CustomRegions.CTP.CustomTaskPaneControl");

				Registry.SetValue(
					RegistryPath + @"OutlookCommon.CustomTaskPaneControl\CLSID",
					string.Empty,
					"{5FAF15AF-6680-4894-916E-27B77C78E59B}");

				#endregion

				#region CLSID

				Registry.SetValue(
					RegistryPath + @"CLSID\{5FAF15AF-6680-4894-916E-27B77C78E59B}",
					string.Empty,
					"SolvaTra.Outlook.Common.CustomRegions.CTP.CustomTaskPaneControl");

				// mscoree.dll as the in-process server lets the CLR host the managed class. The
				// Class, Assembly and RuntimeVersion values tell it which type and assembly to
				// load.
				Registry.SetValue(
					RegistryPath + @"CLSID\{5FAF15AF-6680-4894-916E-27B77C78E59B}\InprocServer32",
					string.Empty,
					"mscoree.dll");

				Registry.SetValue(
					RegistryPath + @"CLSID\{5FAF15AF-6680-4894-916E-27B77C78E59B}\InprocServer32",
					"ThreadingModel",
					"Both");

				Registry.SetValue(
					RegistryPath + @"CLSID\{5FAF15AF-6680-4894-916E-27B77C78E59B}\InprocServer32",
					"Class",
					"SolvaTra.Outlook.Common.CustomRegions.CTP.CustomTaskPaneControl");

				Registry.SetValue(
					RegistryPath + @"CLSID\{5FAF15AF-6680-4894-916E-27B77C78E59B}\InprocServer32",
					"RuntimeVersion",
					"v" + Environment.Version);

				Registry.SetValue(
					RegistryPath + @"CLSID\{5FAF15AF-6680-4894-916E-27B77C78E59B}\InprocServer32\" + version,
					"Assembly",
					assemblyName);

				Registry.SetValue(
					RegistryPath + @"CLSID\{5FAF15AF-6680-4894-916E-27B77C78E59B}\InprocServer32\" + version,
					"Class",
					"SolvaTra.Outlook.Common.CustomRegions.CTP.CustomTaskPaneControl");

				Registry.SetValue(
					RegistryPath + @"CLSID\{5FAF15AF-6680-4894-916E-27B77C78E59B}\InprocServer32\" + version,
					"RuntimeVersion",
					"v" + Environment.Version);

				Registry.SetValue(
					RegistryPath + @"CLSID\{5FAF15AF-6680-4894-916E-27B77C78E59B}\ProgId",
					string.Empty,
					"OutlookCommon.CustomTaskPaneControl");

				Registry.SetValue(
					RegistryPath + @"CLSID\{5FAF15AF-6680-4894-916E-27B77C78E59B}\InprocServer32",
					"Assembly",
					assemblyName);

				#endregion
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to register the assembly for COM visibility", ex);
			}
		}

		/// <summary>
		/// Creates the custom task pane.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <returns></returns>
		private CustomTaskPane CreateCustomTaskPane(object context)
		{
			using (ODC odc = new ODC("CreateCTP", 0))
			{
				try
				{
					CustomTaskPane ctp = null;

					// there might not be an instance at the time of initializing - so try get it again
					if (_ctpFactory == null)
					{
						// The factory is fetched again on each call until one is obtained. After
						// that the cached factory is reused.
						_ctpFactory = _taskPaneProvider.CtpFactoryInstance;
					}

					if (_ctpFactory != null)
					{
						// creates a custom task pane.
						ctp = _ctpFactory.CreateCTP("OutlookCommon.CustomTaskPaneControl", "Northwind Pane", context);
					}

					// Reached also when no factory was available and ctp is still null.
					odc.Successful = true;
					return ctp;
				}
				catch (Exception ex)
				{
					// Any failure, including one from CreateCTP, surfaces wrapped in a generic
					// Exception, and AddCustomTaskPane passes it on to its caller.
					throw new Exception("Failed to create custom task pane", ex);
				}
			}
		}

		#endregion
	}
}
