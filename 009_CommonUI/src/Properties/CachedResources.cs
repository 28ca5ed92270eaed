/*
 * Hands out one shared Bitmap per embedded image, so repeated reads return the same instance
 * instead of loading a new one each time. Each property reads its static field and fetches the
 * image from Resources.ResourceManager under a key equal to the property's name only while that
 * field is still null. The fetched object is cast to Bitmap and stored, and every later call
 * returns the stored instance. A lookup that gives null is not stored in any useful way, so it is
 * tried again on the next read.
 */
namespace CommonUI.Properties
{
    /// <summary>
    /// Shared instances of the toolkit's images, loaded on first use; callers must not dispose them.
    /// </summary>
    public static class CachedResources
    {
        /// <summary>
        /// Each field stays null until its property is first read and then holds the shared bitmap
        /// for the life of the process.
        /// </summary>
        private static System.Drawing.Bitmap _AvatarDefault;
        private static System.Drawing.Bitmap _LoadingCircle;
        private static System.Drawing.Bitmap _ArrowDown;
        private static System.Drawing.Bitmap _Producteev;
        private static System.Drawing.Bitmap _AtMention;
        private static System.Drawing.Bitmap _Minevio;
        private static System.Drawing.Bitmap _Facebook;
        private static System.Drawing.Bitmap _Linkedin;
        private static System.Drawing.Bitmap _Twitter;
        private static System.Drawing.Bitmap _LogoWhite;
        private static System.Drawing.Bitmap _ProducteevDefaultAvatar_16;
        private static System.Drawing.Bitmap _Bars_About_16;
        private static System.Drawing.Bitmap _Bars_Help_16;
        private static System.Drawing.Bitmap _Bars_Update_16;
        private static System.Drawing.Bitmap _Bars_Update_32;
        private static System.Drawing.Bitmap _Bars_RegionNone_16;
        private static System.Drawing.Bitmap _Bars_RegionRight_16;
        private static System.Drawing.Bitmap _Bars_RegionTop_16;
        private static System.Drawing.Bitmap _Bars_ReportIssue_16;

        /// <summary>
        /// The resource key must match the embedded image's name exactly; a different key finds
        /// nothing and the property keeps returning null.
        /// </summary>
        public static System.Drawing.Bitmap AvatarDefault
        {
            get
            {
                if (_AvatarDefault == null)
                {
                    // The cast requires the resource to be a Bitmap; any other object type throws
                    // here on first read.
                    _AvatarDefault = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("AvatarDefault");
                }
                return _AvatarDefault;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by "LoadingCircle"; every caller gets the one stored instance.
        /// </summary>
        public static System.Drawing.Bitmap LoadingCircle
        {
            get
            {
                if (_LoadingCircle == null)
                {
                    _LoadingCircle = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("LoadingCircle");
                }
                return _LoadingCircle;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by "ArrowDown".
        /// </summary>
        public static System.Drawing.Bitmap ArrowDown
        {
            get
            {
                if (_ArrowDown == null)
                {
                    _ArrowDown = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("ArrowDown");
                }
                return _ArrowDown;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by the property's own name.
        /// </summary>
        public static System.Drawing.Bitmap Producteev
        {
            get
            {
                if (_Producteev == null)
                {
                    _Producteev = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Producteev");
                }
                return _Producteev;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by "AtMention".
        /// </summary>
        public static System.Drawing.Bitmap AtMention
        {
            get
            {
                if (_AtMention == null)
                {
                    _AtMention = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("AtMention");
                }
                return _AtMention;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by the property's own name.
        /// </summary>
        public static System.Drawing.Bitmap Minevio
        {
            get
            {
                if (_Minevio == null)
                {
                    _Minevio = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Minevio");
                }
                return _Minevio;
            }
        }

        /// <summary>
        /// Same lazy pattern; the social-network images below each load under their own property
        /// name.
        /// </summary>
        public static System.Drawing.Bitmap Facebook
        {
            get
            {
                if (_Facebook == null)
                {
                    _Facebook = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Facebook");
                }
                return _Facebook;
            }
        }

        public static System.Drawing.Bitmap Linkedin
        {
            get
            {
                if (_Linkedin == null)
                {
                    _Linkedin = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Linkedin");
                }
                return _Linkedin;
            }
        }

        public static System.Drawing.Bitmap Twitter
        {
            get
            {
                if (_Twitter == null)
                {
                    _Twitter = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Twitter");
                }
                return _Twitter;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by "LogoWhite".
        /// </summary>
        public static System.Drawing.Bitmap LogoWhite
        {
            get
            {
                if (_LogoWhite == null)
                {
                    _LogoWhite = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("LogoWhite");
                }
                return _LogoWhite;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by the property's name including its suffix.
        /// </summary>
        public static System.Drawing.Bitmap ProducteevDefaultAvatar_16
        {
            get
            {
                if (_ProducteevDefaultAvatar_16 == null)
                {
                    _ProducteevDefaultAvatar_16 = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("ProducteevDefaultAvatar_16");
                }
                return _ProducteevDefaultAvatar_16;
            }
        }

        /// <summary>
        /// The Bars images load the same way; the key always includes the full name with its number
        /// suffix, so the 16 and 32 variants of an image are separate resources and separate cached
        /// bitmaps.
        /// </summary>
        public static System.Drawing.Bitmap Bars_About_16
        {
            get
            {
                if (_Bars_About_16 == null)
                {
                    _Bars_About_16 = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Bars_About_16");
                }
                return _Bars_About_16;
            }
        }

        public static System.Drawing.Bitmap Bars_Help_16
        {
            get
            {
                if (_Bars_Help_16 == null)
                {
                    _Bars_Help_16 = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Bars_Help_16");
                }
                return _Bars_Help_16;
            }
        }

        public static System.Drawing.Bitmap Bars_Update_16
        {
            get
            {
                if (_Bars_Update_16 == null)
                {
                    _Bars_Update_16 = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Bars_Update_16");
                }
                return _Bars_Update_16;
            }
        }

        public static System.Drawing.Bitmap Bars_Update_32
        {
            get
            {
                if (_Bars_Update_32 == null)
                {
                    _Bars_Update_32 = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Bars_Update_32");
                }
                return _Bars_Update_32;
            }
        }

        public static System.Drawing.Bitmap Bars_RegionNone_16
        {
            get
            {
                if (_Bars_RegionNone_16 == null)
                {
                    _Bars_RegionNone_16 = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Bars_RegionNone_16");
                }
                return _Bars_RegionNone_16;
            }
        }

        public static System.Drawing.Bitmap Bars_RegionRight_16
        {
            get
            {
                if (_Bars_RegionRight_16 == null)
                {
                    _Bars_RegionRight_16 = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Bars_RegionRight_16");
                }
                return _Bars_RegionRight_16;
            }
        }

        public static System.Drawing.Bitmap Bars_RegionTop_16
        {
            get
            {
                if (_Bars_RegionTop_16 == null)
                {
                    _Bars_RegionTop_16 = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Bars_RegionTop_16");
                }
                return _Bars_RegionTop_16;
            }
        }

        public static System.Drawing.Bitmap Bars_ReportIssue_16
        {
            get
            {
                if (_Bars_ReportIssue_16 == null)
                {
                    _Bars_ReportIssue_16 = (System.Drawing.Bitmap)Resources.ResourceManager.GetObject("Bars_ReportIssue_16");
                }
                return _Bars_ReportIssue_16;
            }
        }
    }
}
