/*
 * Lazily derives a set of flags, once, from process environment variables. Three identity flags
 * all require PaDev to equal "True", and the developer flag is their OR. The supporter flag comes
 * from comparing a PaSupporter token with the first four characters of a hash of USERNAME followed
 * by COMPUTERNAME, and is forced on for developers. Every property except IsTull runs Initialize
 * on its first read, and IsTull goes through IsDeveloper.
 */
using System;
using System.Diagnostics;

namespace PtxUtils
{
    public static class PADeveloper
    {
        private static bool initialized;
        private static bool isDeveloper;
        private static bool isBev;
        private static bool isRon;
        private static bool isCIChien;
        private static bool isSupporter;

        /// <summary>
        /// Runs only until initialized is set, so later changes to the environment are not seen. An
        /// empty or missing PaSupporter token leaves the supporter flag false unless a developer
        /// flag is set.
        /// </summary>
        private static void Initialize()
        {
            bool isPaDev = Environment.GetEnvironmentVariable("PaDev") == "True";
            isBev = isPaDev && Environment.GetEnvironmentVariable("USERNAME") == "devuser1";
            isRon = isPaDev && Environment.GetEnvironmentVariable("USERNAME") == "devuser2";
            isCIChien = isPaDev && Environment.GetEnvironmentVariable("PADEVELOPER") == "papi";
            isDeveloper = isBev || isRon || isCIChien;
            
            var token = Environment.GetEnvironmentVariable("PaSupporter");
            if (String.IsNullOrEmpty(token))
            {
                isSupporter = false;
            }
            else
            {
                string hash = StringUtils.FindHashHex(Environment.GetEnvironmentVariable("USERNAME")
                    + Environment.GetEnvironmentVariable("COMPUTERNAME"), 0);
                // Only the token is upper-cased before comparing, so a token differs from the
                // hash's first four characters only by letter case still matches. The hash must be
                // at least 4 characters long.
                isSupporter = token.ToUpperInvariant() == hash.Substring(0, 4);
                if (!isSupporter)
                {
                    // When the token does not match, this builds traced values from slices of the
                    // hash. The first four digits are reversed, each is shifted by SubOne, and the
                    // result is framed by hash[16] and hash[17], so the hash needs at least 18
                    // characters.
                    var hash2 = (SubOne(hash[3]).ToString() + SubOne(hash[2]).ToString() +
                        SubOne(hash[1]).ToString() + SubOne(hash[0]).ToString());
                    hash2 = hash[16].ToString() + hash2 + hash[17].ToString();

                    Trace.TraceInformation("Registry Hash = {0}; S/R Hash = {1}; DBL Hash = {2}",
                                               hash.Substring(4, 6), hash2, hash.Substring(10, 6));
                }
            }
            if (isDeveloper)
                isSupporter = true;
            initialized = true;
        }

        /// <summary>
        /// Maps an upper-case hex digit to the one before it, with 0 wrapping to F. For example,
        /// 'A' at index 10 gives '9', and '0' gives 'F'. A character outside 0-9A-F gets index -1
        /// and throws.
        /// </summary>
        private static char SubOne(char c)
        {
            var sers = "0123456789ABCDEF";
            var idx = sers.IndexOf(c);
            return "F0123456789ABCDE"[idx];
        }

        public static bool IsDeveloper
        {
            get
            {
                if (!initialized)
                    Initialize();
                return isDeveloper;
            }
        }

        /// <summary>
        /// True only when IsDeveloper is true and USERNAME equals the third literal.
        /// </summary>
        public static bool IsTull
        {
            get
            {
                return IsDeveloper && Environment.GetEnvironmentVariable("USERNAME") == "devuser3";
            }
        }

        public static bool IsBev
        {
            get
            {
                if (!initialized)
                    Initialize();
                return isBev;
            }
        }
        
        public static bool IsRon
        {
            get
            {
                if (!initialized)
                    Initialize();
                return isRon;
            }
        }
        
        public static bool IsCIChien
        {
            get
            {
                if (!initialized)
                    Initialize();
                return isCIChien;
            }
        }

        public static bool IsSupporter
        {
            get
            {
                if (!initialized)
                    Initialize();
                return isSupporter;
            }
        }
    }
}
