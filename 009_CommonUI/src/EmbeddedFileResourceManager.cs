/*
 * Serves images, icons, text and raw bytes from embedded assembly files through the standard
 * ResourceManager API. The constructor builds the map from short names to full manifest names
 * once. GetObject looks the name up, reads the whole stream into memory and converts it by file
 * extension, and GetString keeps only the string results. Culture arguments are accepted but not
 * used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace CommonUI
{
    /// <summary>
    /// Resource manager over files embedded in an assembly as "prefix.Name.ext":
    /// .png/.gif/.bmp/.jpg give a Bitmap, .ico an Icon, .txt a string and any other extension a byte[].
    /// </summary>
    public class EmbeddedFileResourceManager : ResourceManager
    {
        private readonly Assembly _assembly;
        private readonly string _prefix;
        private readonly Dictionary<string, string> _names = new Dictionary<string, string>(StringComparer.Ordinal);

        public EmbeddedFileResourceManager(string prefix, Assembly assembly)
        {
            _assembly = assembly;
            // A prefix given without its trailing dot gets one, so "App.Images" and "App.Images."
            // match the same resources.
            _prefix = prefix.EndsWith(".") ? prefix : prefix + ".";
            foreach (var resourceName in assembly.GetManifestResourceNames())
            {
                if (!resourceName.StartsWith(_prefix, StringComparison.Ordinal))
                {
                    continue;
                }
                var fileName = resourceName.Substring(_prefix.Length);
                var dot = fileName.LastIndexOf('.');
                // Only the last extension is dropped: "prefix.Logo.white.png" is keyed
                // "Logo.white". A name whose only dot comes first keeps its whole text, and a
                // later resource with the same key replaces the earlier one.
                var key = dot > 0 ? fileName.Substring(0, dot) : fileName;
                _names[key] = resourceName;
            }
        }

        public override object GetObject(string name)
        {
            return GetObject(name, null);
        }

        public override object GetObject(string name, CultureInfo culture)
        {
            string resourceName;
            // Null or unknown names give null rather than throwing.
            if (name == null || !_names.TryGetValue(name, out resourceName))
            {
                return null;
            }

            byte[] data;
            // The bytes are copied out so the manifest stream can be closed before conversion.
            using (var stream = _assembly.GetManifestResourceStream(resourceName))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = memory.ToArray();
            }

            switch (Path.GetExtension(resourceName).ToLowerInvariant())
            {
                case ".png":
                case ".gif":
                case ".bmp":
                case ".jpg":
                    // the stream stays open: GDI+ reads frames of animated images from it later
                    return new Bitmap(new MemoryStream(data));
                case ".ico":
                    // Icon reads its data while being constructed, so this stream can be disposed
                    // at once, unlike the bitmap's.
                    using (var iconStream = new MemoryStream(data))
                    {
                        return new Icon(iconStream);
                    }
                case ".txt":
                    // Text files are decoded as UTF-8.
                    return System.Text.Encoding.UTF8.GetString(data);
                default:
                    return data;
            }
        }

        public override string GetString(string name)
        {
            // Non-text resources give null here.
            return GetObject(name) as string;
        }

        public override string GetString(string name, CultureInfo culture)
        {
            return GetObject(name, culture) as string;
        }
    }
}
