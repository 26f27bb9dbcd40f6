/*
 * Holds a token response read through DataContract serialization, which matches members by their
 * exact snake_case names; expires_in stays text.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace WindowsPhoneCommands {
    [DataContract]
    public class AdmAccessToken {
        [DataMember]
        public string access_token { get; set; }

        [DataMember]
        public string token_type { get; set; }

        [DataMember]
        public string expires_in { get; set; }

        [DataMember]
        public string scope { get; set; }
    }
}
