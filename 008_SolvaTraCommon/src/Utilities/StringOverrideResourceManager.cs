/*
 * Wraps the resource manager of one assembly and base name. GetString answers from an XML override
 * file when the file holds the name, and otherwise from the assembly resources. The file is read
 * once, in the constructor, so later changes to it are not seen.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// The resources of an assembly in one culture, with strings replaced by the ones in
    /// StringOverrides/&lt;base name&gt;.xml in the application data folder
    /// (&lt;Strings&gt;&lt;String name="..." value="..."/&gt;&lt;/Strings&gt;), where that file exists.
    /// </summary>
    public class StringOverrideResourceManager : ResourceManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly CultureInfo _culture;
        /// <summary>
        /// Override strings by name. A name that appears twice keeps the later value, and a String
        /// element without a value attribute maps its name to null, which GetString then returns.
        /// </summary>
        private readonly Dictionary<string, string> _overrides = new Dictionary<string, string>();

        public StringOverrideResourceManager(string baseName, Assembly assembly, CultureInfo culture)
            : base(baseName, assembly)
        {
            _culture = culture;
            string path = Path.Combine(CommonUtils.AppDataPath, "StringOverrides", baseName + ".xml");
            if (File.Exists(path))
            {
                // A malformed file throws out of the constructor, since nothing here catches the
                // load.
                foreach (var element in XDocument.Load(path).Root.Elements("String"))
                {
                    _overrides[(string)element.Attribute("name")] = (string)element.Attribute("value");
                }

                _log.InfoFormat("[{0}] strings of [{1}] overridden from [{2}]", _overrides.Count, baseName, path);
            }
        }

        public override string GetString(string name)
        {
            return GetString(name, null);
        }

        public override string GetString(string name, CultureInfo culture)
        {
            string value;
            // An override wins for every culture; a null culture falls back to the one given at
            // construction.
            return _overrides.TryGetValue(name, out value) ? value : base.GetString(name, culture ?? _culture);
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}] [{2} overrides]", BaseName, _culture, _overrides.Count);
        }
    }
}
