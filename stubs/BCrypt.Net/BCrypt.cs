// Stand-in for the BCrypt.Net API that Protector calls (HashString with a SaltRevision, Verify).
// The served package BCrypt.Net-Next shares the namespace but not these members; the hashing is
// handed on to it.
extern alias BCryptNext;

using Next = BCryptNext::BCrypt.Net.BCrypt;

namespace BCrypt.Net
{
    public enum SaltRevision
    {
        Revision2,
        Revision2A,
        Revision2B,
        Revision2X,
        Revision2Y
    }

    public static class BCrypt
    {
        private const int WorkFactor = 10;

        /// <summary>
        /// Hashes with a new salt of the given revision, such as $2b$ for Revision2B.
        /// </summary>
        public static string HashString(string text, SaltRevision saltRevision)
        {
            char revision = saltRevision switch
            {
                SaltRevision.Revision2B => 'b',
                SaltRevision.Revision2X => 'x',
                SaltRevision.Revision2Y => 'y',
                _ => 'a'
            };
            string salt = Next.GenerateSalt(WorkFactor, revision);
            // the first revision has no letter: $2$ in place of $2a$
            if (saltRevision == SaltRevision.Revision2)
                salt = salt.Remove(2, 1);
            return Next.HashPassword(text, salt);
        }

        public static bool Verify(string text, string hash)
        {
            return Next.Verify(text, hash);
        }
    }
}
