using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UpdateBot2
{
    /// <summary>
    /// A dotted version number, parsed leniently and compared slot by slot.
    /// </summary>
    public class Version : IComparable<Version>
    {

        /// <summary>
        /// Gets all of the version slots in the version data from left to right.
        /// Note: The returned collection is ReadOnly.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<string> VersionSlots
        {
            get { return _versionSlots.AsReadOnly(); }
        }


        /// <summary>
        /// Gets the number of dot seperated version slots in this Version object.
        /// </summary>
        public int Count
        {
            get { return _versionSlots.Count; }
        }

        /// <summary>
        /// List of digit strings which form a version string.
        /// </summary>
        private List<string> _versionSlots = new List<string>(4);

        /// <summary>
        /// Constructs a Version object from the given version string.
        /// </summary>
        public Version(string ver)
        {
            parseString(ver);
        }

        /// <summary>
        /// Parses the given version string and adds it to the version slot list.
        /// </summary>
        private void parseString(string ver)
        {
            // A null, empty or whitespace-only string yields the single slot "0" rather than
            // throwing.
            if (string.IsNullOrWhiteSpace(ver))
            {
                this._versionSlots.Add("0");
                return;
            }

            // A string with no dot gains ".0", so "5" becomes slots "5" and "0"; a leading dot
            // gains a "0", so ".9" becomes "0.9".
            var cleanString = prepareVersionString(ver);
            var splitted = cleanString.Split('.');

            for (int i = 0, ub = splitted.Length; i < ub; ++i)
            {
                // Each chunk keeps only its digits, so "3beta" becomes "3" and a chunk with none,
                // such as "rc" or an empty piece from "1..2", becomes "0".
                var cleanNumber = extractDigits(splitted[i]);
                this._versionSlots.Add(cleanNumber);
            }
        }

        /// <summary>
        /// Compares this version to another version.
        /// [-1] - This version is less than the one given.
        /// [0] - This version is equal to the one given.
        /// [1] - This version is greater than the one given.
        /// </summary>
        public int CompareTo(Version other)
        {
            var cnt = Count;
            var othercnt = other.Count;

            // The loop runs over the longer slot count; the first differing slot decides the
            // result, ranked as -1, 0 or 1 by long.CompareTo.
            var mx = Math.Max(cnt, othercnt);

            for (int i = 0; i < mx; ++i)
            {
                // Slots missing on the shorter side count as zero, so "1.2" and "1.2.0" compare
                // equal and "1.2" is less than "1.2.1".
                var slotvalThis = (i < cnt) ? long.Parse(VersionSlots[i]) : 0L;
                var slotvalOther = (i < othercnt) ? long.Parse(other.VersionSlots[i]) : 0L;

                if (slotvalThis != slotvalOther)
                    return slotvalThis.CompareTo(slotvalOther);
            }

            return 0;
        }

        /// <summary>
        /// Represents the version string data from this object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();

            var cnt = _versionSlots.Count;
            for (int i = 0; i < cnt; ++i)
            {
                sb.Append(_versionSlots[i]);
                if (i < cnt - 1)
                    sb.Append('.');
            }

            return sb.ToString();
        }

        #region extraction methods
        /// <summary>
        /// Prepares the given version string to be parsed by dot seperation.
        /// </summary>
        private static string prepareVersionString(string s)
        {
            s = s.Trim();
            var firstSeperatorAt = s.IndexOf('.');

            // No version specified
            if (firstSeperatorAt < 0) // When no version seperator exist, there is no version data available
                return s + ".0";
            // Only a leading dot is padded; a trailing dot leaves an empty last chunk, which
            // extractDigits turns into "0".
            if (firstSeperatorAt == 0) // When no leading 0 exist, add it..
                return '0' + s;

            return s;
        }

        private static string extractDigits(string verChunk)
        {
            if (verChunk.Length < 1)
                return "0";

            // Keep only the digits of the version chunk.
            var sb = new StringBuilder();
            foreach (var c in verChunk)
            {
                // Only the ASCII digits 0 to 9, which long.Parse in CompareTo accepts.
                if (c >= '0' && c <= '9')
                {
                    sb.Append(c);
                }
            }

            return sb.Length > 0 ? sb.ToString() : "0";
        }
        #endregion
        #region static methods
        /// <summary>
        /// Extracts a dotted version number from the given string.
        /// </summary>
        public static Version ExtractVersionFromString(string text)
        {

            // Only the first run of dot-joined digits is taken, so "Firefox 45.0.2 beta" gives
            // 45.0.2; with no match the value is empty and the version becomes "0.0" after
            // parsing.
            var match = new System.Text.RegularExpressions.Regex(@"([0-9]+\.)+([0-9]+)");
            return new Version(match.Match(text).Value);
        }
        #endregion

    }
}
