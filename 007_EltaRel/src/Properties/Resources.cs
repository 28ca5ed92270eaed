/*
 * Gives access to the add-in's embedded files through one shared resource manager, which is
 * created on first use. MinevioTemplate returns the object stored under that name, cast to a byte
 * array.
 */
using System.Resources;
using CommonUI;

namespace EltaRel.Properties
{
    /// <summary>
    /// The add-in's images, icons and mail template, embedded from 007_EltaRel/Resources as
    /// "EltaRel.Resources.&lt;name&gt;.&lt;ext&gt;".
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on first access and reused afterwards, so every lookup
                // goes through the same manager and base name.
                if (_resourceManager == null)
                {
                    _resourceManager = new EmbeddedFileResourceManager("EltaRel.Resources", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }

        internal static byte[] MinevioTemplate
        {
            get { return (byte[])ResourceManager.GetObject("MinevioTemplate"); }
        }
    }
}
