/*
 * Plain record for one friend, holding their names, picture address and loaded sprite, and their
 * online and master flags.
 */
using UnityEngine;

namespace BRITENEX.DataModel
{

	public class Friend
	{

		/// <summary>
		/// The defaults give a placeholder display name, an empty ID and picture address, no
		/// sprite, and both flags off.
		/// </summary>
		public Friend()
		{
			ID = "";
			FirstName = "Nicolas";
			LastName = "Cage";
			PictureURL = "";
			Picture = null;
			IsOnline = false;
            IsMaster = false;
        }

        public string ID { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string FullName
		{
			get
			{
				// Built on every read, so it follows later changes to either name; a null part
				// formats as empty and leaves a lone space.
				return string.Format("{0} {1}", FirstName, LastName);
			}
		}

		public string PictureURL { get; set; }
		public Sprite Picture { get; set; }

		public bool IsOnline { get; set; }

        public bool IsMaster { get; set; }
	}

}
