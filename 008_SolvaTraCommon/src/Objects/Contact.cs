/*
 * Immutable contact with value equality, suitable for comparing contacts or keeping them in hashed
 * collections.
 */
using System;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A mail address with its display name. Two contacts are equal when both match, the address ignoring case.
    /// </summary>
    public sealed class Contact : IEquatable<Contact>
    {
        public Contact(string email, string displayName)
        {
            Email = email;
            DisplayName = displayName;
        }

        public string Email { get; }

        public string DisplayName { get; }

        public bool Equals(Contact other)
        {
            return other != null &&
                   string.Equals(Email, other.Email, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(DisplayName, other.DisplayName);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Contact);
        }

        public override int GetHashCode()
        {
            // The address is hashed with the same case-insensitive comparer Equals uses, so equal
            // contacts hash alike. Nulls hash as empty strings. DisplayName stays case-sensitive
            // in both methods.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Email ?? string.Empty) ^ (DisplayName ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            // A null display name leaves the text before the angle brackets empty.
            return string.Format("{0} <{1}>", DisplayName, Email);
        }
    }
}
