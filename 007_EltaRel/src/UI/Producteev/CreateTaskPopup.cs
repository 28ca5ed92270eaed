/*
 * Small white popup for quick task creation: a CreateTaskTextBox for the title above a link label
 * that names the target project and offers to change it. Pressing Enter passes the trimmed title
 * and the text box's project to the finish callback, but only when the title is not blank, and
 * closes the popup. Clicking the link closes the popup and hands the typed text to the
 * change-project callback. Both callbacks are dropped in CloseDispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;

using HiDpiUtils = CommonUI.HiDpiUtils;
using OStrings = SolvaTra.Outlook.Common.Strings.OStrings;
using ProducteevProvider = SolvaTra.Providers.Producteev.ProducteevProvider;

namespace EltaRel.UI.Producteev
{
   [DesignerCategory("")]
   public sealed class CreateTaskPopup : PopupForm, IHostedControl
   {
      private static readonly ILog _log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

      /// <summary>
      /// Handle exposed through RealOwnerHandle for IHostedControl.
      /// </summary>
      private readonly IntPtr _realOwnerParent;
      private readonly CreateTaskTextBox _textBox;
      private readonly LightLabelLinkLabel _createTaskInLabel;

      private Action<string> _onChangeProject;
      private Action<string, ProducteevProject> _onFinished;

      public CreateTaskPopup( IntPtr realOwnerParent, ProducteevProvider provider, ProducteevProject project, Action<string> onChangeProject, Action<string, ProducteevProject> onFinished )
      {
         ArgChecker.AssertArgNotNull( provider, "provider" );
         ArgChecker.AssertArgNotNull( project, "project" );

         this._realOwnerParent = realOwnerParent;
         this._onChangeProject = onChangeProject;
         this._onFinished = onFinished;

         this.SuspendLayout();

         this.DoubleBuffered = true;

         this.AutoSize = false;
         this.BackColor = Color.White;
         this.Padding = new Padding( 1, 1, 1, 1 );

         this.Width = HiDpiUtils.ScaleValue( 240 );

         this.Font = RenderUtils.Segoe8;

         this._textBox = new CreateTaskTextBox( this, true );
         this._textBox.AutoSize = true;
         this._textBox.Font = RenderUtils.Segoe8;
         this._textBox.BackColor = Color.White;
         this._textBox.InfoText = " ";
         this._textBox.BorderColor = Color.Transparent;
         this._textBox.Left = 1;

         // The project passed to the finish callback is read back from the text box when Enter is
         // pressed, not taken from this constructor argument.
         this._textBox.Project = project;
         this._textBox.Provider = provider;

         this._createTaskInLabel = new LightLabelLinkLabel( this, RenderUtils.Segoe8, RenderUtils.LightBlackColor, RenderUtils.Segoe8, RenderUtils.LightBlueColor );
         this._createTaskInLabel.HoverFont = RenderUtils.Segoe8Underline;
         this._createTaskInLabel.ShowTooltipOnTrimmedText = true;

         this._createTaskInLabel.Format = TextFormatFlags.EndEllipsis | TextFormatFlags.WordBreak;
         // The last format argument puts a literal {0} back into the result, which is left for
         // SetText together with the change-container link text.
         this._createTaskInLabel.SetText( string.Format( OStrings.O_Producteev_CreateTaskPopup_CreateTaskInLabel, project.Name, provider.ProviderName, "{0}" ), GStrings.G_ChangeContainer );
         this._createTaskInLabel.Left = 1;
         this._createTaskInLabel.PerformLayout();

         this.ResumeLayout( false );
         this.PerformLayout();

         this._closeKeys = new List<Keys>() { Keys.Escape, Keys.Alt, Keys.LWin, Keys.RWin };

         this._createTaskInLabel.Click += this.OnCreateTaskInLabelClick;
         this._textBox.TextboxKeyDown += this.OnTextBoxKeyDown;
      }

      /// <summary>
      /// Clearing the callbacks means neither can run once this has happened.
      /// </summary>
      protected override void CloseDispose()
      {
         this._onChangeProject = null;
         this._onFinished = null;
      }

      public IntPtr RealOwnerHandle => this._realOwnerParent;
      protected override ILog Log => _log;

      protected override void OnLayout( LayoutEventArgs args )
      {
         base.OnLayout( args );
         this._createTaskInLabel.MaxWidth = this.Width - this._createTaskInLabel.Left;
         this._createTaskInLabel.PerformLayout();

         // Height is text box plus label plus 6, rounded up to an even number: 21 + 30 + 6 = 57
         // becomes 58.
         var height = this._textBox.Height + this._createTaskInLabel.Height + 6;
         height += height % 2;
         this.Height = height;

         this._textBox.Top = 2;
         this._textBox.Width = this.Width - this._textBox.Left - 2;

         this._createTaskInLabel.Top = this._textBox.Bottom + 2;
      }

      protected override void OnPaint( PaintEventArgs e )
      {
         base.OnPaint( e );

         e.Graphics.DrawRectangle( Pens.DarkGray, 0, 0, this.Width - 1, this.Height - 1 );
      }

      /// <summary>
      /// A click is also allowed when the mouse is inside the text box's PopupRectangle.
      /// </summary>
      protected override bool IsClickAllowed() => base.IsClickAllowed() || this._textBox.PopupRectangle.Contains( Control.MousePosition );

      protected override void BeforeShow()
      {
         // Same width rule as OnLayout, applied again just before the popup appears.
         this._textBox.Width = this.Width - this._textBox.Left - 2;
      }

      protected override void AfterShow()
      {
         this._textBox.Focus();
      }

      private void OnTextBoxKeyDown( object sender, KeyEventArgs e )
      {
         // Enter always closes the popup and is marked handled, even when no title was typed.
         if ( e.KeyCode == Keys.Return )
         {
            if ( this._onFinished != null && !this._textBox.Text.Trim().IsNullOrEmpty() )
            {
               this._onFinished( this._textBox.Text.Trim(), this._textBox.Project );
            }
            this.ClosePopup();
            e.Handled = true;
         }
      }

      private void OnCreateTaskInLabelClick( LightLabelLinkLabel control, int idx, LightMouseEventArgs args )
      {
         // Copied to a local and the text read first, so the call below still works if closing the
         // popup clears the field or the text box.
         var onChangeProject = this._onChangeProject;
         if ( onChangeProject != null )
         {
            var text = this._textBox.Text.Trim();

            this.ClosePopup();

            onChangeProject( text );
         }
      }
   }
}
