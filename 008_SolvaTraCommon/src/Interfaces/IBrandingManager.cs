using System.Collections.Generic;
using System.Drawing;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The product's colours and images, as the service account's branding (or a forced one) sets them.
    /// </summary>
    public interface IBrandingManager
    {
        Color BackColor { get; }

        Image LogoImage { get; }

        Image PoweredByImage { get; }

        Image DarkIconImage { get; }

        /// <summary>
        /// The dark icon of the given service provider's branding.
        /// </summary>
        Image GetDarkIcon(string providerId);

        void ForceBranding(BrandingData branding, Dictionary<BrandingObjectName, Image> images);

        void ClearForceBranding();
    }
}
