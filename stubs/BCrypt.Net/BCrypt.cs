// Stand-in for the BCrypt.Net API that Protector calls (HashString with a SaltRevision, Verify).
// The served package BCrypt.Net-Next shares the namespace but not these members; the hashing is
// handed on to it.
extern alias BCryptNext;

using Next = BCryptNext::BCrypt.Net.BCrypt;

namespace BCrypt.Net
{
    public enum SaltRevision
    {
        Revision2B
    }

    public static class BCrypt
    {
        private const int WorkFactor = 10;

        /// <summary>
        /// Hashes with a new $2b$ salt, the revision that Protector asks for.
        /// </summary>
        public static string HashString(string text, SaltRevision saltRevision)
        {
            return Next.HashPassword(text, Next.GenerateSalt(WorkFactor, 'b'));
        }

        public static bool Verify(string text, string hash)
        {
            return Next.Verify(text, hash);
        }
    }
}
