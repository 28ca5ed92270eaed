/*
 * Resolves the application's branding colour and images in layers, keeping state only in the two
 * forced fields. BackColor tries a forced BrandingData, then the default provider's server
 * BrandingData, both through TryParseColor, and otherwise uses DefaultBackColor. The image
 * properties look in the forced image dictionary before falling back to the built-in resources.
 * ForceBranding and ClearForceBranding replace that state and then post a change notification
 * through the shared context, so listeners re-read the properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using CommonUI.Properties;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;

namespace CommonUI.Branding
{
    /// <summary>
    /// The product's colours and images: a forced branding wins, then the default account's branding
    /// (its server's BrandingData: a colour, or JSON with "backColor"), then the product's own.
    /// Forcing or clearing raises BrandingChangedEventArgs.
    /// </summary>
    public class BrandingManager : IBrandingManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Used when neither the forced branding nor the server branding gives a readable colour.
        /// </summary>
        public static readonly Color DefaultBackColor = Color.FromArgb(0, 114, 198);

        /// <summary>
        /// Null unless ForceBranding was called; ClearForceBranding resets it together with
        /// _forcedImages.
        /// </summary>
        private BrandingData _forcedBranding;
        private Dictionary<BrandingObjectName, Image> _forcedImages;

        public Color BackColor
        {
            get
            {
                Color color;
                if (_forcedBranding != null && TryParseColor(_forcedBranding.BackColor, out color))
                {
                    return color;
                }
                var provider = GetDefaultProvider();
                // Any gap in the chain (no provider, no server info, unreadable data) falls
                // through to the default colour.
                if (provider != null && provider.SbsServerInfo != null && TryParseColor(provider.SbsServerInfo.BrandingData, out color))
                {
                    return color;
                }
                return DefaultBackColor;
            }
        }

        public Image LogoImage
        {
            get { return GetForcedImage(BrandingObjectName.Logo) ?? CachedResources.LogoWhite; }
        }

        public Image PoweredByImage
        {
            get { return GetForcedImage(BrandingObjectName.Logo) ?? CachedResources.LogoWhite; }
        }

        public Image DarkIconImage
        {
            get { return GetForcedImage(BrandingObjectName.Icon) ?? CachedResources.Minevio; }
        }

        public Image GetDarkIcon(string providerId)
        {
            // A forced TeamIcon wins; otherwise this is the general dark icon.
            return GetForcedImage(BrandingObjectName.TeamIcon) ?? DarkIconImage;
        }

        public void ForceBranding(BrandingData branding, Dictionary<BrandingObjectName, Image> images)
        {
            _forcedBranding = branding;
            _forcedImages = images;
            // Raised only after both fields are set, so handlers see the complete new branding.
            RaiseChanged();
        }

        public void ClearForceBranding()
        {
            _forcedBranding = null;
            _forcedImages = null;
            RaiseChanged();
        }

        /// <summary>
        /// A colour written as a name or #RRGGBB, or JSON whose "backColor" is one.
        /// </summary>
        public static bool TryParseColor(string text, out Color color)
        {
            color = Color.Empty;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            text = text.Trim();
            try
            {
                // JSON form: only the "backColor" string is used, so {"backColor":"#FF0000"} gives
                // the same colour as "#FF0000".
                if (text.StartsWith("{", StringComparison.Ordinal))
                {
                    text = JsonObject.Parse(text).TryGetString("backColor");
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return false;
                    }
                }
                // ColorTranslator.FromHtml accepts #RRGGBB and named colours; malformed text
                // throws and ends in the catch, which returns false.
                color = ColorTranslator.FromHtml(text.Trim());
                return !color.IsEmpty;
            }
            catch (Exception ex)
            {
                // At this point text may be the value taken from the JSON rather than the whole
                // input.
                _log.Warn("Unreadable branding colour [" + text + "]", ex);
                return false;
            }
        }

        private Image GetForcedImage(BrandingObjectName name)
        {
            Image image;
            // Read once into a local, so a ClearForceBranding between the null check and the
            // lookup cannot null it mid-call.
            var images = _forcedImages;
            return images != null && images.TryGetValue(name, out image) ? image : null;
        }

        private static IMinevioServiceProvider GetDefaultProvider()
        {
            // Any failure reaching the context is logged and treated as no provider, so BackColor
            // does not throw from here.
            try
            {
                var context = SolvaTraContext.Context;
                return context != null && context.ProvidersManager != null ? context.ProvidersManager.GetDefaultProvider() : null;
            }
            catch (Exception ex)
            {
                _log.Warn("No default provider for branding", ex);
                return null;
            }
        }

        private void RaiseChanged()
        {
            // Without a context no event is raised, though the forced state has still changed.
            if (SolvaTraContext.Context != null)
            {
                SolvaTraContext.Context.InvokeAsync(this, new BrandingChangedEventArgs());
            }
        }
    }
}
