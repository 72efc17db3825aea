/*
 * Login record holding an identity type, an identifier, a credential, the registration time and
 * IPs, and a user ID.
 */
using RabbitSQLite;
using UnityEngine;

namespace ObvaZa {
    public class LoginInfo : SQLObject {
        public int ID;
        public int identity_type;
        public string identifier;
        public string credential;
        public int REG_TIME;
        public string REG_IP;
        public string LAST_IP;
        public int USER_ID;
    }
}
