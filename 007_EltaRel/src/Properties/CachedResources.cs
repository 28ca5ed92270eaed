/*
 * Hands the rest of the program lazily loaded, reused bitmaps and icons taken from the project
 * resources, with one private static slot per resource. Each public getter checks its slot and
 * only when the slot is null asks Resources.ResourceManager for the object under a fixed string
 * key, casts it to Bitmap or Icon, stores it and returns it, so every later read gets that same
 * instance. ClearCache is the only other code that writes the slots: it empties each one and
 * disposes whatever had been loaded, after which the next read of a property loads a new object.
 * Callers therefore share each image and must not dispose one themselves, because the class keeps
 * owning it until ClearCache runs.
 */
namespace EltaRel.Properties {
    
    
    /// <summary>
    ///   Provides lazy access to strongly typed resources.
    ///   This code was generated automatically.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CachedResources", "1.0.1.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public static class CachedResources {
        
        /// <summary>
        /// Each slot starts as null, the default for a static reference field, and null means
        /// either never loaded or emptied by ClearCache; only the matching getter below fills it,
        /// and nothing refills it except that getter.
        /// </summary>
        private static System.Drawing.Bitmap _Bars_AttachFromMinevio_16;
        
        /// <summary>
        /// Names ending in _16 and _32 are separate resource keys with separate slots, so loading
        /// one of a pair never loads, replaces or frees the other.
        /// </summary>
        private static System.Drawing.Bitmap _Bars_AttachFromMinevio_32;
        
        private static System.Drawing.Bitmap _Bars_ConvertEmail_16;
        
        private static System.Drawing.Bitmap _Bars_ConvertEmail_32;
        
        /// <summary>
        /// A slot keeps the object from its first successful lookup and is never overwritten while
        /// it is non-null, so a changed resource is only picked up after ClearCache has emptied the
        /// slot.
        /// </summary>
        private static System.Drawing.Bitmap _Bars_Create_16;
        
        private static System.Drawing.Bitmap _Bars_Create_32;
        
        private static System.Drawing.Bitmap _Bars_DirectMessage_16;
        
        private static System.Drawing.Bitmap _Bars_DirectMessage_32;
        
        private static System.Drawing.Bitmap _Bars_Discussion_16;
        
        private static System.Drawing.Bitmap _Bars_Discussion_32;
        
        private static System.Drawing.Bitmap _Bars_MinevioOff_16;
        
        private static System.Drawing.Bitmap _Bars_MinevioOff_32;
        
        /// <summary>
        /// _Bars_Options_16 has no _32 partner among these slots, so code that chooses an image by
        /// suffix finds only the one entry for this key.
        /// </summary>
        private static System.Drawing.Bitmap _Bars_Options_16;
        
        private static System.Drawing.Bitmap _Bars_PrivateDiscussion_16;
        
        private static System.Drawing.Bitmap _Bars_PrivateDiscussion_32;
        
        private static System.Drawing.Bitmap _Bars_StatusUpdate_16;
        
        private static System.Drawing.Bitmap _Bars_StatusUpdate_32;
        
        private static System.Drawing.Bitmap _Bars_UploadAttachments_16;
        
        private static System.Drawing.Bitmap _Bars_UploadAttachments_32;
        
        /// <summary>
        /// Icon-typed slots differ from the Bitmap slots only in the cast their getter applies and
        /// in ClearCache calling Icon.Dispose on them, so the resource stored under the matching
        /// key has to be an icon.
        /// </summary>
        private static System.Drawing.Icon _Icon_AttachFromMinevio;
        
        private static System.Drawing.Icon _Icon_StatusUpdate;
        
        /// <summary>
        /// Slots without the Bars_ prefix behave exactly like the prefixed ones; the prefix is only
        /// part of the key text and changes nothing about loading or disposal.
        /// </summary>
        private static System.Drawing.Bitmap _ArrowDown;
        
        private static System.Drawing.Bitmap _ArrowRight;
        
        private static System.Drawing.Bitmap _ArrowRight2;
        
        private static System.Drawing.Bitmap _ArrowUpLeft;
        
        private static System.Drawing.Bitmap _Clip;
        
        private static System.Drawing.Bitmap _Discussions;
        
        private static System.Drawing.Bitmap _Easter_SolvatraIcon;
        
        private static System.Drawing.Bitmap _Easter_SolvatraLogo;
        
        private static System.Drawing.Bitmap _Easter_Team;
        
        private static System.Drawing.Bitmap _EditArrow;
        
        private static System.Drawing.Bitmap _EmailIcon;
        
        /// <summary>
        /// Icon slots are not grouped together: they sit between Bitmap slots, and ClearCache
        /// handles them at the same positions, in declaration order.
        /// </summary>
        private static System.Drawing.Icon _Icon_DirectMessage;
        
        private static System.Drawing.Icon _Icon_EntityEditor;
        
        private static System.Drawing.Icon _Icon_UploadAttachments;
        
        private static System.Drawing.Bitmap _MinevioBigIcons;
        
        private static System.Drawing.Bitmap _LinkedinBadge;
        
        private static System.Drawing.Bitmap _OpenOnline;
        
        private static System.Drawing.Bitmap _PencilGrey;
        
        private static System.Drawing.Bitmap _Social;
        
        /// <summary>
        /// The Bars_Streams_16 and Bars_Streams_32 slots and the plain _Streams slot below use
        /// three distinct keys, so up to three separate images can be held at once.
        /// </summary>
        private static System.Drawing.Bitmap _Bars_Streams_16;
        
        private static System.Drawing.Bitmap _Bars_Streams_32;
        
        private static System.Drawing.Bitmap _Streams;
        
        private static System.Drawing.Bitmap _Bars_Create2013_32;
        
        private static System.Drawing.Bitmap _Bars_Streams2013_32;
        
        private static System.Drawing.Bitmap _ProducteevDefaultAvatar_48;
        
        private static System.Drawing.Icon _Icon_Producteev;
        
        private static System.Drawing.Bitmap _Bars_ProducteevConvert;
        
        private static System.Drawing.Bitmap _Bars_ProducteevTask;
        
        private static System.Drawing.Bitmap _Bars_Producteev_16;
        
        private static System.Drawing.Bitmap _Bars_Producteev_32;
        
        /// <summary>
        /// The Tour_ slots, like all others, load one at a time on first read, so code that shows
        /// only some of them never loads the rest into memory.
        /// </summary>
        private static System.Drawing.Bitmap _Tour_BG;
        
        private static System.Drawing.Bitmap _Tour_Circle;
        
        private static System.Drawing.Bitmap _Tour_CircleFull;
        
        private static System.Drawing.Bitmap _Tour_NextArrow;
        
        /// <summary>
        /// _Plus is declared among the Tour_ slots but does not depend on them; declaration order
        /// matters only in that ClearCache walks the slots in this same order.
        /// </summary>
        private static System.Drawing.Bitmap _Plus;
        
        private static System.Drawing.Bitmap _Tour_x;
        
        private static System.Drawing.Bitmap _Tour_Laptop;
        
        private static System.Drawing.Bitmap _Tour_BigV;
        
        private static System.Drawing.Bitmap _Tour_CheckBox;
        
        /// <summary>
        /// The five numbered page slots are independent: reading one page property fills only that
        /// page's slot.
        /// </summary>
        private static System.Drawing.Bitmap _Tour_Page1;
        
        private static System.Drawing.Bitmap _Tour_Page2;
        
        private static System.Drawing.Bitmap _Tour_Page3;
        
        private static System.Drawing.Bitmap _Tour_Page4;
        
        private static System.Drawing.Bitmap _Tour_Page5;
        
        private static System.Drawing.Bitmap _Tour_ExportArrow;
        
        /// <summary>
        /// Every getter follows the pattern first seen here. Example: the first read finds null and
        /// performs the lookup, the second read finds the stored Bitmap and returns it with no
        /// lookup, and after ClearCache a third read finds null again and loads a new Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Bars_AttachFromMinevio_16 {
            get {
                // This null test is the whole cache policy: there is no expiry and no size limit,
                // so a loaded image stays in memory until ClearCache runs.
                if ((_Bars_AttachFromMinevio_16 == null)) {
                    // The key is a literal string, not taken from the property name, so renaming
                    // the property leaves the lookup unchanged while changing the string must
                    // match the resource name exactly. The cast throws InvalidCastException if the
                    // stored object is not a Bitmap, and then nothing is cached; if the lookup
                    // yields null, the slot stays empty and each later read repeats the lookup.
                    _Bars_AttachFromMinevio_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_AttachFromMinevio_16")));
                }
                // Every caller gets this same instance; disposing or altering it affects all other
                // users and leaves a disposed object in the slot for later reads.
                return _Bars_AttachFromMinevio_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_AttachFromMinevio_32 {
            get {
                if ((_Bars_AttachFromMinevio_32 == null)) {
                    // Reading this _32 property does not touch the _16 slot above; each pair
                    // member costs its own lookup and its own memory.
                    _Bars_AttachFromMinevio_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_AttachFromMinevio_32")));
                }
                return _Bars_AttachFromMinevio_32;
            }
        }
        
        /// <summary>
        /// The slot is static, so any form, handler or helper in the application domain that reads
        /// this property receives the one shared object.
        /// </summary>
        public static System.Drawing.Bitmap Bars_ConvertEmail_16 {
            get {
                if ((_Bars_ConvertEmail_16 == null)) {
                    _Bars_ConvertEmail_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_ConvertEmail_16")));
                }
                return _Bars_ConvertEmail_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_ConvertEmail_32 {
            get {
                if ((_Bars_ConvertEmail_32 == null)) {
                    // After the first successful read a call costs only the null comparison and
                    // the return; the resource lookup runs again only after ClearCache.
                    _Bars_ConvertEmail_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_ConvertEmail_32")));
                }
                return _Bars_ConvertEmail_32;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Create_16 {
            get {
                if ((_Bars_Create_16 == null)) {
                    // The key text is copied by hand into each getter, and the field, property and
                    // key are three separate spellings, so a change to one name must be carried to
                    // the others by hand.
                    _Bars_Create_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Create_16")));
                }
                return _Bars_Create_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Create_32 {
            get {
                if ((_Bars_Create_32 == null)) {
                    _Bars_Create_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Create_32")));
                }
                return _Bars_Create_32;
            }
        }
        
        public static System.Drawing.Bitmap Bars_DirectMessage_16 {
            get {
                if ((_Bars_DirectMessage_16 == null)) {
                    // When two properties point to the same key, each still gets its own slot and
                    // its own loaded object; here every getter uses a different key.
                    _Bars_DirectMessage_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_DirectMessage_16")));
                }
                return _Bars_DirectMessage_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_DirectMessage_32 {
            get {
                if ((_Bars_DirectMessage_32 == null)) {
                    _Bars_DirectMessage_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_DirectMessage_32")));
                }
                return _Bars_DirectMessage_32;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Discussion_16 {
            get {
                if ((_Bars_Discussion_16 == null)) {
                    // If a resource was removed from the project and its lookup yields null, this
                    // getter returns null on every read instead of failing, so callers that draw
                    // the result must handle null.
                    _Bars_Discussion_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Discussion_16")));
                }
                return _Bars_Discussion_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Discussion_32 {
            get {
                if ((_Bars_Discussion_32 == null)) {
                    _Bars_Discussion_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Discussion_32")));
                }
                return _Bars_Discussion_32;
            }
        }
        
        public static System.Drawing.Bitmap Bars_MinevioOff_16 {
            get {
                if ((_Bars_MinevioOff_16 == null)) {
                    // Nothing here checks dimensions or pixel format; whatever Bitmap the resource
                    // holds is cached and returned as is.
                    _Bars_MinevioOff_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_MinevioOff_16")));
                }
                return _Bars_MinevioOff_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_MinevioOff_32 {
            get {
                if ((_Bars_MinevioOff_32 == null)) {
                    _Bars_MinevioOff_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_MinevioOff_32")));
                }
                return _Bars_MinevioOff_32;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Options_16 {
            get {
                if ((_Bars_Options_16 == null)) {
                    _Bars_Options_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Options_16")));
                }
                return _Bars_Options_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_PrivateDiscussion_16 {
            get {
                if ((_Bars_PrivateDiscussion_16 == null)) {
                    // Like every other getter, this one has no setter partner, so code outside the
                    // class cannot place its own image in the slot.
                    _Bars_PrivateDiscussion_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_PrivateDiscussion_16")));
                }
                return _Bars_PrivateDiscussion_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_PrivateDiscussion_32 {
            get {
                if ((_Bars_PrivateDiscussion_32 == null)) {
                    _Bars_PrivateDiscussion_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_PrivateDiscussion_32")));
                }
                return _Bars_PrivateDiscussion_32;
            }
        }
        
        public static System.Drawing.Bitmap Bars_StatusUpdate_16 {
            get {
                if ((_Bars_StatusUpdate_16 == null)) {
                    // A caller that needs to change pixels should work on a copy, since edits to
                    // the returned object show up for every other user of this property.
                    _Bars_StatusUpdate_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_StatusUpdate_16")));
                }
                return _Bars_StatusUpdate_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_StatusUpdate_32 {
            get {
                if ((_Bars_StatusUpdate_32 == null)) {
                    _Bars_StatusUpdate_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_StatusUpdate_32")));
                }
                return _Bars_StatusUpdate_32;
            }
        }
        
        public static System.Drawing.Bitmap Bars_UploadAttachments_16 {
            get {
                if ((_Bars_UploadAttachments_16 == null)) {
                    // Only the first read pays for the resource lookup; code that reads this
                    // property in a paint loop still gets the cached object each time.
                    _Bars_UploadAttachments_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_UploadAttachments_16")));
                }
                return _Bars_UploadAttachments_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_UploadAttachments_32 {
            get {
                if ((_Bars_UploadAttachments_32 == null)) {
                    _Bars_UploadAttachments_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_UploadAttachments_32")));
                }
                return _Bars_UploadAttachments_32;
            }
        }
        
        /// <summary>
        /// The cast here is to Icon, so this getter throws InvalidCastException if the key holds a
        /// bitmap, just as a Bitmap getter throws for an icon key; check the stored type before
        /// moving an entry between the two groups.
        /// </summary>
        public static System.Drawing.Icon Icon_AttachFromMinevio {
            get {
                if ((_Icon_AttachFromMinevio == null)) {
                    // A successful Icon lookup is cached exactly like a bitmap, and ClearCache
                    // later releases it with Icon.Dispose.
                    _Icon_AttachFromMinevio = ((System.Drawing.Icon)(Resources.ResourceManager.GetObject("Icon_AttachFromMinevio")));
                }
                return _Icon_AttachFromMinevio;
            }
        }
        
        public static System.Drawing.Icon Icon_StatusUpdate {
            get {
                if ((_Icon_StatusUpdate == null)) {
                    _Icon_StatusUpdate = ((System.Drawing.Icon)(Resources.ResourceManager.GetObject("Icon_StatusUpdate")));
                }
                return _Icon_StatusUpdate;
            }
        }
        
        /// <summary>
        /// The arrow images each have their own key and slot, so code that uses only one direction
        /// loads only that image.
        /// </summary>
        public static System.Drawing.Bitmap ArrowDown {
            get {
                if ((_ArrowDown == null)) {
                    _ArrowDown = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("ArrowDown")));
                }
                return _ArrowDown;
            }
        }
        
        public static System.Drawing.Bitmap ArrowRight {
            get {
                if ((_ArrowRight == null)) {
                    _ArrowRight = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("ArrowRight")));
                }
                return _ArrowRight;
            }
        }
        
        public static System.Drawing.Bitmap ArrowRight2 {
            get {
                if ((_ArrowRight2 == null)) {
                    // ArrowRight2 is a separate key from ArrowRight; reading both keeps two
                    // distinct bitmaps alive until ClearCache.
                    _ArrowRight2 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("ArrowRight2")));
                }
                return _ArrowRight2;
            }
        }
        
        public static System.Drawing.Bitmap ArrowUpLeft {
            get {
                if ((_ArrowUpLeft == null)) {
                    _ArrowUpLeft = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("ArrowUpLeft")));
                }
                return _ArrowUpLeft;
            }
        }
        
        public static System.Drawing.Bitmap Clip {
            get {
                // A getter never releases the object it returns; releasing happens only in
                // ClearCache, which disposes this slot together with all others.
                if ((_Clip == null)) {
                    _Clip = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Clip")));
                }
                return _Clip;
            }
        }
        
        public static System.Drawing.Bitmap Discussions {
            get {
                if ((_Discussions == null)) {
                    _Discussions = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Discussions")));
                }
                return _Discussions;
            }
        }
        
        public static System.Drawing.Bitmap Easter_SolvatraIcon {
            get {
                // Loading is on demand, so an image that is seldom shown is not read from the
                // resources unless this property is actually read.
                if ((_Easter_SolvatraIcon == null)) {
                    _Easter_SolvatraIcon = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Easter_SolvatraIcon")));
                }
                return _Easter_SolvatraIcon;
            }
        }
        
        public static System.Drawing.Bitmap Easter_SolvatraLogo {
            get {
                if ((_Easter_SolvatraLogo == null)) {
                    _Easter_SolvatraLogo = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Easter_SolvatraLogo")));
                }
                return _Easter_SolvatraLogo;
            }
        }
        
        public static System.Drawing.Bitmap Easter_Team {
            get {
                if ((_Easter_Team == null)) {
                    _Easter_Team = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Easter_Team")));
                }
                return _Easter_Team;
            }
        }
        
        public static System.Drawing.Bitmap EditArrow {
            get {
                if ((_EditArrow == null)) {
                    _EditArrow = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("EditArrow")));
                }
                return _EditArrow;
            }
        }
        
        public static System.Drawing.Bitmap EmailIcon {
            get {
                if ((_EmailIcon == null)) {
                    _EmailIcon = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("EmailIcon")));
                }
                return _EmailIcon;
            }
        }
        
        public static System.Drawing.Icon Icon_DirectMessage {
            get {
                if ((_Icon_DirectMessage == null)) {
                    // Icon getters share the Bitmap null handling: a null lookup leaves the slot
                    // empty and the next read tries again.
                    _Icon_DirectMessage = ((System.Drawing.Icon)(Resources.ResourceManager.GetObject("Icon_DirectMessage")));
                }
                return _Icon_DirectMessage;
            }
        }
        
        public static System.Drawing.Icon Icon_EntityEditor {
            get {
                if ((_Icon_EntityEditor == null)) {
                    // This icon is held under its own key and slot, apart from any bitmap with a
                    // similar name, so both can be in memory at once.
                    _Icon_EntityEditor = ((System.Drawing.Icon)(Resources.ResourceManager.GetObject("Icon_EntityEditor")));
                }
                return _Icon_EntityEditor;
            }
        }
        
        public static System.Drawing.Icon Icon_UploadAttachments {
            get {
                if ((_Icon_UploadAttachments == null)) {
                    _Icon_UploadAttachments = ((System.Drawing.Icon)(Resources.ResourceManager.GetObject("Icon_UploadAttachments")));
                }
                return _Icon_UploadAttachments;
            }
        }
        
        public static System.Drawing.Bitmap MinevioBigIcons {
            get {
                if ((_MinevioBigIcons == null)) {
                    // The cached object is whatever single Bitmap the resource holds; nothing here
                    // splits or crops it, so callers that want a part of it must do that
                    // themselves.
                    _MinevioBigIcons = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("MinevioBigIcons")));
                }
                return _MinevioBigIcons;
            }
        }
        
        public static System.Drawing.Bitmap LinkedinBadge {
            get {
                if ((_LinkedinBadge == null)) {
                    // Each getter stands alone; adding a resource means adding a slot, a getter of
                    // the same shape and a matching block in ClearCache, or the new image would
                    // never be disposed there.
                    _LinkedinBadge = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("LinkedinBadge")));
                }
                return _LinkedinBadge;
            }
        }
        
        public static System.Drawing.Bitmap OpenOnline {
            get {
                if ((_OpenOnline == null)) {
                    _OpenOnline = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("OpenOnline")));
                }
                return _OpenOnline;
            }
        }
        
        public static System.Drawing.Bitmap PencilGrey {
            get {
                if ((_PencilGrey == null)) {
                    _PencilGrey = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("PencilGrey")));
                }
                return _PencilGrey;
            }
        }
        
        public static System.Drawing.Bitmap Social {
            get {
                if ((_Social == null)) {
                    _Social = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Social")));
                }
                return _Social;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Streams_16 {
            get {
                if ((_Bars_Streams_16 == null)) {
                    // The key here includes the Bars_ prefix and the _16 suffix, which keeps it
                    // apart from the plain Streams key below.
                    _Bars_Streams_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Streams_16")));
                }
                return _Bars_Streams_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Streams_32 {
            get {
                if ((_Bars_Streams_32 == null)) {
                    _Bars_Streams_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Streams_32")));
                }
                return _Bars_Streams_32;
            }
        }
        
        public static System.Drawing.Bitmap Streams {
            get {
                if ((_Streams == null)) {
                    // This key has no prefix or suffix and so names a different resource from the
                    // two Bars_Streams entries, even though all three property names share the
                    // word.
                    _Streams = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Streams")));
                }
                return _Streams;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Create2013_32 {
            get {
                if ((_Bars_Create2013_32 == null)) {
                    // The digits are part of the literal key, so this entry is cached separately
                    // from the _32 entry without them.
                    _Bars_Create2013_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Create2013_32")));
                }
                return _Bars_Create2013_32;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Streams2013_32 {
            get {
                if ((_Bars_Streams2013_32 == null)) {
                    _Bars_Streams2013_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Streams2013_32")));
                }
                return _Bars_Streams2013_32;
            }
        }
        
        public static System.Drawing.Bitmap ProducteevDefaultAvatar_48 {
            get {
                if ((_ProducteevDefaultAvatar_48 == null)) {
                    // The _48 suffix belongs to the key like _16 and _32 do; nothing in this class
                    // reads it as a size or resizes the image.
                    _ProducteevDefaultAvatar_48 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("ProducteevDefaultAvatar_48")));
                }
                return _ProducteevDefaultAvatar_48;
            }
        }
        
        public static System.Drawing.Icon Icon_Producteev {
            get {
                if ((_Icon_Producteev == null)) {
                    // Because of the Icon cast, reading this property for a key that holds a
                    // Bitmap throws, and nothing is stored in the slot.
                    _Icon_Producteev = ((System.Drawing.Icon)(Resources.ResourceManager.GetObject("Icon_Producteev")));
                }
                return _Icon_Producteev;
            }
        }
        
        public static System.Drawing.Bitmap Bars_ProducteevConvert {
            get {
                if ((_Bars_ProducteevConvert == null)) {
                    // Bitmaps used in the same toolbar still load separately; reading this
                    // property does not fill the neighbouring slots.
                    _Bars_ProducteevConvert = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_ProducteevConvert")));
                }
                return _Bars_ProducteevConvert;
            }
        }
        
        public static System.Drawing.Bitmap Bars_ProducteevTask {
            get {
                if ((_Bars_ProducteevTask == null)) {
                    _Bars_ProducteevTask = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_ProducteevTask")));
                }
                return _Bars_ProducteevTask;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Producteev_16 {
            get {
                if ((_Bars_Producteev_16 == null)) {
                    _Bars_Producteev_16 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Producteev_16")));
                }
                return _Bars_Producteev_16;
            }
        }
        
        public static System.Drawing.Bitmap Bars_Producteev_32 {
            get {
                if ((_Bars_Producteev_32 == null)) {
                    _Bars_Producteev_32 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Bars_Producteev_32")));
                }
                return _Bars_Producteev_32;
            }
        }
        
        public static System.Drawing.Bitmap Tour_BG {
            get {
                if ((_Tour_BG == null)) {
                    // The Tour_ getters can be read in any order; each fills only its own slot,
                    // and none depends on another having loaded first.
                    _Tour_BG = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_BG")));
                }
                return _Tour_BG;
            }
        }
        
        public static System.Drawing.Bitmap Tour_Circle {
            get {
                if ((_Tour_Circle == null)) {
                    _Tour_Circle = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_Circle")));
                }
                return _Tour_Circle;
            }
        }
        
        public static System.Drawing.Bitmap Tour_CircleFull {
            get {
                if ((_Tour_CircleFull == null)) {
                    _Tour_CircleFull = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_CircleFull")));
                }
                return _Tour_CircleFull;
            }
        }
        
        public static System.Drawing.Bitmap Tour_NextArrow {
            get {
                if ((_Tour_NextArrow == null)) {
                    _Tour_NextArrow = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_NextArrow")));
                }
                return _Tour_NextArrow;
            }
        }
        
        public static System.Drawing.Bitmap Plus {
            get {
                if ((_Plus == null)) {
                    _Plus = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Plus")));
                }
                return _Plus;
            }
        }
        
        public static System.Drawing.Bitmap Tour_x {
            get {
                if ((_Tour_x == null)) {
                    // The key contains a lowercase x and must be written exactly as the resource
                    // is named, or the lookup does not find it.
                    _Tour_x = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_x")));
                }
                return _Tour_x;
            }
        }
        
        public static System.Drawing.Bitmap Tour_Laptop {
            get {
                if ((_Tour_Laptop == null)) {
                    _Tour_Laptop = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_Laptop")));
                }
                return _Tour_Laptop;
            }
        }
        
        public static System.Drawing.Bitmap Tour_BigV {
            get {
                if ((_Tour_BigV == null)) {
                    _Tour_BigV = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_BigV")));
                }
                return _Tour_BigV;
            }
        }
        
        public static System.Drawing.Bitmap Tour_CheckBox {
            get {
                if ((_Tour_CheckBox == null)) {
                    _Tour_CheckBox = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_CheckBox")));
                }
                return _Tour_CheckBox;
            }
        }
        
        public static System.Drawing.Bitmap Tour_Page1 {
            get {
                if ((_Tour_Page1 == null)) {
                    // Example: reading Tour_Page3 fills only the Tour_Page3 slot; pages 1, 2, 4
                    // and 5 stay null until their own properties are read.
                    _Tour_Page1 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_Page1")));
                }
                return _Tour_Page1;
            }
        }
        
        public static System.Drawing.Bitmap Tour_Page2 {
            get {
                if ((_Tour_Page2 == null)) {
                    _Tour_Page2 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_Page2")));
                }
                return _Tour_Page2;
            }
        }
        
        public static System.Drawing.Bitmap Tour_Page3 {
            get {
                if ((_Tour_Page3 == null)) {
                    _Tour_Page3 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_Page3")));
                }
                return _Tour_Page3;
            }
        }
        
        public static System.Drawing.Bitmap Tour_Page4 {
            get {
                if ((_Tour_Page4 == null)) {
                    _Tour_Page4 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_Page4")));
                }
                return _Tour_Page4;
            }
        }
        
        public static System.Drawing.Bitmap Tour_Page5 {
            get {
                if ((_Tour_Page5 == null)) {
                    _Tour_Page5 = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_Page5")));
                }
                return _Tour_Page5;
            }
        }
        
        public static System.Drawing.Bitmap Tour_ExportArrow {
            get {
                if ((_Tour_ExportArrow == null)) {
                    // As with the others, the object returned here stays valid only until
                    // ClearCache disposes it; a reference kept past that call points at a disposed
                    // bitmap.
                    _Tour_ExportArrow = ((System.Drawing.Bitmap)(Resources.ResourceManager.GetObject("Tour_ExportArrow")));
                }
                return _Tour_ExportArrow;
            }
        }
        
        /// <summary>
        ///   Removes current values from cache.
        ///   This method was generated automatically.
        /// </summary>
        public static void ClearCache() {
            // Each block first copies the slot into a local, so the object can still be disposed
            // after the slot itself has been emptied.
            System.Drawing.Bitmap resourceImage0 = _Bars_AttachFromMinevio_16;
            // The slot is emptied before Dispose, so a getter reached afterwards sees null and
            // loads a new bitmap instead of returning the disposed one.
            _Bars_AttachFromMinevio_16 = null;
            // Slots whose getter was never read are null and skipped, so calling ClearCache twice
            // in a row disposes nothing the second time.
            if ((resourceImage0 != null)) {
                // Dispose frees the image's native resources; any control or caller still holding
                // this instance from an earlier read keeps a disposed bitmap, so ClearCache
                // belongs at a point where nothing still draws these images.
                resourceImage0.Dispose();
            }
            // The blocks are independent; their order only decides which image is released first,
            // and it follows the declaration order of the slots.
            System.Drawing.Bitmap resourceImage1 = _Bars_AttachFromMinevio_32;
            _Bars_AttachFromMinevio_32 = null;
            if ((resourceImage1 != null)) {
                resourceImage1.Dispose();
            }
            System.Drawing.Bitmap resourceImage2 = _Bars_ConvertEmail_16;
            _Bars_ConvertEmail_16 = null;
            if ((resourceImage2 != null)) {
                resourceImage2.Dispose();
            }
            System.Drawing.Bitmap resourceImage3 = _Bars_ConvertEmail_32;
            _Bars_ConvertEmail_32 = null;
            if ((resourceImage3 != null)) {
                resourceImage3.Dispose();
            }
            // Example: reading Bars_Create_16 twice and then calling ClearCache disposes one
            // Bitmap here, not two, because both reads returned the same cached object.
            System.Drawing.Bitmap resourceImage4 = _Bars_Create_16;
            _Bars_Create_16 = null;
            if ((resourceImage4 != null)) {
                resourceImage4.Dispose();
            }
            System.Drawing.Bitmap resourceImage5 = _Bars_Create_32;
            _Bars_Create_32 = null;
            if ((resourceImage5 != null)) {
                resourceImage5.Dispose();
            }
            System.Drawing.Bitmap resourceImage6 = _Bars_DirectMessage_16;
            _Bars_DirectMessage_16 = null;
            if ((resourceImage6 != null)) {
                resourceImage6.Dispose();
            }
            System.Drawing.Bitmap resourceImage7 = _Bars_DirectMessage_32;
            _Bars_DirectMessage_32 = null;
            if ((resourceImage7 != null)) {
                resourceImage7.Dispose();
            }
            System.Drawing.Bitmap resourceImage8 = _Bars_Discussion_16;
            _Bars_Discussion_16 = null;
            if ((resourceImage8 != null)) {
                resourceImage8.Dispose();
            }
            System.Drawing.Bitmap resourceImage9 = _Bars_Discussion_32;
            _Bars_Discussion_32 = null;
            if ((resourceImage9 != null)) {
                resourceImage9.Dispose();
            }
            // A slot whose lookup gave null was never filled, so this test also covers resources
            // that could not be found.
            System.Drawing.Bitmap resourceImage10 = _Bars_MinevioOff_16;
            _Bars_MinevioOff_16 = null;
            if ((resourceImage10 != null)) {
                resourceImage10.Dispose();
            }
            System.Drawing.Bitmap resourceImage11 = _Bars_MinevioOff_32;
            _Bars_MinevioOff_32 = null;
            if ((resourceImage11 != null)) {
                resourceImage11.Dispose();
            }
            System.Drawing.Bitmap resourceImage12 = _Bars_Options_16;
            _Bars_Options_16 = null;
            if ((resourceImage12 != null)) {
                resourceImage12.Dispose();
            }
            System.Drawing.Bitmap resourceImage13 = _Bars_PrivateDiscussion_16;
            _Bars_PrivateDiscussion_16 = null;
            if ((resourceImage13 != null)) {
                resourceImage13.Dispose();
            }
            System.Drawing.Bitmap resourceImage14 = _Bars_PrivateDiscussion_32;
            _Bars_PrivateDiscussion_32 = null;
            if ((resourceImage14 != null)) {
                resourceImage14.Dispose();
            }
            System.Drawing.Bitmap resourceImage15 = _Bars_StatusUpdate_16;
            _Bars_StatusUpdate_16 = null;
            if ((resourceImage15 != null)) {
                resourceImage15.Dispose();
            }
            System.Drawing.Bitmap resourceImage16 = _Bars_StatusUpdate_32;
            _Bars_StatusUpdate_32 = null;
            if ((resourceImage16 != null)) {
                resourceImage16.Dispose();
            }
            System.Drawing.Bitmap resourceImage17 = _Bars_UploadAttachments_16;
            _Bars_UploadAttachments_16 = null;
            if ((resourceImage17 != null)) {
                resourceImage17.Dispose();
            }
            System.Drawing.Bitmap resourceImage18 = _Bars_UploadAttachments_32;
            _Bars_UploadAttachments_32 = null;
            if ((resourceImage18 != null)) {
                resourceImage18.Dispose();
            }
            // First Icon block: the local is typed Icon to match the slot, and Icon.Dispose
            // releases the icon's native handle as Bitmap.Dispose does for images.
            System.Drawing.Icon resourceIcon19 = _Icon_AttachFromMinevio;
            _Icon_AttachFromMinevio = null;
            if ((resourceIcon19 != null)) {
                resourceIcon19.Dispose();
            }
            System.Drawing.Icon resourceIcon20 = _Icon_StatusUpdate;
            _Icon_StatusUpdate = null;
            if ((resourceIcon20 != null)) {
                resourceIcon20.Dispose();
            }
            // Arrow images loaded by any earlier read are released here; one that was never read
            // is null and skipped.
            System.Drawing.Bitmap resourceImage21 = _ArrowDown;
            _ArrowDown = null;
            if ((resourceImage21 != null)) {
                resourceImage21.Dispose();
            }
            System.Drawing.Bitmap resourceImage22 = _ArrowRight;
            _ArrowRight = null;
            if ((resourceImage22 != null)) {
                resourceImage22.Dispose();
            }
            System.Drawing.Bitmap resourceImage23 = _ArrowRight2;
            _ArrowRight2 = null;
            if ((resourceImage23 != null)) {
                resourceImage23.Dispose();
            }
            System.Drawing.Bitmap resourceImage24 = _ArrowUpLeft;
            _ArrowUpLeft = null;
            if ((resourceImage24 != null)) {
                resourceImage24.Dispose();
            }
            System.Drawing.Bitmap resourceImage25 = _Clip;
            _Clip = null;
            if ((resourceImage25 != null)) {
                resourceImage25.Dispose();
            }
            System.Drawing.Bitmap resourceImage26 = _Discussions;
            _Discussions = null;
            if ((resourceImage26 != null)) {
                resourceImage26.Dispose();
            }
            System.Drawing.Bitmap resourceImage27 = _Easter_SolvatraIcon;
            _Easter_SolvatraIcon = null;
            if ((resourceImage27 != null)) {
                resourceImage27.Dispose();
            }
            System.Drawing.Bitmap resourceImage28 = _Easter_SolvatraLogo;
            _Easter_SolvatraLogo = null;
            if ((resourceImage28 != null)) {
                resourceImage28.Dispose();
            }
            System.Drawing.Bitmap resourceImage29 = _Easter_Team;
            _Easter_Team = null;
            if ((resourceImage29 != null)) {
                resourceImage29.Dispose();
            }
            System.Drawing.Bitmap resourceImage30 = _EditArrow;
            _EditArrow = null;
            if ((resourceImage30 != null)) {
                resourceImage30.Dispose();
            }
            System.Drawing.Bitmap resourceImage31 = _EmailIcon;
            _EmailIcon = null;
            if ((resourceImage31 != null)) {
                resourceImage31.Dispose();
            }
            // Icon blocks are mixed in with the Bitmap blocks; each still uses a local of its own
            // slot's type.
            System.Drawing.Icon resourceIcon32 = _Icon_DirectMessage;
            _Icon_DirectMessage = null;
            if ((resourceIcon32 != null)) {
                resourceIcon32.Dispose();
            }
            System.Drawing.Icon resourceIcon33 = _Icon_EntityEditor;
            _Icon_EntityEditor = null;
            if ((resourceIcon33 != null)) {
                resourceIcon33.Dispose();
            }
            System.Drawing.Icon resourceIcon34 = _Icon_UploadAttachments;
            _Icon_UploadAttachments = null;
            if ((resourceIcon34 != null)) {
                resourceIcon34.Dispose();
            }
            System.Drawing.Bitmap resourceImage35 = _MinevioBigIcons;
            _MinevioBigIcons = null;
            if ((resourceImage35 != null)) {
                resourceImage35.Dispose();
            }
            System.Drawing.Bitmap resourceImage36 = _LinkedinBadge;
            _LinkedinBadge = null;
            if ((resourceImage36 != null)) {
                resourceImage36.Dispose();
            }
            System.Drawing.Bitmap resourceImage37 = _OpenOnline;
            _OpenOnline = null;
            if ((resourceImage37 != null)) {
                resourceImage37.Dispose();
            }
            System.Drawing.Bitmap resourceImage38 = _PencilGrey;
            _PencilGrey = null;
            if ((resourceImage38 != null)) {
                resourceImage38.Dispose();
            }
            System.Drawing.Bitmap resourceImage39 = _Social;
            _Social = null;
            if ((resourceImage39 != null)) {
                resourceImage39.Dispose();
            }
            System.Drawing.Bitmap resourceImage40 = _Bars_Streams_16;
            _Bars_Streams_16 = null;
            if ((resourceImage40 != null)) {
                resourceImage40.Dispose();
            }
            System.Drawing.Bitmap resourceImage41 = _Bars_Streams_32;
            _Bars_Streams_32 = null;
            if ((resourceImage41 != null)) {
                resourceImage41.Dispose();
            }
            System.Drawing.Bitmap resourceImage42 = _Streams;
            _Streams = null;
            if ((resourceImage42 != null)) {
                resourceImage42.Dispose();
            }
            // This block clears only the key with the digits in it; the plain _32 entry has its
            // own block above.
            System.Drawing.Bitmap resourceImage43 = _Bars_Create2013_32;
            _Bars_Create2013_32 = null;
            if ((resourceImage43 != null)) {
                resourceImage43.Dispose();
            }
            System.Drawing.Bitmap resourceImage44 = _Bars_Streams2013_32;
            _Bars_Streams2013_32 = null;
            if ((resourceImage44 != null)) {
                resourceImage44.Dispose();
            }
            System.Drawing.Bitmap resourceImage45 = _ProducteevDefaultAvatar_48;
            _ProducteevDefaultAvatar_48 = null;
            if ((resourceImage45 != null)) {
                resourceImage45.Dispose();
            }
            // The last Icon block works the same way; after it no icon remains in the cache.
            System.Drawing.Icon resourceIcon46 = _Icon_Producteev;
            _Icon_Producteev = null;
            if ((resourceIcon46 != null)) {
                resourceIcon46.Dispose();
            }
            System.Drawing.Bitmap resourceImage47 = _Bars_ProducteevConvert;
            _Bars_ProducteevConvert = null;
            if ((resourceImage47 != null)) {
                resourceImage47.Dispose();
            }
            System.Drawing.Bitmap resourceImage48 = _Bars_ProducteevTask;
            _Bars_ProducteevTask = null;
            if ((resourceImage48 != null)) {
                resourceImage48.Dispose();
            }
            System.Drawing.Bitmap resourceImage49 = _Bars_Producteev_16;
            _Bars_Producteev_16 = null;
            if ((resourceImage49 != null)) {
                resourceImage49.Dispose();
            }
            System.Drawing.Bitmap resourceImage50 = _Bars_Producteev_32;
            _Bars_Producteev_32 = null;
            if ((resourceImage50 != null)) {
                resourceImage50.Dispose();
            }
            System.Drawing.Bitmap resourceImage51 = _Tour_BG;
            _Tour_BG = null;
            if ((resourceImage51 != null)) {
                resourceImage51.Dispose();
            }
            System.Drawing.Bitmap resourceImage52 = _Tour_Circle;
            _Tour_Circle = null;
            if ((resourceImage52 != null)) {
                resourceImage52.Dispose();
            }
            System.Drawing.Bitmap resourceImage53 = _Tour_CircleFull;
            _Tour_CircleFull = null;
            if ((resourceImage53 != null)) {
                resourceImage53.Dispose();
            }
            System.Drawing.Bitmap resourceImage54 = _Tour_NextArrow;
            _Tour_NextArrow = null;
            if ((resourceImage54 != null)) {
                resourceImage54.Dispose();
            }
            System.Drawing.Bitmap resourceImage55 = _Plus;
            _Plus = null;
            if ((resourceImage55 != null)) {
                resourceImage55.Dispose();
            }
            System.Drawing.Bitmap resourceImage56 = _Tour_x;
            _Tour_x = null;
            if ((resourceImage56 != null)) {
                resourceImage56.Dispose();
            }
            System.Drawing.Bitmap resourceImage57 = _Tour_Laptop;
            _Tour_Laptop = null;
            if ((resourceImage57 != null)) {
                resourceImage57.Dispose();
            }
            System.Drawing.Bitmap resourceImage58 = _Tour_BigV;
            _Tour_BigV = null;
            if ((resourceImage58 != null)) {
                resourceImage58.Dispose();
            }
            System.Drawing.Bitmap resourceImage59 = _Tour_CheckBox;
            _Tour_CheckBox = null;
            if ((resourceImage59 != null)) {
                resourceImage59.Dispose();
            }
            // Example: if only Tour_Page1 and Tour_Page2 were read before this call, only those
            // two blocks reach Dispose, while pages 3 to 5 hold null and are skipped.
            System.Drawing.Bitmap resourceImage60 = _Tour_Page1;
            _Tour_Page1 = null;
            if ((resourceImage60 != null)) {
                resourceImage60.Dispose();
            }
            System.Drawing.Bitmap resourceImage61 = _Tour_Page2;
            _Tour_Page2 = null;
            if ((resourceImage61 != null)) {
                resourceImage61.Dispose();
            }
            System.Drawing.Bitmap resourceImage62 = _Tour_Page3;
            _Tour_Page3 = null;
            if ((resourceImage62 != null)) {
                resourceImage62.Dispose();
            }
            System.Drawing.Bitmap resourceImage63 = _Tour_Page4;
            _Tour_Page4 = null;
            if ((resourceImage63 != null)) {
                resourceImage63.Dispose();
            }
            System.Drawing.Bitmap resourceImage64 = _Tour_Page5;
            _Tour_Page5 = null;
            if ((resourceImage64 != null)) {
                resourceImage64.Dispose();
            }
            // Last block: once it ends, every slot declared above is null, so the next read of any
            // property goes back to the resource manager.
            System.Drawing.Bitmap resourceImage65 = _Tour_ExportArrow;
            _Tour_ExportArrow = null;
            if ((resourceImage65 != null)) {
                // Nothing is returned and no error is raised for slots that were already empty, so
                // the method can be called at any time, including before any image was read.
                resourceImage65.Dispose();
            }
        }
    }
}
