/*
 * Talks to an HTTP invitation service for the user whose ID is given to the constructor. It posts
 * invitations to a list of recipients, polls notifications and turns each into an Invitation, and
 * sends accept or decline actions. Every request goes through HttpManager with handlers that only
 * log, except CheckForInvite, which queues one callback per invitation onto the main thread. The
 * base URL comes from LocalServerAddress when it is set, otherwise from a fixed default host.
 */
using BRITENEX.App.HTTP;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using SimpleJSON;
using System;

namespace BRITENEX.App.UserDataSource {
    public class CustomInvitationSource : IInvitationDataSource {

        private string localIPAddress;
        private string API_ROOT
        {
            get
            {
                if(localIPAddress != null) {
                    UnityEngine.Debug.Log("Invitation API endpoint: " + string.Format("http://{0}", localIPAddress));
                    return string.Format("http://{0}", localIPAddress);
                }
                else
                {
                    return "http://api.invitations.example";
                }
            }
        }

        /// <summary>
        /// Every URL path starts with this ID, so all requests act on behalf of this user.
        /// </summary>
        private string _ownFacebookId;
        private const string ESC_QUOTE = "\"";
        private const string EMPTY = "";

        // JSON attributes declaration 
        private const string ID = "id";
        /// <summary>
        /// UID holds the sender's ID and becomes Invitation.From.
        /// </summary>
        private const string UID = "uid";
        private const string ROOM = "room";
        private const string MESSAGE = "message";
        private const string TIMESTAMP = "timestamp";
        private const string ACTION_TYPE = "action_type";


        public CustomInvitationSource(string ownId)
        {
            _ownFacebookId = ownId;
        }

        /// <summary>
        /// Setting this back to null sends requests to the default host again.
        /// </summary>
        public string LocalServerAddress {
            get {
                return localIPAddress;
            }
            set {
                localIPAddress = value;
            }
        }


        public void Invitefriends(Invitation invitation)
        {
            var listToInvite = string.Empty;
            // Builds a comma-separated recipient list, adding a comma after each entry that
            // differs from the last element, e.g. ["a","b","c"] gives "a,b,c". Because the test
            // compares values, an earlier entry equal to the last one gets no comma. An empty To
            // list yields an empty string.
            foreach (var item in invitation.To)
            {
                listToInvite += item;
                if (item != invitation.To[invitation.To.Count - 1]) {
                    listToInvite += ",";
                }
            }

            // Message, room and recipient list are URL-escaped, so the commas reach the server as
            // %2C.
            var url = string.Format("{0}/{1}/invites?message={2}&room={3}&to={4}", API_ROOT, _ownFacebookId, Uri.EscapeDataString(invitation.Message), Uri.EscapeDataString(invitation.Room), Uri.EscapeDataString(listToInvite));

            UnityEngine.Debug.Log("[CustomInvitationAPI] Invite friend url : " + url);
            HttpManager.Instance.SendRequest<JSONNode>(BestHTTP.HTTPMethods.Post, url, null, null,
                node =>
                {
                    // A response without a "message" field is ignored silently; only responses
                    // that have one are logged.
                    if (node == null || node[MESSAGE] == null)
                    {
                        return;
                    }
                    UnityEngine.Debug.Log("[CustomInvitationAPI] Success Invitation sent : " + node.ToString());
                },
                (message) =>
                {
                    UnityEngine.Debug.LogError("[CustomInvitationAPI] Error while Send Invite : " + url.ToString() + " \n with message : " + message);
                });
        }

        public void CheckForInvite(Action<Invitation> callBack)
        {
            var url = string.Format("{0}/{1}/notifications", API_ROOT, _ownFacebookId);
            HttpManager.Instance.SendRequest<JSONNode>(BestHTTP.HTTPMethods.Get, url, null, null,
                node =>
                {
                    // A missing or empty response means nothing to report, and the callback is not
                    // called.
                    if (node == null || node.Count == 0)
                    {
                        return;
                    }

                    for (int i = 0; i < node.Count; i++)
                    {
                        // Each field is read with ToString and passed through CleanString to
                        // remove its JSON quotes.
                        Invitation invit = new Invitation
                        {
                            Status = GetActionType(CleanString(node[i][ACTION_TYPE].ToString())),
                            ID = CleanString(node[i][ID].ToString()),
                            From = CleanString(node[i][UID].ToString()),
                            Message = CleanString(node[i][MESSAGE].ToString()),
                            Room = CleanString(node[i][ROOM].ToString()),
                            CreatedTime = CleanString(node[i][TIMESTAMP].ToString()),
                        };

                        // The callback runs later through the main-thread queue rather than inside
                        // the HTTP handler. Because invit is declared inside the loop, each queued
                        // action gets its own invitation.
                        Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread,
                        () =>
                        {
                            if (callBack != null)
                            {
                                callBack(invit);
                            }
                        });
                    }
                },
                (message) =>
                {
                    UnityEngine.Debug.LogError("[CustomInvitationAPI] Error while checking invitation : " + url.ToString() + " \n with message : " + message);
                });
        }

        public void AcceptInvitation(Invitation invitation)
        {
            // Accept and decline use the same PUT endpoint for the invitation ID and differ only
            // in the action query value.
            var url = string.Format("{0}/{1}/invites/{2}?action=accept", API_ROOT, _ownFacebookId, invitation.ID);

            UnityEngine.Debug.Log("[CustomInvitationAPI] Accept friend invitation url : " + url);
            HttpManager.Instance.SendRequest<JSONNode>(BestHTTP.HTTPMethods.Put, url, null, null,
                node =>
                {
                    if (node == null || node[MESSAGE] == null)
                    {
                        return;
                    }
                    UnityEngine.Debug.Log("[CustomInvitationAPI] Success Invitation accepted : " + node.ToString());
                },
                (message) =>
                {
                    UnityEngine.Debug.LogError("[CustomInvitationAPI] Error while send Accept : " + url.ToString() + " \n with message : " + message);
                });
        }

        public void DeclineInvitation(Invitation invitation)
        {
            var url = string.Format("{0}/{1}/invites/{2}?action=decline", API_ROOT, _ownFacebookId, invitation.ID);

            UnityEngine.Debug.Log("[CustomInvitationAPI] Decline friend invitation url : " + url);
            HttpManager.Instance.SendRequest<JSONNode>(BestHTTP.HTTPMethods.Put, url, null, null,
                node =>
                {
                    if (node == null || node[MESSAGE] == null)
                    {
                        return;
                    }
                    UnityEngine.Debug.Log("[CustomInvitationAPI] Success Invitation declined : " + node.ToString());
                },
                (message) =>
                {
                    UnityEngine.Debug.LogError("[CustomInvitationAPI] Error while send Decline : " + url.ToString() + " \n with message : " + message);
                });
        }

        private static Invitation.Action_type GetActionType(string atypeStr)
        {
            // Maps the server's status words: "refused" becomes DECLINED, while "sent" and any
            // unknown value fall back to SENT.
            switch (atypeStr)
            {
                case "received":
                    return Invitation.Action_type.RECEIVED;
                case "accepted":
                    return Invitation.Action_type.ACCEPTED;
                case "refused":
                    return Invitation.Action_type.DECLINED;
                case "processed":
                    return Invitation.Action_type.PROCESSED;
                case "sent":
                default:
                    return Invitation.Action_type.SENT;
            }
        }

        private string CleanString(string value)
        {
            // Removes every double-quote character, e.g. the serialized string "\"sent\"" becomes
            // sent.
            return value.Replace(ESC_QUOTE, EMPTY);
        }
    }
}
