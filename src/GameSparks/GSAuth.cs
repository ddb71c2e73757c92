/*
 * Signs the player in to GameSparks with either a generated device id or a Facebook access token.
 * Both requests use the challenge handler's timeout. Each request sends its response to
 * gsChallengesHandler.RequestResponse together with the caller's callback and _AuthResponse.
 */
using System;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using MGS.Debugging;

namespace Battleship.GameSparks
{
    /// <summary>
    /// Device and Facebook sign-in. Callbacks get (0 ok / 1 error, [AuthenticationResponse]); on
    /// success the service's player id and display name are set first.
    /// </summary>
    public class GSAuth
    {
        private const string TAG = "GS.Auth";

        private GameSparksService m_Service;

        public GSAuth(GameSparksService service)
        {
            m_Service = service;
        }

        public void AuthenticateDevice(Action<int, object[]> callback)
        {
            // A generated id kept across starts stands for the device.
            string deviceId = PlayerPrefs.GetString("device_id");
            // GetString returns an empty string for a missing key, so the first start creates and
            // saves a new GUID and later starts reuse it. Clearing PlayerPrefs gives the device a
            // new identity.
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
                PlayerPrefs.SetString("device_id", deviceId);
            }

            M.Log(TAG, "AuthenticateDevice " + deviceId);
            DeviceAuthenticationRequest request = new DeviceAuthenticationRequest();
            request.SetDeviceId(deviceId);
            request.SetMaxResponseTimeInMillis(m_Service.gsChallengesHandler.requestTimeout);
            request.Send((response) =>
                {
                    m_Service.gsChallengesHandler.RequestResponse(response, callback, _AuthResponse);
                });
        }

        public void AuthenticateFacebook(string token, Action<int, object[]> callback)
        {
            // Only the method name is logged, not the access token.
            M.Log(TAG, "AuthenticateFacebook");
            FacebookConnectRequest request = new FacebookConnectRequest();
            request.SetAccessToken(token);
            request.SetMaxResponseTimeInMillis(m_Service.gsChallengesHandler.requestTimeout);
            request.Send((response) =>
                {
                    m_Service.gsChallengesHandler.RequestResponse(response, callback, _AuthResponse);
                });
        }

        // r: [response, callback]
        void _AuthResponse(int retCode, object[] r)
        {
            // The as cast yields null if the first element is not an AuthenticationResponse. That
            // null is what the caller's callback then receives.
            AuthenticationResponse response = r[0] as AuthenticationResponse;
            if (retCode == 0)
            {
                m_Service.playerId = response.UserId;
                m_Service.playerDisplayName = response.DisplayName;
                M.Log(TAG, "signed in as " + response.UserId + " (" + response.DisplayName + ")");
            }

            // The callback may be null; the service's identity is still updated on success.
            Action<int, object[]> callback = r[1] as Action<int, object[]>;
            if (callback != null)
            {
                // The caller gets the same return code, with the response wrapped alone in a new
                // array.
                callback(retCode, new object[] { response });
            }
        }
    }
}
