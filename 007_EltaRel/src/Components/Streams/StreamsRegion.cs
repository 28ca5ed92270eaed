/*
 * Outlook explorer custom region that hosts a streams control, built lazily on the first
 * ShowRegion call. ShowRegion and HideRegion keep a flag in step with Visible, and the base-class
 * visibility hook answers with that flag. The view handler is created with the region and disposed
 * with it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.CustomRegions;
using EltaRel.UI.Streams;

namespace EltaRel.Components.Streams
{
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public sealed class StreamsRegion : ExplorerCustomRegionControlBase
    {
	    protected override ILog Log { get { return _log; } }
	    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly StreamViewHandler _streamViewHandler;
        private StreamsControl _streamsControl;
	    private bool _viewOn;
        
        public StreamsRegion()
			:base("Streams")
		{
			_log.Debug("Ctor...");

			DoubleBuffered = true;
			BackColor = Color.White;

        	_streamViewHandler = new StreamViewHandler(this);
        }

		public bool ViewOn
		{
			get { return _viewOn; }
		}

		internal StreamsControl StreamsControl
		{
			get { return _streamsControl; }
		}

		public void ShowRegion()
		{
			// The control is built once, on first show, and reused later; layout is suspended
			// while it is constructed.
			if (_streamsControl == null)
			{
				_log.Debug("Init streams control...");
				SuspendLayout();
				_streamsControl = new StreamsControl(this, _streamViewHandler);
				ResumeLayout();
			}

			_viewOn = true;
			Visible = true;
		}

		public void HideRegion()
		{
			_viewOn = false;
			Visible = false;
		}

		/// <summary>
		/// Ignores the requested value and returns the flag last set by ShowRegion or HideRegion.
		/// </summary>
		protected override bool OnBeforeCustomRegionVisibleChange(bool value)
		{
			return _viewOn;
		}

		protected override void Dispose(bool disposing)
		{
			// The handler is released only on explicit disposal, not from a finalizer.
			if (disposing) 
				_streamViewHandler.SafeDispose(true);

			base.Dispose(disposing);
		}

	}

}
