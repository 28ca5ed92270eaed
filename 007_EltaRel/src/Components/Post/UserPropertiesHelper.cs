/*
 * Reads, writes and creates text-typed Outlook user properties on a post item, one for each member
 * of PostPropertyNames, named by the member's name. Only InitializeUserProperties creates
 * properties. Until a property exists, GetUserPropertyValue returns null and SetUserPropertyValue
 * returns false. Every COM object touched is wrapped in a ComReleaser.
 */
using System;
using SolvaTra.Common;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Interop;

namespace EltaRel.Components.Post
{
    //UserPropertyHelper helper class used to read/write userproperties.
    internal static class UserPropertiesHelper
    {
        /// <summary>
        /// Every property is looked up and created as text, so Find uses this type on each call.
        /// </summary>
        private const OlUserPropertyType PropertyType = OlUserPropertyType.olText;

        /// <summary>
        /// Returns null when the item has no user properties collection, when the property is
        /// absent, or when its value is not a string.
        /// </summary>
        public static string GetUserPropertyValue(IPostItem item, PostPropertyNames propertyName)
        {
            ArgChecker.AssertArgNotNull(item, "item");

            using (var userProperties = ComReleaser.Create(item.UserProperties))
            {
                if (userProperties.HasComObject)
                {
                    using (var userProp = ComReleaser.Create(userProperties.ComObject.Find(propertyName.ToString(), PropertyType)))
                    {
                        if (userProp.HasComObject)
                        {
                            return userProp.ComObject.Value as string;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes only to an existing property and returns true in that case. A missing property is
        /// not created, and the item itself is not saved here.
        /// </summary>
        public static bool SetUserPropertyValue(IPostItem item, PostPropertyNames propertyName, string propertyValue)
        {
            ArgChecker.AssertArgNotNull(item, "item");

            using (var userProperties = ComReleaser.Create(item.UserProperties))
            {
                if (userProperties.HasComObject)
                {
                    using (var userProp = ComReleaser.Create(userProperties.ComObject.Find(propertyName.ToString(), PropertyType)))
                    {
                        if (userProp.HasComObject)
                        {
                            userProp.ComObject.Value = propertyValue;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates each PostPropertyNames property that Find does not return and leaves existing
        /// ones and their values untouched. Nothing happens if the item has no user properties
        /// collection.
        /// </summary>
        public static void InitializeUserProperties(IPostItem item)
        {
            ArgChecker.AssertArgNotNull(item, "item");

            using (var userProperties = ComReleaser.Create(item.UserProperties))
            {
                if (userProperties.HasComObject)
                {
                    string[] names = Enum.GetNames(typeof(PostPropertyNames));
                    foreach (string name in names)
                    {
                        using (var property = ComReleaser.Create(userProperties.ComObject.Find(name, PropertyType)))
                        {
                            if (!property.HasComObject)
                            {
                                // The two missing arguments are Outlook's optional
                                // AddToFolderFields and DisplayFormat parameters of
                                // UserProperties.Add.
                                using (var newProperty = ComReleaser.Create(userProperties.ComObject.Add(name, PropertyType, Type.Missing, Type.Missing)))
                                {
                                    if (!newProperty.HasComObject)
                                    {
                                        // An Add call that returns no object aborts
                                        // initialization, so properties for later enum members are
                                        // not created.
                                        throw new InvalidOperationException(string.Format("Cannot create user property named {0}", name));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
