/*
 * Supplies a local anonymous user without any server. Authenticate waits one frame, gives the user
 * a random two-word name and a random numeric ID, publishes that ID as a Photon player property
 * and reports success. Refresh returns the same User object, and LogOut marks it offline. The
 * authenticating flag and the random generator are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using SimpleJSON;
using System.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Networking;

namespace BRITENEX.App.UserDataSource.Anonymous
{
    public sealed class AnonymousDataSource : IUserDataSource 
	{
        private User _user = new User();
        private static string[] petTable = { "Rabbit", "Turtle", "Frog", "Cow", "Bull", "Duck" };
        private static string[] natureTable = { "Shy", "Crazy", "Lazy", "Singer", "Bored", "Annoying" };

        private static bool isAuthenticating = false;

        private static readonly System.Random _random = new System.Random();


        public AnonymousDataSource()
        {
        }

        public bool IsAuthenticating()
        {
            return isAuthenticating;
        }



        public IEnumerator Authenticate(Action<User> successCallback, Action<UserDataError> errorCallback)
        {
            isAuthenticating = true;

            // Defers the work by one frame, so callers receive the user asynchronously even though
            // nothing is awaited.
            yield return null;
            // Example: natureTable gives "Lazy" and petTable gives "Frog", so the user is named
            // Lazy Frog.
            _user.FirstName = GetRandomName(natureTable);
            _user.LastName = GetRandomName(petTable);
            // Random.Next excludes its upper bound, so the ID is a string from "0" to "199".
            _user.ID = GetRandomNumber(0, 200).ToString();
            _user.IsOnline = true;
            _user.Type = User.AuthenticationType.Anonymous;
            _user.Picture = null;
            _user.PictureURL = string.Empty;

            // Anonymous users also publish their generated ID under the "FB_ID" player property.
            PhotonNetwork.SetPlayerCustomProperties(new ExitGames.Client.Photon.Hashtable(){ { "FB_ID", _user.ID }  });

            isAuthenticating = false;

            if (successCallback != null)
            {
                successCallback(_user);
            }
        }

        // Anonymous user is generate at every startup ! refresh doesn't really make sense as the user doesn't exists server side
        public IEnumerator Refresh(Action<User> successCallback, Action<UserDataError> errorCallback)
        {
            yield return null;
            if (successCallback != null)
            {
                successCallback(_user);
            }
        }

        public void LogOut()
        {
            _user.IsOnline = false;
        }

        public void Cancel()
        {
            isAuthenticating = false;
        }

        public static int GetRandomNumber(int rangeMin, int rangeMax)
        {
            return _random.Next(rangeMin, rangeMax);
        }

        public static string GetRandomName(string[] table)
        {
            // Each entry is equally likely, since the index runs from 0 to Length - 1.
            return table[_random.Next(0, table.Length)];
        }
    }
}
