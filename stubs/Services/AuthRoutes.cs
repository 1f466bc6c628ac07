// Stand-in for the maker's auth service: accounts, tokens, player ids and linked identities, as the SDK's auth clients use them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace StandIn.Services
{
    /// <summary>
    /// Routes under "auth/v1/". Registering makes an account (a new numeric zid and a user id on
    /// the network), issuing a token checks the account's password, player ids and links between
    /// accounts are kept as they are set (in memory, and in a file with KeepIn).
    /// </summary>
    public class AuthRoutes : IRouteGroup
    {
        private const string Prefix = "auth/v1/";
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromDays(1);

        private long nextZid = 100001;
        private string keptIn;

        public AuthRoutes()
        {
            Accounts = new List<Account>();
            Tokens = new Dictionary<string, string>();
        }

        public List<Account> Accounts { get; private set; }

        /// <summary>
        /// Token to the zid it was issued for.
        /// </summary>
        public Dictionary<string, string> Tokens { get; private set; }

        public Account Find(string zid)
        {
            return Accounts.Find(a => a.Zid == zid);
        }

        /// <summary>
        /// Keeps the accounts in the file: the ones it holds take the place of the present ones,
        /// and every change is written to it.
        /// </summary>
        public void KeepIn(string file)
        {
            keptIn = file;
            var kept = File.Exists(file) ? JsonText.Parse(File.ReadAllText(file)) as List<object> : null;
            if (kept == null)
            {
                return;
            }
            Accounts.Clear();
            foreach (Dictionary<string, object> fields in kept)
            {
                var account = new Account { Zid = (string)fields["Zid"], Snid = (string)fields["Snid"], Snuid = (string)fields["Snuid"], Password = (string)fields["Password"], Pid = (string)fields["Pid"] };
                account.Links.UnionWith(((List<object>)fields["Links"]).Cast<string>());
                account.Linked.AddRange(((List<object>)fields["Linked"]).Cast<string>());
                Accounts.Add(account);
                nextZid = Math.Max(nextZid, long.Parse(account.Zid, CultureInfo.InvariantCulture) + 1);
            }
        }

        public ServiceResponse Handle(ServiceRequest request)
        {
            ServiceResponse response = Answer(request);
            if (response != null && keptIn != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(keptIn));
                File.WriteAllText(keptIn, JsonText.Write(Accounts));
            }
            return response;
        }

        private ServiceResponse Answer(ServiceRequest request)
        {
            if (!request.Path.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return null;
            }
            switch (request.Path.Substring(Prefix.Length))
            {
                case "registerDevice": return RegisterDevice(request);
                case "issueToken": return IssueToken(request);
                case "zids/map": return MapZids(request);
                case "pids/forZids": return PidsForZids(request);
                case "zids/forPids": return ZidsForPids(request);
                case "pids/assign": return AssignPid(request);
                case "pids/remove": return RemovePid(request);
                case "identities/associate": return Associate(request);
                case "identities/disassociate": return Disassociate(request);
                case "identities": return Identities(request);
                default: return null;
            }
        }

        private ServiceResponse RegisterDevice(ServiceRequest request)
        {
            string password = request.Field("password");
            if (password == null || password.Length < 6)
            {
                return ServiceResponse.Error(400, "auth.password_too_short", "The password is too short.");
            }
            var account = new Account
            {
                Zid = (nextZid++).ToString(CultureInfo.InvariantCulture),
                Snid = request.Field("snid"),
                Password = password
            };
            account.Snuid = "u" + account.Zid;
            Accounts.Add(account);
            return ServiceResponse.Json(new Dictionary<string, object> { { "zid", account.Zid }, { "snuid", account.Snuid } });
        }

        private ServiceResponse IssueToken(ServiceRequest request)
        {
            Account account = Find(request.Field("zid"));
            if (account == null || account.Snuid != request.Field("snuid") || account.Password != request.Field("password"))
            {
                return ServiceResponse.Error(401, "auth.invalid_password", "Unknown account or wrong password.");
            }
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = account.Zid;
            string expires = (DateTime.UtcNow + TokenLifetime).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            return ServiceResponse.Json(new Dictionary<string, object> { { "token", token }, { "expires", expires } });
        }

        private ServiceResponse MapZids(ServiceRequest request)
        {
            string snid = request.Field("snid");
            var data = new Dictionary<string, object>();
            foreach (string snuid in Strings(request, "snuids"))
            {
                Account account = Accounts.Find(a => (a.Snid == snid && a.Snuid == snuid) || a.Links.Contains(snid + ":" + snuid));
                if (account != null)
                {
                    data[snuid] = account.Zid;
                }
            }
            return ServiceResponse.Json(new Dictionary<string, object> { { "data", data } });
        }

        private ServiceResponse PidsForZids(ServiceRequest request)
        {
            var data = new Dictionary<string, object>();
            foreach (string zid in Strings(request, "zids"))
            {
                Account account = Find(zid);
                if (account != null && account.Pid != null)
                {
                    data[zid] = account.Pid;
                }
            }
            return ServiceResponse.Json(new Dictionary<string, object> { { "data", data } });
        }

        private ServiceResponse ZidsForPids(ServiceRequest request)
        {
            var data = new Dictionary<string, object>();
            foreach (string pid in Strings(request, "pids"))
            {
                Account account = Accounts.Find(a => a.Pid == pid);
                if (account != null)
                {
                    data[pid] = account.Zid;
                }
            }
            return ServiceResponse.Json(new Dictionary<string, object> { { "data", data } });
        }

        private ServiceResponse AssignPid(ServiceRequest request)
        {
            Account account = Find(request.Zid);
            if (account == null)
            {
                return ServiceResponse.Error(403, "auth.unrelated_zid", "The session's account is unknown.");
            }
            account.Pid = request.Field("pid");
            return Status();
        }

        private ServiceResponse RemovePid(ServiceRequest request)
        {
            Account account = Find(request.Zid);
            if (account == null)
            {
                return ServiceResponse.Error(403, "auth.unauthorized", "The session's account is unknown.");
            }
            account.Pid = null;
            return Status();
        }

        /// <summary>
        /// Links the given account (and its network user) to the session's account.
        /// </summary>
        private ServiceResponse Associate(ServiceRequest request)
        {
            Account primary = Find(request.Zid);
            Account other = Find(request.Field("zid"));
            if (primary == null || other == null)
            {
                return ServiceResponse.Error(400, "auth.invalid_session_format", "Unknown account.");
            }
            other.Links.Add(request.Field("snid") + ":" + request.Field("snuid"));
            if (!primary.Linked.Contains(other.Zid) && primary != other)
            {
                primary.Linked.Add(other.Zid);
                other.Linked.Add(primary.Zid);
            }
            return Status();
        }

        private ServiceResponse Disassociate(ServiceRequest request)
        {
            Account primary = Find(request.Zid);
            Account other = Find(request.Field("zid"));
            if (primary != null && other != null)
            {
                primary.Linked.Remove(other.Zid);
                other.Linked.Remove(primary.Zid);
            }
            return Status();
        }

        private ServiceResponse Identities(ServiceRequest request)
        {
            Account primary = Find(request.Zid);
            var data = new List<object>();
            if (primary != null)
            {
                var zids = new List<string>(primary.Linked);
                zids.Insert(0, primary.Zid);
                foreach (string zid in zids)
                {
                    Account account = Find(zid);
                    data.Add(new Dictionary<string, object> { { "zid", account.Zid }, { "snid", long.Parse(account.Snid ?? "0", CultureInfo.InvariantCulture) }, { "snuid", account.Snuid } });
                }
            }
            return ServiceResponse.Json(new Dictionary<string, object> { { "data", data } });
        }

        private static ServiceResponse Status()
        {
            return ServiceResponse.Json(new Dictionary<string, object> { { "status", true } });
        }

        private static List<string> Strings(ServiceRequest request, string field)
        {
            var result = new List<string>();
            object value;
            var list = request.JsonObject.TryGetValue(field, out value) ? value as List<object> : null;
            if (list != null)
            {
                foreach (object item in list)
                {
                    result.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
                }
            }
            return result;
        }

        public class Account
        {
            public Account()
            {
                Links = new HashSet<string>();
                Linked = new List<string>();
            }

            public string Zid { get; set; }

            /// <summary>
            /// The network it was registered on (the SDK's Snid number as text).
            /// </summary>
            public string Snid { get; set; }

            public string Snuid { get; set; }

            public string Password { get; set; }

            public string Pid { get; set; }

            /// <summary>
            /// "snid:snuid" of the network users associated with this account.
            /// </summary>
            public HashSet<string> Links { get; private set; }

            /// <summary>
            /// Zids of the accounts linked with this one.
            /// </summary>
            public List<string> Linked { get; private set; }
        }
    }
}
