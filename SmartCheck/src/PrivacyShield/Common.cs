namespace PrivacyShield.Common
{
    /// <summary>
    /// One privacy setting of the current user: a DWORD value under a key and the value that keeps
    /// the user's data private.
    /// </summary>
    public class PrivacySetting
    {
        public PrivacySetting(string key, string valueName, int privateValue)
        {
            Key = key;
            ValueName = valueName;
            PrivateValue = privateValue;
        }

        public string Key { get; }

        public string ValueName { get; }

        public int PrivateValue { get; }
    }
}
