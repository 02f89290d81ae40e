/*
 * Implements RTSP digest authentication without qop for the camera server. CreateRequestForAuth
 * answers an unauthenticated request with a 401 that carries a fresh nonce, and it records that
 * nonce. GetAuthHeader and ValidateAuthHeader then pull the client's reply fields out of a later
 * request. CheckPassword accepts the reply only if the nonce is still on record, the realm equals
 * the session name and the response matches one recomputed from the stored password. The nonce
 * records are shared between these calls and guarded by one lock.
 */
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.VoIP;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Ozeki.Camera
{
    class IPCameraAuthManager
    {
        readonly IDigestScheme _scheme;

        readonly CameraServerConfigurer _serverConfigurer;

        // The nonces of the last challenges, the least recently used first: one presented again
        // moves to the end, so a live session's nonce stays while unused ones are dropped first.
        const int MaxIssuedNonces = 1000;

        /// <summary>
        /// Maps each issued nonce to its node in _nonceOrder, so a lookup and a move to the end
        /// need no list scan. The two collections are changed only together, under a lock on this
        /// dictionary.
        /// </summary>
        readonly Dictionary<string, LinkedListNode<string>> _issuedNonces = new Dictionary<string, LinkedListNode<string>>();

        readonly LinkedList<string> _nonceOrder = new LinkedList<string>();

        public IPCameraAuthManager(DependencyContainer container)
        {
            _scheme = new DigestMD5WithoutQopScheme();
            _serverConfigurer = container.Resolve<CameraServerConfigurer>();
        }

        /// <summary>
        /// Returns false for a missing info, a realm other than SessionName, or an unknown or
        /// evicted nonce, and does so before any hashing.
        /// </summary>
        public bool CheckPassword(string authName, string password, BaseAuthenticationInfo info)
        {
            if (info == null)
            {
                return false;
            }
            if (info.Realm != _serverConfigurer.SessionName)
            {
                return false;
            }
            lock (_issuedNonces)
            {
                if (info.Nonce == null || !_issuedNonces.TryGetValue(info.Nonce, out LinkedListNode<string> issued))
                {
                    return false;
                }
                _nonceOrder.Remove(issued);
                _nonceOrder.AddLast(issued);
            }
            // Rebuilds the challenge from the client's own realm and nonce, so the scheme computes
            // the response the client should have sent for this method and uri.
            DigestElement realm = new DigestElement(DigElementType.realm, info.Realm);
            DigestElement nonce = new DigestElement(DigElementType.nonce, info.Nonce);
            Challenge challenge = new Challenge("Digest", new DigestElement[] { realm, nonce });

            Credentials creds = _scheme.ComputeCredentials(challenge, info.Method, info.Uri, authName, password, info.EntityBody, info.CNonce);
            if (creds == null)
            {
                return false;
            }

            string response = string.Empty;
            foreach (DigestElement e in creds.DigResp)
            {
                if (e.Type == DigElementType.response)
                {
                    response = e.Value;
                    break;
                }
            }

            // This is a plain case-sensitive comparison. If the scheme returned no response
            // element, the expected value stays empty and any non-empty response fails.
            if (info.Response != response)
            {
                return false;
            }

            return true;
        }

        public RtspMessage CreateRequestForAuth(RtspMessage request)
        {
            RtspMessage res = new RtspMessage()
            {
                MessageType = RtspMessageType.Response,
                StatusCode = RtspStatusCode.Unauthorized,
                CSeq = request.CSeq
            };
            // Storing the nonce before it is sent lets CheckPassword recognise it later. For
            // example, the 1001st issue raises the count to 1001 and evicts the oldest nonce,
            // which leaves 1000.
            string nonce = _serverConfigurer.GenerateNonce();
            lock (_issuedNonces)
            {
                _issuedNonces[nonce] = _nonceOrder.AddLast(nonce);
                if (_nonceOrder.Count > MaxIssuedNonces)
                {
                    _issuedNonces.Remove(_nonceOrder.First.Value);
                    _nonceOrder.RemoveFirst();
                }
            }
            res.SetHeader("WWW-Authenticate", String.Format("{0} realm=\"{1}\", nonce=\"{2}\"", AuthenticationSchemes.Digest, _serverConfigurer.SessionName, nonce));
            return res;
        }

        /// <summary>
        /// Returns null when the header is empty or lacks username, uri, nonce or response. Realm
        /// may be empty here, but CheckPassword then rejects it. CNonce and EntityBody are left
        /// unset.
        /// </summary>
        public BaseAuthenticationInfo ValidateAuthHeader(string authHeader, RtspMessage request)
        {
            if (string.IsNullOrEmpty(authHeader))
            {
                return null;
            }

            string authName = GetAuthInfo("username=\"", authHeader);
            string realm = GetAuthInfo("realm=\"", authHeader);
            string nonce = GetAuthInfo("nonce=\"", authHeader);
            string uri = GetAuthInfo("uri=\"", authHeader);
            string response = GetAuthInfo("response=\"", authHeader);

            if (string.IsNullOrEmpty(authName) || string.IsNullOrEmpty(uri) || string.IsNullOrEmpty(nonce) || string.IsNullOrEmpty(response))
            {
                return null;
            }

            return new BaseAuthenticationInfo()
            {
                AuthName = authName,
                Nonce = nonce,
                Realm = realm,
                Response = response,
                Uri = uri,
                Method = request.Method.ToString()
            };
        }

        /// <summary>
        /// Matches header names by prefix, case-insensitively and after trimming, and returns the
        /// value of the first match. With no match it returns an empty string, which
        /// ValidateAuthHeader rejects.
        /// </summary>
        public string GetAuthHeader(RtspMessage rtspMessage)
        {
            string authHeader = null;
            foreach (string key in rtspMessage.GetHeaders())
            {
                if (key.Trim().ToUpper().StartsWith("Authorization".ToUpper()))
                {
                    authHeader = rtspMessage.GetHeaderValue(key);
                    return authHeader;
                }
            }

            return string.Empty;
        }

        private static string GetAuthInfo(string toRegex, string authHeader)
        {
            Regex rg = new Regex(toRegex);
            Match ma = rg.Match(authHeader);
            StringBuilder sb = new StringBuilder();
            if (!ma.Success)
            {
                return string.Empty;
            }

            // Takes the text right after the first match up to the next double quote, or to the
            // end if there is none. For example, username="cam1", realm="x" gives cam1.
            for (int i = ma.Index + toRegex.Length; i < authHeader.Length; i++)
            {
                if (authHeader[i].Equals('\"'))
                {
                    return sb.ToString();
                }

                sb.Append(authHeader[i]);
            }

            return sb.ToString();
        }
    }
}
