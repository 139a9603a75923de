/*
 * Account data for a user: identity, names, picture, avatar model, sign-in type, access token,
 * friends, and online and master flags.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BRITENEX.DataModel
{
    public class User
    {
        /// <summary>
        /// Starts with an empty friend list, empty ID and picture URL, no picture, both flags false
        /// and placeholder first and last names, so FullName is never built from null.
        /// </summary>
        public User()
        {
            Friends = new List<Friend>();

            ID = "";
            FirstName = "James";
            LastName = "Dean";
            PictureURL = "";
            Picture = null;
            IsOnline = false;
            IsMaster = false;

        }

        public string ID{ get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName {
            get { return string.Format("{0} {1}", this.FirstName, this.LastName); }
        }
        public string PictureURL { get; set; }
        public Sprite Picture { get; set; }
        public ModelType Model { get; set; }
        public AuthenticationType Type { get; set; }
        public string AccessToken { get; set; }
        public List<Friend> Friends { get; set; }
        public bool IsOnline{ get;set; }
        public bool IsMaster{ get;set; }
        
        public enum AuthenticationType{
            Anonymous,
            Facebook,
            Facebook_external
        }

        public enum ModelType
        {
            Kyle,
        }
    }
}
